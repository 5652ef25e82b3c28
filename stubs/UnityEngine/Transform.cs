// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy, sibling order, local and world
// placement, and the rect of a RectTransform computed from its parent, anchors, pivot and sizeDelta.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal List<Transform> Children => m_Children;

        /// <summary>
        /// Nothing here sets hasChanged, so it stays as last assigned, whereas Unity sets it to
        /// true whenever the transform changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root => m_Parent == null ? this : m_Parent.root;

        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
                throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        /// <summary>
        /// This enumerates a copy of the child list taken at the start, so reparenting children
        /// inside a foreach still visits each child once; Unity's enumerator reads children by
        /// index as it goes and can skip some.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.m_Children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of a transform to one of its children.");
                return;
            }
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SetParentInternal(parent);
            if (worldPositionStays)
            {
                var parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            if (parent != null && parent.gameObject.InScene && !go.InScene)
            {
                go.MarkInScene();
                return;
            }
            bool isActive = go.activeInHierarchy;
            if (go.InScene && wasActive != isActive)
                EngineLoop.OnHierarchyActiveChanged(go, isActive);
        }

        static float Divide(float a, float b) => b == 0f ? a : a / b;

        internal void SetParentInternal(Transform parent)
        {
            var old = m_Parent;
            old?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            EngineLoop.OnChildrenChanged(old);
            EngineLoop.OnChildrenChanged(parent);
        }

        internal virtual void CopyLocalStateFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
        }

        internal void CopyHierarchyFrom(Transform source)
        {
            CopyLocalStateFrom(source);
            var oldParent = source.m_Parent;
            if (oldParent != null)
            {
                int index = oldParent.m_Children.IndexOf(source);
                oldParent.m_Children[index] = this;
                m_Parent = oldParent;
            }
            foreach (var child in source.m_Children)
            {
                child.m_Parent = this;
                m_Children.Add(child);
            }
            source.m_Children.Clear();
            source.m_Parent = null;
        }

        /// <summary>
        /// A transform with no parent reports 0 here, whereas Unity gives its position among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, whereas Unity reorders it among the
            // scene's root objects.
            if (m_Parent == null) return;
            var siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void DetachChildren()
        {
            foreach (var child in m_Children.ToArray())
                child.SetParent(null, true);
        }

        // ---- Placement ----

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + localPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>
        /// The translation is added in world space here, whereas Unity's one-argument Translate
        /// uses Space.Self and first turns the translation by the transform's rotation.
        /// </summary>
        public void Translate(Vector3 translation) => position += translation;

        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void Rotate(Vector3 axis, float angle) => m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal override void DestroyNow()
        {
            // A Transform goes with its GameObject.
            if (gameObject != null && gameObject.IsAlive && gameObject.transform == this)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            base.DestroyNow();
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        float m_PositionZ;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }

        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_PositionZ);
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y);
                m_PositionZ = value.z;
            }
        }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        Rect ParentRect
        {
            get
            {
                if (parent is RectTransform rt) return rt.rect;
                return new Rect(0f, 0f, 0f, 0f);
            }
        }

        Canvas RootCanvas
        {
            get
            {
                if (parent is RectTransform) return null;
                var canvas = gameObject.GetComponent<Canvas>();
                return canvas != null && canvas.renderMode != RenderMode.WorldSpace ? canvas : null;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = RootCanvas;
                if (canvas != null)
                {
                    float scale = canvas.scaleFactor <= 0f ? 1f : canvas.scaleFactor;
                    size = new Vector2(Screen.width / scale, Screen.height / scale);
                }
                else
                {
                    var parentSize = ParentRect.size;
                    size = Vector2.Scale(parentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                var anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return p.min + Vector2.Scale(p.size, anchor);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var canvas = RootCanvas;
                if (canvas != null)
                    return new Vector3(Screen.width * m_Pivot.x, Screen.height * m_Pivot.y, m_PositionZ);
                var p = AnchorReference + m_AnchoredPosition;
                return new Vector3(p.x, p.y, m_PositionZ);
            }
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                m_PositionZ = value.z;
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            var min = m_AnchorMin; min[axis] = anchorValue; m_AnchorMin = min;
            var max = m_AnchorMax; max[axis] = anchorValue; m_AnchorMax = max;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchoredPosition = ap;
        }

        /// <summary>
        /// The body is empty, whereas Unity recomputes the rect here; rect and localPosition are
        /// worked out on each read, so nothing is out of date.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        internal override void CopyLocalStateFrom(Transform source)
        {
            base.CopyLocalStateFrom(source);
            if (source is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
                m_PositionZ = r.m_PositionZ;
            }
            else
            {
                m_AnchoredPosition = new Vector2(source.localPosition.x, source.localPosition.y);
                m_PositionZ = source.localPosition.z;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }

        public UnityException(string message) : base(message) { }

        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
