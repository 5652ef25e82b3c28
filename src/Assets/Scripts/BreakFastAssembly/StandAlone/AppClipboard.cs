/*
 * Wraps the system clipboard: text goes through Unity's system copy buffer, images go through the
 * native plugin, and the Data slot holds structured app payloads separately. GetString screens out
 * one unsupported XML source, and otherwise returns the clipboard text unchanged, including text
 * that is not XML at all.
 */
using UnityEngine;
using System.Xml;

public static class AppClipboard {
    public readonly static string Empty = string.Empty;
    /// <summary>
    /// Initialized to the empty marker subclass, so the slot is not null unless something assigns
    /// null.
    /// </summary>
    public static ClipboardData Data = new ClipboardDataEmpty();
    public static bool HasOutsideTextData {
        get {
            if (string.IsNullOrEmpty(GUIUtility.systemCopyBuffer)) {
                return false;
            } else {
                return true;
            }
        }
    }

    public static bool HasOutsideImageData { 
        get {
            return NativePluginAPI.HasClipboardImage(); 
        }
    }

    public static Texture2D GetImageAsTexture2D()
    {
        return NativePluginAPI.GetClipboardImage();
    }

    public static string GetString() {
        if (HasOutsideTextData) {
            string clipBoardString = GUIUtility.systemCopyBuffer;
            try {
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver keeps LoadXml from fetching external DTDs or entities
                // named in the clipboard text.
                doc.XmlResolver = null;
                doc.LoadXml(clipBoardString);

                XmlNode firstNode = doc.FirstChild;

                // Check for Adobe Illustrator Format
                if (firstNode.Name == "#comment" && firstNode.InnerText.Contains("Adobe Illustrator")) {
                    Debug.LogError("Adobe Illustrator Data is not supported.");
                    return string.Empty;
                }
                return clipBoardString;
            } catch (System.Exception) {
                return clipBoardString;
            }
        }
        return string.Empty;
    }

    public static void Clear() {
        // Only the system buffer is emptied. Data keeps whatever app payload it held.
        GUIUtility.systemCopyBuffer = AppClipboard.Empty;
    }
}
