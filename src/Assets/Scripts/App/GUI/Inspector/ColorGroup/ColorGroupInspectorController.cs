/*
 * Shows and edits the group color held in the common content of the selected elements, and tints
 * three preview images with the current theme's colors. SetCurrentElements caches a snapshot and
 * sets the toggles from the first element. Choosing a color builds old/new pairs with Apply, and
 * Commit delivers them and caches the new elements. Start creates the toggle manager, so it must
 * run before a non-empty selection is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public class ColorGroupInspectorController : IElementInspector
{
    public Image        PlainImageRef;
    public Image        SubImageRef;
    public Image        PrimalImageRef;
    public List<Toggle> ColorToggleRefs;

    ToggleManager<ElementColorType> _colorToggleManager;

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
    /// Returns a lazy projection: f and SetCommonContent run each time the result is enumerated,
    /// which is why Commit lists it once.
    /// </summary>
    IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<Element.CommonContentType, Element.CommonContentType> f)
    {
        return elements.Select(
            e => new ModifyElement
                 {
                     oldElement = e,
                     newElement = e.SetCommonContent(f(e.CommonContent))
                 });
    }

    public override void SetCurrentElements(IEnumerable<Element> elements)
    {
        // A selection that matches the cache under Algorithm.SequenceReferenceEqual is ignored, so
        // the toggles are not reset.
        if (Algorithm.SequenceReferenceEqual(_elements, elements))
        {
            return;
        }

        _elements = elements.ToList();
        UpdateUI();
    }


    void UpdateUI()
    {
        if (_elements.Count() == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        // Several selected elements are shown through the first one's color.
        _colorToggleManager.Select(_elements.First().CommonContent.GroupColor);
    }

    public override void SetTheme(ThemeType theme)
    {
        // Plain, Sub and Primal each tint a preview image from the theme. None has no image.
        var       themeBook = Theme.GetTheme(theme);
        PlainImageRef.color   = themeBook.GetElementColor(ElementColorType.Plain);
        SubImageRef.color     = themeBook.GetElementColor(ElementColorType.Sub);
        PrimalImageRef.color  = themeBook.GetElementColor(ElementColorType.Primal);
    }

    // Use this for initialization
    public void Start()
    {
        _colorToggleManager = new ToggleManager<ElementColorType>(ColorToggleRefs,
                                                                  new[]
                                                                  {
                                                                      ElementColorType.None,
                                                                      ElementColorType.Plain,
                                                                      ElementColorType.Sub,
                                                                      ElementColorType.Primal,
                                                                  });
        _colorToggleManager.OnToggleSelected += OnSelectedColor;
        UpdateUI();
    }

    public void Commit(IEnumerable<ModifyElement> modifyElements)
    {
        modifyElements = modifyElements.ToList();
        // _deliver stays null until SetDeliverEvent is called, so a color must not be chosen
        // before then.
        _deliver(modifyElements);
        // Caching the new elements lets the reference check skip them when they come back through
        // SetCurrentElements.
        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    void OnSelectedColor(ElementColorType color)
    {
        var modifyElements = Apply(_elements, content =>
                                              {
                                                  // Every selected element gets the chosen color,
                                                  // replacing any mix of colors.
                                                  content.GroupColor = color;
                                                  return content;
                                              });
        Commit(modifyElements);
    }
}
