/*
 * A Toggle that runs two assignable callbacks after its own pointer-down and pointer-up handling;
 * both default to empty actions, so they can be invoked without a null check.
 */
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IconToggle : Toggle
{
    public Action OnPointerDownAction = () => { };
    public Action OnPointerUpAction = () => { };
    
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        OnPointerDownAction();
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        OnPointerUpAction();
    }
}
