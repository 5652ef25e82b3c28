// Stand-in for DG.Tweening.Ease and DOTween's easing equations (the members the project uses).
namespace DG.Tweening
{
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InQuart = 11,
        OutQuart = 12,
        InOutQuart = 13
    }

    internal static class EaseManager
    {
        // Maps the time fraction t in [0, 1] through the curve.
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                // Unset is fixed to OutQuad here, while DOTween maps Unset to its configurable
                // default ease, which starts as OutQuad.
                case Ease.Unset:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t;
                    t -= 1f;
                    return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                case Ease.InOutCubic:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t + 2f);
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                    t -= 1f;
                    return -(t * t * t * t - 1f);
                case Ease.InOutQuart:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t;
                    t -= 2f;
                    return -0.5f * (t * t * t * t - 2f);
                default:
                    return t;
            }
        }
    }
}
