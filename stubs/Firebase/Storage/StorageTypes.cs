// Stand-in for the data types of Firebase.Storage: MetadataChange (what an upload sets),
// StorageMetadata (an object's metadata), UploadState and StorageProgress<T> (upload progress),
// StorageException (a failed call, with the SDK's error code).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Firebase.Storage
{
    /// <summary>
    /// The Firebase class can also set CacheControl, ContentDisposition, ContentEncoding and
    /// ContentLanguage; this stub offers only ContentType and CustomMetadata.
    /// </summary>
    public class MetadataChange
    {
        public string ContentType { get; set; }

        public IDictionary<string, string> CustomMetadata { get; set; }
    }

    public sealed class StorageMetadata
    {
        readonly Dictionary<string, string> m_CustomMetadata;

        internal StorageMetadata(StorageReference reference, string contentType, long sizeBytes, string md5Hash,
            long creationTimeMillis, long updatedTimeMillis, long generation, Dictionary<string, string> customMetadata)
        {
            Reference = reference;
            ContentType = contentType;
            SizeBytes = sizeBytes;
            Md5Hash = md5Hash;
            CreationTimeMillis = creationTimeMillis;
            UpdatedTimeMillis = updatedTimeMillis;
            Generation = generation;
            m_CustomMetadata = customMetadata;
        }

        public StorageReference Reference { get; }

        public string Bucket => Reference.Bucket;

        public string Path => Reference.Path;

        public string Name => Reference.Name;

        public string ContentType { get; }

        public long SizeBytes { get; }

        // Base64 of the MD5 of the bytes.
        public string Md5Hash { get; }

        public long CreationTimeMillis { get; }

        public long UpdatedTimeMillis { get; }

        public long Generation { get; }

        public IEnumerable<string> CustomMetadataKeys => m_CustomMetadata.Keys;

        public string GetCustomMetadata(string key)
        {
            return m_CustomMetadata.TryGetValue(key, out string value) ? value : null;
        }
    }

    public sealed class UploadState
    {
        internal UploadState(StorageReference reference, long bytesTransferred, long totalByteCount)
        {
            Reference = reference;
            BytesTransferred = bytesTransferred;
            TotalByteCount = totalByteCount;
        }

        public StorageReference Reference { get; }

        public long BytesTransferred { get; }

        public long TotalByteCount { get; }
    }

    // Calls the handler with each progress report, on the main thread.
    public class StorageProgress<T> : IProgress<T>
    {
        readonly Action<T> m_Handler;

        public StorageProgress(Action<T> handler)
        {
            m_Handler = handler;
        }

        public void Report(T value)
        {
            SynchronizationContext context = EngineLoop.Context;
            if (EngineLoop.IsMainThread || context == null)
                m_Handler(value);
            else
                context.Post(_ => m_Handler(value), null);
        }
    }

    public sealed class StorageException : Exception
    {
        /// <summary>
        /// Only these two error codes are defined in this stub; the Firebase class also has others,
        /// such as ErrorNotAuthorized and ErrorQuotaExceeded.
        /// </summary>
        public const int ErrorUnknown = -13000;
        public const int ErrorObjectNotFound = -13010;

        internal StorageException(int errorCode, int httpResultCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
            HttpResultCode = httpResultCode;
        }

        public int ErrorCode { get; }

        public int HttpResultCode { get; }
    }
}
