/*
 * Declares the UI languages and the text sections that serve as the first lookup key for
 * SettingsManager.GetText.
 */
namespace BreakFast
{
	public class LanguageEnum
	{
		/// <summary>
		/// None is the first member, so default(LanguageType) is None.
		/// </summary>
		public enum LanguageType
		{
			None,
			Japanese,
			English,
		}

		/// <summary>
		/// Unity stores enum fields such as LanguageTextHelper.Section by integer value, so
		/// inserting or reordering members changes which section saved components point to.
		/// </summary>
		public enum SectionType
		{
			Menu,
			Dialog,
			ThemeName,
			PageInspector,
			CoverImageInspector,
			TextElementInspector,
			ImageElementInspector,
			MovieElementInspector,
			HeightInspector,
			ClippingInspector,
			ColorInspector,
			AnimationInspector,
			WidgetNames,
			WidgetInspector,
			TimerWidgetInspector,
			DiceWidgetInspector,
			WebCameraWidgetInspector,
			UniverseWidgetInspector,
			InspectorTitle,
			ContextMenu,
			PresentationMode,
			FileLoadError,
			LayoutGroupInspector,
			Tooltip,
			StatisticsInspector,
			MediaSelectorDialog,
			Cloud,
			SettingDialog,
			NumberingInspector,
			BFCloudInspector,
			Editor,
			WebVideoWidgetInspector,
			ChartWidgetInspector,
			PictogramWidgetInspector,
			HomeScreen,
			CloudUploadDialog,
			ScreenModeInspector,
			EmbedInspector,
			ElementPreset,
			PresenterInspector,
			Notification,
		}
	}
}
