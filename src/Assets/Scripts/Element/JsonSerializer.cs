/*
 * Builds a document's JSON by filling placeholders in a text template loaded from Resources.
 * Titles are escaped and inserted, enum and width values and version strings go in as text, and
 * each element is turned into JSON with JsonUtility after its PrepareSerialize call. The instance
 * form captures the document state in the constructor and serializes it through the static method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;


namespace BreakFast
{
    // Elementのリストとテーマの状態を元に、JSONのドキュメントを生成する
    public class JsonSerializer
    {
        public ThemeType ThemeType { get; private set; }
        public string DocumentId { get; private set; } = string.Empty;
        public string NotebookTitle { get; private set; } = string.Empty;
        public string PageTitle { get; private set; } = string.Empty;
        public ScreenMode ScreenMode { get; private set; }
        public int ScreenWidth { get; private set; } = 800;
        /// <summary>
        /// Elements keeps the IEnumerable passed in and is enumerated at each Serialize call, so a
        /// deferred query is re-run every time.
        /// </summary>
        public IEnumerable<Element> Elements { get; private set; } = new Element[0];

        const string THEME_TYPE = "{{ThemeType}}";
        const string NOTEBOOK_TITLE = "{{NotebookTitle}}";
        const string PAGE_TITLE = "{{PageTitle}}";
        const string ELEMENTS = "{{Elements}}";
        const string VERSION_DOCUMENT = "{{DocumentVersion}}";
        const string VERSION_EDITOR = "{{EditorVersion}}";
        const string SCREEN_MODE = "{{ScreenMode}}";
        const string SCREEN_WIDTH = "{{ScreenWidth}}";

        public JsonSerializer(
            string documentId,
            ThemeType themeType,
            string notebookTitle,
            string pageTitle,
            ScreenMode screenMode,
            int screenWidth,
            IEnumerable<Element> elements)
        {
            this.DocumentId = documentId;
            this.ThemeType = themeType;
            this.NotebookTitle = notebookTitle;
            this.PageTitle = pageTitle;
            this.ScreenMode = screenMode;
            this.ScreenWidth = screenWidth;
            this.Elements = elements;
        }

        // オーサリングから呼び出すときはこちら（idを渡さない
        public string Serialize(JsonSerializationOptions options)
            => Serialize(string.Empty, ThemeType, NotebookTitle, PageTitle, ScreenMode, ScreenWidth, Elements, options);

        // ドキュメントをJSON形式に変換する。
        public static string Serialize(
            string documentId,
            ThemeType themeType,
            string notebookTitle,
            string pageTitle,
            ScreenMode screenMode,
            int screenWidth,
            IEnumerable<Element> elements,
            JsonSerializationOptions options
            )
        {
            // テンプレートから枠だけ作る
            var template = LoadTemplate("template");
            // Only the titles are escaped, because they can contain quotes, backslashes or control
            // characters; the other values are numbers, version strings or ready-made JSON and go
            // in as they are. A null title comes back from EscapeJsonString as null, and
            // string.Replace with a null new value removes the placeholder.
            return template.Replace(NOTEBOOK_TITLE, EscapeJsonString(notebookTitle))
                .Replace(PAGE_TITLE, EscapeJsonString(pageTitle))
                .Replace(THEME_TYPE, ((int)themeType).ToString())
                .Replace(VERSION_DOCUMENT, BreakFast.IO.Migration.kCurrentVersion)
                .Replace(VERSION_EDITOR, Application.version)
                .Replace(ELEMENTS, SerializeElementsToInnerArray(elements, options))
                .Replace(SCREEN_MODE, ((int)screenMode).ToString())
                .Replace(SCREEN_WIDTH, screenWidth.ToString())
                .Replace("{{DocumentId}}", documentId);
        }

        static string SerializeElementsToInnerArray(IEnumerable<Element> elements, JsonSerializationOptions options)
        {
            List<string> jsonStrList = new List<string>();
            foreach (var elem in elements)
            {
                // PrepareSerialize(options) runs before JsonUtility.ToJson reads the element's
                // serialized fields. The objects are joined with commas only, so the array
                // brackets must come from the template around {{Elements}}, and an empty sequence
                // yields an empty string.
                elem.PrepareSerialize(options);
                var json = JsonUtility.ToJson(elem);
                jsonStrList.Add(json);
            }
            return string.Join(",", jsonStrList);
        }

        private static string EscapeJsonString(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        static string LoadTemplate(string path)
        {
            // Resources.Load finds the TextAsset by its path under a Resources folder, without
            // extension; this runs on every Serialize.
            return Resources.Load<TextAsset>(path).text;
        }
    }
}
