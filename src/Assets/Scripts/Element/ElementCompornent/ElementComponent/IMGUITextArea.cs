/*
 * Draws an editable IMGUI text area over the screen rectangle of this object's RectTransform,
 * clipped to the viewport rectangle, while the area is active. ShowTextArea turns drawing on, and
 * HideTextArea turns it off and drops keyboard focus. Focus only records a request, which OnGUI
 * carries out on a later event that is not a mouse press; once the control reports focus, the
 * caret is moved to the end. Both OnGUI and updateTextAreaHeight rebuild the style from a private
 * copy of Skin's textArea style and scale its font by the parent CanvasScaler factor, so text is
 * laid out in screen pixels while heights come back in canvas units. Edited text goes through
 * Algorithm.GetLFString and then GetNFCNormalizedString before it is stored, and focus changes are
 * reported through OnFocusChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RectTransformの上にIMGUIのTextAreaを描画するクラス。
/// ShowTextAreaからHideTextAreaまでの間、描画して編集できる。
/// </summary>
public class IMGUITextArea : MonoBehaviour
{
    /// <summary>
    /// GUIスタイル情報。textAreaのスタイルを元に描画する
    /// </summary>
    public GUISkin Skin;

    /// <summary>
    /// このテキストエリアのスタイル（Canvas上の大きさ）。
    /// UpdateStyleで毎回作り直すので、派生クラスはその後に値を変更する
    /// </summary>
    protected GUIStyle style;

    /// <summary>
    /// 現在使っているテキストエリアのスタイル
    /// </summary>
    protected GUIStyle currentTextAreaStyle;

    /// <summary>
    /// テキストエリアを表示する領域（スクロールのビューポート）。この外は描画しない
    /// </summary>
    public RectTransform ViewportBoundRectTransform { get; set; }

    /// <summary>
    /// テキストエリアのイベント
    /// フォーカス変化時に実行される
    /// </summary>
    public Action<bool> OnFocusChanged = (bool value) => { return; };

    private string _text = string.Empty;

    /// <summary>
    /// テキスト
    /// </summary>
    public string Text
    {
        get { return _text; }
        // A null value is stored as an empty string, so OnGUI's comparison and the GUIContent
        // built for measuring never receive null.
        set { _text = value ?? string.Empty; }
    }

    private bool _hasFocus;

    /// <summary>
    /// フォーカスを持っているときtrueを返す
    /// </summary>
    public bool HasFocus
    {
        get { return _hasFocus; }
    }

    private bool _isActive;

    /// <summary>
    /// テキストエリアを表示しているときtrueを返す
    /// </summary>
    public bool IsActive
    {
        get { return _isActive; }
    }

    /// <summary>
    /// The name is unique to each instance, so comparing it with GUI.GetNameOfFocusedControl tells
    /// this area apart from other IMGUI controls drawn in the same pass.
    /// </summary>
    private string controlName = Guid.NewGuid().ToString();
    private bool isFocusRequested;
    private bool isMoveTextEndRequested;
    private GUIStyle textAreaTemplate;

    #region 外部呼び出し用関数

    public virtual void ShowTextArea()
    {
        _isActive = true;
    }

    public virtual void HideTextArea()
    {
        _isActive = false;
        isFocusRequested = false;
        // Pending requests are dropped here so that a later ShowTextArea does not grab focus or
        // move the caret unasked.
        isMoveTextEndRequested = false;

        if (_hasFocus)
        {
            // Focus loss is reported here rather than in OnGUI, because OnGUI returns at once
            // while inactive and would never see the change.
            GUIUtility.keyboardControl = 0;
            _hasFocus = false;
            OnFocusChanged?.Invoke(false);
        }
    }

    /// <summary>
    /// 次の描画でフォーカスを与える
    /// </summary>
    public void Focus()
    {
        isFocusRequested = true;
    }

    #endregion

    #region GUI描画処理

    /// <summary>
    /// テキストの高さ（Canvas上の大きさ）を求める
    /// </summary>
    protected virtual float updateTextAreaHeight()
    {
        UpdateStyle();

        float scaleFactor = ScaleFactor;
        GUIContent content = new GUIContent(Text);
        float width = GetComponent<RectTransform>().rect.width * scaleFactor;

        // The text is measured at screen size and converted back to canvas units. For example,
        // with scale 2 and a rect 300 wide, it is measured at 600 px with the font doubled, and a
        // measured height of 80 px returns 40.
        return GetScaledStyle(scaleFactor).CalcHeight(content, width) / scaleFactor;
    }

    /// <summary>
    /// スタイルをSkinのtextAreaから作り直す
    /// </summary>
    protected virtual void UpdateStyle()
    {
        // The template is null only before the first call, so Skin is duplicated once for each
        // instance, and OnGUI's later writes to Skin.textArea leave the shared asset unchanged.
        if (textAreaTemplate == null)
        {
            // スタイルを書き換えるので、共有のSkinは複製して使う
            Skin = Instantiate(Skin);
            textAreaTemplate = new GUIStyle(Skin.textArea);
        }

        // A fresh copy on every call means values that a derived class changes after UpdateStyle
        // do not pile up from one frame to the next.
        style = new GUIStyle(textAreaTemplate);
        currentTextAreaStyle = style;
    }

    protected virtual void OnGUI()
    {
        if (!_isActive)
        {
            return;
        }

        UpdateStyle();

        float scaleFactor = ScaleFactor;
        GUIStyle scaledStyle = GetScaledStyle(scaleFactor);

        var cachedSkin = GUI.skin;
        // GUI.TextArea(Rect, string) draws with GUI.skin.textArea, so the scaled style is put into
        // the skin and the skin is made current for this pass.
        Skin.textArea = scaledStyle;
        GUI.skin = Skin;

        Rect viewportRect = ViewportBoundRectTransform != null
            ? Algorithm.GetCanvasRectangle(ViewportBoundRectTransform)
            : new Rect(0, 0, Screen.width, Screen.height);

        using (new GUI.ClipScope(viewportRect))
        {
            Rect rect = Algorithm.GetCanvasRectangle(GetComponent<RectTransform>());

            // Inside the ClipScope, coordinates are measured from the clip rectangle's corner, so
            // the area's canvas rectangle is moved by the viewport origin.
            Rect clippedRect = new Rect
            {
                x = rect.x - viewportRect.x,
                y = rect.y - viewportRect.y,
                width = rect.width,
                height = rect.height
            };

            GUI.SetNextControlName(controlName);
            var textareaText = GUI.TextArea(clippedRect, Text);
            if (Text != textareaText)
            {
                // The stored text can differ from what the control returned once it is normalized.
                // The next pass draws the normalized text, and the height is recomputed after each
                // edit.
                Text = Algorithm.GetNFCNormalizedString(Algorithm.GetLFString(textareaText));
                updateTextAreaHeight();
            }
        }

        bool focused = GUI.GetNameOfFocusedControl() == controlName;

        // フォーカスを与えた後、編集が始まったらカーソルをテキストの末尾へ移動する
        if (isMoveTextEndRequested && focused)
        {
            (GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor).MoveTextEnd();
            isMoveTextEndRequested = false;
        }

        // クリックのイベントではフォーカスを与えない（どのコントロールも取らないクリックはフォーカスを外すため）
        if (isFocusRequested && Event.current.type != EventType.MouseDown)
        {
            GUI.FocusControl(controlName);
            isFocusRequested = false;
            // Moving the caret is deferred because the TextEditor state for the focused control is
            // only looked up once the control reports focus on a later pass.
            isMoveTextEndRequested = true;
            focused = GUI.GetNameOfFocusedControl() == controlName;
        }

        if (focused)
        {
            // IMEの入力補助ウインドウはビューポートからの相対座標
            Input.imeCompositionMode = IMECompositionMode.On;
            if (Event.current.type == EventType.Repaint)
            {
                // The composition position is reported inside the clip scope, so on Repaint the
                // viewport origin is added to place the IME window in screen space.
                Input.compositionCursorPos += new Vector2(viewportRect.x, viewportRect.y);
            }
        }

        // フォーカスイベント
        if (_hasFocus != focused)
        {
            _hasFocus = focused;
            OnFocusChanged?.Invoke(_hasFocus);
        }

        // The skin that was current when OnGUI started is put back for any other IMGUI code drawn
        // afterwards.
        GUI.skin = cachedSkin;
    }

    /// <summary>
    /// Canvasのスケール
    /// </summary>
    private float ScaleFactor
    {
        get
        {
            var scaler = GetComponentInParent<CanvasScaler>();
            // A missing scaler, or a factor of zero or less, falls back to 1, which keeps the
            // division in updateTextAreaHeight finite.
            return (scaler != null && scaler.scaleFactor > 0) ? scaler.scaleFactor : 1.0f;
        }
    }

    /// <summary>
    /// 画面上の大きさに合わせたスタイル
    /// </summary>
    private GUIStyle GetScaledStyle(float scaleFactor)
    {
        GUIStyle scaledStyle = new GUIStyle(style);
        // The font size is rounded to whole pixels; for example, size 14 at scale 1.5 becomes 21.
        scaledStyle.fontSize = Mathf.RoundToInt(style.fontSize * scaleFactor);
        return scaledStyle;
    }

    #endregion
}
