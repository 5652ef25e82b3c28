/*
 * Holds the metadata of one cloud document and turns it into Firebase Storage custom metadata, a
 * viewer URL and a shortened link. Outside code cannot set properties; the Set* methods return a
 * new instance with one value replaced, and ShortUrl is the only property an instance changes on
 * itself, inside GetShortenUrlAsync. GetAccessUrl and the short link both depend on a signed-in
 * Firebase user.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Firebase.Auth;
using Firebase.Storage;
using UnityEngine;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace BreakFast.Cloud
{
	/////////////////////////////////////////////////////////////////
	public class CloudDocumentInfo
	{
		public string Id { get; private set; }
		public bool Publish { get; private set; }
		public DateTime Date { get; private set; }
		public string FileName { get; private set; }
		public string NotebookName { get; private set; }
		public string Title { get; private set; }
		public string Password { get; private set; }
		public byte[] CoverImageBytes { get; private set; }
		public string ShortUrl { get; private set; }
		/// <summary>
		/// Written to the metadata as "uploaded"; being readonly with this initializer, every
		/// instance reports false.
		/// </summary>
		private readonly bool Uploaded = false;

		/////////////////////////////////////////////////////////////////
		private static string ConvertToSha256Hash(string value)
		{
			// Hashes the UTF-8 bytes with SHA-256 and writes each of the 32 bytes as two uppercase
			// hex digits, giving a 64-character string.
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			using (SHA256 sha256 = new SHA256CryptoServiceProvider())
			{
				byte[] hash = sha256.ComputeHash(bytes);
				var builder = new StringBuilder();
				foreach (var val in hash)
				{
					builder.AppendFormat("{0:X2}", val);
				}
				return builder.ToString();
			}
		}

		/////////////////////////////////////////////////////////////////
		private static string DefaultTitle(string title, string defaultValue)
		{
			// IsNullOrWhiteSpace already covers null and empty; e.g. null or "   " falls back to
			// defaultValue, while " a " is kept as given.
			return (!string.IsNullOrEmpty(title) && !string.IsNullOrWhiteSpace(title)) ? title : defaultValue;
		}

		/////////////////////////////////////////////////////////////////
		public DateTime GetDateTimeUTC()
		{
			// ToUniversalTime converts a Local or Unspecified Kind as local time and returns a Utc
			// value unchanged.
			return Date.ToUniversalTime();
		}

		/////////////////////////////////////////////////////////////////
		public MetadataChange ConvertToMetadataChange()
		{
			// password_type is "0" without a password and "2" with one; a null password is written
			// as an empty string.
			var passwordType = string.IsNullOrEmpty(Password) ? "0" : "2";
			// Booleans are lower-cased to "true"/"false", and the date is the UTC value in a fixed
			// year/month/day 24-hour pattern.
			var dic = new Dictionary<string, string>
			{
				{ "publish", Publish.ToString().ToLower() },
				{ "date", GetDateTimeUTC().ToString("yyyy/MM/dd HH:mm:ss")},
				{ "title", Title },
				{ "bf_filename", FileName },
				{ "book_name", NotebookName },
				{ "password_type", passwordType },
				{ "password", string.IsNullOrEmpty(Password) ? "" : Password },
				{ "uploaded", Uploaded.ToString().ToLower() },
			};
			return new MetadataChange
			{
				ContentType = "text/plain",
				CustomMetadata = dic
			};
		}

		public CloudDocumentInfo()
		{

		}

		/////////////////////////////////////////////////////////////////
		public CloudDocumentInfo(string id, bool publish, DateTime date, string fileName, string notebookName, string title, string password, byte[] coverImageBytes)
		{
			Id = id;
			Publish = publish;
			Date = date;
			// Blank names fall back to placeholders through this constructor only; the
			// parameterless constructor leaves them null.
			FileName = DefaultTitle(fileName, "Untitled.bf");
			NotebookName = DefaultTitle(notebookName, "Untitled");
			Title = DefaultTitle(title, "Untitled");
			Password = password;
			CoverImageBytes = coverImageBytes;
		}

		/////////////////////////////////////////////////////////////////
		public CloudDocumentInfo SetDocumentId(string documentId)
		{
			// Keeps the current Date; SetExistDocumentId is for when a stored date should replace
			// it.
			return SetExistDocumentId(documentId, Date);
		}

		/////////////////////////////////////////////////////////////////
		public CloudDocumentInfo SetExistDocumentId(string documentId, DateTime date)
		{
			// ShortUrl is not copied, so the returned instance starts without a short link and
			// GetShortenUrlAsync must run again for the new id.
			return new CloudDocumentInfo
			{
				Id = documentId,
				Publish = this.Publish,
				Date = date,
				FileName = this.FileName,
				NotebookName = this.NotebookName,
				Title = this.Title,
				Password = this.Password,
				CoverImageBytes = this.CoverImageBytes,
			};
		}

		/////////////////////////////////////////////////////////////////
		public CloudDocumentInfo SetCoverImageBytes(byte[] bytes)
		{
			// Same copy as SetExistDocumentId with only the cover bytes replaced; ShortUrl is
			// again left unset.
			return new CloudDocumentInfo
			{
				Id = Id,
				Publish = Publish,
				Date = Date,
				FileName = FileName,
				NotebookName = NotebookName,
				Title = Title,
				Password = Password,
				CoverImageBytes = bytes,
			};
		}

		/////////////////////////////////////////////////////////////////
		public string GetAccessUrl()
		{
			return CloudConfig.Urls.Top + "view/" + FirebaseAuth.DefaultInstance.CurrentUser.UserId + "/" + Id;
		}

		/////////////////////////////////////////////////////////////////
		public async UniTask<string> GetShortenUrlAsync(CancellationToken cancellationToken)
		{
			try
			{
				// Any failure, including a missing user inside GetAccessUrl or a cancelled
				// request, is logged and becomes an empty string stored in ShortUrl rather than an
				// exception.
				var shortLink = new CloudShortLink(GetAccessUrl());
				var shortUrl = await shortLink.RequestAsync(cancellationToken);
				ShortUrl = shortUrl;
				return shortUrl;
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
				ShortUrl = "";
				return "";
			}
		}
	}

	[System.Serializable]
	public class CloudLimitStorageException : Exception
	{
		public CloudLimitStorageException() { }
		public CloudLimitStorageException(string message) : base(message) { }
		public CloudLimitStorageException(string message, Exception exception) : base(message, exception) { }
		protected CloudLimitStorageException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

}
