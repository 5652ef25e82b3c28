// Stand-in only: the local folder that stands in for the vendor's Firebase servers (Firestore and
// Storage; the cloud-functions replacement uses the same folder). The folder is named by the
// environment variable BREAKFAST_CLOUD_DIR, else it is persistentDataPath/cloud.
//   firestore/<collection path>/<document id>.json   a document: {"fields": {...}} in the Firestore REST
//                                                    API's typed-value form (stringValue, integerValue,
//                                                    doubleValue, booleanValue, nullValue,
//                                                    timestampValue, bytesValue, mapValue, arrayValue)
//   storage/<bucket>/<object path>                   an object's bytes
//   storage/<bucket>/<object path>.metadata.json     its metadata (name, bucket, contentType, size,
//                                                    md5Hash, timeCreated, updated, generation,
//                                                    metadata (custom), downloadTokens)
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase
{
    public static class LocalCloud
    {
        public const string FolderVariable = "BREAKFAST_CLOUD_DIR";

        public static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Application.persistentDataPath, "cloud");
                return Path.GetFullPath(dir);
            }
        }

        public static string FirestoreFolder => Path.Combine(Root, "firestore");

        public static string StorageFolder => Path.Combine(Root, "storage");

        // Reads a JSON object, leaving date-like strings as strings.
        internal static JObject ReadJson(string path)
        {
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        // Writes a file whole: a reader never sees it half written.
        internal static void WriteAllBytesAtomic(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllBytes(temp, bytes);
            File.Move(temp, path, true);
        }
    }
}
