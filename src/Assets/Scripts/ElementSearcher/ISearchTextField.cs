/// <summary>
/// 検索用テキストフィールドのイベントを受け取るインターフェース（InspectorTextField.AddEvent）
/// </summary>
public interface ISearchTextField
{
    /// <summary>
    /// フォーカスが変化したとき
    /// </summary>
    void OnFocusChanged(bool focus);

    /// <summary>
    /// テキストが変更されたとき
    /// </summary>
    void OnChanged(string inputText);

    /// <summary>
    /// テキストが確定されたとき
    /// </summary>
    void OnSubmit(string inputText);
}
