/*
 * Base for the widget-type panels. It keeps the selection given to SetCurrentElements, and
 * subclasses raise CommitElements through invokeCommitElements to hand edits to subscribers. Each
 * subclass supplies its own UpdateUI and SetViewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// ウィジェットの設定を受け取るのParent Inspector。
// 共通部品は内包する。
// 個別要素はその限りではない。
public abstract class WidgetInspectorBase : MonoBehaviour
{
    protected IEnumerable<Element> elements { private set; get; }
    public abstract void UpdateUI();
    public abstract void SetViewport(RectTransform viewport);

    public event System.Action<IEnumerable<ModifyElement>> CommitElements;

    protected ElementWidget firstElement
    {
        get
        {
            // Null when the selection is empty or its first item is not an ElementWidget; elements
            // must already be set, since FirstOrDefault throws on null.
            if (this.elements.FirstOrDefault() is ElementWidget element) return element;
            return null;
        }
    }
    
    public virtual void SetCurrentElements(IEnumerable<Element> elements)
    {
        this.elements = elements;
    }

    public virtual void SetActive(bool active)
    {
        this.gameObject.SetActive(active);
    }

    protected virtual void invokeCommitElements(IEnumerable<ModifyElement> elements)
    {
        this.CommitElements?.Invoke(elements);
    }
}
