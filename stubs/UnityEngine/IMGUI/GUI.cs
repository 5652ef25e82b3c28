// Stand-in for UnityEngine.GUI, GUI.ClipScope and the IMGUI part of GUIUtility: immediate-mode
// controls that draw nothing but keep working state. Text fields take keyboard focus (by a click
// inside them or FocusControl) and are edited by the key events of the frame; control ids, focus,
// control names and TextEditor states follow the engine's rules closely enough for the callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class GUI
    {
        struct Clip
        {
            internal Vector2 Offset;
            internal Rect Visible;
        }

        static readonly List<Clip> s_Clips = new List<Clip>();
        static GUISkin s_Skin;
        static GUISkin s_DefaultSkin;
        static string s_NextControlName;

        // Controls named by SetNextControlName, both ways.
        static readonly Dictionary<string, int> s_NameToId = new Dictionary<string, int>();
        static readonly Dictionary<int, string> s_IdToName = new Dictionary<int, string>();

        // The text control whose TextEditor is being edited (0: none).
        static int s_EditingId;

        public sealed class ClipScope : IDisposable
        {
            bool m_Disposed;

            public ClipScope(Rect position)
            {
                PushClip(position);
            }

            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                PopClip();
            }
        }

        public static GUISkin skin
        {
            get
            {
                if (s_Skin != null) return s_Skin;
                if (s_DefaultSkin == null)
                {
                    s_DefaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                    s_DefaultSkin.name = "GameSkin";
                }
                return s_DefaultSkin;
            }
            set => s_Skin = value;
        }

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        // Whether a control changed its value during the current OnGUI call.
        public static bool changed { get; set; }

        // The drawing order of this behaviour's GUI (nothing is drawn).
        public static int depth { get; set; }

        // ---- Controls ----

        public static void Label(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        /// <summary>
        /// Always false in this stub, unlike Unity, where a Button returns true on the event that
        /// ends a click on it and takes hotControl while the mouse is pressed on it. The stub still
        /// takes an id, so the ids of later controls in the same OnGUI call do not shift.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            GUIUtility.GetControlID(FocusType.Passive);
            return false;
        }

        /// <summary>
        /// A click never flips the value here, unlike Unity's Toggle, which returns the opposite of
        /// value when the toggle is clicked.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text)
        {
            GUIUtility.GetControlID(FocusType.Passive);
            return value;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius)
        {
        }

        public static string TextField(Rect position, string text) => DoTextField(position, text, -1, false, false, skin.textField);

        public static string TextField(Rect position, string text, int maxLength) => DoTextField(position, text, maxLength, false, false, skin.textField);

        public static string TextArea(Rect position, string text) => DoTextField(position, text, -1, true, false, skin.textArea);

        /// <summary>
        /// maskChar is ignored here. Unity draws the password with maskChar in place of each
        /// character.
        /// </summary>
        public static string PasswordField(Rect position, string password, char maskChar) => DoTextField(position, password, -1, false, true, skin.textField);

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength) => DoTextField(position, password, maxLength, false, true, skin.textField);

        public static void BeginGroup(Rect position) => PushClip(position);

        public static void EndGroup() => PopClip();

        // ---- Focus ----

        public static void SetNextControlName(string name)
        {
            s_NextControlName = name;
        }

        public static string GetNameOfFocusedControl()
        {
            return s_IdToName.TryGetValue(GUIUtility.keyboardControl, out var name) ? name : string.Empty;
        }

        // Gives keyboard focus to the control last seen with this name; an unknown name takes focus away.
        public static void FocusControl(string name)
        {
            GUIUtility.keyboardControl = name != null && s_NameToId.TryGetValue(name, out var id) ? id : 0;
        }

        // ---- Clipping ----

        // Where the current group or clip starts on the screen.
        internal static Vector2 ClipOffset => s_Clips.Count == 0 ? Vector2.zero : s_Clips[s_Clips.Count - 1].Offset;

        static Rect VisibleRect => s_Clips.Count == 0 ? new Rect(0f, 0f, Screen.width, Screen.height) : s_Clips[s_Clips.Count - 1].Visible;

        static void PushClip(Rect position)
        {
            var offset = ClipOffset;
            var onScreen = new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height);
            var parent = VisibleRect;
            var visible = Rect.MinMaxRect(
                Mathf.Max(parent.xMin, onScreen.xMin), Mathf.Max(parent.yMin, onScreen.yMin),
                Mathf.Max(Mathf.Max(parent.xMin, onScreen.xMin), Mathf.Min(parent.xMax, onScreen.xMax)),
                Mathf.Max(Mathf.Max(parent.yMin, onScreen.yMin), Mathf.Min(parent.yMax, onScreen.yMax)));
            s_Clips.Add(new Clip { Offset = onScreen.position, Visible = visible });
        }

        static void PopClip()
        {
            if (s_Clips.Count > 0)
                s_Clips.RemoveAt(s_Clips.Count - 1);
        }

        // Whether the mouse of a mouse event is over a rect of the current group and not clipped away.
        static bool MouseOver(Event evt, Rect position)
        {
            var screenPoint = evt.screenMousePosition;
            return VisibleRect.Contains(screenPoint) && position.Contains(evt.mousePosition);
        }

        // ---- Text controls ----

        static string DoTextField(Rect position, string text, int maxLength, bool multiline, bool password, GUIStyle style)
        {
            text ??= string.Empty;
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            var evt = Event.current;
            // Outside an event this returns the text unchanged, unlike Unity, where a GUI call
            // made outside OnGUI throws an ArgumentException.
            if (evt == null) return text;
            style ??= GUIStyle.none;
            var editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            editor.position = position;
            editor.style = style;
            editor.multiline = multiline;
            editor.isPasswordField = password;

            if (evt.type == EventType.MouseDown && evt.button == 0 && enabled && MouseOver(evt, position))
            {
                GUIUtility.keyboardControl = id;
                BeginEditing(id, editor, text);
                editor.cursorIndex = editor.selectIndex = IndexAt(editor, evt.mousePosition - position.position);
                evt.Use();
            }

            if (GUIUtility.keyboardControl != id)
                return text;

            BeginEditing(id, editor, text);
            if (editor.text != text)
                editor.text = text;

            bool edited = false;
            if (evt.type == EventType.KeyDown && enabled)
                edited = HandleKey(evt, editor, multiline);

            string result = text;
            if (edited)
            {
                if (maxLength >= 0 && editor.text.Length > maxLength)
                    editor.text = editor.text.Substring(0, maxLength);
                result = editor.text;
                changed = true;
            }
            UpdateCursorPosition(editor);
            return result;
        }

        static void BeginEditing(int id, TextEditor editor, string text)
        {
            if (s_EditingId == id) return;
            s_EditingId = id;
            editor.text = text;
            editor.OnFocus();
        }

        // Applies one key event to the focused editor; true when the text changed.
        static bool HandleKey(Event evt, TextEditor editor, bool multiline)
        {
            string before = editor.text;
            bool shortcut = evt.control || evt.command;
            if (shortcut)
            {
                switch (evt.keyCode)
                {
                    case KeyCode.A: editor.SelectAll(); evt.Use(); break;
                    case KeyCode.C: editor.Copy(); evt.Use(); break;
                    case KeyCode.V: editor.Paste(); evt.Use(); break;
                    case KeyCode.X: editor.Cut(); evt.Use(); break;
                }
                return editor.text != before;
            }
            // Only these four keys, the Ctrl/Cmd shortcuts above and typed characters act on the
            // field here. Unity's text fields also handle Home, End, the up and down arrows, and
            // Shift with the arrows to extend the selection.
            switch (evt.keyCode)
            {
                case KeyCode.Backspace: editor.Backspace(); evt.Use(); return editor.text != before;
                case KeyCode.Delete: editor.Delete(); evt.Use(); return editor.text != before;
                case KeyCode.LeftArrow: editor.MoveLeft(); evt.Use(); return false;
                case KeyCode.RightArrow: editor.MoveRight(); evt.Use(); return false;
            }
            char c = evt.character;
            if (c == '\0') return false;
            if (c == '\r') c = '\n';
            if (c == '\n' && !multiline) return false;
            if (c < ' ' && c != '\n') return false;
            editor.ReplaceSelection(c.ToString());
            evt.Use();
            return true;
        }

        // The caret index nearest to a point inside the control.
        static int IndexAt(TextEditor editor, Vector2 local)
        {
            var style = editor.style;
            var lines = style.LayOut(editor.text, editor.position.width);
            int line = Mathf.Clamp(Mathf.FloorToInt((local.y - style.padding.top) / style.lineHeight), 0, lines.Count - 1);
            int column = Mathf.Clamp(Mathf.RoundToInt((local.x - style.padding.left) / style.CharWidth), 0, lines[line].Length);
            return lines[line].Start + column;
        }

        static void UpdateCursorPosition(TextEditor editor)
        {
            var style = editor.style;
            var lines = style.LayOut(editor.text, editor.position.width);
            PlainTextLayout.LineAndColumn(lines, editor.cursorIndex, out int line, out int column);
            editor.graphicalCursorPos = new Vector2(style.padding.left + column * style.CharWidth, style.padding.top + line * style.lineHeight);
        }

        // ---- Stand-in: the frame's events ----

        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        // Sends this frame's events through every behaviour's OnGUI: mouse buttons that went down or up,
        // keys that went up, keys that went down, one KeyDown per typed character, then Layout and Repaint.
        internal static void RunFrame(MonoBehaviour[] behaviours)
        {
            var modifiers = CurrentModifiers();
            var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            var events = new List<Event>();
            for (int button = 0; button < 3; button++)
            {
                if (Input.GetMouseButtonDown(button))
                {
                    var e = Event.Make(EventType.MouseDown, modifiers, mouse);
                    e.button = button;
                    events.Add(e);
                }
                if (Input.GetMouseButtonUp(button))
                {
                    var e = Event.Make(EventType.MouseUp, modifiers, mouse);
                    e.button = button;
                    events.Add(e);
                }
            }
            foreach (var key in new List<KeyCode>(s_KeysDown))
            {
                if (Input.GetKey(key)) continue;
                s_KeysDown.Remove(key);
                var e = Event.Make(EventType.KeyUp, modifiers, mouse);
                e.keyCode = key;
                events.Add(e);
            }
            foreach (var key in Input.KeysDownThisFrame)
            {
                s_KeysDown.Add(key);
                var e = Event.Make(EventType.KeyDown, modifiers, mouse);
                e.keyCode = key;
                events.Add(e);
            }
            foreach (char c in Input.inputString ?? string.Empty)
            {
                var e = Event.Make(EventType.KeyDown, modifiers, mouse);
                if (c == '\b')
                {
                    if (Input.KeysDownThisFrame.Contains(KeyCode.Backspace)) continue;
                    e.keyCode = KeyCode.Backspace;
                }
                else
                {
                    e.character = c;
                }
                events.Add(e);
            }
            events.Add(Event.Make(EventType.Layout, modifiers, mouse));
            events.Add(Event.Make(EventType.Repaint, modifiers, mouse));

            foreach (var evt in events)
            {
                foreach (var b in behaviours)
                {
                    if (b == null) continue;
                    BeginOnGUI(b);
                    Event.current = evt;
                    EngineLoop.CallOnGUI(b);
                }
                // A click that no control took takes keyboard focus away.
                if (evt.type == EventType.MouseDown)
                    GUIUtility.keyboardControl = 0;
                if (GUIUtility.keyboardControl != s_EditingId)
                    s_EditingId = 0;
            }
            Event.current = null;
            s_Clips.Clear();
        }

        static EventModifiers CurrentModifiers()
        {
            var m = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) m |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) m |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) m |= EventModifiers.Alt;
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) m |= EventModifiers.Command;
            return m;
        }

        // The state each OnGUI call starts from.
        static void BeginOnGUI(MonoBehaviour b)
        {
            s_Skin = null;
            changed = false;
            enabled = true;
            color = backgroundColor = contentColor = Color.white;
            s_Clips.Clear();
            s_NextControlName = null;
            GUIUtility.BeginIds(b);
        }

        // Called for each new control id: the name set by SetNextControlName goes to it.
        internal static void NameControl(int id)
        {
            if (s_NextControlName != null)
            {
                if (s_IdToName.TryGetValue(id, out var old) && old != s_NextControlName && s_NameToId.TryGetValue(old, out var oldId) && oldId == id)
                    s_NameToId.Remove(old);
                s_IdToName[id] = s_NextControlName;
                s_NameToId[s_NextControlName] = id;
                s_NextControlName = null;
            }
        }
    }

    public static partial class GUIUtility
    {
        sealed class IdBase
        {
            internal int Value;
        }

        static readonly ConditionalWeakTable<MonoBehaviour, IdBase> s_IdBases = new ConditionalWeakTable<MonoBehaviour, IdBase>();
        static readonly Dictionary<(Type, int), object> s_StateObjects = new Dictionary<(Type, int), object>();
        static int s_NextBase;
        static int s_IdBase;
        static int s_IdCount;

        // The id of the control that has keyboard focus (0: none).
        public static int keyboardControl { get; set; }

        // The id of the control the mouse is pressing (0: none).
        public static int hotControl { get; set; }

        // Ids count up from each behaviour's own base within one OnGUI call, so a control gets the same id
        // on every event and every frame while the behaviour's OnGUI makes the same calls.
        public static int GetControlID(FocusType focus)
        {
            // The focus argument is ignored here. Unity uses it to decide which controls Tab can
            // move keyboard focus to.
            int id = s_IdBase + ++s_IdCount;
            GUI.NameControl(id);
            return id;
        }

        // The state object of a type kept for a control id, made on first use.
        public static object GetStateObject(Type t, int controlID)
        {
            if (!s_StateObjects.TryGetValue((t, controlID), out var state))
            {
                state = Activator.CreateInstance(t);
                s_StateObjects[(t, controlID)] = state;
            }
            return state;
        }

        internal static void BeginIds(MonoBehaviour b)
        {
            var idBase = s_IdBases.GetValue(b, _ => new IdBase { Value = ++s_NextBase * 100000 });
            s_IdBase = idBase.Value;
            s_IdCount = 0;
        }
    }

    public static partial class EngineLoop
    {
        static partial void RunOnGUIPhase(MonoBehaviour[] behaviours)
        {
            GUI.RunFrame(behaviours);
        }
    }
}
