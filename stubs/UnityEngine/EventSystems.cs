// A stand-in for the Unity engine: the event system's raycast over UI graphics and the
// pointer events sent to their handlers. No input module reads a device.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; in Unity, BaseEventData keeps it and
        /// exposes its current input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left exists here; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class StandaloneInputModule : MonoBehaviour { }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        void OnEnable() => systems.Add(this);
        void OnDisable() => systems.Remove(this);

        /// <summary>Every raycast target under the point, topmost first: the higher canvas
        /// sorting order first, then what is later in the hierarchy (drawn over the rest).</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(int order, int index, GameObject go)>();
            int index = 0;
            foreach (var root in Player.roots.ToArray()) Walk(root, null, null, false, eventData.position, hits, ref index);
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : b.index.CompareTo(a.index));
            foreach (var hit in hits) raycastResults.Add(new RaycastResult { gameObject = hit.go });
        }

        static void Walk(Transform t, Canvas canvas, Canvas root, bool blocked, Vector2 at, List<(int, int, GameObject)> hits, ref int index)
        {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            foreach (var c in go.components) {
                if (c is Canvas here) {
                    canvas = here.enabled ? here : null;
                    root ??= here;
                }
                if (c is CanvasGroup group && group.enabled && !group.blocksRaycasts) blocked = true;
            }
            index++;
            if (canvas != null && !blocked && canvas.GetComponent<GraphicRaycaster>() is GraphicRaycaster caster && caster.enabled)
                foreach (var c in go.components)
                    if (c is Graphic g && g.enabled && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, at, null))
                        hits.Add((root.sortingOrder, index, go));
            foreach (var child in t.children.ToArray()) Walk(child, canvas, root, blocked, at, hits, ref index);
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);

        // the components of an active object that take the event: behaviours only while enabled
        static List<T> Handlers<T>(GameObject go)
        {
            var found = new List<T>();
            if (go == null || !go.activeInHierarchy) return found;
            foreach (var c in go.components)
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(handler);
            return found;
        }

        /// <summary>Sends the event to the target's handlers; false when it has none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers) {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to the first object, from root up through its parents, that takes it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
