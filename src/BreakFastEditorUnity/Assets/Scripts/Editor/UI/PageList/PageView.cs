/*
 * Extends the generic custom list view for pages with title uniqueness checks, a background
 * context menu, and focus and selection-range helpers. Titles are read from each item's page
 * content in DataSource, and both uniqueness checks scan the whole list.
 */
using System.Collections.Generic;

using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;

using BreakFast;
using System.Collections.ObjectModel;
using System;
using System.Linq;

public class PageView : ListViewCustom<PageCompornent, PageItem>, IBfContextMenu
{
    public ListViewCustomEvent OnFocusItem = new ListViewCustomEvent();

    private IEnumerable<string> GetTitles()
    {
        return DataSource.Select((item) => item.PageRef.Content.title);
    }

    public bool IsTitleUnique(string title)
    {
        return GetTitles().Contains(title) == false;
    }

    /// <summary>
    /// Replaces the caller's page with a renamed copy only when its title collides; a unique title
    /// leaves the reference untouched.
    /// </summary>
    public void RenameTitleAvoidDuplication(ref Page page)
    {
        var titles = DataSource.Select((item) => item.PageRef.Content.title).ToList();
        if (titles.Contains(page.Content.title))
        {
            var fixedTitle = BreakFast.IO.File.GetNameAvoidDuplicate(titles, page.Content.title);
            page = page.Rename(fixedTitle);
        }
    }

    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
    {
        // The selected row, or row 0 when none is selected, gets UI focus and list selection if
        // its component exists; an empty list skips this.
        if (DataSource.Count > 0)
        {
            int index = SelectedIndex > -1 ? SelectedIndex : 0;
            var component = GetItemComponent(index);

            if (component != null)
            {
                EventSystem.current.SetSelectedGameObject(component.gameObject);
                this.Select(index);
            }
        }

        BfContextMenuBuilder builder = new BfContextMenuBuilder();
        MainController mc = GameObject.Find("MainController").GetComponent<MainController>();

        using (builder.ScopedPush("pageView", true))
        {
            builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddPage"), "",
                () =>
                {
                    mc.Button_AddPage();
                });

            builder.AddSeparator();

            // After Add Page, the menu repeats every item of MainController's Edit menu.
            mc.EditMenu.Items.ForEach((item) => builder.AddItem(item));
        }

        return new ReadOnlyCollection<BfContextMenu>(builder.Build());
    }

    /// <summary>
    /// Selects the row, scrolls it into view and then notifies OnFocusItem listeners with the
    /// index.
    /// </summary>
    public void Focus(int index)
    {
        this.Select(index, false);
        ScrollTo(index);
        OnFocusItem.Invoke(index);

        Debug.Log("Page is Focused!");
    }

    /// <summary>
    /// True only for indices 0 to Count-1: with 3 pages, -1 and 3 are both rejected.
    /// </summary>
    public bool IsSelectable(int index)
    {
        if (DataSource.Count < 1)
            return false;

        if (index < 0 || DataSource.Count - 1 < index)
        {
            return false;
        }

        return true;
    }
}
