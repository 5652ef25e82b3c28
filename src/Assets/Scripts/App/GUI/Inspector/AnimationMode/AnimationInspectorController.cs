/*
 * Shows and edits the animation mode and scroll mode stored in the common content of the selected
 * elements. SetCurrentElements caches the selection and sets two toggle groups from the first
 * element. Choosing a toggle builds old/new element pairs through Apply, hands them to the
 * callback given to SetDeliverEvent, and caches the new elements. Start must run before a
 * non-empty selection is shown, because it creates the toggle managers that UpdateUI selects on.
 * SetDeliverEvent must be called before any toggle is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public class AnimationInspectorController : IElementInspector
{
    public List<Toggle> AnimationToggleRefs;
    ToggleManager<AnimationMode> _animationToggleManager;
    
    public List<Toggle> ScrollToggleRefs;
    ToggleManager<ScrollMode> _scrollModeToggleManager;

    IEnumerable<Element> _elements = new Element[0];

    Action<IEnumerable<ModifyElement>> _deliver;
    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
    {
        _deliver = onModify;
    }

    public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
    {

    }


    /// <summary>
    /// Lazily pairs each element with a copy carrying f's result. Nothing runs until the sequence
    /// is enumerated, and each enumeration calls f and SetCommonContent again.
    /// </summary>
    IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<Element.CommonContentType, Element.CommonContentType> f)
    {
        return elements.Select(
            e => new ModifyElement
                 {
                     oldElement = e,
                     newElement = e.SetCommonContent(f(e.CommonContent))
                 }
        );
    }

    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        // Returns early when Algorithm.SequenceReferenceEqual reports the same elements as the
        // cache, so repeated notifications don't reset the toggles.
        if (Algorithm.SequenceReferenceEqual(_elements, elements))
        {
            return;
        }
        // Copied into a list so later Count and First calls see a fixed snapshot rather than
        // re-enumerating the caller's sequence.
        _elements = elements.ToList();
        UpdateUI();
    }


    void UpdateUI()
    {
        // With nothing selected the panel hides. Otherwise a mixed selection is shown through the
        // first element's values.
        if (_elements.Count() == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        _animationToggleManager.Select(_elements.First().CommonContent.AnimationModeValue);
        _scrollModeToggleManager.Select(_elements.First().CommonContent.ScrollModeValue);
    }

    public override void SetTheme(ThemeType theme)
    {

    }

    // Use this for initialization
    public void Start()
    {
        _animationToggleManager = new ToggleManager<AnimationMode>(AnimationToggleRefs,
                                                                   new[]
                                                                   {
                                                                       AnimationMode.None,
                                                                       AnimationMode.Secret,
                                                                   });
        _animationToggleManager.OnToggleSelected += OnSelectedAnimation;
        
        _scrollModeToggleManager = new ToggleManager<ScrollMode>(ScrollToggleRefs,
                                                                   new[]
                                                                   {
                                                                       ScrollMode.Off,
                                                                       ScrollMode.On,
                                                                   });
        _scrollModeToggleManager.OnToggleSelected += OnSelectedScroll;

        UpdateUI();
    }

    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        // Materialized once so the deliver callback and the cached _elements share the same
        // ModifyElement results instead of re-running Apply's lazy projection.
        modifyElements = modifyElements.ToList();
        _deliver(modifyElements);
        // The cache now holds the new elements, so a later SetCurrentElements that passes these
        // same objects back is skipped by the reference check.
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    void OnSelectedAnimation(AnimationMode animationMode)
    {
        var modifyElements = Apply(_elements, content =>
                                              {
                                                  // Every selected element receives the chosen mode,
                                                  // even if their modes differed before.
                                                  content.AnimationModeValue = animationMode;
                                                  return content;
                                              });
        Commit(modifyElements);
    }
    void OnSelectedScroll(ScrollMode scrollMode)
    {
        var modifyElements = Apply(_elements, content =>
        {
            content.ScrollModeValue = scrollMode;
            return content;
        });
        Commit(modifyElements);
    }
}
