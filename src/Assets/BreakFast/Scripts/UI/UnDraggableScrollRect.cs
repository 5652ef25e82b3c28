/*
 * A ScrollRect whose three drag handlers do nothing, so dragging never moves the content.
 * Scrolling the base class handles elsewhere, such as the mouse wheel, is left as it is.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ドラッグ不可能なScrollRect。
/// DropDownのListViewのコンポーネントにアタッチすることで、リストのドラッグを不可能にできる。
/// ScrollRectの利用用途によって継承するクラスは厳密には異なる可能性に注意
/// </summary>
public class UnDraggableScrollRect : ScrollRect
{
    public override void OnBeginDrag(PointerEventData eventData)
    {

    }
    public override void OnDrag(PointerEventData eventData)
    {

    }
    public override void OnEndDrag(PointerEventData eventData)
    {

    }
}
