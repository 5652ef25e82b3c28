namespace BreakFast
{
    // The values are stored in documents (plist "type"/"members") and in the JSON for the viewer as numbers.
    // Do not reorder; append new values at the end. See Migration for the numbers older documents used.

    /// <summary>
    /// 要素の種類
    /// </summary>
    public enum ElementType
    {
        Text = 0,
        Image = 1,
        Separator = 2,
        Widget = 3,
        Embed = 4,
    }

    /// <summary>
    /// 画像要素の種類
    /// </summary>
    public enum ImageType
    {
        SingleImage = 0,
        Video = 1,
        WebVideo = 2,

        // 別名 (古いコードの呼び方)
        Picture = SingleImage,
        Image = SingleImage,
        ImageFile = SingleImage,
        File = SingleImage,
        Default = SingleImage,
        Single = SingleImage,
        VideoStreaming = WebVideo,
    }

    /// <summary>
    /// 要素の色 (テーマの色を参照する)
    /// </summary>
    public enum ElementColorType
    {
        None,
        Plain,
        Sub,
        Primal,
    }

    public enum AnimationMode
    {
        None,
        Secret,
    }

    public enum ScrollMode
    {
        Off,
        On,
    }

    /// <summary>
    /// グループのレイアウト
    /// </summary>
    public enum ElementLayoutType
    {
        Vertical,
        Horizontal, // 非対応 (Document version 3 で Grid に変換される)
        Grid,
        Frame,
    }

    public enum GridLayoutType
    {
        Tile2,
        Tile3,
        Tile4,
        ListLeft,
        ListRight,
        WingEdge,
    }

    public enum FrameLayoutType
    {
        StepLeft,
        StepRight,
        BrickTop,
        BrickBottom,
    }

    public enum VerticalAlignType
    {
        Middle,
    }

    public enum HightType
    {
        High = 0,
        Medium = 1,
        Low = 2,
    }

    public enum TextSizeMode
    {
        Small,
        Regular,
        Large,
    }

    public enum TextAlignmentMode
    {
        Left,
        Center,
        Right,
    }

    public enum TextVerticalAlignmentMode
    {
        Top,
        Center,
        Bottom,
    }

    public enum TextBulletMode
    {
        None,
        FilledCircle,
        Number,
    }

    /// <summary>
    /// ThemeBook のフォント (auto / primal / sub)
    /// </summary>
    public enum ElementFontType
    {
        Auto,
        Primal,
        Sub,
    }

    /// <summary>
    /// 画像の切り抜き方
    /// </summary>
    public enum ClipMode
    {
        Fit = 0,
        Fill = 1,
        Circle = 2,
        Square = 3,
        Block = 4,
    }

    /// <summary>
    /// 画像の切り抜き位置
    /// </summary>
    public enum AlignmentMode
    {
        CenterMiddle,
        LeftMiddle,
        CenterTop,
        RightMiddle,
        CenterBottom,

        // 別名
        Center = CenterMiddle,
    }

    public enum WebVideoService
    {
        None,
        YouTube,
        Vimeo,
    }

    /// <summary>
    /// ウィジェットの種類
    /// </summary>
    /// <remarks>
    /// Document version 5 までは 4 が WebVideo だった (現在は ImageType.WebVideo の画像要素)。
    /// それ以降の値は 1 つずつ詰めている。
    /// </remarks>
    public enum WidgetType
    {
        Timer = 0,
        Dice = 1,
        WebCamera = 2,
        Universe = 3,
        Chart = 4,
        Pictogram = 5,
    }
}
