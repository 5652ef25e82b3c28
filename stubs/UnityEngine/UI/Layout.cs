// Stand-in for the UnityEngine.UI layout system: ILayoutElement and the controller interfaces,
// LayoutRebuilder (input calculated bottom-up, then sizes set top-down over a layout root's subtree),
// LayoutUtility (the winning ILayoutElement value by priority) and LayoutElement.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();

        void CalculateLayoutInputVertical();

        float minWidth { get; }

        float preferredWidth { get; }

        float flexibleWidth { get; }

        float minHeight { get; }

        float preferredHeight { get; }

        float flexibleHeight { get; }

        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();

        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public class LayoutRebuilder : ICanvasElement
    {
        RectTransform m_ToRebuild;
        int m_CachedHashFromTransform;

        LayoutRebuilder(RectTransform controller)
        {
            m_ToRebuild = controller;
            m_CachedHashFromTransform = controller.GetHashCode();
        }

        public Transform transform => m_ToRebuild;

        public bool IsDestroyed() => m_ToRebuild == null;

        static bool IsEnabledOrNotBehaviour(Component c) => c != null && (!(c is Behaviour b) || b.isActiveAndEnabled);

        static List<Component> GetEnabled(RectTransform rect, Type type)
        {
            var list = new List<Component>();
            foreach (var c in rect.GetComponents(type))
            {
                if (IsEnabledOrNotBehaviour(c)) list.Add(c);
            }
            return list;
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Unity takes the rebuilder from a pool and gives it back afterwards; this stub makes
            // a new rebuilder on each call.
            new LayoutRebuilder(layoutRoot).Rebuild(CanvasUpdate.Layout);
        }

        public void Rebuild(CanvasUpdate executing)
        {
            if (executing != CanvasUpdate.Layout) return;
            PerformLayoutCalculation(m_ToRebuild, e => ((ILayoutElement)e).CalculateLayoutInputHorizontal());
            PerformLayoutControl(m_ToRebuild, e => ((ILayoutController)e).SetLayoutHorizontal());
            PerformLayoutCalculation(m_ToRebuild, e => ((ILayoutElement)e).CalculateLayoutInputVertical());
            PerformLayoutControl(m_ToRebuild, e => ((ILayoutController)e).SetLayoutVertical());
        }

        // Top-down: self-fitting controllers first, then groups, then the children.
        void PerformLayoutControl(RectTransform rect, Action<Component> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var components = GetEnabled(rect, typeof(ILayoutController));
            if (components.Count == 0) return;
            foreach (var c in components)
            {
                if (c is ILayoutSelfController) action(c);
            }
            foreach (var c in components)
            {
                if (c is ILayoutSelfController) continue;
                if (c is ScrollRect scrollRect && scrollRect.content == rect) continue;
                action(c);
            }
            for (int i = 0; i < rect.childCount; i++)
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
        }

        // Bottom-up: children before their parents, whose sizes depend on them.
        void PerformLayoutCalculation(RectTransform rect, Action<Component> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var components = GetEnabled(rect, typeof(ILayoutElement));
            if (components.Count == 0 && rect.GetComponent(typeof(ILayoutGroup)) == null) return;
            for (int i = 0; i < rect.childCount; i++)
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            foreach (var c in components)
                action(c);
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || rect.gameObject == null) return;
            bool validLayoutGroup = true;
            var layoutRoot = rect;
            var parent = layoutRoot.parent as RectTransform;
            while (validLayoutGroup && parent != null)
            {
                validLayoutGroup = false;
                foreach (var c in parent.GetComponents(typeof(ILayoutGroup)))
                {
                    if (c is Behaviour b && b.isActiveAndEnabled)
                    {
                        validLayoutGroup = true;
                        layoutRoot = parent;
                        break;
                    }
                }
                parent = parent.parent as RectTransform;
            }
            if (layoutRoot == rect && GetEnabled(layoutRoot, typeof(ILayoutController)).Count == 0) return;
            // Unity draws this rebuilder from its pool and gives it back if the registry turns it
            // down; this stub makes a new one each time and keeps no pool.
            CanvasUpdateRegistry.TryRegisterCanvasElementForLayoutRebuild(new LayoutRebuilder(layoutRoot));
        }

        /// <summary>
        /// In Unity this gives the finished rebuilder back to its pool; this stub keeps no pool, so
        /// the body is empty.
        /// </summary>
        public void LayoutComplete()
        {
        }

        public void GraphicUpdateComplete()
        {
        }

        public override int GetHashCode() => m_CachedHashFromTransform;

        /// <summary>
        /// Unity decides equality by comparing hash codes; this stub compares the rebuilt transform
        /// itself.
        /// </summary>
        public override bool Equals(object obj) => obj is LayoutRebuilder other && other.m_ToRebuild == m_ToRebuild;

        public override string ToString() => "(Layout Rebuilder for) " + m_ToRebuild;
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);

        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);

        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);

        public static float GetPreferredWidth(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));

        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);

        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);

        public static float GetPreferredHeight(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));

        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) =>
            GetLayoutProperty(rect, property, defaultValue, out _);

        // The value of the highest-priority enabled element that gives one (>= 0); among equals, the largest.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0f;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var c in rect.GetComponents(typeof(ILayoutElement)))
            {
                var layoutComp = (ILayoutElement)c;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(layoutComp);
                if (prop < 0) continue;
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                    source = layoutComp;
                }
                else if (prop > min)
                {
                    min = prop;
                    source = layoutComp;
                }
            }
            return min;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleWidth = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => Set(ref m_IgnoreLayout, value);
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get => m_MinWidth;
            set => Set(ref m_MinWidth, value);
        }

        public virtual float minHeight
        {
            get => m_MinHeight;
            set => Set(ref m_MinHeight, value);
        }

        public virtual float preferredWidth
        {
            get => m_PreferredWidth;
            set => Set(ref m_PreferredWidth, value);
        }

        public virtual float preferredHeight
        {
            get => m_PreferredHeight;
            set => Set(ref m_PreferredHeight, value);
        }

        public virtual float flexibleWidth
        {
            get => m_FlexibleWidth;
            set => Set(ref m_FlexibleWidth, value);
        }

        public virtual float flexibleHeight
        {
            get => m_FlexibleHeight;
            set => Set(ref m_FlexibleHeight, value);
        }

        public virtual int layoutPriority
        {
            get => m_LayoutPriority;
            set => Set(ref m_LayoutPriority, value);
        }

        void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            SetDirty();
        }

        protected LayoutElement()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnTransformParentChanged() => SetDirty();

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties() => SetDirty();

        protected override void OnBeforeTransformParentChanged() => SetDirty();

        protected void SetDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
}
