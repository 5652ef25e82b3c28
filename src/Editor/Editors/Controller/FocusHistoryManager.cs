/*
 * For each notebook, remembers the page last selected with it. For each page, remembers the
 * element indexes last selected on it. Later it restores that selection. The type argument T only
 * picks the branch: Notebook or Page, and any other type does nothing. Both dictionaries are
 * created in Start, so Commit and PullAndSelect need Start to have run first. IsEmpty alone copes
 * with the null dictionaries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// store features recently focused book or page and use it
/// </summary>
public class FocusHistoryManager : MonoBehaviour
{
    public Dictionary<Notebook, Page> notebookHistory { get; private set; }
    public Dictionary<Page, ReadOnlyCollection<ElementIndex>> pageHistory { get; private set; }


    public MainController mainControllerRef;

    NotebookView notebookViewRef => mainControllerRef.NotebookViewRef;
    PageView pageViewRef => mainControllerRef.PageViewRef;

    /// <summary>
    /// True before Start, or while both histories have no entries.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            if (notebookHistory == null || pageHistory == null)
            {
                return true;
            }

            return notebookHistory.Keys.Count < 1 &&
                   pageHistory.Keys.Count < 1;
        }
    }

    void Start()
    {
        notebookHistory = new Dictionary<Notebook, Page>();
        pageHistory = new Dictionary<Page, ReadOnlyCollection<ElementIndex>>();
    }

    void Update()
    {
    }

    public void Commit<T>(int index) where T : class
    {
        if (index < 0)
        {
            return;
        }

        if (typeof(T) == typeof(Notebook))
        {
            // An index past the end of the notebook list is ignored.
            if (notebookViewRef.DataSource.Count <= index)
            {
                return;
            }

            var book = notebookViewRef.DataSource[index];
            // The notebook at index is paired with whatever page is selected in the page view
            // right now.
            var page = pageViewRef.SelectedItem;

            if (book == null || page == null)
            {
                return;
            }

            push(book.NotebookRef, page.PageRef);
        }

        else if (typeof(T) == typeof(Page))
        {
            if (pageViewRef.DataSource.Count <= index || pageViewRef.DataSource.Count < 1)
            {
                return;
            }

            var page = pageViewRef.DataSource[index];
            // An empty element selection is not recorded, so the page keeps its previous entry.
            var targetIndexes = DocumentNode.GetSelectedElements();

            if (page == null || targetIndexes.Count < 1)
            {
                return;
            }

            push(page.PageRef, targetIndexes);
        }
    }

    public void PullAndSelect<T>(int index) where T : class
    {
        if (index < 0)
        {
            return;
        }

        if (typeof(T) == typeof(Notebook))
        {
            var book = notebookViewRef.DataSource[index];
            if (book == null)
            {
                return;
            }

            Page page = null;
            if (notebookHistory.ContainsKey(book.NotebookRef))
            {
                page = notebookHistory[book.NotebookRef];
            }

            if (page == null)
            {
                return;
            }

            // Linear search by Equals. If nothing matches, foundIndex ends equal to Count. For
            // example, 3 pages with no match give 3, and the method returns.
            var foundIndex = 0;
            foreach (var p in pageViewRef.DataSource)
            {
                if (p.PageRef.Equals(page))
                {
                    break;
                }

                foundIndex++;
            }

            if (foundIndex >= pageViewRef.DataSource.Count)
            {
                return;
            }

            pageViewRef.Select(foundIndex);
            pageViewRef.ScrollTo(foundIndex);
        }
        else if (typeof(T) == typeof(Page))
        {
            var page = pageViewRef.DataSource[index];
            if (page == null)
            {
                return;
            }

            ReadOnlyCollection<ElementIndex> indexes = null;
            if (pageHistory.ContainsKey(page.PageRef))
            {
                indexes = pageHistory[page.PageRef];
            }

            if (indexes == null)
            {
                return;
            }


            // The stored indexes for this page are wrapped in a DocumentNode, which is then
            // focused.
            var commander = new DocumentNode(new DocumentNode.Node(null, page.PageRef, indexes, false));
            commander.Focus(false);
        }
    }

    /// <summary>
    /// Adds or replaces, so each key keeps only its latest value.
    /// </summary>
    void push(Notebook key, Page value)
    {
        if (notebookHistory.ContainsKey(key))
        {
            notebookHistory[key] = value;
            return;
        }

        notebookHistory.Add(key, value);
    }

    void push(Page key, ReadOnlyCollection<ElementIndex> value)
    {
        if (pageHistory.ContainsKey(key))
        {
            pageHistory[key] = value;
            return;
        }

        pageHistory.Add(key, value);
    }
}
