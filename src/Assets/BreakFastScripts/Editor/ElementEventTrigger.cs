/*
 * Relays EventSystem pointer and drag events to callbacks that other code assigns, and skips any
 * callback left unset. Enter and exit pass this trigger's GameObject instead of the event data.
 * Clicks are sorted into single and double clicks by their timing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ElementEventTrigger
    : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Action<PointerEventData> ActionOnPointerDown { get; set; }
    public Action<PointerEventData> ActionOnPointerUp { get; set; }
    public Action<PointerEventData> ActionOnPointerClick { get; set; }
    public Action<PointerEventData> ActionOnPointerDoubleClick { get; set; }
    public Action<GameObject> ActionOnPointerEnter { get; set; }
    public Action<GameObject> ActionOnPointerExit { get; set; }
    public Action<PointerEventData> ActionOnBeginDrag { get; set; }
    public Action<PointerEventData> ActionDrag { get; set; }
    public Action<PointerEventData> ActionOnEndDrag { get; set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (ActionOnPointerDown != null)
        {
            ActionOnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (ActionOnPointerUp != null)
        {
            ActionOnPointerUp(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (ActionOnBeginDrag != null)
        {
            ActionOnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (ActionDrag != null)
        {
            ActionDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ActionOnEndDrag != null)
        {
            ActionOnEndDrag(eventData);
        }
    }

    /// <summary>
    /// Time of the last left-button click, used to spot double clicks; protected so subclasses
    /// overriding OnPointerClick can use it.
    /// </summary>
    protected float _lastTimeClick = 0.0f;

    /// <summary>
    /// Right clicks are ignored. A left click within 0.4 s of the previous one fires only the
    /// double-click callback: clicks at 1.0 and 1.3 give a single, then a double. Moving the stored
    /// time far into the past makes a third click at 1.5 count as a new single click.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
            return;

        float t = eventData.clickTime;
        if (Mathf.Abs(t - _lastTimeClick) < 0.4f)
        {
            ActionOnPointerDoubleClick?.Invoke(eventData);

            _lastTimeClick = t - 1000000.0f;
            return;
        }
        ActionOnPointerClick?.Invoke(eventData);
        _lastTimeClick = t;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (ActionOnPointerEnter != null)
        {
            ActionOnPointerEnter(this.gameObject);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (ActionOnPointerExit != null)
        {
            ActionOnPointerExit(this.gameObject);
        }
    }
}
