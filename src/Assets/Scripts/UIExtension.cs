/*
 * Adds a list-view extension that scrolls, with animation, to the selected item only when that
 * item is not already visible.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public static class UIExtension
{
    /// <summary>
    /// 指定したインデックスのアイテムが表示範囲内に存在するか調べる。
    /// 存在しない場合、アニメーションスクロールを実行。
    /// </summary>
    public static void ScrollToAnimatedForVisibleSelectionIfNeeded<TComponent, TItem>(this ListViewCustom<TComponent, TItem> listview)
    where TComponent : ListViewItem
    {

        if (listview.IsVisible(listview.SelectedIndex))
            return;

        listview.ScrollToAnimated(listview.SelectedIndex);
    }
}
