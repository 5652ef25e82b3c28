namespace BreakFast
{
    // ElementWidget.ToString の見出し (nameof) に使うウィジェットの名前。
    // 中身は ElementWidget.ContentType のそれぞれの構造体にある。

    /// <summary>サイコロ (ContentTypeDice)</summary>
    public static class ElementWidgetDice { }

    /// <summary>ユニバース (ContentTypeUniverse)</summary>
    public static class ElementWidgetUniverse { }

    /// <summary>グラフ (ContentTypeChart)</summary>
    public static class ElementWidgetChart { }

    /// <summary>ピクトグラム (ContentTypePictogram)</summary>
    public static class ElementWidgetPictogram { }
}
