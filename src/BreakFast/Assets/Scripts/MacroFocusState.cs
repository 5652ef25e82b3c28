namespace BreakFast
{
	/// <summary>
	/// どの領域にフォーカスがあるか (MainController.ClassifyFocusArea)
	/// </summary>
	public enum MacroFocusState
	{
		None,
		Notebook,
		Page,
		Editor,
		Inspector,
	}
}
