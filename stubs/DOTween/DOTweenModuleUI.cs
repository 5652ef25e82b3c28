// Stand-in for DOTween's UI shortcuts (DG.Tweening.DOTweenModuleUI) that the project uses: tweens whose
// target is the component, so they are killed when it is destroyed.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.sizeDelta, x => target.sizeDelta = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x, endValue, duration).SetTarget(target);
        }
    }
}
