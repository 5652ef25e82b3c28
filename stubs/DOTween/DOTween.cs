// Stand-in for DG.Tweening.DOTween (To for float, Vector2 and Color; Sequence; ClearCachedTweens) and the
// getter/setter delegates of DG.Tweening.Core.
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Tweener To(Core.DOGetter<Vector2> getter, Core.DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(Core.DOGetter<Color> getter, Core.DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped);
        }

        public static Sequence Sequence() => new Sequence();

        // DOTween's pools of recycled tweens; this stand-in keeps none.
        public static void ClearCachedTweens()
        {
        }
    }
}
