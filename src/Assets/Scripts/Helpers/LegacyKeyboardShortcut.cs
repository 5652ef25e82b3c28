using UnityEngine;

/// <summary>
/// IMGUI（OnGUI）のイベントによるキーボードショートカットの判定
/// </summary>
public static class LegacyKeyboardShortcut
{
    /// <summary>
    /// 現在のイベントが Ctrl + キー の押下か。OnGUIの中で呼ぶ
    /// </summary>
    public static bool GetKeyCtrl(KeyCode key)
    {
        Event current = Event.current;
        return current != null &&
               current.type == EventType.KeyDown &&
               current.control &&
               current.keyCode == key;
    }
}
