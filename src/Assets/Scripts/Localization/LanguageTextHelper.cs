/*
 * Localizes the text component on the same GameObject from Section and Key at Start; UpdateText
 * can be called again to refresh it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BreakFast
{
	public class LanguageTextHelper : MonoBehaviour
	{
		public LanguageEnum.SectionType Section;
		public string Key;

		void Start()
		{
			UpdateText();
		}

		public void UpdateText()
		{
			var textMesh = this.GetComponent<TextMeshProUGUI>();

			if (textMesh != null)
			{
				// TextMeshProUGUI takes precedence over legacy Text, and with neither present
				// nothing changes. The layout is rebuilt at once so sizes match the new string.
				textMesh.text = SettingsManager.Instance.GetText(Section, Key, textMesh.text);
				LayoutRebuilder.ForceRebuildLayoutImmediate(textMesh.rectTransform);
			}
			else
			{
				var text = this.GetComponent<Text>();
				if (text != null)
				{
					text.text = SettingsManager.Instance.GetText(Section, Key, text.text);
					LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
				}
			}
		}
	}
}
