// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, Sequence): values interpolated over game
// time, advanced once a frame by the engine stand-in's loop, with OnComplete/onKill callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each tween adds its Tick to the engine loop's Update phase when created, and Tick advances
    /// it by Time.deltaTime once its delay has passed. Goto runs Startup once (a value tween reads
    /// its start value there), then Apply sets the eased value. Reaching Duration runs onComplete,
    /// then kills the tween and fires onKill, unless the tween sits in a sequence. A nested tween's
    /// own Tick does nothing; its sequence maps its eased time onto each child's start offset and
    /// drives the child. A destroyed Unity target of an unnested tween, or a Startup or Apply that
    /// throws, kills the outermost tween without completing it. Killing a sequence kills its
    /// children.
    /// </summary>
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal float duration;
        internal float delay;
        internal Ease easeType;
        internal object target;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool active = true;
        internal bool started;
        internal Sequence sequenceParent;

        float m_ElapsedDelay;
        float m_Elapsed;

        internal Tween(Ease ease)
        {
            easeType = ease;
            // Created tweens play from the next frame on (DOTween's auto-play).
            EngineLoop.AddPhaseAction(EngineLoop.Phase.Update, Tick);
        }

        // Full length of the tween (a sequence's grows as tweens are added).
        internal virtual float Duration => duration;

        bool Tick()
        {
            if (!active || sequenceParent != null) return false;
            if (target is UnityEngine.Object obj && obj == null)
            {
                DoKill(false);
                return false;
            }
            if (!isPlaying) return true;
            Advance(Time.deltaTime);
            return active;
        }

        void Advance(float deltaTime)
        {
            if (m_ElapsedDelay < delay)
            {
                m_ElapsedDelay += deltaTime;
                if (m_ElapsedDelay < delay) return;
                deltaTime = m_ElapsedDelay - delay;
            }
            m_Elapsed = Mathf.Min(m_Elapsed + deltaTime, Duration);
            if (!Goto(m_Elapsed)) return;
            if (m_Elapsed >= Duration)
                DoComplete();
        }

        // Puts the tween at the position (seconds from its start, delay excluded), starting it first if needed;
        // false when the tween was killed because its values could not be read or written.
        internal bool Goto(float position)
        {
            try
            {
                if (!started)
                {
                    started = true;
                    Startup();
                }
                Apply(position);
                return true;
            }
            catch (Exception)
            {
                // DOTween's safe mode: a tween whose target went away is killed quietly.
                Root.DoKill(false);
                return false;
            }
        }

        Tween Root => sequenceParent != null ? sequenceParent.Root : this;

        internal abstract void Startup();

        internal abstract void Apply(float position);

        internal void DoComplete()
        {
            if (!active || isComplete) return;
            isComplete = true;
            isPlaying = false;
            Invoke(onComplete);
            if (sequenceParent == null)
                DoKill(false);
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete)
            {
                m_ElapsedDelay = delay;
                m_Elapsed = Duration;
                if (Goto(Duration)) DoComplete();
                if (!active) return;
            }
            active = false;
            isPlaying = false;
            OnKilled();
            Invoke(onKill);
        }

        internal virtual void OnKilled()
        {
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(Ease.OutQuad)
        {
        }
    }

    // DOTween.To over a getter and setter: the start value is read when the tween starts.
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Core.DOGetter<T> m_Getter;
        readonly Core.DOSetter<T> m_Setter;
        readonly T m_EndValue;
        readonly Func<T, T, float, T> m_Lerp;
        T m_StartValue;

        internal ValueTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_EndValue = endValue;
            m_Lerp = lerp;
            this.duration = duration;
        }

        internal override void Startup()
        {
            m_StartValue = m_Getter();
        }

        internal override void Apply(float position)
        {
            float t = duration > 0f ? Mathf.Clamp01(position / duration) : 1f;
            m_Setter(m_Lerp(m_StartValue, m_EndValue, EaseManager.Evaluate(easeType, t)));
        }
    }

    // A timeline of tweens; its ease reshapes the whole timeline.
    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float start)> m_Items = new List<(Tween, float)>();
        float m_LastInsertTime;

        internal Sequence() : base(Ease.Linear)
        {
        }

        internal override float Duration => duration;

        internal void DoInsert(float atPosition, Tween tween)
        {
            if (tween == null || !tween.active || started || tween.sequenceParent != null) return;
            // A delay of the added tween becomes an interval before it.
            atPosition += tween.delay;
            tween.delay = 0f;
            tween.sequenceParent = this;
            m_LastInsertTime = atPosition;
            m_Items.Add((tween, atPosition));
            duration = Mathf.Max(duration, atPosition + tween.Duration);
        }

        internal void DoAppend(Tween tween) => DoInsert(duration, tween);

        internal void DoJoin(Tween tween) => DoInsert(m_LastInsertTime, tween);

        internal override void Startup()
        {
        }

        internal override void Apply(float position)
        {
            float eased = duration > 0f ? duration * EaseManager.Evaluate(easeType, Mathf.Clamp01(position / duration)) : 0f;
            if (position >= duration) eased = duration;
            foreach (var (tween, start) in m_Items.ToArray())
            {
                if (!active) return;
                if (!tween.active || tween.isComplete || eased < start) continue;
                float local = Mathf.Min(eased - start, tween.Duration);
                if (!tween.Goto(local)) return;
                if (local >= tween.Duration)
                    tween.DoComplete();
            }
        }

        internal override void OnKilled()
        {
            foreach (var (tween, _) in m_Items)
                tween.DoKill(false);
        }
    }
}
