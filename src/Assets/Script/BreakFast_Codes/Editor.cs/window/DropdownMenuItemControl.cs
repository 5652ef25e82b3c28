/*
 * Wraps one menu-entry prefab, exposing its image sprite, button and label text so
 * DropdownMenuControl can fill them in after instantiating it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DropdownMenuItemControl : MonoBehaviour
{
    [SerializeField] @Image _itemImage;
    public Sprite ItemSprite
    {
        get => _itemImage.sprite;
        set => _itemImage.sprite = value;
    }

    [SerializeField] Button _itemButton;

    public Button ItemButton
    {
        get => _itemButton;
        set => _itemButton = value;
    }

    [SerializeField] TextMeshProUGUI _itemNameText;

    public TextMeshProUGUI ItemNameTextRef => _itemNameText;

    public string ItemName
    {
        get => _itemNameText.text;
        set => _itemNameText.text = value;
    }
}
