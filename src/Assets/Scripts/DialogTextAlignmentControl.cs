/*
 * Left-aligns the dialog text (midline-left) when TextMeshPro's preferred width exceeds the
 * RectTransform width, meaning it will wrap; otherwise it is centered. It acts only when
 * UpdateAlignment is called.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// ダイアログのメッセージの揃え方を決めるクラス
/// 1行に収まるときは中央揃え、折り返すときは左揃えにする
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class DialogTextAlignmentControl : MonoBehaviour
{
	public void UpdateAlignment()
	{
		var label = GetComponent<TextMeshProUGUI>();
		float width = GetComponent<RectTransform>().rect.width;

		label.alignment = label.preferredWidth > width
			? TextAlignmentOptions.MidlineLeft
			: TextAlignmentOptions.Center;
	}
}
