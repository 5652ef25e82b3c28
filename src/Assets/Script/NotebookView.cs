/*
 * List view of notebooks that also answers title-uniqueness questions over its DataSource and
 * supplies its own right-click menu. BuildContextMenu first selects the current or first item,
 * then combines an add-note entry with MainController's edit menu items. Focus and IsSelectable
 * provide index-based selection with bounds checking.
 */
using BreakFast;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using IO = BreakFast.IO;

/// <summary>
/// Custom listview.
/// </summary>
public class NotebookView :
    ListViewCustom<NotebookCompornent, NotebookItem>,
    IBfContextMenu
{
    IEnumerable<string> GetTitles()
    {
        return DataSource.Select(item => item.NotebookRef.Content.title);
    }

    public bool IsTitleUnique(string title)
    {
        return !GetTitles().Contains(title);
    }

    /// <summary>
    /// Replaces the caller's notebook with a renamed one only when its title is already in the
    /// list; otherwise the reference is left as is.
    /// </summary>
    public void RenameTitleAvoidDuplication(ref Notebook notebook)
    {
        List<string> titles = DataSource.Select(item => item.NotebookRef.Content.title).ToList();

        if (titles.Contains(notebook.Content.title))
        {
            notebook = notebook.Rename(IO.File.GetNameAvoidDuplicate(titles, notebook.Content.title));
        }
    }

    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
    {
        if (DataSource.Count > 0)
        {
            // With nothing selected, the first item is selected so the menu's actions have a
            // selected notebook.
            var index = SelectedIndex > -1 ? SelectedIndex : 0;
            var component = GetItemComponent(index);
            if (component != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(component.gameObject);
                Select(index);
            }
        }

        // The controller is looked up by GameObject name on every call.
        var mc = GameObject.Find("MainController").GetComponent<MainController>();
        var builder = new BfContextMenuBuilder();

        using (builder.ScopedPush("NotebookView",true))
        {
            builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddNote"), "", () =>
            {

                // エディター作成
                mc.Button_Plus();

            }, true, null);

            builder.AddSeparator();
            mc.EditMenu.Items.ForEach((item => builder.AddItem(item)));
        }

        return new ReadOnlyCollection<BfContextMenu>(builder.Build());
    }

    public ListViewCustomEvent OnFocusItem = new ListViewCustomEvent();
    /// <summary>
    /// Selects the item, scrolls it into view, then raises OnFocusItem with the index.
    /// </summary>
    public void Focus(int index)
    {
        base.Select(index, false);
        ScrollTo(index);
        OnFocusItem.Invoke(index);
    }

    public bool IsSelectable(int index)
    {
        if (DataSource.Count < 1)
        {
            return false;
        }

        // For example, with 3 items the indices 0 to 2 pass, while index 3 fails because 2 < 3.
        if (index<0 || DataSource.Count-1 < index)
        {
            return false;
        }

        return true;
    }
}
