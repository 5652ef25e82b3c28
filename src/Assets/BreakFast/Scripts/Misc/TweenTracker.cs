/*
 * Tracks running DOTween tweens, each paired with a RectTransform and a kill condition, and checks
 * them every frame. Once its condition returns true or the tween finishes, the tween is killed
 * without completing and dropped from the list. At most one entry is kept per RectTransform.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// 追跡中のTweenとその対象、破棄条件の組
/// </summary>
public class TweenQueue
{
    /// <summary>
    /// trueを返すとTweenを破棄する
    /// </summary>
    public Func<bool> KillPredictor;

    public Tween Tween { get; private set; }

    public RectTransform RectTransform { get; private set; }

    public TweenQueue(Tween tween, RectTransform rectTransform, Func<bool> killPredictor)
    {
        Tween = tween;
        RectTransform = rectTransform;
        KillPredictor = killPredictor;
    }
}

/// <summary>
/// 実行中のTweenを追跡し、完了または破棄条件を満たしたものを破棄する
/// </summary>
public class TweenTracker : MonoBehaviour
{
    List<TweenQueue> animations = new List<TweenQueue>();

    public ReadOnlyCollection<TweenQueue> Animations => new ReadOnlyCollection<TweenQueue>(animations);

    /// <summary>
    /// Tweenを追加する。同じRectTransformのTweenが既にある場合は追加しない。
    /// </summary>
    public void Add(Tween tween, RectTransform rectTransform, Func<bool> killPredictor)
    {
        // A second tween for a RectTransform that is already tracked is ignored here and not
        // killed, so it runs untracked.
        if (animations.Any(animation => animation.RectTransform == rectTransform))
            return;

        animations.Add(new TweenQueue(tween, rectTransform, killPredictor));
    }

    /// <summary>
    /// 全てのTweenを破棄する
    /// </summary>
    public void Clear()
    {
        foreach (var animation in animations)
            animation.Tween.Kill(false);
        animations.Clear();
    }

    public void Update()
    {
        // Matches are gathered first and removed in a second loop, because removing from
        // animations inside its own foreach would throw.
        var finished = new List<TweenQueue>();
        foreach (var animation in animations)
        {
            if (animation.KillPredictor() || animation.Tween.IsComplete())
                finished.Add(animation);
        }

        foreach (var animation in finished)
        {
            animation.Tween.Kill(false);
            animations.Remove(animation);
        }

        DOTween.ClearCachedTweens();
    }
}
