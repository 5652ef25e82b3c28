/*
 * Records usage events by writing them to the Unity log; nothing is sent anywhere. Send is the
 * single sink. Callers pass either no parameters or a dictionary built by the helpers here: file
 * name, notebook or page title, group layout, or element kind. Editor's element methods call Send
 * with the element-kind dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BreakFast
{
    /// <summary>
    /// 利用状況の解析用イベント。
    /// このビルドでは送信せず、イベントごとにログへ記録する。
    /// </summary>
    public static class CustomEvent
    {
        /// <summary>
        /// イベントを記録する
        /// </summary>
        public static void Send(string eventName)
        {
            Send(eventName, null);
        }

        /// <summary>
        /// パラメータ付きのイベントを記録する
        /// </summary>
        public static void Send(string eventName, IDictionary<string, object> eventData)
        {
            // With null or empty data, only the event name is logged, with no braces.
            if (eventData == null || eventData.Count == 0)
            {
                Debug.Log("[CustomEvent] " + eventName);
                return;
            }

            // Example: Send("open", {file_name=a.png}) logs "[CustomEvent] open
            // {file_name=a.png}". Pairs follow the dictionary's enumeration order, and a null
            // value becomes empty text after "=" through string concatenation.
            var parameters = string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value));
            Debug.Log("[CustomEvent] " + eventName + " {" + parameters + "}");
        }

        /// <summary>
        /// ファイル名のパラメータ
        /// </summary>
        public static IDictionary<string, object> FileName(string path)
        {
            // A null path is replaced by "" before GetFileName. Directory parts are dropped, so
            // "dir/a.png" gives "a.png".
            return new Dictionary<string, object>
            {
                { "file_name", System.IO.Path.GetFileName(path ?? "") },
            };
        }

        public static class Notebook
        {
            /// <summary>
            /// ノートのタイトルのパラメータ
            /// </summary>
            public static IDictionary<string, object> Title(string title)
            {
                // The title is stored as given, so a null title is logged as "notebook_title=".
                return new Dictionary<string, object>
                {
                    { "notebook_title", title },
                };
            }
        }

        public static class Page
        {
            /// <summary>
            /// ページのタイトルのパラメータ
            /// </summary>
            public static IDictionary<string, object> Title(string title)
            {
                return new Dictionary<string, object>
                {
                    { "page_title", title },
                };
            }
        }

        /// <summary>
        /// エディタの操作のイベント
        /// </summary>
        public static class Editor
        {
            public static void SendAddElement(Element element)
            {
                Send("editor_element_add", ElementKind(element));
            }

            public static void SendDeleteElement(Element element)
            {
                Send("editor_element_delete", ElementKind(element));
            }

            public static void SendFocusElement(Element element)
            {
                Send("editor_element_focus", ElementKind(element));
            }

            /// <summary>
            /// グループのレイアウトのパラメータ
            /// </summary>
            public static IDictionary<string, object> GroupLayout(Element element)
            {
                // The key "layout" is always present. Only Grid adds grid_layout and only Frame
                // adds frame_layout, so a Vertical group reports just its layout.
                var common = element.CommonContent;
                var data = new Dictionary<string, object>
                {
                    { "layout", common.ElementLayout.ToString() },
                };
                if (common.ElementLayout == ElementLayoutType.Grid)
                {
                    data["grid_layout"] = common.GridLayout.ToString();
                }
                else if (common.ElementLayout == ElementLayoutType.Frame)
                {
                    data["frame_layout"] = common.FrameLayout.ToString();
                }
                return data;
            }

            /// <summary>
            /// エレメントの種類のパラメータ
            /// </summary>
            private static IDictionary<string, object> ElementKind(Element element)
            {
                // element_type is always set. ElementImage adds image_type and ElementWidget adds
                // widget_type, each taken from its Content.Type. Any other element carries only
                // element_type.
                var data = new Dictionary<string, object>
                {
                    { "element_type", element.GetElementType().ToString() },
                };
                if (element is ElementImage image)
                {
                    data["image_type"] = image.Content.Type.ToString();
                }
                else if (element is ElementWidget widget)
                {
                    data["widget_type"] = widget.Content.Type.ToString();
                }
                return data;
            }
        }
    }
}
