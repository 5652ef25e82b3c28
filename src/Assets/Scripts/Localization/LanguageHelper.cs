/*
 * Gives shorthand access to localized strings: each section-specific getter fixes one SectionType
 * and forwards its key to SettingsManager.Instance.GetText, which must be available before any
 * call. It also maps the OS language to a LanguageType and formats byte counts for display.
 */
using UnityEngine;

namespace BreakFast
{
	public static class LanguageHelper
	{
		/// <summary>
		/// Every system language other than Japanese maps to English, so None is never returned.
		/// </summary>
		public static LanguageEnum.LanguageType GetLanguageByOs()
		{
			if (Application.systemLanguage == SystemLanguage.Japanese)
				return LanguageEnum.LanguageType.Japanese;
			else
				return LanguageEnum.LanguageType.English;
		}

		public static string GetMenuCaption(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.Menu, key);
		}

		public static string GetContextMenuCaption(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.ContextMenu, key);
		}

		public static string GetDialogString(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.Dialog, key);
		}

		public static string GetWidgetName(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.WidgetNames, key);
		}

		public static string GetPresentationModeName(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.PresentationMode, key);
		}

		public static string GetTooltipText(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.Tooltip, key);
		}

		public static string GetLoadErrorString(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.FileLoadError, key);
		}

		public static string GetElementPresetString(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.ElementPreset, key);
		}

		public static string GetString(LanguageEnum.SectionType section, string key)
		{
			return SettingsManager.Instance.GetText(section, key);
		}

		public static string GetCloudPlanName(BreakFast.Cloud.CloudProfile.PlanType planType)
		{
			// The key is "Plan" followed by the enum member's name, so a member named X is looked
			// up as "PlanX", and renaming a member changes its key.
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.Cloud, "Plan" + planType);
		}

		public static string GetUploadDialogString(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.CloudUploadDialog, key);
		}

		public static string GetNotificationString(string key)
		{
			return SettingsManager.Instance.GetText(LanguageEnum.SectionType.Notification, key);
		}

		public static string GetFileSizeString(long fileLength)
		{
			// Converts bytes to binary megabytes: 1,572,864 bytes gives 1.5, printed as "1.5MB".
			float size = System.Convert.ToSingle(fileLength) / 1024f / 1024f;
			// Switches to GB at 1000 MB but divides by 1024, so 1000 MB shows as "0.98GB".
			// ToString uses the current culture, so the decimal separator may be a comma.
			if (size >= 1000f)
			{
				return (size / 1024f).ToString("F2") + "GB";
			}
			else
			{
				return (size).ToString("F1") + "MB";
			}
		}

		public static string AppendExperimental(this string text)
		{
			return text + " (Experimental)";
		}
	}
}
