using UnityEngine;

/// <summary>
/// 旧Input（UnityEngine.Input）によるキーボードショートカットの判定。
/// IMGUIのイベントがテキストエリアに使われた後（OnGUIの中）でも判定できる
/// </summary>
public static class LegacyKeyboardShortcut
{
    /// <summary>
    /// Ctrlが押されていて、キーがこのフレームで押されたか
    /// </summary>
    public static bool GetKeyCtrl(KeyCode key)
    {
        return KeyboardShortcut.IsCtrl && Input.GetKeyDown(key);
    }
}
