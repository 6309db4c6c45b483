namespace Calritia.Game
{
    using UnityEngine;

    /// <summary>
    /// Fades a part in after a delay and slides it into its place. A large shift slides it up
    /// from below, and a smaller one slides it in from the left.
    /// </summary>
    public sealed class Enter : MonoBehaviour
    {
        public static Enter On(Component part, float delay, float shift = 26f)
        {
            var one = part.gameObject.AddComponent<Enter>();
            one.delay = delay;
            one.shift = shift;
            // Shifts above 40 slide up from below and all others from the left, so the amount of
            // the shift also picks the direction.
            one.rising = shift > 40f;
            one.rect = (RectTransform)part.transform;
            one.group = part.gameObject.AddComponent<CanvasGroup>();
            // The part starts disabled and does not run until Play is called.
            one.enabled = false;
            return one;
        }

        float delay;
        float shift;
        float time;
        bool rising;
        bool homed;
        Vector2 home;
        RectTransform rect;
        CanvasGroup group;

        public void Play()
        {
            // The resting place is read only on the first Play, so replaying in the middle of a
            // slide does not take the offset spot as home.
            if (!homed)
            {
                home = rect.anchoredPosition;
                homed = true;
            }
            // A negative time holds the part hidden and offset for the length of the delay,
            // because Apply clamps it to zero.
            time = -delay;
            enabled = true;
            Apply();
        }

        void Update()
        {
            time += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            Apply();
            // After 0.6 seconds the part is at home at full alpha, and turning the component off
            // stops the per-frame work.
            if (time >= 0.6f)
            {
                enabled = false;
            }
        }

        void Apply()
        {
            var e = Motion.Ease(Mathf.Clamp01(time / 0.6f));
            group.alpha = e;
            rect.anchoredPosition = home + (rising ? new Vector2(0f, -shift) : new Vector2(-shift, 0f)) * (1f - e);
        }
    }
}
