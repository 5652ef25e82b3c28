// Stand-in for Firebase.Firestore (FirebaseFirestore, CollectionReference, DocumentReference,
// QuerySnapshot, DocumentSnapshot, Source). Firestore is a server that cannot be had: documents are
// JSON files in the local cloud folder (see Firebase.LocalCloud), one per document under its
// collection's folder. Calls complete on the thread pool, as the SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Firestore
{
    public enum Source
    {
        Default,
        Server,
        Cache
    }

    public sealed class FirebaseFirestore
    {
        static readonly FirebaseFirestore s_DefaultInstance = new FirebaseFirestore();

        FirebaseFirestore()
        {
        }

        public static FirebaseFirestore DefaultInstance => s_DefaultInstance;

        // path: a collection path such as "profiles/{uid}/storage".
        public CollectionReference Collection(string path)
        {
            return new CollectionReference(FirestorePath.Normalize(path));
        }
    }

    public sealed class CollectionReference
    {
        internal CollectionReference(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Id => Path.Substring(Path.LastIndexOf('/') + 1);

        public DocumentReference Document(string documentId)
        {
            return new DocumentReference(Path + "/" + FirestorePath.Normalize(documentId));
        }

        // All documents of the collection, ordered by document ID.
        public Task<QuerySnapshot> GetSnapshotAsync(Source source = Source.Default)
        {
            return Task.Run(() =>
            {
                string folder = FirestorePath.Folder(Path);
                var documents = new List<DocumentSnapshot>();
                if (Directory.Exists(folder))
                {
                    IEnumerable<string> ids = Directory.GetFiles(folder, "*.json")
                        .Select(f => System.IO.Path.GetFileNameWithoutExtension(f))
                        .OrderBy(id => id, StringComparer.Ordinal);
                    foreach (string id in ids)
                    {
                        DocumentSnapshot snapshot = Document(id).Read();
                        if (snapshot.Exists)
                            documents.Add(snapshot);
                    }
                }
                return new QuerySnapshot(documents);
            });
        }
    }

    public sealed class DocumentReference
    {
        internal DocumentReference(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Id => Path.Substring(Path.LastIndexOf('/') + 1);

        // Replaces the document with the given fields: a dictionary, or an object's public properties and fields.
        public Task SetAsync(object documentData)
        {
            if (documentData == null)
                throw new ArgumentNullException(nameof(documentData));
            JObject fields = FirestoreJson.EncodeFields(documentData);
            return Task.Run(() =>
            {
                var document = new JObject { ["fields"] = fields };
                LocalCloud.WriteAllBytesAtomic(FirestorePath.File(Path), Encoding.UTF8.GetBytes(document.ToString()));
            });
        }

        public Task<DocumentSnapshot> GetSnapshotAsync(Source source = Source.Default)
        {
            return Task.Run(() => Read());
        }

        internal DocumentSnapshot Read()
        {
            JObject document;
            try
            {
                document = LocalCloud.ReadJson(FirestorePath.File(Path));
            }
            catch (FileNotFoundException)
            {
                return new DocumentSnapshot(this, null);
            }
            catch (DirectoryNotFoundException)
            {
                return new DocumentSnapshot(this, null);
            }
            return new DocumentSnapshot(this, FirestoreJson.DecodeFields(document["fields"] as JObject));
        }
    }

    public sealed class QuerySnapshot
    {
        readonly List<DocumentSnapshot> m_Documents;

        internal QuerySnapshot(List<DocumentSnapshot> documents)
        {
            m_Documents = documents;
        }

        public IEnumerable<DocumentSnapshot> Documents => m_Documents;

        public int Count => m_Documents.Count;
    }

    public sealed class DocumentSnapshot
    {
        readonly Dictionary<string, object> m_Fields;

        internal DocumentSnapshot(DocumentReference reference, Dictionary<string, object> fields)
        {
            Reference = reference;
            m_Fields = fields;
        }

        public DocumentReference Reference { get; }

        public string Id => Reference.Id;

        public bool Exists => m_Fields != null;

        // The document's fields (integers as long, floats as double, maps as Dictionary<string, object>,
        // arrays as List<object>); null when the document does not exist.
        public Dictionary<string, object> ToDictionary()
        {
            return m_Fields == null ? null : new Dictionary<string, object>(m_Fields);
        }

        // path: a field name, or dotted names into maps. Throws InvalidOperationException when the field
        // is not there, as the SDK does.
        public T GetValue<T>(string path)
        {
            if (m_Fields == null)
                throw new InvalidOperationException("Document " + Reference.Path + " does not exist");
            if (!TryGetValue(path, out T value))
                throw new InvalidOperationException("Field " + path + " not found in document " + Reference.Path);
            return value;
        }

        // As GetValue, but false when the document or the field is not there.
        public bool TryGetValue<T>(string path, out T value)
        {
            value = default(T);
            object field = m_Fields;
            foreach (string name in path.Split('.'))
            {
                if (!(field is Dictionary<string, object> map) || !map.TryGetValue(name, out field))
                    return false;
            }
            value = (T)FirestoreJson.ConvertTo(typeof(T), field);
            return true;
        }
    }

    static class FirestorePath
    {
        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("A Firestore path must not be empty.", nameof(path));
            return string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries));
        }

        internal static string Folder(string collectionPath)
        {
            return Path.Combine(LocalCloud.FirestoreFolder, collectionPath.Replace('/', Path.DirectorySeparatorChar));
        }

        internal static string File(string documentPath)
        {
            return Path.Combine(LocalCloud.FirestoreFolder, documentPath.Replace('/', Path.DirectorySeparatorChar) + ".json");
        }
    }
}
