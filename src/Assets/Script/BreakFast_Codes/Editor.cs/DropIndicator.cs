/*
 * Positions a horizontal marker inside the editor content to show where a dragged element will
 * land. UpdateAnchoredPosition hides the marker for null drop info and otherwise shows it. It
 * looks up the target component by index through GetElementComponentFunc. It then places the
 * marker at that component's top or bottom edge, 100 units narrower than the content, or at the
 * separator below it, at full width.
 */
using System;
using UnityEngine;

public class DropIndicator : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before UpdateAnchoredPosition receives non-null drop info.
    /// </summary>
    public Func<int, ElementCompornent> GetElementComponentFunc;
    public RectTransform EditorContentRef;
    private RectTransform rectTransform;

    void Awake()
    {
        rectTransform = this.transform as RectTransform;
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Raised to the last sibling every frame so that components added later do not draw over
        // the marker.
        this.transform.SetAsLastSibling();
    }

    public void SetActive(bool active)
    {
        this.gameObject.SetActive(active);
    }

    public void UpdateAnchoredPosition(BreakFastEditor.DropInfo dropInfo)
    {
        if (dropInfo == null)
        {
            Debug.Log("DropInfomation is null.");
            SetActive(false);
            return;
        }
        SetActive(true);

        if (dropInfo is BreakFastEditor.DropAndConnect)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, EditorContentRef.rect.width - 100f);
            var dropAndConnect = dropInfo as BreakFastEditor.DropAndConnect;
            var targetComponent = GetElementComponentFunc.Invoke(dropAndConnect.ToIndex);
            // Bounds are in EditorContentRef space; with center y 200 and extents y 50, Top gives
            // y 240 and Bottom gives y 160, each 10 inside the edge.
            var bounds = Algorithm.CalculateRelativeRectTransformBoundsWithoutChild(EditorContentRef, targetComponent.rectTransform);
            float offsetPadding = 10f;
            // Any other location keeps the marker's previous y.
            switch (dropAndConnect.ToLocation)
            {
                case BreakFastEditor.DropAndConnect.Location.Top:
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, bounds.center.y + bounds.extents.y - offsetPadding);
                        break;
                    }
                case BreakFastEditor.DropAndConnect.Location.Bottom:
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, bounds.center.y - bounds.extents.y + offsetPadding);
                        break;
                    }
            }
        }
        else if (dropInfo is BreakFastEditor.DropToSeparator)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, EditorContentRef.rect.width);
            var dropToSeparator = dropInfo as BreakFastEditor.DropToSeparator;
            var targetComponent = GetElementComponentFunc.Invoke(dropToSeparator.ToIndex);
            // Half the height below the component's anchored y; with y -300 and height 80 the
            // marker sits at -340.
            var y = targetComponent.rectTransform.anchoredPosition.y -
                targetComponent.rectTransform.rect.height * 0.5f;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
        }
    }
}
