/*
 * Shows an update notice with a date and a message, and opens the stored hyperlink when any link
 * in the message text is clicked. The DateTime overload formats the date with dots between its
 * parts and then calls the string overload. A null or empty message falls back to a localized
 * default, and the close button, wired in Awake, hides the object.
 */
using BreakFast;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpdateMessage : MonoBehaviour, IPointerClickHandler
{
	/// <summary>
	/// 更新遅延のハイパーリンク
	/// </summary>
	string hyperLinkUrl = "https://vendor.example/breakfast/";

	[SerializeField]
	TextMeshProUGUI dateText = null;
	[SerializeField]
	TextMeshProUGUI messageText = null;

	[SerializeField]
	Button closeButton = null;

	public string GetHyperLinkUrl()
	{
		return hyperLinkUrl;
	}

	public void SetHyperLinkUrl(string url)
	{
		hyperLinkUrl = url;
	}

	/// <summary>
	/// メッセージ内のハイパーリンクがクリックされたときにリンク先を開く
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		// クリック位置のインデックスを取得する
		var pos = eventData.position;
		// A null camera matches a Screen Space Overlay canvas. The link index is only tested
		// against -1, so every link opens the same hyperLinkUrl.
		var index = TMP_TextUtilities.FindIntersectingLink(messageText, pos, null);
		// -1はハイパーリンクではない
		if (index > -1)
		{
			if (Algorithm.IsValidUrl(hyperLinkUrl))
			{
				Algorithm.SafeOpen(hyperLinkUrl);
			}
		}
	}

	public string GetDefaultMessage()
	{
		return LanguageHelper.GetString(LanguageEnum.SectionType.HomeScreen, "DefaultUpdateMessage");
	}

	/// <summary>
	/// 更新日とメッセージの設定
	/// </summary>
	/// <param name="date"></param>
	/// <param name="message"></param>
	public void SetMessage(DateTime date, string message = null)
	{
		SetMessage(date.ToString("yyyy.MM.dd"), message);
	}

	/// <summary>
	/// 更新日とメッセージの設定
	/// </summary>
	/// <param name="date"></param>
	/// <param name="message"></param>
	public void SetMessage(string date, string message = null)
	{
		if (string.IsNullOrEmpty(message))
		{
			message = GetDefaultMessage();
		}

		dateText.text = date;
		messageText.text = message;
	}

	/// <summary>
	/// メッセージを表示する
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// メッセージを非表示にする
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void onClickClose()
	{
		Hide();
	}

	void Awake()
	{
		closeButton.onClick.AddListener(onClickClose);
	}
}
