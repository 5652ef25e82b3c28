/*
 * OptimizeLayout works in two passes over the items of an opened menu. The first finds the largest
 * preferred width among all name layouts and among all shortcut layouts. The second writes those
 * two widths back to every item, keeping each layout's own preferred height. An item without a
 * name or shortcut layout is left out of both passes.
 */
using UnityEngine;

///////////////////////////////////////////////////////// < MenuLayoutControl > /////////////////////////////////////////////////////////
/// <summary>
/// Lays out the items of an opened menu: the labels and the shortcuts each take one width,
/// the widest of the menu, so that the columns line up.
/// </summary>
public class MenuLayoutControl : MonoBehaviour
{
    public void OptimizeLayout()
    {
        // Only active items are measured and resized, because GetComponentsInChildren skips
        // inactive objects by default. Items in nested children are included.
        ItemElementControl[] _Items = GetComponentsInChildren<ItemElementControl>();

        float _ItemNameWidth = 0.00f;
        float _ShortCutWidth = 0.00f;
        foreach (ItemElementControl _Item in _Items)
        {
            ItemLayoutControl _ItemName = _Item.GetItemNameLayout();
            ItemLayoutControl _ShortCut = _Item.GetShortCutLayout();
            if (_ItemName != null)
            {
                // Rounding up keeps fractional widths from clipping text: widths of 80.2 and 95.6
                // give a column 96 wide.
                _ItemNameWidth = Mathf.Max(_ItemNameWidth, Mathf.Ceil(_ItemName.GetPreferredSize().x));
            }
            if (_ShortCut != null)
            {
                _ShortCutWidth = Mathf.Max(_ShortCutWidth, Mathf.Ceil(_ShortCut.GetPreferredSize().x));
            }
        }

        // The widths start from zero on each call, so the columns also shrink when the labels get
        // shorter.
        foreach (ItemElementControl _Item in _Items)
        {
            ItemLayoutControl _ItemName = _Item.GetItemNameLayout();
            ItemLayoutControl _ShortCut = _Item.GetShortCutLayout();
            if (_ItemName != null)
            {
                _ItemName.SetPreferredSize(new Vector2(_ItemNameWidth, _ItemName.GetPreferredSize().y));
            }
            if (_ShortCut != null)
            {
                _ShortCut.SetPreferredSize(new Vector2(_ShortCutWidth, _ShortCut.GetPreferredSize().y));
            }
        }
    }
}
/////////////////////////////////////////////////////////////////////////////////////////////
