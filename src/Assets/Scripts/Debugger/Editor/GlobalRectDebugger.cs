/*
 * Holds static rectangles for debugging, and fills a given rectangle on screen with a solid tinted
 * white texture through IMGUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GlobalRectDebugger : MonoBehaviour
{
    public static List<Rect> Rects = new List<Rect>();
    public static Rect EditorViewportRect = new Rect();

    void DrawTextureOnGUI(Rect rect, Color color)
    {
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 1.0f, color, 0f, 0f);
    }

}
