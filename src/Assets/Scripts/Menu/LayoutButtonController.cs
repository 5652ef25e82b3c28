/*
 * Shows on ButtonImageRef the sprite for the current layout type, vertical or horizontal; any
 * other value leaves the sprite as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using BreakFast;

public class LayoutButtonController : MonoBehaviour
{
    public Image ButtonImageRef;
    public Sprite VerticalSprite;
    public Sprite HorizontalSprite;

    [SerializeField] private ElementLayoutType _Layout;
    public ElementLayoutType Layout
    {
        get => this._Layout;
        set
        {
            this._Layout = value;
            this.UpdateSprite();
        }
    }

    /// <summary>
    /// Reapplies the sprite every frame, so a value written straight to the serialized field also
    /// shows up.
    /// </summary>
    private void Update()
    {
        UpdateSprite();
    }

    private void UpdateSprite()
    {
        switch (this._Layout)
        {
            case ElementLayoutType.Vertical:
                this.ButtonImageRef.sprite = this.VerticalSprite;
                break;
            case ElementLayoutType.Horizontal:
                this.ButtonImageRef.sprite = this.HorizontalSprite;
                break;
        }
    }
}
