using System;
using UnityEngine;

/// <summary>
/// The colours of the menu bar, its menus and the context menu (Resources "MenuBar/MenuColors").
/// </summary>
[CreateAssetMenu(menuName = "MenuBar/MenuColors")]
public class MenuColors : ScriptableObject
{
    /// <summary>
    /// The colours of one part in its normal, focused (pointer over) and submitted (pressed or open) state
    /// </summary>
    [Serializable]
    public class ColorSet
    {
        public Color MainColor = Color.white;
        public Color FocusColor = Color.white;
        public Color SubmitColor = Color.white;
    }

    [Header("Disabled Item")]
    public Color DisableText = new Color(0.60f, 0.60f, 0.60f, 1.00f);
    public Color DisableBackground = new Color(0.93f, 0.93f, 0.93f, 1.00f);

    [Header("Labels")]
    public ColorSet Text = new ColorSet
    {
        MainColor = Color.black,
        FocusColor = Color.white,
        SubmitColor = Color.white,
    };

    [Header("Menus Of The Menu Bar")]
    public ColorSet MenuBar = new ColorSet
    {
        MainColor = new Color(0.96f, 0.96f, 0.96f, 1.00f),
        FocusColor = new Color(0.88f, 0.88f, 0.88f, 1.00f),
        SubmitColor = new Color(0.20f, 0.47f, 0.95f, 1.00f),
    };

    [Header("Items")]
    public ColorSet Item = new ColorSet
    {
        MainColor = Color.white,
        FocusColor = new Color(0.20f, 0.47f, 0.95f, 1.00f),
        SubmitColor = new Color(0.12f, 0.36f, 0.80f, 1.00f),
    };
}
