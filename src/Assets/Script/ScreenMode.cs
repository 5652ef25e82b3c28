namespace BreakFast
{
    /// <summary>
    /// プレゼンテーションの最大横幅の取得方法 (Page.ContentType.screenMode)
    /// </summary>
    /// <remarks>
    /// 値は Page.ContentType のコメントのコード。
    /// 0: screenWidth を使用 (手動)
    /// 1: screenWidth と Mobile 端末のアスペクト比から算出 (自動)
    /// 3: Mobile 端末のアスペクト比を使用 (全幅)
    /// </remarks>
    public enum ScreenMode
    {
        MaxWidth = 0,
        Auto = 1,
        Full = 3,
    }
}
