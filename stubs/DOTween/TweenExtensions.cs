// Stand-in for DOTween's TweenExtensions (Kill, Play, IsPlaying, IsComplete) and TweenSettingsExtensions
// (SetEase, SetDelay, OnComplete, Sequence.Append/Join). Killed tweens are invalid: settings have no effect.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Kills the tween (onKill fires); with complete, it first jumps to the end and fires OnComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (t.sequenceParent != null) return;
            t.DoKill(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isComplete) t.isPlaying = true;
            return t;
        }

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.started && t.sequenceParent == null) t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        internal static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active) s.DoAppend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active) s.DoJoin(t);
            return s;
        }
    }
}
