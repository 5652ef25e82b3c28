/*
 * Describes one dropdown entry as a label, an icon and a serializable click event, so an entry can
 * be set up in the Unity inspector or built in code; OnClick fires whatever listeners the event
 * holds.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class DropdownMenuEvent : UnityEvent { }

[Serializable]
public class DropdownMenuElement
{
    [SerializeField] private string _itemName;
    [SerializeField] private Sprite _sprite;

    [SerializeField]
    private DropdownMenuEvent _onClick = new DropdownMenuEvent();

    public string ItemName => _itemName;
    public Sprite Sprite => _sprite;

    public DropdownMenuElement(string itemName, Sprite sprite, Action onClick)
    {
        _itemName = itemName;
        _sprite = sprite;
        // Wraps the Action in a listener on the default event that the field initializer created.
        _onClick.AddListener(() => { onClick.Invoke(); });
    }

    public DropdownMenuElement(string itemName, Sprite sprite, DropdownMenuEvent onClick)
    {
        _itemName = itemName;
        _sprite = sprite;
        _onClick = onClick;
    }

    public virtual void OnClick()
    {
        _onClick.Invoke();
    }
}
