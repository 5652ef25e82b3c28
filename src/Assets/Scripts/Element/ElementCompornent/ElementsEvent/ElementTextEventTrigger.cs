/*
 * Raycasts under the pointer and checks the hits against configured RectTransforms: one check for
 * any object in the ignore list, another for the text area. Both methods fetch new raycast results
 * on every call.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ElementTextEventTrigger : ElementEventTrigger
{
    [SerializeField]
    private List<RectTransform> ignoreDoubleClickObjects = new List<RectTransform>();

    [SerializeField]
    private RectTransform textAreaTransform;


    public bool ContainsIgnoreObjects()
    {
        var result = Algorithm.GetRaycastResults<RectTransform>();
        return ignoreDoubleClickObjects.Any(rtf => result.Contains(rtf));
    }

    public bool ContainsTextArea()
    {
        var result = Algorithm.GetRaycastResults<RectTransform>();
        return result.Contains(textAreaTransform);
    }
}
