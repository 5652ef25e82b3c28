/*
 * Shows a widget element as a sprite icon chosen by widget type. For the Pictogram type it can
 * instead show an IconFont glyph, rotated, flipped and coloured. Assigning ElementRef picks the
 * sprite or glyph and passes the common data to the container. SetTheme stores the theme and
 * recolours both icons from the current element, so it relies on ElementRef having been set. The
 * upper and lower connect icons are made clear in Start.
 */
using BreakFast;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElementWidgetCompornent : ElementCompornent
{
    [Header("Bindings")]
    public TextMeshProUGUI NumberTextRef;
    public Button          ColorButtonRef;
    public Image           UpperConnectIconRef;
    public Image           LowerConnectIconRef;
    public Image           ElementWidgetIconRef;
    [Header("Sprites")]
    public Sprite SpriteDiceRef;
    public Sprite SpriteCameraRef;
    public Sprite SpriteTimerRef;
    public Sprite SpriteUniverseRef;
    public Sprite SpriteWebVideoRef;
    public Sprite SpriteChartRef;
    public Sprite SpritePictogramRef;
    [Header("ElementWidget.Pictogram")]
    public IconFont iconFontRef;

    public override TextMeshProUGUI NumberText => NumberTextRef;
    public override Button DisConnectButton => DisConnectButtonRef;
    public override Image UpperConnectIcon => UpperConnectIconRef;
    public override Image LowerConnectIcon => LowerConnectIconRef;

    ThemeType _themeType;
    ElementWidget _elementWidgetRef;

    public override void SetTheme(ThemeType themeType)
    {
        base.SetTheme(themeType);
        _themeType = themeType;
        UpdateTextColor();
    }


    /// <summary>
    /// Acts only in the Layout phase and only inside an ElementGroupCompornent, forcing an
    /// immediate rebuild of the group's rect; other phases do nothing.
    /// </summary>
    public override void Rebuild(CanvasUpdate executing)
    {
        if(executing == CanvasUpdate.Layout)
        {
            if (CurrentGroup is ElementGroupCompornent group)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentGroup.rectTransform);
            }
        }
    }

    private void Start()
    {
        // The base setup runs first; after it, both connect icons are made fully transparent.
        base.Start();
        //ウィジェットのソケットは既にコード側で接続のアイコンを表示しておくため、何も表示しない。
        UpperConnectIcon.color = Color.clear;
        LowerConnectIcon.color = Color.clear;
    }

    private void Update()
    {
    }

    /// <summary>
    /// The theme maps the element's colour to a text colour for both icons. A pictogram in Custom
    /// colour mode then overrides the glyph's colour with its own.
    /// </summary>
    void UpdateTextColor()
    {
        var theme = Theme.GetTheme(_themeType);
        var c = theme.GetTextColor(_elementWidgetRef.ElementColor);
        ElementWidgetIconRef.color = c;
        iconFontRef         .color = c;

        //ピクトグラム
        if(
            _elementWidgetRef.Content.Type == WidgetType.Pictogram && 
            _elementWidgetRef.Content.Pictogram.IconColorMode == ElementWidget.ContentTypePictogram.ColorMode.Custom)
        {
            iconFontRef.color = _elementWidgetRef.Content.Pictogram.GetIconColor();
        }
    }

    public override Element ElementRef
    {
        get => _elementWidgetRef;
        set
        {
            // Assigning the same element again does not re-pick the icon or reapply the rotation.
            if (_elementWidgetRef == value)
                return;
            _elementWidgetRef = (value as ElementWidget);
            if (_elementWidgetRef == null)
                return;

            // The glyph is shown by default only for pictograms; the Pictogram case below may
            // still swap it back to the sprite.
            iconFontRef.gameObject.SetActive(_elementWidgetRef.Content.Type == WidgetType.Pictogram);

            switch (_elementWidgetRef.Content.Type)
            {
                case WidgetType.Dice:
                    ElementWidgetIconRef.sprite = SpriteDiceRef;
                    break;
                case WidgetType.WebCamera:
                    ElementWidgetIconRef.sprite = SpriteCameraRef;
                    break;
                case WidgetType.Timer:
                    ElementWidgetIconRef.sprite = SpriteTimerRef;
                    break;
                case WidgetType.Universe:
                    ElementWidgetIconRef.sprite = SpriteUniverseRef;
                    break;
                case WidgetType.Chart:
                    ElementWidgetIconRef.sprite = SpriteChartRef;
                    break;
                case WidgetType.Pictogram:
                    ElementWidgetIconRef.sprite = SpritePictogramRef;
                    // Applies the font style and rebuilds the mesh before colouring, so the glyph
                    // is up to date when UpdateTextColor runs.
                    iconFontRef.CurrentFontStyle = _elementWidgetRef.Content.Pictogram.FontStyle;
                    iconFontRef.ParseInputTextImmediately();
                    iconFontRef.ForceMeshUpdate();
                    UpdateTextColor();

                    int  rotate = _elementWidgetRef.Content.Pictogram.Rotation;
                    bool vFlip  = _elementWidgetRef.Content.Pictogram.VerticalFlip;
                    bool hFlip  = _elementWidgetRef.Content.Pictogram.HorizontalFlip;
                    // Rotation is negated, so a positive value turns clockwise; for example, 90
                    // gives -90 about z, a clockwise quarter turn.
                    iconFontRef.rectTransform.localRotation = Quaternion.Euler(0, 0, -rotate);
                    // A negative scale on an axis mirrors the glyph; the rotation and flips apply
                    // even when the sprite is shown instead.
                    iconFontRef.rectTransform.localScale    = new Vector3(hFlip? -1: 1,vFlip? -1:1,1);
                    const char unicode_default = '\u0000';
                    char symbol = _elementWidgetRef.Content.Pictogram.IconUnicode;
                    if (symbol == unicode_default)
                    {
                        iconFontRef.gameObject.SetActive(false);
                        ElementWidgetIconRef.gameObject.SetActive(true);
                    }
                    else
                    {
                        iconFontRef.gameObject.SetActive(true);
                        ElementWidgetIconRef.gameObject.SetActive(false);
                        iconFontRef.text = symbol.ToString();
                    }
                    break;
                default:
                    // Any type without a case throws here, so the container's common data below is
                    // not set for it.
                    throw new System.Exception("[ElementWidgetComponent] Undefined Widget Type.");
            }
            ContainerComponentRef.SetCommonData(_elementWidgetRef.CommonContent);
        }
    }
}
