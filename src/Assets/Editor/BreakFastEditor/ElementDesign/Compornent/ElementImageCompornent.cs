/*
 * Editor row for an image element. It binds an ElementImage to the row's controls and keeps its
 * ElementImageContainer in step with the element. Setting ElementRef picks the type icon and
 * preview sprite, restores the saved expanded or collapsed state, and refreshes the missing-file
 * overlay. Start routes visibility changes to the container and enables its expand button. Update
 * then writes the container's expand state back to the element every frame, so the element keeps
 * the user's toggle.
 */
using System;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;

public class ElementImageCompornent : ElementCompornent
{

    [Header("Bindings")]
    public ElementImageContainer ElementImageContainerRef;
    public TextMeshProUGUI NumberTextRef;
    public Button LayoutButtonRef;
    public Button ColorButtonRef;

    public Image UpperConnectIconRef;
    public Image LowerConnectIconRef;

    public Image IconRef;
    public Sprite SpriteImageIcon;
    public Sprite SpriteVideoIcon;
    public Sprite SpriteWebVideoIcon;
    public Image WebVideoIconEmptyImage;
    public Image WebVideoIconImage;


    public Image OverlayImageRef;

    public override TextMeshProUGUI NumberText => NumberTextRef;

    public override Button DisConnectButton => DisConnectButtonRef;

    public override Image UpperConnectIcon => UpperConnectIconRef;

    public override Image LowerConnectIcon => LowerConnectIconRef;

    void Start()
    {
        base.Start();
        UpperConnectIcon.color = Color.clear;
        LowerConnectIcon.color = Color.clear;

        // The container relayouts whenever this row becomes visible, since its height depends on
        // its current width.
        OnChangedVisibility += ElementImageContainerRef.OnChangedVisibility;

        // Setting true does not collapse anything; it only shows the button if a sprite is
        // present.
        ElementImageContainerRef.IsExpandEnable = true;
    }

    private BreakFast.ElementImage _elementImageRef;

    void Update()
    {
        if (_elementImageRef != null)
        {
            _elementImageRef.IsExpand = ElementImageContainerRef.IsExpand;
        }
    }

    public override Element ElementRef
    {
        get
        {
            return _elementImageRef;
        }
        set
        {
            // Assigning the same reference does nothing. A value that is not an ElementImage is
            // stored as null and returns before any control is touched.
            if (_elementImageRef == value) { return; }

            _elementImageRef = value as ElementImage;

            if (_elementImageRef == null) { return; }


            var content = _elementImageRef.Content;


            // A content type not listed here keeps the previous icon and preview sprite, but the
            // steps after the switch still run.
            switch (content.Type)
            {
                case ImageType.SingleImage:
                    {
                        IconRef.sprite = SpriteImageIcon;
                        ElementImageContainerRef.Sprite = content.ImageSprite;
                        WebVideoIconImage.gameObject.SetActive(false);
                        WebVideoIconEmptyImage.gameObject.SetActive(false);
                        break;
                    }
                case ImageType.Video:
                    {
                        IconRef.sprite = SpriteVideoIcon;
                        ElementImageContainerRef.Sprite = content.VideoThumbnailSprite;
                        WebVideoIconImage.gameObject.SetActive(false);
                        WebVideoIconEmptyImage.gameObject.SetActive(false);
                        break;
                    }
                case ImageType.WebVideo:
                    {
                        IconRef.sprite = SpriteWebVideoIcon;
                        ElementImageContainerRef.Sprite = content.VideoThumbnailSprite;
                        // A web video shows one of two badges, depending on whether a thumbnail
                        // exists.
                        WebVideoIconImage.gameObject.SetActive(content.VideoThumbnailSprite != null);
                        WebVideoIconEmptyImage.gameObject.SetActive(content.VideoThumbnailSprite == null);
                        break;
                    }
            }

            ElementImageContainerRef.UpdateLayout();

            ContainerComponentRef.SetCommonData(_elementImageRef.CommonContent);

            // The expand state comes from Content.ContentState. Expand and Collapse each recompute
            // the container layout again with that state.
            if (_elementImageRef.Content.ContentState.IsExpand)
            {
                ElementImageContainerRef.Expand();
            }
            else
            {
                ElementImageContainerRef.Collapse();
            }

            UpdateErrorIcon();
        }
    }

    /// <summary>
    /// The overlay is shown only for Video content with a non-empty path whose file does not exist
    /// on disk. It is hidden in every other case, including web videos.
    /// </summary>
    public void UpdateErrorIcon()
    {
        if (_elementImageRef == null)
        {
            OverlayImageRef.gameObject.SetActive(false);
            return;
        }

        if (_elementImageRef.Content.Type != ImageType.Video)
        {
            OverlayImageRef.gameObject.SetActive(false);
            return;
        }

        if (string.IsNullOrEmpty(_elementImageRef.GetVideoPath()))
        {
            OverlayImageRef.gameObject.SetActive(false);
            return;
        }


        var isError = System.IO.File.Exists(_elementImageRef.GetVideoPath()) == false;

        OverlayImageRef.gameObject.SetActive(isError);
    }

    public override void Rebuild(CanvasUpdate executing)
    {
        // Only the Layout phase acts here, and only when the parent group is an
        // ElementGroupCompornent, whose layout is then forced to rebuild immediately.
        if (executing == CanvasUpdate.Layout)
        {
            if (CurrentGroup is ElementGroupCompornent)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentGroup.rectTransform);
            }
        }

    }
}
