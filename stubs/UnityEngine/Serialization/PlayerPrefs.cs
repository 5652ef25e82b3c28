// Stand-in for UnityEngine.PlayerPrefs: the keys kept in prefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Each key holds an int, a float or a string (the last Set wins); a Get of another kind gives the default.
    // The file is read on first use and written by Save and at quit (Flush).
    public static class PlayerPrefs
    {
        const string FileName = "prefs.json";

        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static bool s_Dirty;

        public static void SetInt(string key, int value) => Set(key, value);

        /// <summary>
        /// Unlike UnityEngine.PlayerPrefs, this stub has SetFloat but no GetFloat, so a stored
        /// float is only read back by Load and written out by Write.
        /// </summary>
        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                Write();
            }
        }

        // Called by the player loop at quit: writes what Save has not.
        internal static void Flush()
        {
            lock (s_Lock)
            {
                if (s_Dirty)
                {
                    Write();
                }
            }
        }

        // Forgets the loaded keys (and unsaved changes), so that the next use reads the current data folder.
        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_Values = null;
                s_Dirty = false;
            }
        }

        /// <summary>
        /// Unity keeps prefs in a platform store, such as the registry on Windows or a plist on
        /// macOS, rather than in a JSON file under persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                s_Dirty = true;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = Load();
                }
                return s_Values;
            }
        }

        static Dictionary<string, object> Load()
        {
            var values = new Dictionary<string, object>();
            var path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            try
            {
                var json = JObject.Parse(File.ReadAllText(path));
                foreach (var property in json.Properties())
                {
                    switch (property.Value.Type)
                    {
                        case JTokenType.Integer:
                            values[property.Name] = (int)property.Value;
                            break;
                        case JTokenType.Float:
                            values[property.Name] = (float)property.Value;
                            break;
                        case JTokenType.String:
                            values[property.Name] = (string)property.Value;
                            break;
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                Debug.LogWarning($"PlayerPrefs: cannot read {path}: {e.Message}");
            }
            return values;
        }

        static void Write()
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new JsonTextWriter(new StreamWriter(path)))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartObject();
                foreach (var pair in Values)
                {
                    writer.WritePropertyName(pair.Key);
                    switch (pair.Value)
                    {
                        case int i: writer.WriteValue(i); break;
                        case float f: writer.WriteValue(f); break;
                        default: writer.WriteValue((string)pair.Value); break;
                    }
                }
                writer.WriteEndObject();
            }
            s_Dirty = false;
        }
    }
}
