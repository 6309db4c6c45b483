namespace Calritia.Game
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Eases a row's label a little to the right while the pointer is over the row, and back
    /// again when the pointer leaves.
    /// </summary>
    public sealed class Hover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public static void On(Component row, RectTransform label)
        {
            var one = row.gameObject.AddComponent<Hover>();
            one.label = label;
            // The resting place is read once when the hover is attached, so the label must already
            // be in its final layout position.
            one.home = label.anchoredPosition;
        }

        RectTransform label;
        Vector2 home;
        float progress;
        bool over;

        public void OnPointerEnter(PointerEventData data) => over = true;

        public void OnPointerExit(PointerEventData data) => over = false;

        /// <summary>
        /// Clearing the flag when disabled stops a row that was hidden under the pointer from
        /// staying nudged once it is shown again.
        /// </summary>
        void OnDisable() => over = false;

        void Update()
        {
            var now = Motion.Step(progress, over, Motion.Tap, Mathf.Min(Time.unscaledDeltaTime, 0.05f));
            // At rest the label is not written, so other code may move it without being
            // overwritten each frame.
            if (now == progress)
            {
                return;
            }
            progress = now;
            label.anchoredPosition = home + new Vector2(7f * Motion.Ease(progress), 0f);
        }
    }
}
