/*
 * Opens TargetURL through Application.OpenURL when the object is clicked; a null or empty URL does
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// クリックでTargetURLを開くテキスト（リンクの文字列のコンポーネント）
/// </summary>
public class TextMeshProHyperLink : MonoBehaviour, IPointerClickHandler
{
	public string TargetURL = "";

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(TargetURL))
		{
			Application.OpenURL(TargetURL);
		}
	}
}
