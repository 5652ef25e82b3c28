/*
 * Shared debug colors: pure red, green and blue, each at 0.25 alpha so content beneath stays
 * visible.
 */
using UnityEngine;

public static class DebugUtils
{
    public readonly static Color Red = new Color(1, 0f, 0f, 0.25f);
    public readonly static Color Green = new Color(0, 1f, 0f, 0.25f);
    public readonly static Color Blue = new Color(0, 0f, 1f, 0.25f);

    public static void DrawRectOnGUI(Rect rect, Color color)
    {
    }
}
