/*
 * Base for image inspector panels: holds the current elements, exposes the first one when it is an
 * image, and lets subclasses report edits through the CommitElements event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;

public abstract class ImageInspectorBase : MonoBehaviour {
    protected IEnumerable<Element> elements;
    public    abstract void UpdateUI();
    public    abstract void SetViewport(RectTransform viewport);

    public virtual void SetCurrentElements(IEnumerable<Element> elements) { this.elements = elements; }

    public virtual void SetActive(bool active) { gameObject.SetActive(active); }

    protected ElementImage firstElement {
        get {
            // Null when the sequence is empty or its first item is not an ElementImage.
            if (elements.FirstOrDefault() is ElementImage elmImg) { return elmImg; }

            return null;
        }
    }

    public event Action<IEnumerable<ModifyElement>> CommitElements;

    protected virtual void invokeCommitElements(IEnumerable<ModifyElement> elements) {
        CommitElements?.Invoke(elements);
    }
}
