// Stand-in for UnityEngine.JsonUtility: Unity's serialization rules over the fields, JSON read and written by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Fields written: public instance fields and non-public ones marked [SerializeField], of the type and of its
    // base classes (base first), not static, const, readonly or [NonSerialized]; properties never.
    // Field types: primitives (char as its number), string (null as ""), enums (as their number), the UnityEngine
    // structs (Vector2, Color, Rect, ...: every instance field), [Serializable] classes and structs (a null class
    // as an object of its default values, nested at most 10 classes deep), arrays and List<T> of these (null as []).
    // Other types (Dictionary, classes without [Serializable], interfaces) are skipped.
    // A UnityEngine.Object reference is written as {"instanceID":n} (0 for null or destroyed) and skipped when read.
    public static class JsonUtility
    {
        const int MaxClassDepth = 10;

        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = Formatting.None;
                if (IsCollection(obj.GetType()) || IsLeaf(obj.GetType()))
                {
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                }
                else
                {
                    WriteObject(writer, obj, 0);
                }
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            var type = typeof(T);
            if (IsCollection(type) || IsLeaf(type) || type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            }
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            JToken token;
            try
            {
                using var reader = new JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double,
                };
                token = JToken.ReadFrom(reader);
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (token is not JObject jobject)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            var target = CreateInstance(type);
            ReadObject(jobject, target, 0);
            return (T)target;
        }

        // ---- writing ----

        static void WriteObject(JsonWriter writer, object obj, int depth)
        {
            if (obj is ISerializationCallbackReceiver receiver)
            {
                receiver.OnBeforeSerialize();
            }
            writer.WriteStartObject();
            foreach (var field in GetFields(obj.GetType()))
            {
                if (TooDeep(field.FieldType, depth))
                {
                    continue;
                }
                writer.WritePropertyName(field.Name);
                var value = WriteValue(writer, field.FieldType, field.GetValue(obj), depth);
                if (field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum)
                {
                    // a struct's OnBeforeSerialize changes the struct where it lives, as in Unity
                    field.SetValue(obj, value);
                }
            }
            writer.WriteEndObject();
        }

        // Writes one value of the declared type; returns the value, for structs the (possibly changed) box.
        static object WriteValue(JsonWriter writer, Type type, object value, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteValue((string)value ?? string.Empty);
            }
            else if (type == typeof(char))
            {
                writer.WriteValue((int)(char)value);
            }
            else if (type.IsEnum)
            {
                var underlying = Enum.GetUnderlyingType(type);
                WriteValue(writer, underlying, Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture), depth);
            }
            else if (type.IsPrimitive)
            {
                WritePrimitive(writer, value);
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                var reference = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(reference != null ? reference.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var array = (Array)value;
                writer.WriteStartArray();
                for (int i = 0; array != null && i < array.Length; i++)
                {
                    var item = WriteValue(writer, elementType, array.GetValue(i), depth);
                    if (elementType.IsValueType)
                    {
                        array.SetValue(item, i);
                    }
                }
                writer.WriteEndArray();
            }
            else if (IsList(type))
            {
                var elementType = type.GetGenericArguments()[0];
                var list = (IList)value;
                writer.WriteStartArray();
                for (int i = 0; list != null && i < list.Count; i++)
                {
                    var item = WriteValue(writer, elementType, list[i], depth);
                    if (elementType.IsValueType)
                    {
                        list[i] = item;
                    }
                }
                writer.WriteEndArray();
            }
            else
            {
                value ??= CreateInstance(type);
                WriteObject(writer, value, type.IsValueType ? depth : depth + 1);
            }
            return value;
        }

        static void WritePrimitive(JsonWriter writer, object value)
        {
            switch (value)
            {
                case bool v: writer.WriteValue(v); break;
                case byte v: writer.WriteValue(v); break;
                case sbyte v: writer.WriteValue(v); break;
                case short v: writer.WriteValue(v); break;
                case ushort v: writer.WriteValue(v); break;
                case int v: writer.WriteValue(v); break;
                case uint v: writer.WriteValue(v); break;
                case long v: writer.WriteValue(v); break;
                case ulong v: writer.WriteValue(v); break;
                case float v: writer.WriteValue(v); break;
                case double v: writer.WriteValue(v); break;
            }
        }

        // ---- reading ----

        static void ReadObject(JObject json, object target, int depth)
        {
            foreach (var field in GetFields(target.GetType()))
            {
                if (TooDeep(field.FieldType, depth) || !json.TryGetValue(field.Name, out var token))
                {
                    continue;
                }
                if (TryRead(token, field.FieldType, field.GetValue(target), depth, out var value))
                {
                    field.SetValue(target, value);
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        // Reads a token into a value of the type; false when the token does not fit (the field keeps its value).
        static bool TryRead(JToken token, Type type, object current, int depth, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                if (token.Type == JTokenType.String || token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                {
                    value = Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                    return true;
                }
                return false;
            }
            if (type == typeof(bool))
            {
                if (token.Type == JTokenType.Boolean)
                {
                    value = (bool)((JValue)token).Value;
                    return true;
                }
                return false;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)
                {
                    return false;
                }
                try
                {
                    var number = ((JValue)token).Value;
                    if (type.IsEnum)
                    {
                        var underlying = Enum.GetUnderlyingType(type);
                        value = Enum.ToObject(type, Convert.ChangeType(number, underlying, CultureInfo.InvariantCulture));
                    }
                    else if (type == typeof(char))
                    {
                        value = (char)Convert.ToUInt16(number, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                catch (Exception e) when (e is OverflowException || e is InvalidCastException || e is FormatException)
                {
                    return false;
                }
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsArray || IsList(type))
            {
                if (token is not JArray jarray)
                {
                    return false;
                }
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in jarray)
                {
                    items.Add(TryRead(item, elementType, null, depth, out var itemValue) ? itemValue : DefaultOf(elementType));
                }
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }
            if (token is not JObject jobject)
            {
                return false;
            }
            value = current ?? CreateInstance(type);
            ReadObject(jobject, value, type.IsValueType ? depth : depth + 1);
            return true;
        }

        static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        // ---- types and fields ----

        // The instance Unity makes: the parameterless constructor (field initializers run), else an uninitialized one.
        static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsCollection(Type type)
        {
            return type.IsArray || IsList(type);
        }

        static bool IsLeaf(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string);
        }

        // Vector2, Vector3, Color, Rect, ...: written whole, whatever their fields.
        static bool IsEngineStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace == "UnityEngine";
        }

        static bool IsSerializableComposite(Type type)
        {
            if (IsEngineStruct(type))
            {
                return true;
            }
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal)))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSupportedElement(Type type)
        {
            return IsLeaf(type) || typeof(Object).IsAssignableFrom(type) || IsSerializableComposite(type);
        }

        static bool IsSupported(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSupportedElement(type.GetElementType());
            }
            if (IsList(type))
            {
                return IsSupportedElement(type.GetGenericArguments()[0]);
            }
            return IsSupportedElement(type);
        }

        // Unity stops nesting classes (not structs) after 10 levels, which also ends self-referencing types.
        static bool TooDeep(Type type, int depth)
        {
            var element = type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : type;
            return !element.IsValueType && !IsLeaf(element) && !typeof(Object).IsAssignableFrom(element) && depth >= MaxClassDepth;
        }

        static FieldInfo[] GetFields(Type type)
        {
            return s_Fields.GetOrAdd(type, CollectFields);
        }

        static FieldInfo[] CollectFields(Type type)
        {
            bool engineStruct = IsEngineStruct(type);
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // the engine's own object classes hold no serialized data of the project's
                if (t.Assembly == typeof(JsonUtility).Assembly && typeof(Object).IsAssignableFrom(t))
                {
                    break;
                }
                chain.Insert(0, t);
            }
            var names = new HashSet<string>();
            var fields = new List<FieldInfo>();
            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engineStruct
                        || (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)
                            && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)));
                    if (serialized && IsSupported(field.FieldType) && names.Add(field.Name))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields.ToArray();
        }
    }
}
