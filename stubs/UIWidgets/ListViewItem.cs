// Stand-in for UIWidgets.ListViewItem: one row of a list view, with its index and the click and
// pointer events that the owning ListViewCustom listens to.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    [Serializable]
    public class PointerUnityEvent : UnityEvent<PointerEventData>
    {
    }

    [Serializable]
    public class ListViewItemClick : UnityEvent<int>
    {
    }

    public class ListViewItem : UIBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        // The position of this row's item in the owner's DataSource; -1 while unused.
        [NonSerialized] public int Index = -1;

        public UnityEvent onClick = new UnityEvent();

        public PointerUnityEvent onPointerClick = new PointerUnityEvent();

        public ListViewItemClick onDoubleClick = new ListViewItemClick();

        public PointerUnityEvent onPointerEnter = new PointerUnityEvent();

        public PointerUnityEvent onPointerExit = new PointerUnityEvent();

        public RectTransform RectTransform => transform as RectTransform;

        // The graphics that the owner colours with its background colours.
        public virtual Graphic[] GraphicsBackground => Array.Empty<Graphic>();

        // Left click: onPointerClick, onDoubleClick on a double click, then onClick (the owner selects
        // the row) and Select (the row gets the EventSystem's selection).
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            onPointerClick.Invoke(eventData);
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (eventData.clickCount == 2)
            {
                onDoubleClick.Invoke(Index);
            }
            onClick.Invoke();
            Select();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter.Invoke(eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit.Invoke(eventData);
        }

        // Makes this row the EventSystem's selected object.
        public virtual void Select()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public interface IViewData<T>
    {
        void SetData(T item);
    }

    [Serializable]
    public class ListViewCustomEvent : UnityEvent<int>
    {
    }
}
