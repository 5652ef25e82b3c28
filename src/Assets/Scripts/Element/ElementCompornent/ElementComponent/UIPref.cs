/*
 * Font sizes for element labels (small, regular, large, caption), held in a ScriptableObject asset
 * that is created from the asset menu.
 */
using UnityEngine;

/// <summary>
/// UIの表示に関するプレファレンス（テキストエレメントのフォントサイズなど）
/// </summary>
[CreateAssetMenu(menuName = "BreakFast/UIPref")]
public class UIPref : ScriptableObject
{
    [Header("Element Label Font Size")]
    public float ElementLabelFontSize_Small = 17;
    public float ElementLabelFontSize_Legular = 20;
    public float ElementLabelFontSize_Large = 28;
    public float ElementLabelFontSize_Caption = 11;
}
