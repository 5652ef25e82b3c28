/*
 * Keeps a button's tint, and optionally its sprite, matched to the button's interactable state by
 * checking that state every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class InspectorButtonSkin : MonoBehaviour
{
    [Header("Bindings")]
    [SerializeField] protected Button buttonRef;
    [SerializeField] protected Graphic targetGraphicRef;
    [Header("Colors")]
    [SerializeField] protected Color normalColor = Color.white;
    [SerializeField] protected Color disableColor = Color.white;
    [Header("Sprites")]
    [SerializeField] protected Sprite normalSprite;
    [SerializeField] protected Sprite disableSprite;

    protected virtual void Start()
    {
        targetGraphicRef.color = normalColor;
    }

    protected virtual void Update()
    {
        targetGraphicRef.color = buttonRef.interactable ? normalColor : disableColor;
        // Sprites are swapped only when both are assigned; otherwise the button image keeps
        // whatever sprite it already has.
        if (normalSprite != null && disableSprite != null)
        {
            buttonRef.image.sprite = buttonRef.interactable ? normalSprite : disableSprite;
        }
    }
}
