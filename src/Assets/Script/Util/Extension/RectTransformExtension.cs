/*
 * Extension methods that stretch a RectTransform across its parent by setting its anchors to the
 * parent's edges and its offsets as inset margins.
 */
using UnityEngine;

public static class RectTransformExtension
{
    /// <summary>
    /// 親いっぱいに広げ、offset (left, right, top, bottom) だけ内側に寄せる
    /// </summary>
    public static void SetStretchedOffset(this RectTransform rectTransform, RectOffset offset)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        // offsetMax is measured from the top-right corner, so right and top are negated. For
        // example, left 10 and right 20 give offsetMin.x 10 and offsetMax.x -20.
        rectTransform.offsetMin = new Vector2(offset.left, offset.bottom);
        rectTransform.offsetMax = new Vector2(-offset.right, -offset.top);
    }

    /// <summary>
    /// 横方向だけ親いっぱいに広げる (縦はそのまま)
    /// </summary>
    public static void SetStretchedOffsetHorizontal(this RectTransform rectTransform)
    {
        // The vertical anchors and offsets are kept as they are; only the horizontal insets are
        // zeroed.
        rectTransform.anchorMin = new Vector2(0f, rectTransform.anchorMin.y);
        rectTransform.anchorMax = new Vector2(1f, rectTransform.anchorMax.y);
        rectTransform.offsetMin = new Vector2(0f, rectTransform.offsetMin.y);
        rectTransform.offsetMax = new Vector2(0f, rectTransform.offsetMax.y);
    }
}
