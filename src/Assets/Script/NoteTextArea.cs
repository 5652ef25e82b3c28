/*
 * Overlays an IMGUI text field on this RectTransform while editing and otherwise shows the text
 * through the TextMeshPro label. BeginTextEdit sets flags that the next OnGUI call uses to focus
 * the field. Update caches the IME and raw input strings each frame for OnGUI's Return handling.
 * When the field loses keyboard focus, OnTextEditDone receives the text and editing ends. Return
 * needs a second press, unless a plain key release came first, so that Return pressed to confirm
 * IME input does not submit.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

using Event = UnityEngine.Event;
using UI = UnityEngine.UI;
using Object = UnityEngine.Object;
using TMPro;


[ExecuteInEditMode]
public class NoteTextArea : MonoBehaviour
{
    [Serializable]
    public class OnTextEditDoneEvent : UnityEvent<string> { }

    public Transform Viewport;
    public GUISkin GUISkin;
    GUISkin _HighDPIGUISkin;
    public TextMeshProUGUI LabelTMProRef;
    public UI.Image BackgroundImageRef;

    public Color LabelTextColor = Color.black;
    public OnTextEditDoneEvent OnTextEditDone = new OnTextEditDoneEvent();
    /// <summary>
    /// A unique control name per instance, so focus checks and requests target only this field.
    /// </summary>
    string _textAreaID = System.Guid.NewGuid().ToString();
    string _edittingText = "";
    RectTransform _rtf;

    bool _isFocusText;
    bool _editable;
    bool _bangEditText;
    /// <summary>
    /// Armed by a plain key release or a first Return; the next Return submits. An active IME
    /// composition disarms it.
    /// </summary>
    bool _isSubmitReady;
    bool _isEnterPressed;
    /// <summary>
    /// Set on BeginTextEdit and cleared by the first non-Return key event, so key events still in
    /// flight when editing starts are swallowed.
    /// </summary>
    bool _submitOnBegin;

    string compositionString = "";
    string rawInputString = "";

    public bool HasEditFocus { get { return _isFocusText; } }

    public string EdittingText { 
        get{ return _edittingText; }
        set {
            _edittingText = value;
            if (LabelTMProRef != null)
            {
                LabelTMProRef.text = _edittingText;
            }
        }
    }

    void Start()
    {
        _rtf = GetComponent<RectTransform>();
        // A copy, so the font scaling in OnGUI does not alter the shared skin asset.
        _HighDPIGUISkin = Instantiate(GUISkin);
    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        var textAreaImage = BackgroundImageRef;
        if (_editable)
        {
            textAreaImage.color = Color.white;
        }
        else
        {
            textAreaImage.color = Color.clear;
        }

        compositionString = Input.compositionString;
        rawInputString = Input.inputString;
    }

    public void BeginTextEdit()
    {
        _editable = true;
        _bangEditText = true;
        _submitOnBegin = true;
    }

    /// <summary>
    /// World corners run bottom-left, top-left, top-right, bottom-right. World coordinates are read
    /// as screen pixels, and y is flipped to IMGUI's top-down origin. For example, with a screen
    /// height of 1080, a top-left y of 800 and a bottom-right y of 600 give a rect y of 280 and a
    /// height of 200.
    /// </summary>
    static Rect GetWorldRectangle(RectTransform r)
    {
        var corners = new Vector3[4];
        r.GetWorldCorners(corners);
        return new Rect(corners[1].x, Screen.height - corners[1].y, corners[3].x - corners[1].x, corners[1].y - corners[3].y);
    }


    void OnGUI()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        var canvasScaler = GetComponentInParent<UI.CanvasScaler>();

        // Scales the base font size by the canvas scale, so 14 at scale 1.5 becomes 21.
        _HighDPIGUISkin.textField.fontSize = Mathf.RoundToInt(GUISkin.textField.fontSize * canvasScaler.scaleFactor);

        var cachedSkin = GUI.skin;
        GUI.skin = _HighDPIGUISkin;

        // Viewportスクローススタック領域求める
        var vp_rect = Viewport.GetComponent<RectTransform>();
        var viewport = GetWorldRectangle(vp_rect);
        using (new GUI.ClipScope(viewport))
        {
            // RectTransformのサイズから表示領域を求める
            var field_rect = GetWorldRectangle(_rtf);
            GUI.SetNextControlName(_textAreaID);


            bool hasIMEComposition = false;
            // Inside the ClipScope, GUI coordinates are relative to the clip rectangle, so the
            // viewport origin is subtracted.
            var guiRect = new Rect(field_rect.x - viewport.x, field_rect.y - viewport.y, field_rect.width, field_rect.height);
            if (_editable)
            {
                if (hasIMEComposition)
                {
                    GUI.TextField(guiRect, "");
                }
                else
                {
                    var editedText = GUI.TextField(guiRect, EdittingText);

                    if (EdittingText != editedText)
                    {
                        editedText = Algorithm.GetNFCNormalizedString(editedText.GetLFString());
                        EdittingText = editedText;
                    }
                }

                // 編集中は本来のラベルは描画しない
                LabelTMProRef.color = Color.clear;
            }
            else
            {
                if (hasIMEComposition)
                {
                    GUI.Label(guiRect, "");
                    LabelTMProRef.color = Color.clear;
                }
                else
                {
                    LabelTMProRef.text = EdittingText;
                    LabelTMProRef.color = LabelTextColor;
                }
            }
        }

        var isAttachFocus = GUI.GetNameOfFocusedControl() == _textAreaID;
        // This is true only on the call where focus goes from held to lost.
        var loseFocus = _isFocusText && !isAttachFocus;
        _isFocusText = isAttachFocus;

        if (Input.compositionString.Length > 0)
        {
            _isSubmitReady = false;
        }

        if (Event.current.isKey && _isFocusText)
        {
            // This returns from OnGUI before the skin is restored and before the focus handling at
            // the end.
            if (_submitOnBegin && Event.current.type == EventType.KeyDown)
            {
                return;
            }
            if (_submitOnBegin && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.None))
            {
                GUI.FocusControl("");
            }
            else
            {
                _submitOnBegin = false;
            }

            // The release of a non-Return key with no pending IME or raw input arms submit.
            if (compositionString.Length < 1 && rawInputString.Length < 1 && Event.current.type == EventType.KeyUp && (Event.current.keyCode != KeyCode.Return && Event.current.keyCode != KeyCode.None))
            {
                _isSubmitReady = true;
            }

            // Clearing focus here submits. The loss is detected on a later OnGUI call, because
            // loseFocus was computed earlier.
            if (Event.current.keyCode == KeyCode.Return)
            {
                if (_isSubmitReady)
                {
                    _isSubmitReady = false;
                    GUI.FocusControl("");
                }
                else
                {
                    _isSubmitReady = true;
                }
            }

            if (Event.current.keyCode == KeyCode.A && Event.current.control)
            {
                // Reaches the TextEditor state of the focused control to select its whole text.
                var controlID = GUIUtility.keyboardControl;
                var editor = GUIUtility.GetStateObject(typeof(TextEditor), controlID);
                var te = editor as TextEditor;
                te.SelectAll();
            }
        }

        // foucusしている場合は、IMEの入力補助ウインドウがViewport外に表示できないためViewportからの相対座標として移動させる
        if (_isFocusText && Event.current.type == EventType.Repaint)
        {
            Input.compositionCursorPos += new Vector2(viewport.x, viewport.y);
        }

        GUI.skin = cachedSkin;

        // Runs only on the lost-focus transition, so the event fires once per edit.
        if (loseFocus)
        {
            OnTextEditDone.Invoke(EdittingText);
            _editable = false;
        }

        // This comes after the field is drawn, so a control with this name exists when focus is
        // requested.
        if (_bangEditText)
        {
            _bangEditText = false;
            GUI.FocusControl(_textAreaID);
        }
    }
}
