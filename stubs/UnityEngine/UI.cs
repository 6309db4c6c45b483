// A stand-in for the Unity engine: RectTransform layout under a screen-space overlay canvas,
// and the UI components (images, texts, buttons, input fields), which draw nothing.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal Canvas canvas;
        float z;
        Vector2 size = new Vector2(100f, 100f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get => Driven ? ScreenSize / canvas.scaleFactor : size; set => size = value; }
        /// <summary>The pivot's place relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition { get; set; }

        // A root overlay canvas covers the screen: its size, place and scale are the canvas's to set.
        bool Driven => canvas != null && canvas.Root;
        static Vector2 ScreenSize => new Vector2(Screen.width, Screen.height);
        Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get {
                var wide = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(pivot, wide), wide);
            }
        }

        Vector2 Anchor { get { var p = ParentRect; return p.min + Vector2.Scale(p.size, Vector2.Scale(anchorMax - anchorMin, pivot) + anchorMin); } }

        public override Vector3 localPosition
        {
            get { Vector2 at = Driven ? Vector2.Scale(pivot, ScreenSize) : Anchor + anchoredPosition; return new Vector3(at.x, at.y, z); }
            set { anchoredPosition = (Vector2)value - Anchor; z = value.z; }
        }

        public override Vector3 localScale
        {
            get => Driven ? Vector3.one * canvas.scaleFactor : base.localScale;
            set => base.localScale = value;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set {
                var shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set {
                var shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right; screen pixels under an overlay canvas.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Unity logs an error and returns when the array is null or shorter than four; this
            // stub throws instead.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        public float scaleFactor => GetComponent<CanvasScaler>() is CanvasScaler s && s.enabled ? s.Factor : 1f;

        internal bool Root
        {
            get {
                if (renderMode != RenderMode.ScreenSpaceOverlay) return false;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t is RectTransform r && r.canvas != null) return false;
                return true;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }
    public enum FontStyle { Normal, Bold }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);

        /// <summary>For an overlay canvas (cam null): the screen point in the rectangle's own units.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera argument is ignored and the result is always true, as for an overlay
            // canvas; Unity casts a ray from a given camera for camera-space and world-space
            // canvases and returns false when it misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // the width and height ratios blended on a log scale, as Unity's Match mode does
        internal float Factor => uiScaleMode != ScaleMode.ScaleWithScreenSize ? 1f
            : (float)Math.Pow(2, Mathf.Lerp((float)Math.Log2(Screen.width / referenceResolution.x), (float)Math.Log2(Screen.height / referenceResolution.y), matchWidthOrHeight));
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    /// <summary>Text measured at a fixed width per character: 0.55 of the font size, lines 1.2 high.</summary>
    public class Text : Graphic
    {
        const float CharWidth = 0.55f, LineHeight = 1.2f;
        string content = "";

        public string text { get => content; set => content = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        // rich text tags take no room
        string[] Paragraphs => Regex.Replace(content, "</?(b|i|size|color)(=[^>]*)?>", "").Split('\n');

        public float preferredWidth
        {
            get {
                int longest = 0;
                foreach (var line in Paragraphs) longest = Math.Max(longest, line.Length);
                return longest * CharWidth * fontSize;
            }
        }
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;

        /// <summary>Interactable, and no enclosing CanvasGroup says otherwise.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components)
                    if (c is CanvasGroup g && g.enabled && !g.interactable) return false;
            return true;
        }

        // The pressed and highlighted looks are not drawn.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    /// <summary>A text field; nothing is typed into it here, its text is set from code.</summary>
    public class InputField : Selectable
    {
        string content = "";
        Text label;

        public Text textComponent { get => label; set { label = value; Show(); } }
        public int characterLimit { get; set; }

        public string text
        {
            get => content;
            set {
                content = value ?? "";
                if (characterLimit > 0 && content.Length > characterLimit) content = content.Substring(0, characterLimit);
                Show();
            }
        }

        // the label shows the text
        void Show()
        {
            if (label != null) label.text = content;
        }
    }
}
