namespace BreakFast
{
    /// <summary>
    /// Presentation のテーマ。ThemeBook ごとに 1 つ。
    /// </summary>
    /// <remarks>
    /// ドキュメントと JSON には数値で保存される。ThemeInspectorController のトグルの並びと同じ順番。
    /// </remarks>
    public enum ThemeType
    {
        FlatYellow = 0,
    }
}
