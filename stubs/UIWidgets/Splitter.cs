// Stand-in for UIWidgets.Splitter: a bar between two siblings; dragging it grows one and shrinks the
// other (their LayoutElement preferred size, if any, and their size).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public enum SplitterType
    {
        // The siblings are side by side: widths change.
        Horizontal = 0,

        // The siblings are stacked: heights change.
        Vertical = 1
    }

    public class Splitter : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public SplitterType Type = SplitterType.Horizontal;

        RectTransform leftTarget;
        RectTransform rightTarget;

        public void OnBeginDrag(PointerEventData eventData)
        {
            int index = transform.GetSiblingIndex();
            var parent = transform.parent;
            leftTarget = index > 0 ? parent.GetChild(index - 1) as RectTransform : null;
            rightTarget = index + 1 < parent.childCount ? parent.GetChild(index + 1) as RectTransform : null;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (leftTarget == null || rightTarget == null)
            {
                return;
            }
            var canvas = GetComponentInParent<Canvas>();
            float scale = canvas != null ? canvas.scaleFactor : 1f;
            int axis = Type == SplitterType.Horizontal ? 0 : 1;
            // Moving right (or down) grows the first sibling.
            float amount = (axis == 0 ? eventData.delta.x : -eventData.delta.y) / scale;
            float leftSize = leftTarget.rect.size[axis];
            float rightSize = rightTarget.rect.size[axis];
            amount = Mathf.Clamp(amount, -leftSize, rightSize);
            Resize(leftTarget, axis, leftSize + amount);
            Resize(rightTarget, axis, rightSize - amount);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            leftTarget = null;
            rightTarget = null;
        }

        static void Resize(RectTransform target, int axis, float size)
        {
            var element = target.GetComponent<LayoutElement>();
            if (element != null)
            {
                if (axis == 0)
                {
                    element.preferredWidth = size;
                }
                else
                {
                    element.preferredHeight = size;
                }
            }
            target.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }
}
