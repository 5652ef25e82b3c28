/*
 * Contract for element inspector panels: the owner supplies a change callback, a scroll viewport,
 * the current elements and a theme.
 */
using System;
using System.Collections.Generic;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public abstract class IElementInspector : MonoBehaviour {
    public abstract void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify);

    public abstract void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect); 

    public abstract void SetCurrentElements(IEnumerable<Element> elements);

    public abstract void SetTheme(ThemeType themeType);
}
