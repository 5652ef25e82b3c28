/*
 * An IMGUITextArea for editing a text element in place. It applies alignment, colour and font size
 * to its GUI style, and keeps its LayoutElement height equal to the measured text height. On each
 * OnGUI it syncs with a TextInspectorController: it pulls text while an inspector field has focus
 * and pushes its own text otherwise. Ctrl+Return is caught here and handled at the end of the
 * frame. ReceiveInspectorText and SendToInspectorText must be set before an inspector is assigned,
 * because OnGUI calls them without null checks.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ElementTextArea : IMGUITextArea
{
    public Func<TextInspectorController, string> ReceiveInspectorText;
    public Action<TextInspectorController, string> SendToInspectorText;
    public Action OnInvokedSubmit;

    [SerializeField]
    UIPref uiPref;
    /// <summary>
    /// テキストエリアのサイズを更新する為に使う
    /// </summary>
    [SerializeField]
    LayoutElement layoutElementRef;
    float fontSize = 0;
    TextInspectorController textInspectorRef;

    BreakFast.TextAlignmentMode textAlignmentMode;
    /// <summary>
    /// Maps alignment to upper anchors, so text is always laid out from the top; a value not listed
    /// keeps the previous anchor.
    /// </summary>
    public BreakFast.TextAlignmentMode TextAlignmentMode
    {
        get => textAlignmentMode;
        set
        {
            textAlignmentMode = value;
            switch (value)
            {
                case BreakFast.TextAlignmentMode.Left: textAnchor = TextAnchor.UpperLeft; break;
                case BreakFast.TextAlignmentMode.Center: textAnchor = TextAnchor.UpperCenter; break;
                case BreakFast.TextAlignmentMode.Right: textAnchor = TextAnchor.UpperRight; break;
            }
        }
    }
    TextAnchor textAnchor;

    public float FontSize { get => fontSize; set => fontSize = value; }
    public Color TextColor { get; set; }

    public TextInspectorController TextInspectorController { get => textInspectorRef; set => textInspectorRef = value; }

    public override void ShowTextArea()
    {
        base.ShowTextArea();
        updateTextAreaHeight();
    }
    public override void HideTextArea()
    {
        base.HideTextArea();
        // With the inspector cleared, OnGUI stops drawing and syncing until a new one is assigned.
        textInspectorRef = null;
    }

    /// <summary>
    /// Set from the Ctrl+Return press until the deferred submit has run; OnGUI returns straight
    /// away while it is set.
    /// </summary>
    bool isInvokedSubmit = false;

    protected override float updateTextAreaHeight()
    {
        float height = base.updateTextAreaHeight();
        
        // Compares before overwriting, so an immediate layout rebuild is forced only when the
        // height really changed.
        bool needRebuild = layoutElementRef.preferredHeight != height;
        layoutElementRef.preferredHeight = height;
        layoutElementRef.CalculateLayoutInputHorizontal();
        layoutElementRef.CalculateLayoutInputVertical();
        if (needRebuild)
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutElementRef.GetComponent<RectTransform>());
        return height;
    }

    /// <summary>
    /// All eight style states get the same colour, so hover or focus never recolour the text; font
    /// size is rounded, for example 20.4 becomes 20.
    /// </summary>
    protected override void UpdateStyle()
    {
        base.UpdateStyle();
        style.alignment = textAnchor;
        style.normal.textColor = TextColor;
        style.hover.textColor = TextColor;
        style.active.textColor = TextColor;
        style.focused.textColor = TextColor;
        style.onNormal.textColor = TextColor;
        style.onHover.textColor = TextColor;
        style.onActive.textColor = TextColor;
        style.onFocused.textColor = TextColor;
        style.fontSize = Mathf.RoundToInt(fontSize);
        Skin.textArea = currentTextAreaStyle;
    }

    IEnumerator dispatchAfter( Action action)
    {
        yield return new WaitForEndOfFrame();
        action();
    }

    /// <summary>
    /// Handles Ctrl+Return before base.OnGUI, so the key is used here and does not reach the editor
    /// or insert a newline.
    /// </summary>
    protected override void OnGUI()
    {
        //コントロールキー同時押しを認識させかつ、
        //エディタ側へのイベント伝播を抑制する為に、ここで処理を完全に行う。
        if (isInvokedSubmit) 
            return;

        if (Event.current.isKey &&
            Event.current.type == EventType.KeyDown &&
            HasFocus &&
            LegacyKeyboardShortcut.GetKeyCtrl(KeyCode.Return))
        {
            // Runs at the end of the frame in this order: hide, then the submit callback
            // (ElementTextCompornent.HideTextArea), then clear the flag.
            Action submitAction = () =>
            {
                HideTextArea();
                OnInvokedSubmit?.Invoke();
                isInvokedSubmit = false;
            };
            StartCoroutine(dispatchAfter(submitAction));
            isInvokedSubmit = true;
            return;
        }

        // Without an inspector the area is not drawn at all, because base.OnGUI is skipped.
        if (textInspectorRef == null)
            return;


        base.OnGUI();
        // Text flows from the inspector while either of its fields has focus; otherwise this
        // area's text is pushed to the inspector.
        if (textInspectorRef.InspectorMainTextAreaRef.HasFocus ||
            textInspectorRef.InspectorCaptionTextAreaRef.HasFocus)
        {
            Text = ReceiveInspectorText(textInspectorRef);
        }
        else 
            SendToInspectorText(textInspectorRef, Text);
    }
}
