// Stand-in for EasyLayout.EasyLayout (shipped with UIWidgets): a LayoutGroup that places its children
// from the top left in rows, wrapping when a row is full; Compact packs each row, Grid aligns columns.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EasyLayout
{
    public enum LayoutTypes
    {
        Compact = 0,
        Grid = 1
    }

    // A child's size along an axis: its current size, its preferred size, or the container's.
    public enum ChildrenSize
    {
        DoNothing = 0,
        SetPreferred = 1,
        /// <summary>
        /// This stub defines no value 2, while EasyLayout's own enum has SetMaxFromPreferred there;
        /// ChildSize treats any undefined value, 2 included, like DoNothing and keeps the child's
        /// current size.
        /// </summary>
        FitContainer = 3
    }

    public class EasyLayout : LayoutGroup
    {
        [SerializeField] LayoutTypes layoutType = LayoutTypes.Compact;

        [SerializeField] Vector2 spacing = new Vector2(5f, 5f);

        public ChildrenSize ChildrenWidth = ChildrenSize.DoNothing;

        public ChildrenSize ChildrenHeight = ChildrenSize.DoNothing;

        Vector2 blockSize;

        public LayoutTypes LayoutType
        {
            get => layoutType;
            set => SetProperty(ref layoutType, value);
        }

        public Vector2 Spacing
        {
            get => spacing;
            set => SetProperty(ref spacing, value);
        }

        // Places the children now.
        public void UpdateLayout()
        {
            base.CalculateLayoutInputHorizontal();
            Arrange();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            Arrange(false);
            SetLayoutInputForAxis(blockSize.x, blockSize.x, 0f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            SetLayoutInputForAxis(blockSize.y, blockSize.y, 0f, 1);
        }

        public override void SetLayoutHorizontal() => Arrange();

        public override void SetLayoutVertical() => Arrange();

        void Arrange(bool place = true)
        {
            var children = rectChildren;
            var area = rectTransform.rect;
            float availableWidth = area.width - padding.horizontal;
            float availableHeight = area.height - padding.vertical;

            var sizes = new List<Vector2>();
            foreach (var child in children)
            {
                sizes.Add(new Vector2(
                    ChildSize(child, 0, ChildrenWidth, availableWidth),
                    ChildSize(child, 1, ChildrenHeight, availableHeight)));
            }

            // Rows: as many children as fit the width (always at least one); Grid keeps the first row's count.
            var rows = new List<List<int>>();
            var row = new List<int>();
            float rowWidth = 0f;
            int columns = 0;
            for (int i = 0; i < children.Count; i++)
            {
                bool full = LayoutType == LayoutTypes.Grid && columns > 0
                    ? row.Count == columns
                    : row.Count > 0 && rowWidth + spacing.x + sizes[i].x > availableWidth;
                if (full)
                {
                    if (columns == 0)
                    {
                        columns = row.Count;
                    }
                    rows.Add(row);
                    row = new List<int>();
                    rowWidth = 0f;
                }
                rowWidth += (row.Count > 0 ? spacing.x : 0f) + sizes[i].x;
                row.Add(i);
            }
            if (row.Count > 0)
            {
                rows.Add(row);
            }

            var columnWidths = new List<float>();
            if (LayoutType == LayoutTypes.Grid)
            {
                foreach (var r in rows)
                {
                    for (int c = 0; c < r.Count; c++)
                    {
                        if (columnWidths.Count <= c)
                        {
                            columnWidths.Add(0f);
                        }
                        columnWidths[c] = Mathf.Max(columnWidths[c], sizes[r[c]].x);
                    }
                }
            }

            float y = padding.top;
            float maxWidth = 0f;
            foreach (var r in rows)
            {
                float x = padding.left;
                float rowHeight = 0f;
                for (int c = 0; c < r.Count; c++)
                {
                    int i = r[c];
                    if (place)
                    {
                        SetChildAlongAxis(children[i], 0, x, sizes[i].x);
                        SetChildAlongAxis(children[i], 1, y, sizes[i].y);
                    }
                    x += (LayoutType == LayoutTypes.Grid ? columnWidths[c] : sizes[i].x) + spacing.x;
                    rowHeight = Mathf.Max(rowHeight, sizes[i].y);
                }
                maxWidth = Mathf.Max(maxWidth, x - spacing.x - padding.left);
                y += rowHeight + spacing.y;
            }
            float height = rows.Count > 0 ? y - spacing.y - padding.top : 0f;
            blockSize = new Vector2(maxWidth + padding.horizontal, height + padding.vertical);
        }

        static float ChildSize(RectTransform child, int axis, ChildrenSize mode, float available)
        {
            switch (mode)
            {
                case ChildrenSize.SetPreferred:
                    return LayoutUtility.GetPreferredSize(child, axis);
                case ChildrenSize.FitContainer:
                    return available;
                default:
                    return child.rect.size[axis];
            }
        }
    }
}
