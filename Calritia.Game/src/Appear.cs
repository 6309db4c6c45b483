namespace Calritia.Game
{
    using UnityEngine;

    /// <summary>
    /// Fades a sheet in and scales its card up from slightly smaller each time the sheet is
    /// enabled. Time is unscaled and each frame's step is capped, so a long frame does not skip
    /// the transition.
    /// </summary>
    public sealed class Appear : MonoBehaviour
    {
        public RectTransform Card;

        CanvasGroup group;
        float progress;

        public static void On(GameObject sheet, RectTransform card)
        {
            // The sheet needs its own CanvasGroup, because OnEnable reads it back with
            // GetComponent and Apply sets its alpha.
            sheet.AddComponent<CanvasGroup>();
            sheet.AddComponent<Appear>().Card = card;
        }

        void OnEnable()
        {
            if (group == null)
            {
                group = GetComponent<CanvasGroup>();
            }
            // Every enable restarts from zero, so a sheet that is shown again fades in again
            // instead of staying at full alpha.
            progress = 0f;
            Apply();
        }

        void Update()
        {
            if (progress >= 1f)
            {
                return;
            }
            // The step is capped at 0.1 seconds, so a stalled frame moves the transition forward
            // by a bounded amount instead of finishing it at once.
            progress = Motion.Step(
                progress, true, Motion.Pop, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
            Apply();
        }

        void Apply()
        {
            var e = Motion.Ease(progress);
            group.alpha = e;
            if (Card != null)
            {
                Card.localScale =
                    Vector3.one * Mathf.Lerp(0.94f, 1f, e);
            }
        }
    }
}
