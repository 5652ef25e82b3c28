using BreakFast;

/// <summary>
/// インスペクターが作った変更 1 件 (oldElement を newElement に置き換える)
/// </summary>
public class ModifyElement {
    /// <summary>
    /// Both fields default to null until the creator assigns them.
    /// </summary>
    public Element oldElement;
    public Element newElement;
}
