/*
 * Checks keyboard and mouse shortcuts through the legacy Input API and builds the shortcut labels
 * shown in menus. Editing shortcuts return false while an IMGUI text area holds the keyboard, so
 * those keys go to the text. File commands (save, save as, open, new, close, quit) are not gated
 * this way.
 */
using UnityEngine;

/// <summary>
/// キーボードショートカットの判定と、メニューに表示するショートカットのラベル
/// </summary>
public static class KeyboardShortcut
{
    /// <summary>
    /// Ctrlキーが押されているか
    /// </summary>
    public static bool IsCtrl
    {
        get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
    }

    /// <summary>
    /// Shiftキーが押されているか
    /// </summary>
    public static bool IsShift
    {
        get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
    }

    /// <summary>
    /// IMGUIのテキストエリアがキーボードを持っているか。その間、編集のキーはテキストのもの
    /// </summary>
    public static bool IsTextEditing
    {
        // A keyboardControl of 0 means no IMGUI control holds keyboard focus.
        get { return GUIUtility.keyboardControl != 0; }
    }

    #region ラベル

    /// <summary>
    /// Ctrl + キー のラベル
    /// </summary>
    public static string CTRL_(string key)
    {
        // <mspace> is a TextMeshPro rich-text tag that sets a fixed character width for the key
        // text.
        return "Ctrl + <mspace=0.5em>" + key;
    }

    /// <summary>
    /// Ctrl + Shift + キー のラベル
    /// </summary>
    public static string CTRL_SHIFT_(string key)
    {
        return "Ctrl + Shift + <mspace=0.5em>" + key;
    }

    /// <summary>
    /// 削除のラベル
    /// </summary>
    public static string Delete
    {
        get { return "Delete"; }
    }

    #endregion

    #region 判定

    /// <summary>
    /// Each check is true only in the frame the key goes down, with the modifiers in the required
    /// state.
    /// </summary>
    public static bool GetKeyUndo() => !IsTextEditing && getKeyCtrl(KeyCode.Z);
    public static bool GetKeyRedo() => !IsTextEditing && getKeyCtrlShift(KeyCode.Z);
    public static bool GetKeyCopy() => !IsTextEditing && getKeyCtrl(KeyCode.C);
    public static bool GetKeyPaste() => !IsTextEditing && getKeyCtrl(KeyCode.V);
    public static bool GetKeyDuplicate() => !IsTextEditing && getKeyCtrl(KeyCode.D);
    public static bool GetKeyCut() => !IsTextEditing && getKeyCtrl(KeyCode.X);
    public static bool GetKeySelectAll() => !IsTextEditing && getKeyCtrl(KeyCode.A);
    public static bool GetKeyInvokeSave() => getKeyCtrl(KeyCode.S);
    public static bool GetKeyInvokeSaveAs() => getKeyCtrlShift(KeyCode.S);
    public static bool GetKeyInvokeOpen() => getKeyCtrl(KeyCode.O);
    public static bool GetKeyInvokeNew() => getKeyCtrl(KeyCode.N);
    public static bool GetKeyInvokeClose() => getKeyCtrl(KeyCode.W);
    public static bool GetKeyInvokeQuit() => getKeyCtrl(KeyCode.Q);
    public static bool GetKeyInvokeGroup() => !IsTextEditing && getKeyCtrl(KeyCode.G);
    public static bool GetKeyInvokeUnGroup() => !IsTextEditing && getKeyCtrlShift(KeyCode.G);

    /// <summary>
    /// Delete または BackSpace が押されたか
    /// </summary>
    public static bool GetKeyDelete()
    {
        // Either Delete or Backspace counts as delete.
        return !IsTextEditing && (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace));
    }

    /// <summary>
    /// コンテキストメニューを開く操作（右クリック）がされたか
    /// </summary>
    public static bool GetContextMenuCommand()
    {
        // Mouse button 1 is the right button.
        return Input.GetMouseButtonDown(1);
    }

    /// <summary>
    /// Ctrl + キー（Shiftなし）がこのフレームで押されたか
    /// </summary>
    private static bool getKeyCtrl(KeyCode key)
    {
        // Shift must be up, so Ctrl+Shift+Z fires only Redo and not Undo as well.
        return IsCtrl && !IsShift && Input.GetKeyDown(key);
    }

    /// <summary>
    /// Ctrl + Shift + キー がこのフレームで押されたか
    /// </summary>
    private static bool getKeyCtrlShift(KeyCode key)
    {
        return IsCtrl && IsShift && Input.GetKeyDown(key);
    }

    #endregion
}
