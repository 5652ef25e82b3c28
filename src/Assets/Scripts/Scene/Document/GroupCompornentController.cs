/*
 * Arranges a flat, ordered list of document elements into group containers. Each run of two or
 * more consecutive non-separator elements is reparented under one pooled group object, while
 * separators and lone elements stay directly under the content transform. UpdateGroup rebuilds
 * this arrangement on every call, reusing an element's previous group when it is still free, and
 * records the top-level items in order. Groups left with no elements are destroyed, with a short
 * fade when nothing was reparented. Clear moves the elements back under the content and destroys
 * all groups.
 */
using BreakFast;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GroupCompornentController
{
    /// <summary>
    /// Group objects are stored as ElementCompornent and cast to ElementGroupCompornent where group
    /// features are needed.
    /// </summary>
    Pool<ElementCompornent> _elementGroups = new Pool<ElementCompornent>();
    /// <summary>
    /// Top-level items in display order (separators, lone elements and groups), rebuilt by each
    /// UpdateGroup call.
    /// </summary>
    List<ElementCompornent> _componentsForLayout=new List<ElementCompornent>();


    public System.Collections.ObjectModel.ReadOnlyCollection<ElementCompornent> ComponentsForLayout()
    {
        return _componentsForLayout.AsReadOnly();
    }



    /// <summary>
    /// Elements are moved back under contentRef before each group object is destroyed, so they
    /// survive the destruction.
    /// </summary>
    public void Clear(RectTransform contentRef)
    {
        foreach (var groupElement in _elementGroups.GetValueEnumrator())
        {
            var groupComponent = groupElement.GetComponent<ElementGroupCompornent>();
            foreach (var tform in groupComponent.GetElementTransforms())
            {
                tform.SetParent(contentRef);
            }
            GameObject.Destroy(groupComponent.gameObject);
        }
        _elementGroups.Clear();
        _componentsForLayout.Clear();
    }

   /// <summary>
   /// Removes the group from both the pool and the layout list but does not destroy it; its object
   /// is left to the caller.
   /// </summary>
   public void PurgeGroupTransform(ElementCompornent groupComponent)
   {
       _elementGroups.Purge(groupComponent);
       _componentsForLayout.Remove(groupComponent);
   }

   /// <summary>
   /// Adds the group to the pool as free, so a later UpdateGroup can reuse it through an element's
   /// CurrentGroup.
   /// </summary>
   public void MergeGroupTransform(ElementCompornent groupComponent)
   {
       _elementGroups.Merge(groupComponent);
   }

    /// <summary>
    /// Expects elementComponents to end with a separator: the element after a non-separator is read
    /// without a bounds check, and the inner loop stops only at a separator. For [A, B, S1, C, S2],
    /// A and B go into one group G at sibling indexes 1 and 2, and C stays under contentRef, giving
    /// a layout list of [G, S1, C, S2].
    /// </summary>
    public void UpdateGroup(
        List<ElementCompornent> elementComponents,
        RectTransform contentRef,
        Func<ElementGroupCompornent> CreateGroupComponent
    ) {
        _componentsForLayout.Clear();
        // Frees every group, so only the groups claimed by Take in this pass count as used.
        _elementGroups.CollectAll();
        // Set when any element changes parent. It makes emptied groups be destroyed at once and
        // forces a layout rebuild at the end.
        bool markRebuild = false;
        for (int i = 0; i < elementComponents.Count; i++)
        {
            var elementComponent = elementComponents[i];
            if(elementComponent.IsSeparator)
            {
                _componentsForLayout.Add(elementComponent);
                continue;
            }
            var nextComponent = elementComponents[i + 1];
            // A lone element between separators is moved back under contentRef and becomes its own
            // CurrentGroup.
            if (nextComponent.IsSeparator)
            {
                if(!ReferenceEquals(elementComponent.transform.parent, contentRef))
                {
                    elementComponent.transform.SetParent(contentRef);
                    elementComponent.CurrentGroup = elementComponent;
                    elementComponent.gameObject.SetActive(true);
                    markRebuild = true;
                }
                _componentsForLayout.Add(elementComponent);
                continue;
            }
            bool createNewGroup = false;
            // Reuses the element's previous group when it is still free; otherwise a new group is
            // created and the flag records that.
            var newGroup = _elementGroups.Take(
                elementComponent.CurrentGroup,
                () => {
                    createNewGroup = true;
                    return CreateGroupComponent();
                });
            // A newly created group is made fully opaque when the following element's previous
            // group is an ElementGroupCompornent.
            if(createNewGroup && nextComponent.CurrentGroup is ElementGroupCompornent)
            {
                (newGroup as ElementGroupCompornent).CanvasGroupRef.alpha = 1;
            }

            elementComponent.CurrentGroup = newGroup;
            // Starts at 1, so the run's elements take the group's child slots after index 0.
            int subIndex = 1;
            // Walks forward from the run's first element, placing each element in the group until
            // a separator is reached.
            while (true)
            {
                var currentElementComponent = elementComponents[i];
                if (currentElementComponent.IsSeparator)
                {
                    break;
                }
                // Only elements coming from another parent get their connect icon, arrow images
                // and snap state reset, and are registered for a layout rebuild.
                if (!ReferenceEquals(currentElementComponent.transform.parent, newGroup.rectTransform.transform))
                {
                    currentElementComponent.transform.SetParent(newGroup.rectTransform);

                    currentElementComponent.ClearConnectIcon();
                    currentElementComponent.DisConnectButtonRef.ResetImages();
                    currentElementComponent.DisConnectButtonRef.LowerArrowImageRef.color = currentElementComponent.ConnectArrowColor;
                    currentElementComponent.IsSnapped = false;
                    CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(currentElementComponent);
                    currentElementComponent.gameObject.SetActive(true);

                    markRebuild = true;
                }
                currentElementComponent.transform.SetSiblingIndex(subIndex);
                currentElementComponent.CurrentGroup = newGroup;
                i++;
                subIndex++;
            }
            {
                // Steps back onto the run's last element, so the outer loop's increment lands on
                // the separator that ended the run.
                i--;
                var groupComponent = newGroup as ElementGroupCompornent;
                groupComponent.UpdateShrink();
                groupComponent.InvokeLayout();
                _componentsForLayout.Add(newGroup);
            }
        }
        // A group with a child count of 1 holds no elements after this pass and is removed from
        // the pool. It is destroyed at once when the list is empty or something was reparented;
        // otherwise it fades out over 0.25 s and is destroyed when the tween completes or is
        // killed.
        _elementGroups.RemoveAll(
                c => c.transform.childCount == 1,
                component =>
                {
                    component.transform.SetAsFirstSibling();
                    Action destroyGroup = () => UnityEngine.Object.Destroy(component.gameObject);
                    if (elementComponents.Count < 1 || markRebuild)
                    {
                        destroyGroup();
                        return;
                    }
                    var sequence = (component as ElementGroupCompornent).CanvasGroupRef.DOFade(0, 0.25f);
                    sequence.onComplete += () => destroyGroup();
                    sequence.onKill += () => destroyGroup();
                }
            );
        // After any reparenting, every pooled group clears its connect icon and rebuilds its
        // layout immediately.
        if (markRebuild)
        {
            _elementGroups.ForEach(c =>
            {
                var groupComponent = c as ElementGroupCompornent;
                groupComponent.ClearConnectIcon();
                LayoutRebuilder.ForceRebuildLayoutImmediate(groupComponent.rectTransform);
            });
        }
    }

 
    /// <summary>
    /// Applies the theme to each pooled group, taken or free.
    /// </summary>
    public void UpdateTheme(ThemeType themeType)
    {
        var goReferences = this._elementGroups;
        var componentReferences = goReferences.GetValueEnumrator();
        foreach (var reference in componentReferences)
        {
            reference.GetComponent<ElementGroupCompornent>().SetTheme(themeType);
        }
    }

    public void ForEachGroupTransform(Action<RectTransform> action)
    {
        var goReferences = this._elementGroups;
        var componentReferences = goReferences.GetValueEnumrator();
        foreach (var reference in componentReferences)
        {
            action(reference.rectTransform);
        }
    }

    /// <summary>
    /// Each pooled value is cast with as, so a value that is not an ElementGroupCompornent comes
    /// out as null.
    /// </summary>
    public IEnumerable<ElementGroupCompornent> GetGroupCompornents()
    {
        return _elementGroups.GetValueEnumrator().Select(c => c as ElementGroupCompornent);
    }
}
