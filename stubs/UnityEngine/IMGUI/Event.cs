// Stand-in for UnityEngine.Event, EventType and EventModifiers: the IMGUI event that OnGUI sees as
// Event.current, made each frame from the stand-in's Input (see GUI.RunFrame).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A subset of Unity's EventType, each at Unity's own number. Values such as mouse drag and
    /// scroll wheel are not defined here.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        KeyDown = 4,
        KeyUp = 5,
        Repaint = 7,
        Layout = 8,
        Used = 12
    }

    /// <summary>
    /// Unity also defines Numeric, CapsLock and FunctionKey, which are absent here.
    /// </summary>
    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8
    }

    public sealed class Event
    {
        EventType m_Type;
        EventType m_RawType;
        Vector2 m_ScreenMousePosition;

        public Event()
        {
            m_Type = m_RawType = EventType.Layout;
        }

        // The event being handled while OnGUI runs; null outside OnGUI.
        public static Event current { get; set; }

        public EventType type
        {
            get => m_Type;
            set
            {
                m_Type = value;
                if (value != EventType.Used) m_RawType = value;
            }
        }

        // The type before Use().
        public EventType rawType => m_RawType;

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public EventModifiers modifiers { get; set; }

        public int button { get; set; }

        public bool shift
        {
            get => (modifiers & EventModifiers.Shift) != 0;
            set => SetModifier(EventModifiers.Shift, value);
        }

        public bool control
        {
            get => (modifiers & EventModifiers.Control) != 0;
            set => SetModifier(EventModifiers.Control, value);
        }

        public bool alt
        {
            get => (modifiers & EventModifiers.Alt) != 0;
            set => SetModifier(EventModifiers.Alt, value);
        }

        public bool command
        {
            get => (modifiers & EventModifiers.Command) != 0;
            set => SetModifier(EventModifiers.Command, value);
        }

        public bool isKey => m_Type == EventType.KeyDown || m_Type == EventType.KeyUp;

        public bool isMouse => m_Type == EventType.MouseDown || m_Type == EventType.MouseUp;

        // The mouse in the coordinates of the current group or clip (y down from the top of the screen).
        public Vector2 mousePosition
        {
            get => m_ScreenMousePosition - GUI.ClipOffset;
            set => m_ScreenMousePosition = value + GUI.ClipOffset;
        }

        internal Vector2 screenMousePosition => m_ScreenMousePosition;

        public void Use()
        {
            m_Type = EventType.Used;
        }

        internal static Event Make(EventType type, EventModifiers modifiers, Vector2 screenMouse)
        {
            var e = new Event { modifiers = modifiers, m_ScreenMousePosition = screenMouse };
            e.type = type;
            return e;
        }

        void SetModifier(EventModifiers flag, bool on)
        {
            if (on) modifiers |= flag;
            else modifiers &= ~flag;
        }
    }
}
