// Stand-in for UnityEngine.Input: the state of keys, mouse and IME as the player or a test sets it
// through the stand-in-only members below; EngineLoop turns it into per-frame down/up edges.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Now = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Before = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PressOnce = new HashSet<KeyCode>();
        static string s_PendingString = string.Empty;
        static Vector2 s_PendingScroll;

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static string inputString { get; private set; } = string.Empty;

        public static IMECompositionMode imeCompositionMode { get; set; }

        public static string compositionString { get; set; } = string.Empty;

        public static Vector2 compositionCursorPos { get; set; }

        public static bool anyKey => s_Now.Count > 0;

        public static bool anyKeyDown => s_Now.Any(k => !s_Before.Contains(k));

        // The keys that went down this frame, in the order they were pressed (the IMGUI stand-in makes
        // its key events from them).
        internal static List<KeyCode> KeysDownThisFrame { get; } = new List<KeyCode>();

        public static bool GetKey(KeyCode key) => s_Now.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Now.Contains(key) && !s_Before.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !s_Now.Contains(key) && s_Before.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static void ResetInputAxes()
        {
            s_Held.Clear();
            s_Now.Clear();
            s_Before.Clear();
        }

        // ---- Stand-in only: what the player or a test feeds in ----

        // Holds a key (or mouse button, as KeyCode.Mouse0 + n) down from the next frame on.
        public static void SetKeyDown(KeyCode key) => s_Held.Add(key);

        // Lets a held key go from the next frame on.
        public static void SetKeyUp(KeyCode key) => s_Held.Remove(key);

        // Presses a key for exactly one frame: down on the next frame, up on the one after.
        public static void PressKey(KeyCode key)
        {
            s_Held.Add(key);
            s_PressOnce.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down) SetKeyDown(KeyCode.Mouse0 + button);
            else SetKeyUp(KeyCode.Mouse0 + button);
        }

        public static void AddScroll(Vector2 delta) => s_PendingScroll += delta;

        public static void AddInputString(string text) => s_PendingString += text;

        internal static void BeginFrame()
        {
            s_Before.Clear();
            s_Before.UnionWith(s_Now);
            s_Now.Clear();
            s_Now.UnionWith(s_Held);
            KeysDownThisFrame.Clear();
            KeysDownThisFrame.AddRange(s_Now.Where(k => !s_Before.Contains(k) && k < KeyCode.Mouse0));
            s_Held.ExceptWith(s_PressOnce);
            s_PressOnce.Clear();
            inputString = s_PendingString;
            s_PendingString = string.Empty;
            mouseScrollDelta = s_PendingScroll;
            s_PendingScroll = Vector2.zero;
        }
    }
}
