/*
 * Shows a text element's main text and caption in TextMeshPro labels, and swaps them for
 * ElementTextArea edit areas while the user edits. Assigning ElementRef copies the bulleted text,
 * the alignment, the Pref font sizes, the underline and the background choice into the labels,
 * then refreshes the error icon. Each visible frame, Update calls UpdateContent, which redraws the
 * text from EdittingText and EdittingCaption, applies theme colour and fonts, and sizes the
 * background image so it covers the rect. ShowTextArea calls OnTextAreaActivate to get the editor
 * whose viewport and text inspector both areas bind to, and HideTextArea undoes that. Start wires
 * the areas' inspector sync and submit callbacks, so it must run before editing.
 */
using BreakFast;
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 性能があまりよくない。
/// 毎フレーム忙しなく更新しているちも あまりよくない。
/// </summary>
[ExecuteInEditMode]
public class ElementTextCompornent : ElementCompornent
{
    /// <summary>
    /// テキストのIndentの大きさを保持する構造体。
    /// 今後のスタイル作業でこの値は変更していかないとであろう。
    /// </summary>
    public struct MainTextIndentSize
    {
        /// <summary>
        /// Pixel indents that ApplyTextBullet uses for the main text, picked by TextSizeMode; they
        /// also scale the width of numbered bullets.
        /// </summary>
        public static readonly float Small = 17;
        public static readonly float Regular = 20;
        public static readonly float Large = 28;
    }
    /// <summary>
    /// キャプション用テキストのIndentの大きさを保持する構造体。
    /// 今後作業で値が変更される可能性があり、MainTextに合わせて別で定義。
    /// </summary>
    public struct CaptionTextIndentSize
    {
        /// <summary>
        /// The caption uses this one indent whatever the main text size is.
        /// </summary>
        public static readonly float Fixed = 11;
    }

    [Header("Debug")]
    public float _MainTextIndentSize;
    public float _CaptionTextIndentSize;

    [Header("Bindings")]
    public TextMeshProUGUI NumberTextRef;
    public Image          UpperConnectIconRef;
    public Image          LowerConnectIconRef;

    /// <summary>
    /// メインテキスト表示用TMPro
    /// </summary>
    public TextMeshProUGUI MainTextTMProRef;
    /// <summary>
    /// キャプションテキスト表示用TMPro
    /// </summary>
    public TextMeshProUGUI CaptionTextTMProRef;
    /// <summary>
    /// テキストの装飾(色設定など)を行うポップアップ
    /// </summary>
    public Button ColorButtonRef;
    public Image  UpperApproachIconRef;
    public Image  LowerApproachIconRef;

    /// <summary>
    /// テキスト表示などを決定するプレファレンス
    /// </summary>
    public UIPref Pref;
    /// <summary>
    /// メインテキストの編集時に使うテキストエリア
    /// </summary>
    public ElementTextArea MainTextAreaRef;
    /// <summary>
    /// キャプションテキストの編集時に使うテキストエリア
    /// </summary>
    public ElementTextArea CaptionTextAreaRef;
    public RectTransform TextAreaContainerRef;
    public LayoutElement TextAreaContainerLayoutElementRef;
    public CanvasGroup TextAreaGroup;
    public Image MaskBackgroundImageRef;
    public Image BackgroundImageRef;
    public Image ErrorIconImageRef;

    public override Button DisConnectButton => DisConnectButtonRef;
    public override Image UpperConnectIcon => UpperConnectIconRef;
    public override Image LowerConnectIcon => LowerConnectIconRef;
    public override TextMeshProUGUI NumberText => NumberTextRef;

    /// <summary>
    /// ShowTextArea calls OnTextAreaActivate without a null check and reads ScrollRectRef and
    /// InspectorContentRef from the editor it returns, so it must be assigned before ShowTextArea
    /// runs.
    /// </summary>
    public Func<BreakFastEditor> OnTextAreaActivate;
    public Func<BreakFastEditor> OnTextAreaDeactivate;

    ThemeType _themeType;
    public BreakFast.ThemeType ThemeType => _themeType;

    ElementText _elementTextRef;
    TextInspectorController textInspectorRef;
    /// <summary>
    /// SetText hides a label while its own edit area is active, so the label and the IMGUI text
    /// never show at the same time.
    /// </summary>
    public bool IsTextAreaActive => MainTextAreaRef.IsActive || CaptionTextAreaRef.IsActive;

    public override BreakFast.Element ElementRef
    {
        get => _elementTextRef;
        set
        {
            // Assigning the same element again returns here, so alignment, sizes and style are not
            // re-applied; only UpdateContent keeps refreshing text, colour and fonts.
            if (_elementTextRef == value)
                return;

            // A value that is not an ElementText becomes null through the cast, and the labels
            // then keep whatever they last showed.
            _elementTextRef = (value as ElementText);
            if (_elementTextRef == null)
                return;

            //Text
            var c = _elementTextRef.Content;
            // This first fill reads Content.ContentText and Content.Caption; the later per-frame
            // refresh reads the editing copies instead.
            SetMainText   (c.ContentText.ApplyTextBullet(c.TextSize,c.ContentTextBullet)) ;
            SetCaptionText(c.Caption    .ApplyTextBullet(c.CaptionBullet, CaptionTextIndentSize.Fixed)   );

            //Alignment
            switch (c.TextAlignment)
            {
                case BreakFast.TextAlignmentMode.Left: 
                    CaptionTextTMProRef.alignment = MainTextTMProRef.alignment = TextAlignmentOptions.MidlineLeft; 
                    break;
                case BreakFast.TextAlignmentMode.Center: 
                    CaptionTextTMProRef.alignment = MainTextTMProRef.alignment = TextAlignmentOptions.Center;
                    break;
                case BreakFast.TextAlignmentMode.Right: 
                    CaptionTextTMProRef.alignment = MainTextTMProRef.alignment = TextAlignmentOptions.MidlineRight; 
                    break;
            }
            // The edit areas turn this mode into an upper anchor, so alignment stays the same
            // while editing.
            MainTextAreaRef.TextAlignmentMode = c.TextAlignment;
            CaptionTextAreaRef.TextAlignmentMode = c.TextAlignment;
            //テキストフォントサイズはプレファレンスで決定
            switch (c.TextSize)
            {
                case TextSizeMode.Small:
                    MainTextTMProRef.fontSize    =    Pref.ElementLabelFontSize_Small;
                    MainTextAreaRef .FontSize    =    Pref.ElementLabelFontSize_Small; 
                    break;
                case TextSizeMode.Regular:
                    MainTextTMProRef.fontSize    =   Pref.ElementLabelFontSize_Legular;
                    MainTextAreaRef .FontSize    =   Pref.ElementLabelFontSize_Legular;
                    break;
                case TextSizeMode.Large:
                    MainTextTMProRef.fontSize   =   Pref.ElementLabelFontSize_Large;
                    MainTextAreaRef .FontSize   =   Pref.ElementLabelFontSize_Large;
                    break;
            }
            //キャプションフォントサイズはプレファレンスで決定
            CaptionTextTMProRef.fontSize = Pref.ElementLabelFontSize_Caption;
            CaptionTextAreaRef .FontSize = Pref.ElementLabelFontSize_Caption;

            //使用するURLをくっつける
            if (_elementTextRef.Content.LinkToURL)
            {
                MainTextTMProRef   .fontStyle = FontStyles.Underline;
                CaptionTextTMProRef.fontStyle = FontStyles.Underline;
            }
            else
            {
                MainTextTMProRef   .fontStyle = FontStyles.Normal;
                CaptionTextTMProRef.fontStyle = FontStyles.Normal;
            }
            // With no element colour, the element's own sprite goes on the background and the mask
            // object is shown; with a colour, the sprite is cleared and the mask hidden.
            if(_elementTextRef.ElementColor == ElementColorType.None)
            {
                BackgroundImageRef.sprite = _elementTextRef.CommonContent.BackgroundImageSprite;
                MaskBackgroundImageRef.gameObject.SetActive(true);
            }
            else
            {
                BackgroundImageRef.sprite = null;
                MaskBackgroundImageRef.gameObject.SetActive(false);
            }
            ContainerComponentRef.SetCommonData(_elementTextRef.CommonContent);
            UpdateErrorIcon();
        }
    }
    /// <summary>
    /// Shows the icon only when the background type is Video, the video path is not empty, and no
    /// file exists at that path; for example, a Video background whose path points to a deleted
    /// file shows the icon. Every other case hides it, including having no element.
    /// </summary>
    public void UpdateErrorIcon()
    {
        if(_elementTextRef is null)
        {
            ErrorIconImageRef.gameObject.SetActive(false);
            return;
        }
        if(_elementTextRef.CommonContent.BackgroundContentType != ImageType.Video)
        {
            ErrorIconImageRef.gameObject.SetActive(false);
            return;
        }
        if (string.IsNullOrEmpty(_elementTextRef.CommonContent.GetVideoPath()))
        {
            ErrorIconImageRef.gameObject.SetActive(false);
            return;
        }
        // File.Exists checks the local disk synchronously each time this runs.
        var videoExists = System.IO.File.Exists(_elementTextRef.CommonContent.GetVideoPath());
        ErrorIconImageRef.gameObject.SetActive(!videoExists);
    }

    /// <summary>
    /// The areas are hidden through the CanvasGroup rather than by deactivating them; ignoreLayout
    /// stops the hidden container from taking space in the parent layout.
    /// </summary>
    void SetTextAreaGroupActive(bool active)
    {
        TextAreaGroup.alpha = active? 1: 0;
        TextAreaGroup.blocksRaycasts = active;
        TextAreaGroup.interactable = active;
        TextAreaContainerLayoutElementRef.ignoreLayout = !active;
    }

    public void ShowTextArea()
    {
        // Stops a second call from rebinding the areas or resetting their text while either one is
        // already open.
        if (IsTextAreaActive)
            return;

        TextAreaContainerRef.gameObject.SetActive(true);

        MainTextAreaRef.ShowTextArea();
        CaptionTextAreaRef.ShowTextArea();        
        SetTextAreaGroupActive(true);
        // The areas are shown first and the editor is fetched afterwards, because the viewport and
        // inspector come from the editor.
        var editor = OnTextAreaActivate();

        MainTextAreaRef.ViewportBoundRectTransform = editor.ScrollRectRef.viewport;
        CaptionTextAreaRef.ViewportBoundRectTransform = editor.ScrollRectRef.viewport;
        // Takes the first TextInspectorController among the inspector's children; if there is none
        // this is null, and the areas' OnGUI then returns before drawing anything.
        textInspectorRef = editor.InspectorContentRef
                                 .GetComponentsInChildren<IElementInspector>()
                                 .Where(inspector => inspector is TextInspectorController)
                                 .FirstOrDefault() as TextInspectorController;
        MainTextAreaRef.TextInspectorController = textInspectorRef;
        CaptionTextAreaRef.TextInspectorController = textInspectorRef;

        // The areas start from the stored text without bullet markup, so the user edits the plain
        // text.
        MainTextAreaRef.Text = _elementTextRef.Content.ContentText;
        CaptionTextAreaRef.Text = _elementTextRef.Content.Caption;
        MainTextAreaRef.Focus();
        // Turns off the container's selection while editing and turns it back on in HideTextArea.
        ContainerComponentRef.SetSelectionActive(false);
    }
    public void HideTextArea()
    {
        TextAreaContainerRef.gameObject.SetActive(false);
        // Commits the inspector's text before the areas hide, while textInspectorRef still points
        // at the inspector found in ShowTextArea.
        OnFocusChangedTextArea(false);
        SetTextAreaGroupActive(false);

        if (MainTextAreaRef.IsActive)
            MainTextAreaRef.HideTextArea();
        if (CaptionTextAreaRef.IsActive)
            CaptionTextAreaRef.HideTextArea();
        ContainerComponentRef.SetSelectionActive(true);
    }

    /// <summary>
    /// ポップアップ表示前に呼び出す必要があるかもしれない
    /// </summary>
    public override void SetTheme(ThemeType themeType)
    {
        // Stores the theme before UpdateContent so the redraw uses the new theme's colour and
        // fonts.
        base.SetTheme(themeType);
        _themeType = themeType;
        UpdateContent();
    }

    void OnFocusChangedTextArea(bool focus)
    {
        if( !focus && textInspectorRef != null)
        {
            // Runs only when focus is lost and an inspector was found; the inspector decides
            // whether anything needs committing.
            textInspectorRef.CommitTextInvokeIfNeeded();
        }
    }


    /// <summary>
    /// Hides the base Start with `new` and calls it explicitly, so the base setup still runs before
    /// the icons are cleared.
    /// </summary>
    new void Start()
    {
        base.Start();
        //テキストエレメントのソケットは既にコード側で接続のアイコンを表示しておくため、何も表示しない。
        UpperConnectIcon.color = Color.clear;
        LowerConnectIcon.color = Color.clear;

        // The main area syncs with the inspector's main field and the caption area with its
        // caption field; ElementTextArea.OnGUI picks the direction from which inspector field has
        // focus.
        MainTextAreaRef.ReceiveInspectorText = (inspector) => inspector.InspectorMainTextAreaRef.text;
        MainTextAreaRef.SendToInspectorText = (inspector, text) => inspector.InspectorMainTextAreaRef.text = text;
        // Ctrl+Return in either area ends editing for both areas through HideTextArea.
        MainTextAreaRef.OnInvokedSubmit = HideTextArea;
        MainTextAreaRef.OnFocusChanged += OnFocusChangedTextArea;

        CaptionTextAreaRef.ReceiveInspectorText = (inspector) => inspector.InspectorCaptionTextAreaRef.text;
        CaptionTextAreaRef.SendToInspectorText = (inspector, text) => inspector.InspectorCaptionTextAreaRef.text = text;
        CaptionTextAreaRef.OnInvokedSubmit = HideTextArea;
        CaptionTextAreaRef.OnFocusChanged += OnFocusChangedTextArea;
    }


    /// <summary>
    /// Called every visible frame and from SetTheme; it does nothing until ElementRef is set.
    /// </summary>
    void UpdateContent()
    {
        //Textを更新
        if (ElementRef != null)
        {
            var text = ElementRef as ElementText;

            // Reads the editing copies, so the labels can show text that has not been committed to
            // Content yet.
            SetMainText   (text.EdittingText   .ApplyTextBullet(text.Content.TextSize,text.Content.ContentTextBullet));
            SetCaptionText(text.EdittingCaption.ApplyTextBullet(text.Content.CaptionBullet, CaptionTextIndentSize.Fixed));

            var      theme = Theme.GetTheme(ThemeType);

            //Color
            Color    color = theme.GetTextColor(ElementRef.CommonContent.GetFinalColor());
            CaptionTextTMProRef.color = MainTextTMProRef.color = color;
            // The edit areas always draw in black, whatever the theme's label colour is.
            UpdateTextAreaTheme(Color.black);

            //Font
            var fontMain    = theme   .GetFont(text.Content.ContentTextFontType);
            var fontCaption = theme   .GetFont(text.Content.CaptionFontType);
            // The font is assigned only when it differs, so the per-frame calls do not keep
            // re-setting the same asset.
            if (MainTextTMProRef.font != fontMain.Asset)
                MainTextTMProRef.font = fontMain.Asset;
            if (CaptionTextTMProRef.font != fontCaption.Asset)
                CaptionTextTMProRef.font = fontCaption.Asset;

            //背景画像
            if(text.CommonContent.BackgroundImageSprite != null)
            {
                var layout = BackgroundImageRef.GetComponent<LayoutElement>();
                var rtfSize = rectTransform.rect;
                var ratio = rtfSize.width / rtfSize.height;
                var sprite = text.CommonContent.BackgroundImageSprite;
                var imageRatio = (float)sprite.texture.width / sprite.texture.height;
                float width, height;
                // Scales the sprite so it covers the rect. For a 400×200 rect (ratio 2) and a
                // 1000×1000 image (ratio 1), the width is 400 and the height is 400. For a 200×400
                // rect (ratio 0.5), the height is 400 and the width is 400. Either way both sides
                // are at least the rect's size.
                if (ratio > imageRatio)
                {
                    width = rtfSize.width;
                    height = rtfSize.width * ((float)sprite.texture.height / sprite.texture.width);
                    layout.preferredWidth = width;
                    layout.preferredHeight = height;
                }
                else
                {
                    height = rtfSize.height;
                    width = rtfSize.height * ((float)sprite.texture.width / sprite.texture.height);
                    layout.preferredHeight = height;
                    layout.preferredWidth = width;
                }
            }
        }
    }
    void UpdateTextAreaTheme(Color textColor)
    {
        if (MainTextAreaRef != null)
            MainTextAreaRef.TextColor = textColor;
        if (CaptionTextAreaRef != null)
            CaptionTextAreaRef.TextColor = textColor;
    }

    void OnHideTextArea()
    {
        if (MainTextAreaRef.IsActive)
            MainTextAreaRef.HideTextArea();
        if (CaptionTextAreaRef.IsActive)
            CaptionTextAreaRef.HideTextArea();
    }

    /// <summary>
    /// Stops when not visible; otherwise redraws every frame and copies the container's background
    /// sprite into the mask.
    /// </summary>
    void Update()
    {
        //見えなかったら更新する必要もないかも
        if (!IsVisible)
            return;

        UpdateContent();

        MaskBackgroundImageRef.sprite = ContainerComponentRef.BackgroundImageRef.sprite;
    }

    /// <summary>
    /// 表示する期待値になったらテキストを表示し、期待値にならなかったら、テキストを非表示にする。
    /// </summary>
    static void SetText(TextMeshProUGUI text, string str, bool isTextAreaActive)
    {
        // Null, empty, or an active edit area hides the label and leaves its old text in place;
        // only a visible label gets the new string.
        if ((str == null || str.Length == 0) || isTextAreaActive)
            text.gameObject.SetActive(false);
        else
        {
            text.gameObject.SetActive(true);
            text.text = str;
        }
    }

    void SetMainText   (string str) => SetText(MainTextTMProRef , str, MainTextAreaRef .IsActive);
    void SetCaptionText(string str) => SetText(CaptionTextTMProRef, str, CaptionTextAreaRef.IsActive);

    /// <summary>
    /// When this element's size changes inside an ElementGroupCompornent, the group's layout is
    /// marked for rebuild at the end of the frame, so the group resizes to fit.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        var parent = GetComponentInParent<ElementGroupCompornent>();
        if (parent == null)
            return;
        StartCoroutine(LayoutAfter(parent.rectTransform));
    }
    IEnumerator LayoutAfter(RectTransform r)
    {
        // Waiting until the end of the frame puts the rebuild request after the current layout
        // pass.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.MarkLayoutForRebuild(r);
        yield return null;
    }
}
