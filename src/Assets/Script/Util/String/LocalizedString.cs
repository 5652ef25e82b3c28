/*
 * Returns UI text by key from a Japanese-only table; current_dictionary selects the active table,
 * and some entries are format strings with a {0} slot.
 */
using System.Collections.Generic;

public static class LocalizedString
{
    private static Dictionary<string, string> ja_dictionary = new Dictionary<string, string>
    {
        {"save", "保存"},
        {"dont_save", "保存しない"},
        {"cancel", "キャンセル"},
        {"ok", "OK"},
        {"delete", "削除"},

        {"conform_save", "ドキュメント「{0}」を保存しますか？"},
        {"conform_del_book", "選択したノート「{0}」を削除しますか？"},
        {"conform_del_page", "選択したページ「{0}」を削除しますか？"},

        {"video_not_found", "動画が見つかりません"},

        {"failed_to_save", "ファイルの保存に失敗しました"},

        {"export_html", "選択中のページをHTMLで書き出します。<br>埋込み（base64）形式の場合、html内に画像が含まれます。" },
        {"base64", "埋込み形式"},
        {"standard", "通常形式"}
    };

    private static Dictionary<string, string> current_dictionary = ja_dictionary;

    public static string Get(string key)
    {
        // The indexer throws KeyNotFoundException for an unknown key and ArgumentNullException for
        // a null key, so no fallback text is returned.
        return current_dictionary[key];
    }
}
