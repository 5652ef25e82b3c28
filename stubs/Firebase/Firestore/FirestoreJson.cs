// Part of the Firestore stand-in: field values to and from the Firestore REST API's typed JSON values,
// and the conversions of DocumentSnapshot.GetValue<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Firebase.Firestore
{
    /// <summary>
    /// Turns field values into the Firestore REST API's typed JSON and back, and converts decoded
    /// values for GetValue&lt;T&gt;. Any other object is written as a map of its public readable
    /// properties and fields. Reading can give back only the decoded types themselves, primitives,
    /// enums, DateTime, arrays and List&lt;T&gt;. The Firebase SDK instead serializes only classes
    /// marked [FirestoreData], and it can read maps back into such classes and into typed
    /// dictionaries.
    /// </summary>
    static class FirestoreJson
    {
        internal static JObject EncodeFields(object data)
        {
            JObject map = EncodeValue(data)["mapValue"] as JObject;
            if (map == null)
                throw new ArgumentException("Document data must be a dictionary or an object with fields, not " + data.GetType());
            return (JObject)map["fields"];
        }

        static JObject EncodeValue(object value)
        {
            switch (value)
            {
                case null:
                    return new JObject { ["nullValue"] = null };
                case string s:
                    return new JObject { ["stringValue"] = s };
                case bool b:
                    return new JObject { ["booleanValue"] = b };
                case Enum e:
                    return new JObject { ["integerValue"] = Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) };
                case sbyte or byte or short or ushort or int or uint or long or ulong:
                    return new JObject { ["integerValue"] = Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) };
                case float or double or decimal:
                    return new JObject { ["doubleValue"] = Convert.ToDouble(value, CultureInfo.InvariantCulture) };
                case Timestamp t:
                    return new JObject { ["timestampValue"] = t.ToRfc3339() };
                case DateTime d:
                    return new JObject { ["timestampValue"] = Timestamp.FromDateTime(d).ToRfc3339() };
                case byte[] bytes:
                    return new JObject { ["bytesValue"] = Convert.ToBase64String(bytes) };
                case IDictionary dictionary:
                {
                    var fields = new JObject();
                    foreach (DictionaryEntry entry in dictionary)
                        fields[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = EncodeValue(entry.Value);
                    return new JObject { ["mapValue"] = new JObject { ["fields"] = fields } };
                }
                case IEnumerable list:
                {
                    var values = new JArray();
                    foreach (object item in list)
                        values.Add(EncodeValue(item));
                    return new JObject { ["arrayValue"] = new JObject { ["values"] = values } };
                }
                default:
                {
                    var fields = new JObject();
                    foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (property.CanRead && property.GetIndexParameters().Length == 0)
                            fields[property.Name] = EncodeValue(property.GetValue(value));
                    }
                    foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                        fields[field.Name] = EncodeValue(field.GetValue(value));
                    return new JObject { ["mapValue"] = new JObject { ["fields"] = fields } };
                }
            }
        }

        internal static Dictionary<string, object> DecodeFields(JObject fields)
        {
            var map = new Dictionary<string, object>();
            if (fields == null)
                return map;
            foreach (KeyValuePair<string, JToken> field in fields)
                map[field.Key] = DecodeValue((JObject)field.Value);
            return map;
        }

        static object DecodeValue(JObject value)
        {
            foreach (KeyValuePair<string, JToken> typed in value)
            {
                JToken token = typed.Value;
                switch (typed.Key)
                {
                    case "nullValue":
                        return null;
                    case "stringValue":
                    case "referenceValue":
                        return (string)token;
                    case "booleanValue":
                        return (bool)token;
                    case "integerValue":
                        return long.Parse((string)token, CultureInfo.InvariantCulture);
                    case "doubleValue":
                        return token.Type == JTokenType.String
                            ? double.Parse((string)token, CultureInfo.InvariantCulture)
                            : (double)token;
                    case "timestampValue":
                        return Timestamp.ParseRfc3339((string)token);
                    case "bytesValue":
                        return Convert.FromBase64String((string)token);
                    case "mapValue":
                        return DecodeFields(token["fields"] as JObject);
                    case "arrayValue":
                    {
                        var list = new List<object>();
                        if (token["values"] is JArray values)
                        {
                            foreach (JToken item in values)
                                list.Add(DecodeValue((JObject)item));
                        }
                        return list;
                    }
                }
            }
            throw new FormatException("Not a Firestore value: " + value.ToString(Newtonsoft.Json.Formatting.None));
        }

        internal static object ConvertTo(Type type, object value)
        {
            if (value == null)
            {
                if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
                    return null;
                throw new ArgumentException("Cannot convert a null value to " + type);
            }
            if (type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return ConvertTo(underlying, value);
            if (type == typeof(DateTime) && value is Timestamp timestamp)
                return timestamp.ToDateTime();
            if (type.IsEnum && value is long number)
                return Enum.ToObject(type, number);
            if ((value is long || value is double) && type.IsPrimitive && type != typeof(bool) && type != typeof(char))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (value is List<object> items)
            {
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(ConvertTo(type.GetElementType(), items[i]), i);
                    return array;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (object item in items)
                        list.Add(ConvertTo(type.GetGenericArguments()[0], item));
                    return list;
                }
            }
            throw new ArgumentException("Cannot convert a value of type " + value.GetType() + " to " + type);
        }
    }
}
