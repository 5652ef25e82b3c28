/*
 * Wraps a Node target, which is a notebook, a page, or elements on a page. It either moves the
 * editor's UI focus to that target or builds a target from the current selection. Init must run
 * first: it finds MainController and CoroutineHost by object name, and every view, context and
 * document property reads through mainControllerRef. Focus picks its path from isTarget. Element
 * focus first switches the page if needed, then hands a coroutine to the host that waits for the
 * page's editor components to exist before selecting them. GetSelectedElements works the other way
 * round, turning selected components and groups into ElementIndex entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.EventSystems;

public class DocumentNode
{
    /// <summary>
    /// Shared by every instance and by the static methods; Init sets it.
    /// </summary>
    public static MainController mainControllerRef;
    /// <summary>
    /// DocumentNode is not a MonoBehaviour, so its coroutines are started on this host object.
    /// </summary>
    private static CoroutineHost coroutineHost;
    /// <summary>
    /// Raised after every Focus call, including one whose target is Null.
    /// </summary>
    public static Action OnFocus;

    public Node Target { get; private set; }
    /// <summary>
    /// These properties are read again on each access, so they follow whichever editor and document
    /// are current.
    /// </summary>
    private NotebookView notebookView => mainControllerRef.NotebookViewRef;
    private PageView pageView => mainControllerRef.PageViewRef;
    private EditorContext context => mainControllerRef.BreakFastEditorRef.CurrentEditorContext;
    private DocumentContext document => mainControllerRef.CurrentDocumentContext;

    public DocumentNode(Node node)
    {
        Target = node;
    }

    /// <summary>
    /// A Null target gives null; an element target uses the status string of its first element
    /// index.
    /// </summary>
    public string GetTitle()
    {
        switch (Target.isTarget)
        {
            case NodeTarget.Notebook:
                return Target.NotebookRef.Content.title;
            case NodeTarget.Page:
                return Target.PageRef.Content.title;
            case NodeTarget.Element:
                return Target.ElementIndices.First().ElementRef.GetStatusString();
            default:
                return null;
        }
    }

    public static void Init()
    {
        // Each lookup runs only while its field is null. GameObject.Find returns null when no
        // object has that name, and calling GetComponent on that null then throws.
        if (mainControllerRef == null)
        {
            mainControllerRef = GameObject.Find("MainController").GetComponent<MainController>();
        }
        if (coroutineHost == null)
        {
            coroutineHost = GameObject.Find("CoroutineHost").GetComponent<CoroutineHost>();
        }
    }

    // フォーカスする
    public void Focus(bool selectComponent = false)
    {
        // selectComponent matters only for element targets; notebook and page targets always
        // select their list item.
        switch (Target.isTarget)
        {
            case NodeTarget.Notebook:
                focusToNote(Target, true);
                break;
            case NodeTarget.Page:
                focusToPage(Target, true);
                break;
            case NodeTarget.Element:
                focusToElement(Target, selectComponent);
                break;
            case NodeTarget.Null:
            default:
                break;
        }

        OnFocus?.Invoke();
    }

    // ノートにフォーカスする
    private Notebook focusToNote(Node node, bool select = true)
    {
        // Notebooks are matched with Equals in document order, and the matching position i is what
        // notebookView.Focus receives.
        ReadOnlyCollection<Notebook> notebooks = document.CurrentDocument.Content.notebooks;
        int i = 0;
        foreach (Notebook notebook in notebooks)
        {
            if (notebook.Equals(node.NotebookRef))
            {
                notebookView.Focus(i);
                if (select)
                {
                    // With select set, the EventSystem selection moves to the list item whose
                    // notebook matches.
                    var comps = notebookView.Container.GetComponentsInChildren<NotebookCompornent>();
                    foreach (var comp in comps)
                    {
                        if (comp.Item.NotebookRef.Equals(notebook))
                        {
                            EventSystem.current.SetSelectedGameObject(comp.gameObject);
                        }
                    }
                }
                return notebook;
            }
            // foreachってindex取れなかったような(C#4.0)
            i++;
        }
        // With no match, the view is left unchanged and null is returned.
        return null;
    }

    // ページにフォーカスする
    private Page focusToPage(Node node, bool select = true)
    {
        // The selected notebook is searched when it matches the node or when the node has no
        // notebook, as element nodes may not. Otherwise the node's notebook is focused first,
        // without selecting its list item.
        Notebook note;
        // 現在開いているドキュメントから探す
        if (document.SelectedNotebook.Equals(node.NotebookRef) || node.NotebookRef == null)
        {
            note = document.SelectedNotebook;
        }
        else
        {
            note = focusToNote(node, false);
        }
        // Pages are searched the same way as notebooks in focusToNote, and the matching position
        // goes to pageView.Focus.
        ReadOnlyCollection<Page> pages = note.Content.pages;
        int i = 0;
        foreach (Page page in pages)
        {
            if (page.Equals(node.PageRef))
            {
                pageView.Focus(i);
                if (select)
                {
                    var comps = pageView.Container.GetComponentsInChildren<PageCompornent>();
                    foreach (var comp in comps)
                    {
                        if (comp.Item.PageRef.Equals(page))
                        {
                            EventSystem.current.SetSelectedGameObject(comp.gameObject);
                        }
                    }
                }
                return page;
            }
            // foreachってindex取れなかったような(C#4.0)
            i++;
        }
        return null;
    }

    // エレメントにフォーカスする
    private void focusToElement(Node node, bool selectComponent)
    {
        // The page is switched, without selecting its list item, only when no page is selected or
        // a different page is shown.
        if (pageView.SelectedItem == null)
        {
            focusToPage(node, false);
        }
        else if (!pageView.SelectedItem.PageRef.Equals(node.PageRef))
        {
            focusToPage(node, false);
        }

        // A coroutine is used because the components of a newly shown page may not exist yet.
        coroutineHost.StartCoroutine(focusToElementCoroutine(node, selectComponent));
    }

    // ElementにフォーカスするのにElementが生成されてないとだめ。
    // コルーチン待とうね
    private void initContextFocus()
    {
        // Clearing every component first means only the target elements end up selected.
        foreach (var elem in context.Components)
        {
            elem.Selected = false;
        }
    }

    private void scrollTo(ElementCompornent component)
    {
        var scrollView = mainControllerRef.BreakFastEditorRef.ScrollRectRef;
        var contentLength = Mathf.Abs(scrollView.content.sizeDelta.y);
        var viewLength = Mathf.Abs(scrollView.viewport.rect.height);
        var yPosition = Mathf.Abs(component.GetPositionInEditor().y);

        // No scrolling happens when the whole content fits in the viewport.
        if (contentLength <= viewLength)
        {
            return;
        }
        else
        {
            float normalizePosition = 0;
            // An element within half a viewport of the top sets the scrollbar to 1, and one within
            // half a viewport of the end sets it to 0.
            if (yPosition < viewLength / 2)
            {
                scrollView.verticalScrollbar.value = 1f;
                return;
            }
            else
            {
                if (contentLength - viewLength / 2 < yPosition)
                {
                    scrollView.verticalScrollbar.value = 0f;
                    return;
                }
                else
                {
                    // Between those, the position over the scrollable range sets the value. With
                    // content 2000, viewport 500 and y 800, 800 / 1500 ≈ 0.533, so the scrollbar
                    // gets about 0.467.
                    normalizePosition = yPosition / (contentLength - viewLength);
                    scrollView.verticalScrollbar.value = 1 - normalizePosition;
                    return;
                }
            }
        }
    }

    private IEnumerator focusToElementCoroutine(Node node, bool selectComponent)
    {
        bool _stored = false;
        // Checks once per frame until the editor holds as many components as the page has
        // elements, and keeps waiting for as long as the counts differ.
        while (!_stored)
        {
            if (node.PageRef.GetElements().Count == context.Components.Count)
            {
                _stored = true;
            }
            yield return null;
        }

        initContextFocus();

        ReadOnlyCollection<ElementIndex> indices = node.ElementIndices;
        // Selection starts only at a component that matches both the element and the position of
        // the first index.
        for (int i = 0; i < context.Components.Count; i++)
        {
            ElementCompornent comp = context.Components[i];
            if (indices[0].ElementRef.Equals(comp.ElementRef) && i == indices[0].Index)
            {
                // Only the first target element is scrolled into view.
                scrollTo(comp);
                for (int currentIndex = 0; currentIndex < indices.Count; currentIndex++)
                {
                    ElementIndex item = indices[currentIndex];
                    // The outer loop variable is reused here, so after this inner loop the outer
                    // scan resumes after the last index visited.
                    i = item.Index;
                    comp = context.Components[i];
                    if (item.ElementRef.Equals(comp.ElementRef))
                    {
                        if (item.IsBelongToGroup)
                        {
                            var compGroup = comp.GetComponentInParent<ElementGroupCompornent>();
                            if (compGroup != null)
                            {
                                compGroup.Selected = true;
                                if (selectComponent)
                                {
                                    EventSystem.current.SetSelectedGameObject(compGroup.gameObject);
                                }
                                // Skips the group's other indices. For a group of three reached at
                                // currentIndex 0, this adds 2, and the loop increment then moves
                                // on to 3.
                                currentIndex += compGroup.GetElementTransforms().ToList().Count - 1;
                            }
                        }
                        else
                        {
                            comp.Selected = true;
                            if (selectComponent)
                            {
                                EventSystem.current.SetSelectedGameObject(comp.gameObject);
                            }
                        }
                    }
                }
            }
        }
    }

    public static ReadOnlyCollection<ElementIndex> GetSelectedElements()
    {
        var currentSlider = mainControllerRef.BreakFastEditorRef.ContentRef;

        // 選択されているグループのSelectedをtrueにしておく
        var groups = currentSlider.GetComponentsInChildren<ElementGroupCompornent>();
        // A selected group first marks all of its member components as selected, so the scan below
        // collects them.
        foreach (var group in groups)
        {
            if (group.Selected)
            {
                var elements = group.GetElementTransforms().Select(transform => transform.GetComponent<ElementCompornent>());
                foreach (var elem in elements)
                {
                    elem.Selected = true;
                }
            }
        }

        var resultList = new List<ElementIndex>();
        var comps = mainControllerRef.BreakFastEditorRef.CurrentEditorContext.Components;
        for (int i = 0; i < comps.Count; i++)
        {
            var comp = comps[i];
            if (comp.Selected)
            {
                var groupComp = comp.GetComponentInParent<ElementGroupCompornent>();
                if (groupComp != null)
                {
                    if (groupComp.Selected)
                    {
                        // For a selected group, every member from i onward is added as belonging
                        // to the group while i advances. A group of three found at i = 4 adds 4, 5
                        // and 6 and leaves i at 7.
                        for (int j = i; i < j + groupComp.GetElementTransforms().ToList().Count; i++)
                        {
                            resultList.Add(new ElementIndex(comps[i].ElementRef, i, true));
                        }
                        // Stepping back by one offsets the outer loop's increment, so the scan
                        // continues at 7.
                        i--;
                    }
                    else
                    {
                        // A selected member of an unselected group is added on its own, marked as
                        // not belonging to a group.
                        resultList.Add(new ElementIndex(comp.ElementRef, i, false));
                    }
                }
                else
                {
                    // The two-argument constructor leaves IsBelongToGroup false.
                    resultList.Add(new ElementIndex(comp.ElementRef, i));
                }
            }
        }
        return new ReadOnlyCollection<ElementIndex>(resultList);
    }
    
    // ノードの目的地を表す。
    public enum NodeTarget
    {
        Notebook,
        Page,
        Element,
        Null,
    }

    /// <summary>
    /// Which fields are set decides isTarget; a default Node has none set and maps to Null.
    /// </summary>
    public struct Node
    {
        public Notebook NotebookRef;
        public Page PageRef;
        public ReadOnlyCollection<ElementIndex> ElementIndices;
        public bool IsGroup
        {
            get
            {
                // True only when the stored flag is set and there are at least two indices whose
                // Index values rise by exactly one each. Indices 3, 4, 5 pass; 3, 5 gives false.
                if (ElementIndices.Count < 2) return false;
                bool result = false;
                int comparation = ElementIndices[0].Index;
                for (int i = 1; i < ElementIndices.Count; i++)
                {
                    if (ElementIndices[i].Index - comparation == 1)
                    {
                        comparation = ElementIndices[i].Index;
                    }
                    else
                    {
                        return false;
                    }
                }
                result = true;
                return _isGroup ? result : false;
            }
            set
            {
                // The setter stores only the flag; the check for consecutive indices is applied
                // when the property is read.
                _isGroup = value;
            }
        }

        private bool _isGroup;
        
        public Node(Notebook notebook = null, Page page = null, ReadOnlyCollection<ElementIndex> elementIndices = null, bool isGroup = false)
        {
            NotebookRef = notebook;
            PageRef = page;
            ElementIndices = elementIndices;
            _isGroup = isGroup;
        }

        public override string ToString()
        {
            // Unity rich-text color tags mark each level of the path.
            if (PageRef != null && !ElementIndices.IsNullOrEmpty())
            {
                return string.Format("<color=red>Note: {0}</color> -> <color=green>Page: {1}</color> -> <color=blue>Elements.Count = {2}</color>", NotebookRef == null ? "None" : NotebookRef.Content.title, PageRef.Content.title, ElementIndices.Count);
            }
            else if (NotebookRef != null && PageRef != null && ElementIndices.IsNullOrEmpty())
            {
                return string.Format("<color=red>Note: {0}</color> -> <color=green>Page: {1}</color>", NotebookRef.Content.title, PageRef.Content.title);
            }
            else if (NotebookRef != null && PageRef == null && ElementIndices.IsNullOrEmpty())
            {
                return string.Format("<color=red>Note: {0}</color>", NotebookRef.Content.title);
            }
            else
            {
                return "Target is None.";
            }
        }

        public NodeTarget isTarget
        {
            get
            {
                // A page with elements is an element target whether or not a notebook is set. Any
                // other combination, such as a page alone or elements without a page, maps to
                // Null.
                if (NotebookRef != null && PageRef == null && ElementIndices.IsNullOrEmpty())
                {
                    return NodeTarget.Notebook;
                }
                else
                if (NotebookRef != null && PageRef != null && ElementIndices.IsNullOrEmpty())
                {
                    return NodeTarget.Page;
                }
                else
                if (NotebookRef != null && PageRef != null && !ElementIndices.IsNullOrEmpty())
                {
                    return NodeTarget.Element;
                }
                else
                if (NotebookRef == null && PageRef != null && !ElementIndices.IsNullOrEmpty())
                {
                    return NodeTarget.Element;
                }
                else
                {
                    return NodeTarget.Null;
                }
            }
        }
    }
}
