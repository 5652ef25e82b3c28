// Stand-in for UnityEngine.ScriptableObject and TextAsset: data assets.
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)SerializedFields.CreateInstance(type);
            instance.name = string.Empty;
            instance.Wake();
            return instance;
        }

        internal void Wake()
        {
            foreach (var message in new[] { "Awake", "OnEnable" })
            {
                for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    try { m.Invoke(this, null); }
                    catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    break;
                }
            }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes => m_Bytes;

        public long dataSize => m_Bytes.Length;

        public override string ToString() => text;
    }
}
