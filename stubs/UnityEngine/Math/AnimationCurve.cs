// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe: a curve of keys evaluated by Hermite interpolation with each key's tangents.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Keyframe also carries weightedMode, inWeight and outWeight; this stub has none, so
    /// every key acts unweighted.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time;
        [SerializeField] float m_Value;
        [SerializeField] float m_InTangent;
        [SerializeField] float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get => m_Time;
            set => m_Time = value;
        }

        public float value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public float inTangent
        {
            get => m_InTangent;
            set => m_InTangent = value;
        }

        public float outTangent
        {
            get => m_OutTangent;
            set => m_OutTangent = value;
        }
    }

    /// <summary>
    /// Unity's curve also has preWrapMode and postWrapMode, AddKey, MoveKey and RemoveKey. Without
    /// wrap modes, Evaluate here always clamps to the end values, as Unity does under its clamping
    /// modes.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;

        public AnimationCurve()
        {
            m_Curve = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // A copy of the keys, ordered by time; setting replaces them all.
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Curve.Clone();
            set
            {
                m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Curve.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, 0f),
                new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        // Before the first key and after the last the curve holds the end values.
        public float Evaluate(float time)
        {
            Keyframe[] k = m_Curve;
            if (k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time || k.Length == 1)
            {
                return k[0].value;
            }
            int last = k.Length - 1;
            if (time >= k[last].time)
            {
                return k[last].value;
            }

            int i = 0;
            while (i < last - 1 && time >= k[i + 1].time)
            {
                i++;
            }
            return Hermite(k[i], k[i + 1], time);
        }

        static float Hermite(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return b.value;
            }
            // An infinite tangent makes a step: the value holds until the next key.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }

            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float m0 = a.outTangent * dt;
            float m1 = b.inTangent * dt;

            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * m0 + h01 * b.value + h11 * m1;
        }
    }
}
