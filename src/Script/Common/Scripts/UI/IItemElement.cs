using UnityEngine;

///////////////////////////////////////////////////////// < IItemElement > /////////////////////////////////////////////////////////
/// <summary>
/// An item of a menu: a command, a separator, or the opener of a child menu.
/// </summary>
public interface IItemElement
{
    string Label { get; }

    string ShortCutLabel { get; }

    Sprite IconSprite { get; }

    bool IsEnable { get; set; }

    bool IsSeparator { get; }

    IMenuElement ChildMenu { get; }

    void OnClick();
}
/////////////////////////////////////////////////////////////////////////////////////////////
