/// <summary>
/// テキストエリアの代替表示（AltTextプレファブのコンポーネント）
/// </summary>
public class AlternativeTextArea : AlternativeText
{
}
