// Stand-in for UIWidgets.ListViewCustom<TComponent,TItem>: a list view that keeps one copy of
// DefaultItem under Container per DataSource entry, fills each through SetData, and keeps a single
// selection that follows its item when the ObservableList changes.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class ListViewCustom<TComponent, TItem> : UIBehaviour
        where TComponent : ListViewItem
    {
        // The row template; it is kept inactive and copied once per item.
        public TComponent DefaultItem;

        // The parent of the rows.
        public Transform Container;

        [SerializeField] ScrollRect scrollRect;

        [SerializeField] Color defaultBackgroundColor = Color.white;

        [SerializeField] Color highlightedBackgroundColor = new Color(203f / 255f, 230f / 255f, 244f / 255f, 1f);

        [SerializeField] Color selectedBackgroundColor = new Color(53f / 255f, 83f / 255f, 227f / 255f, 1f);

        // Raised with the index of the item that became selected / deselected.
        public ListViewCustomEvent OnSelectObject = new ListViewCustomEvent();

        public ListViewCustomEvent OnDeselectObject = new ListViewCustomEvent();

        const float ScrollAnimationDuration = 0.25f;

        ObservableList<TItem> dataSource;
        readonly List<TComponent> components = new List<TComponent>();
        readonly List<TComponent> unusedComponents = new List<TComponent>();
        int selectedIndex = -1;
        TItem selectedItemCache;
        bool initialized;
        Coroutine scrollAnimation;

        public ObservableList<TItem> DataSource
        {
            get
            {
                Init();
                return dataSource;
            }
            set
            {
                Init();
                SetNewItems(value);
            }
        }

        public ScrollRect ScrollRect
        {
            get => scrollRect;
            set => scrollRect = value;
        }

        public Color SelectedBackgroundColor
        {
            get => selectedBackgroundColor;
            set
            {
                if (selectedBackgroundColor == value)
                {
                    return;
                }
                selectedBackgroundColor = value;
                UpdateColors();
            }
        }

        // The selected index, -1 when nothing is selected. Setting it selects (or, with -1, deselects)
        // and raises the events.
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == -1)
                {
                    if (selectedIndex != -1)
                    {
                        Deselect(selectedIndex);
                    }
                    return;
                }
                Select(value);
            }
        }

        public TItem SelectedItem => selectedIndex == -1 ? default : DataSource[selectedIndex];

        protected override void Start()
        {
            base.Start();
            Init();
        }

        protected override void OnDestroy()
        {
            if (dataSource != null)
            {
                dataSource.OnChange -= UpdateItems;
            }
            base.OnDestroy();
        }

        // Hides the template and builds the rows of the current DataSource; runs once.
        public virtual void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            if (DefaultItem != null)
            {
                DefaultItem.gameObject.SetActive(false);
            }
            // In this stub DataSource always starts empty, while UIWidgets' ListViewCustom fills
            // it at start from the items set in the inspector.
            dataSource = new ObservableList<TItem>();
            dataSource.OnChange += UpdateItems;
            UpdateView();
        }

        public int GetItemsCount() => DataSource.Count;

        public bool IsValid(int index) => index >= 0 && index < DataSource.Count;

        public bool IsSelected(int index) => index != -1 && selectedIndex == index;

        // The row that shows the item at index, or null.
        public TComponent GetItemComponent(int index)
        {
            // In this stub every item has a row, so this returns null only for an index outside
            // DataSource. With virtualization, UIWidgets keeps rows only for the items in view and
            // returns null for the others.
            return components.Find(component => component.Index == index);
        }

        public void Select(int index) => Select(index, true);

        // Selects the item at index (single selection: the previous one is deselected first).
        // Selecting the selected item again does nothing.
        public void Select(int index, bool raiseEvents)
        {
            Init();
            if (index == -1)
            {
                return;
            }
            if (!IsValid(index))
            {
                throw new IndexOutOfRangeException($"Index must be between 0 and {DataSource.Count - 1}. Given index is {index}.");
            }
            if (selectedIndex == index)
            {
                return;
            }
            if (selectedIndex != -1)
            {
                Deselect(selectedIndex, raiseEvents);
            }
            selectedIndex = index;
            selectedItemCache = DataSource[index];
            var component = GetItemComponent(index);
            if (component != null)
            {
                SelectColoring(component);
            }
            if (raiseEvents)
            {
                OnSelectObject.Invoke(index);
            }
        }

        public void Deselect(int index) => Deselect(index, true);

        void Deselect(int index, bool raiseEvents)
        {
            if (!IsSelected(index))
            {
                return;
            }
            selectedIndex = -1;
            selectedItemCache = default;
            var component = GetItemComponent(index);
            if (component != null)
            {
                DefaultColoring(component);
            }
            if (raiseEvents)
            {
                OnDeselectObject.Invoke(index);
            }
        }

        // Gives the selected row the EventSystem's selection; false when there is none.
        public virtual bool SelectComponent()
        {
            if (selectedIndex == -1)
            {
                return false;
            }
            var component = GetItemComponent(selectedIndex);
            if (component == null)
            {
                return false;
            }
            component.Select();
            return true;
        }

        // Fills a row with its item: through IViewData<TItem> when the row implements it.
        protected virtual void SetData(TComponent component, TItem item)
        {
            if (component is IViewData<TItem> view)
            {
                view.SetData(item);
            }
        }

        // The list changed: the selection follows its item (it is dropped, without events, when the
        // item is gone) and the rows are rebuilt.
        protected virtual void UpdateItems()
        {
            SetNewItems(dataSource);
        }

        void SetNewItems(ObservableList<TItem> newItems)
        {
            dataSource.OnChange -= UpdateItems;
            dataSource = newItems;
            dataSource.OnChange += UpdateItems;
            if (selectedIndex != -1)
            {
                selectedIndex = newItems.IndexOf(selectedItemCache);
                if (selectedIndex == -1)
                {
                    selectedItemCache = default;
                }
            }
            UpdateView();
        }

        // One active row per item, in item order, each given its index and data.
        protected virtual void UpdateView()
        {
            int count = dataSource.Count;
            while (components.Count < count)
            {
                components.Add(CreateComponent());
            }
            while (components.Count > count)
            {
                var component = components[components.Count - 1];
                components.RemoveAt(components.Count - 1);
                component.gameObject.SetActive(false);
                component.Index = -1;
                unusedComponents.Add(component);
            }
            for (int i = 0; i < count; i++)
            {
                var component = components[i];
                component.transform.SetAsLastSibling();
                component.Index = i;
                SetData(component, dataSource[i]);
                Coloring(component);
            }
        }

        TComponent CreateComponent()
        {
            TComponent component;
            if (unusedComponents.Count > 0)
            {
                component = unusedComponents[unusedComponents.Count - 1];
                unusedComponents.RemoveAt(unusedComponents.Count - 1);
            }
            else
            {
                component = Instantiate(DefaultItem, Container);
                component.onClick.AddListener(() => OnItemClick(component.Index));
                component.onPointerEnter.AddListener(eventData => HighlightColoring(component));
                component.onPointerExit.AddListener(eventData => Coloring(component));
            }
            component.gameObject.SetActive(true);
            return component;
        }

        void OnItemClick(int index)
        {
            if (!IsValid(index))
            {
                return;
            }
            Select(index);
        }

        void UpdateColors()
        {
            foreach (var component in components)
            {
                Coloring(component);
            }
        }

        void Coloring(TComponent component)
        {
            if (IsSelected(component.Index))
            {
                SelectColoring(component);
            }
            else
            {
                DefaultColoring(component);
            }
        }

        protected virtual void HighlightColoring(TComponent component)
        {
            if (IsSelected(component.Index))
            {
                return;
            }
            SetBackground(component, highlightedBackgroundColor);
        }

        protected virtual void SelectColoring(TComponent component)
        {
            SetBackground(component, selectedBackgroundColor);
        }

        protected virtual void DefaultColoring(TComponent component)
        {
            SetBackground(component, defaultBackgroundColor);
        }

        static void SetBackground(TComponent component, Color color)
        {
            foreach (var graphic in component.GraphicsBackground)
            {
                if (graphic != null)
                {
                    graphic.color = color;
                }
            }
        }

        // The insertion index for a drop at the pointer: the first row whose middle is below it, or -1
        // (append) when the pointer is below every row.
        public virtual int GetNearestIndex(PointerEventData eventData)
        {
            var corners = new Vector3[4];
            foreach (var component in components)
            {
                component.RectTransform.GetWorldCorners(corners);
                float middle = (corners[0].y + corners[1].y) / 2f;
                if (eventData.position.y > middle)
                {
                    return component.Index;
                }
            }
            return -1;
        }

        // True when the row of the item at index lies wholly inside the scroll view's viewport.
        public bool IsVisible(int index)
        {
            if (!IsValid(index))
            {
                return false;
            }
            var component = GetItemComponent(index);
            if (component == null)
            {
                return false;
            }
            var viewport = Viewport();
            GetRowSpan(viewport, component, out float bottom, out float top);
            var rect = viewport.rect;
            return bottom >= rect.yMin - 0.5f && top <= rect.yMax + 0.5f;
        }

        // Scrolls so that the row of the item at index is at the top of the viewport (as far as the
        // content allows).
        public void ScrollTo(int index)
        {
            if (!IsValid(index))
            {
                return;
            }
            StopScrollAnimation();
            ScrollRect.content.anchoredPosition = ScrollTarget(index);
        }

        // ScrollTo over a short time.
        public void ScrollToAnimated(int index)
        {
            if (!IsValid(index))
            {
                return;
            }
            StopScrollAnimation();
            if (!isActiveAndEnabled)
            {
                ScrollRect.content.anchoredPosition = ScrollTarget(index);
                return;
            }
            scrollAnimation = StartCoroutine(AnimateScroll(ScrollTarget(index)));
        }

        IEnumerator AnimateScroll(Vector2 target)
        {
            var content = ScrollRect.content;
            var start = content.anchoredPosition;
            float time = 0f;
            while (time < ScrollAnimationDuration)
            {
                time += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(time / ScrollAnimationDuration);
                t = t * t * (3f - 2f * t);
                content.anchoredPosition = Vector2.Lerp(start, target, t);
                yield return null;
            }
            content.anchoredPosition = target;
            scrollAnimation = null;
        }

        void StopScrollAnimation()
        {
            if (scrollAnimation != null)
            {
                StopCoroutine(scrollAnimation);
                scrollAnimation = null;
            }
        }

        Vector2 ScrollTarget(int index)
        {
            var content = ScrollRect.content;
            var position = content.anchoredPosition;
            var component = GetItemComponent(index);
            if (component == null)
            {
                return position;
            }
            var viewport = Viewport();
            GetRowSpan(viewport, component, out _, out float top);
            float y = position.y + (viewport.rect.yMax - top);
            float max = Mathf.Max(0f, content.rect.height - viewport.rect.height);
            return new Vector2(position.x, Mathf.Clamp(y, 0f, max));
        }

        RectTransform Viewport()
        {
            return ScrollRect.viewport != null ? ScrollRect.viewport : ScrollRect.transform as RectTransform;
        }

        // The vertical extent of a row in the viewport's local space.
        static void GetRowSpan(RectTransform viewport, TComponent component, out float bottom, out float top)
        {
            var corners = new Vector3[4];
            component.RectTransform.GetWorldCorners(corners);
            bottom = float.MaxValue;
            top = float.MinValue;
            foreach (var corner in corners)
            {
                float y = viewport.InverseTransformPoint(corner).y;
                bottom = Mathf.Min(bottom, y);
                top = Mathf.Max(top, y);
            }
        }
    }
}
