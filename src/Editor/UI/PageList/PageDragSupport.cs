/*
 * Drags page rows and handles the drop result. When the list did not accept the drop, the UI
 * elements under the pointer are checked, and the first notebook row hit receives the page unless
 * it is the notebook already selected. In every case the page list is re-pulled from the selected
 * notebook when the two differ.
 */
using System.Linq;

using UIWidgets;

using UnityEngine;

[RequireComponent(typeof(PageCompornent))]
public class PageDragSupport : ListViewCustomDragSupport<PageView, PageCompornent, PageItem>
{
    protected override PageItem GetData(PageCompornent component)
    {
        return component.Item;
    }

    protected override void SetDragInfoData(PageItem data)
    {
        this.DragInfo.SetData(data);
    }

    public override void Dropped(bool success)
    {
        base.Dropped(success);

        var dc = this.DragInfo.Item.DocumentContextRef;

        if (!success)
        {
            foreach (UnityEngine.EventSystems.RaycastResult result in Algorithm.GetRaycastResults())
            {
                var notebookComponent = result.gameObject.GetComponent<NotebookCompornent>();

                if (notebookComponent != null)
                {
                    var destination = notebookComponent.Item.NotebookRef;
                    var source = dc.SelectedNotebook;

                    if (destination == source)
                        break;

                    var page = DragInfo.Item.PageRef;
                    page.Clone();

                    dc.MovePageToNotebook(page, destination);
                    break;
                }
            }
        }

        {
            var pages = dc.SelectedNotebook.Content.pages;
            var listedPages = dc.PageItemsObservable.Select((item) => item.PageRef);

            // SequenceEqual compares in order, so a reorder alone triggers the re-pull.
            if (!pages.SequenceEqual(listedPages))
            {
                dc.PullPageItemsObservable();
            }
        }
    }
}
