/*
 * Sizes an image slot inside a UI layout. When the slot is expanded and holds a sprite, its height
 * follows the sprite's aspect ratio at the current width. Otherwise it stays at a fixed 100 units.
 * The _fixedHeight flag is the shared state: true means collapsed. Setting the sprite, toggling
 * expand or collapse, a resize, and becoming visible all end in UpdateLayout. UpdateLayout
 * recomputes the container's own LayoutElement, then the inner image's LayoutElement, then the
 * toggle button.
 */
using System;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteInEditMode]
public class ElementImageContainer : MonoBehaviour
{
    /// <summary>
    /// Height used while collapsed and whenever no sprite is set, so an empty slot still takes up
    /// space.
    /// </summary>
    private static readonly float FixedHeightValue = 100f;
    public Image ImageRef;
    public Sprite EmptyImageTile;
    public Button ExpandCollapseButtonRef;

    public Sprite SpriteExpand;
    public Sprite SpriteCollapse;

    private Sprite _sprite;

    UnityEngine.UI.LayoutElement _selfLayoutElementRef;
    UnityEngine.UI.LayoutElement _imageLayoutElementRef;
    RectTransform _selfRectTransform;

    public LayoutElement SelfLayoutElementRef
    {
        get
        {
            if (_selfLayoutElementRef == null)
            {
                _selfLayoutElementRef = GetComponent<LayoutElement>();
            }

            return _selfLayoutElementRef;
        }
    }

    public LayoutElement ImageLayoutElementRef
    {
        get
        {
            if (_imageLayoutElementRef == null)
            {
                _imageLayoutElementRef = ImageRef.GetComponent<LayoutElement>();
            }

            return _imageLayoutElementRef;
        }
    }

    public RectTransform SelfRectTransform
    {
        get
        {
            if (_selfRectTransform == null)
            {
                _selfRectTransform = GetComponent<RectTransform>();
            }

            return _selfRectTransform;
        }
    }

    private void UpdateSelfLayout()
    {
        // A collapsed slot, or one with no sprite, ignores the aspect ratio and pins both min and
        // preferred height to 100.
        if (_fixedHeight || _sprite == null)
        {
            SelfLayoutElementRef.minHeight = FixedHeightValue;
            SelfLayoutElementRef.preferredHeight = FixedHeightValue;
            return;
        }


        var width = SelfRectTransform.rect.width;

        var spriteRatio = _sprite.rect.width / _sprite.rect.height;

        // Height that keeps the sprite's proportions at the current width. For example, width 300
        // and a 400x200 sprite give a ratio of 2 and a height of 150.
        var f = width / spriteRatio;

        SelfLayoutElementRef.minHeight = f;
        SelfLayoutElementRef.preferredHeight = f;
    }

    private void UpdateImageLayout()
    {
        // With no sprite, the image (showing the tiled placeholder) is sized to the container's
        // current rect.
        if (_sprite == null)
        {
            ImageLayoutElementRef.preferredWidth = SelfRectTransform.rect.width;
            ImageLayoutElementRef.preferredHeight = SelfRectTransform.rect.height;
            return;
        }

        var width = SelfRectTransform.rect.width;

        var spriteRatio = _sprite.rect.width / _sprite.rect.height;
        var f = width / spriteRatio;


        // Uses the same aspect-ratio height as UpdateSelfLayout, so while expanded the image fills
        // the container exactly; while collapsed the image keeps this taller height inside the
        // 100-unit container.
        ImageLayoutElementRef.preferredWidth = width;
        ImageLayoutElementRef.preferredHeight = f;

    }

    private bool _isExpandEnable;
    public bool IsExpandEnable
    {
        get => _isExpandEnable;
        // Turning expansion off collapses the slot first, so it cannot stay expanded once its
        // button is hidden; UpdateButton then hides the button.
        set
        {
            _isExpandEnable = value;

            if (!value)
            {
                Collapse();
            }

            UpdateButton();
        }
    }

    /// <summary>
    /// The button is visible only when expansion is enabled and a sprite is present; its icon is
    /// SpriteCollapse while collapsed and SpriteExpand while expanded.
    /// </summary>
    private void UpdateButton()
    {
        if (!_isExpandEnable)
        {
            ExpandCollapseButtonRef.gameObject.SetActive(false);
            return;
        }


        if (_sprite == null)
        {
            ExpandCollapseButtonRef.gameObject.SetActive(false);
            return;
        }

        ExpandCollapseButtonRef.gameObject.SetActive(true);

        ExpandCollapseButtonRef.image.sprite = _fixedHeight ? SpriteCollapse : SpriteExpand;
    }

    private void Update()
    {
    }

    private bool _fixedHeight;

    /// <summary>
    /// _fixedHeight starts false, so a new container reports itself as expanded.
    /// </summary>
    public bool IsExpand => !_fixedHeight;

    public void Expand()
    {
        _fixedHeight = false;

        UpdateLayout();
    }

    public void Collapse()
    {
        _fixedHeight = true;

        UpdateLayout();
    }

    public void ToggleExpandCollapse()
    {
        _fixedHeight = !_fixedHeight;

        UpdateLayout();
    }

    public bool FixedHeight
    {
        get => _fixedHeight;
        set
        {
            _fixedHeight = value;
            UpdateLayout();
        }
    }


    /// <summary>
    /// A width change alters the aspect-derived height, so the whole layout is recomputed.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        UpdateLayout();
    }

    public Sprite Sprite
    {
        get => _sprite;
        set
        {
            _sprite = value;

            // A real sprite is drawn as a simple image; a null sprite switches to the
            // EmptyImageTile sprite drawn tiled.
            if (_sprite != null)
            {
                ImageRef.type = Image.Type.Simple;
                ImageRef.sprite = _sprite;
            }
            else
            {
                ImageRef.type = Image.Type.Tiled;
                ImageRef.sprite = EmptyImageTile;
            }

            UpdateLayout();
        }
    }

    /// <summary>
    /// Only becoming visible triggers a relayout; hiding does nothing.
    /// </summary>
    public void OnChangedVisibility(bool visible)
    {
        if (visible)
        {
            UpdateLayout();
        }
    }

    public void UpdateLayout()
    {
        UpdateSelfLayout();
        UpdateImageLayout();
        UpdateButton();
    }
}
