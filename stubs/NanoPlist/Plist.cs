// Stand-in for the NanoPlist asset (NanoPlist.Plist): binary plists through plist-cil, XML plists through System.Xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Claunia.PropertyList;

namespace NanoPlist
{
    // Values read come back as the CLR types the callers test for: int (long when out of int range),
    // double, bool, string, byte[], DateTime (local time), List<object>, Dictionary<string, object>.
    // Written values may also be any integral type or enum (an integer), float (a real), IDictionary, IEnumerable.
    // XML is read and written with System.Xml rather than plist-cil, whose XML parser drops whitespace-only
    // strings and split CDATA sections and whose writer loses carriage returns.
    public static class Plist
    {
        static readonly byte[] BinaryHeader = Encoding.ASCII.GetBytes("bplist");

        public static bool IsBinaryPlist(byte[] data)
        {
            if (data == null || data.Length < BinaryHeader.Length)
            {
                return false;
            }
            for (int i = 0; i < BinaryHeader.Length; ++i)
            {
                if (data[i] != BinaryHeader[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static object ReadObjectBinary(byte[] data)
        {
            return FromNS(BinaryPropertyListParser.Parse(data));
        }

        public static byte[] WriteObjectBinary(object value)
        {
            return BinaryPropertyListWriter.WriteToArray(ToNS(value));
        }

        public static object ReadObjectXML(byte[] data)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
            };
            using (var reader = XmlReader.Create(new MemoryStream(data), settings))
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(reader);
                var root = document.DocumentElement;
                if (root.Name == "plist")
                {
                    root = FirstChildElement(root);
                }
                return FromXml(root);
            }
        }

        // pretty: indent the elements one per line (tabs); false writes the document on one line.
        public static byte[] WriteObjectXML(object value, bool pretty = true)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = pretty,
                IndentChars = "\t",
                NewLineChars = "\n",
                NewLineHandling = NewLineHandling.Entitize,
            };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteDocType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null);
                    writer.WriteStartElement("plist");
                    writer.WriteAttributeString("version", "1.0");
                    ToXml(writer, value);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return stream.ToArray();
            }
        }

        // ---- CLR value -> kind of plist value ----

        static bool IsInteger(object value)
        {
            return value is int || value is long || value is short || value is byte || value is sbyte
                || value is ushort || value is uint || value is ulong || value is char || value is Enum;
        }

        static long ToLong(object value)
        {
            if (value is char c)
            {
                return c;
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        static object IntegerResult(long value)
        {
            if (value >= int.MinValue && value <= int.MaxValue)
            {
                return (int)value;
            }
            return value;
        }

        static Exception Unsupported(object value)
        {
            return new ArgumentException("[NanoPlist] Cannot write " + (value == null ? "null" : value.GetType().FullName) + " to a plist.");
        }

        // ---- binary, through plist-cil ----

        static NSObject ToNS(object value)
        {
            switch (value)
            {
                case null:
                    throw Unsupported(value);
                case string s:
                    return new NSString(s);
                case bool b:
                    return new NSNumber(b);
                case byte[] bytes:
                    return new NSData(bytes);
                case DateTime date:
                    return new NSDate(date.ToUniversalTime());
                case float f:
                    return new NSNumber((double)f);
                case double d:
                    return new NSNumber(d);
                case IDictionary dictionary:
                    {
                        var result = new NSDictionary(dictionary.Count);
                        foreach (DictionaryEntry entry in dictionary)
                        {
                            result.Add(entry.Key.ToString(), ToNS(entry.Value));
                        }
                        return result;
                    }
                case IEnumerable list:
                    {
                        var items = new List<NSObject>();
                        foreach (var item in list)
                        {
                            items.Add(ToNS(item));
                        }
                        return new NSArray(items.ToArray());
                    }
            }
            if (IsInteger(value))
            {
                return new NSNumber(ToLong(value));
            }
            throw Unsupported(value);
        }

        static object FromNS(NSObject value)
        {
            switch (value)
            {
                case NSDictionary dictionary:
                    {
                        var result = new Dictionary<string, object>(dictionary.Count);
                        foreach (var pair in dictionary)
                        {
                            result[pair.Key] = FromNS(pair.Value);
                        }
                        return result;
                    }
                case NSArray array:
                    {
                        var result = new List<object>(array.Count);
                        foreach (var item in array)
                        {
                            result.Add(FromNS(item));
                        }
                        return result;
                    }
                case NSNumber number:
                    if (number.isBoolean())
                    {
                        return number.ToBool();
                    }
                    if (number.isInteger())
                    {
                        return IntegerResult(number.ToLong());
                    }
                    return number.ToDouble();
                case NSString s:
                    return s.Content;
                case NSData data:
                    return data.Bytes;
                case NSDate date:
                    return LocalTime(date.Date);
            }
            throw new FormatException("[NanoPlist] Unsupported plist object " + (value == null ? "null" : value.GetType().Name) + ".");
        }

        static DateTime LocalTime(DateTime date)
        {
            return date.Kind == DateTimeKind.Local ? date : date.ToLocalTime();
        }

        // ---- XML ----

        static void ToXml(XmlWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    throw Unsupported(value);
                case string s:
                    writer.WriteElementString("string", s);
                    return;
                case bool b:
                    writer.WriteStartElement(b ? "true" : "false");
                    writer.WriteEndElement();
                    return;
                case byte[] bytes:
                    writer.WriteElementString("data", Convert.ToBase64String(bytes));
                    return;
                case DateTime date:
                    writer.WriteElementString("date", date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
                    return;
                case float f:
                    writer.WriteElementString("real", ((double)f).ToString("R", CultureInfo.InvariantCulture));
                    return;
                case double d:
                    writer.WriteElementString("real", d.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case IDictionary dictionary:
                    writer.WriteStartElement("dict");
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WriteElementString("key", entry.Key.ToString());
                        ToXml(writer, entry.Value);
                    }
                    writer.WriteEndElement();
                    return;
                case IEnumerable list:
                    writer.WriteStartElement("array");
                    foreach (var item in list)
                    {
                        ToXml(writer, item);
                    }
                    writer.WriteEndElement();
                    return;
            }
            if (IsInteger(value))
            {
                writer.WriteElementString("integer", ToLong(value).ToString(CultureInfo.InvariantCulture));
                return;
            }
            throw Unsupported(value);
        }

        static XmlElement FirstChildElement(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement element)
                {
                    return element;
                }
            }
            return null;
        }

        static object FromXml(XmlElement element)
        {
            switch (element.Name)
            {
                case "dict":
                    {
                        var result = new Dictionary<string, object>();
                        string key = null;
                        foreach (XmlNode child in element.ChildNodes)
                        {
                            if (!(child is XmlElement item))
                            {
                                continue;
                            }
                            if (key == null)
                            {
                                key = item.InnerText;
                            }
                            else
                            {
                                result[key] = FromXml(item);
                                key = null;
                            }
                        }
                        return result;
                    }
                case "array":
                    {
                        var result = new List<object>();
                        foreach (XmlNode child in element.ChildNodes)
                        {
                            if (child is XmlElement item)
                            {
                                result.Add(FromXml(item));
                            }
                        }
                        return result;
                    }
                case "string":
                    return element.InnerText;
                case "integer":
                    return IntegerResult(long.Parse(element.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
                case "real":
                    return double.Parse(element.InnerText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                case "data":
                    return Convert.FromBase64String(element.InnerText);
                case "date":
                    return DateTime.Parse(element.InnerText.Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
            }
            throw new FormatException("[NanoPlist] Unsupported plist element <" + element.Name + ">.");
        }
    }
}
