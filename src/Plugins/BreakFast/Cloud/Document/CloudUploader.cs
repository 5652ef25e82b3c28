/*
 * Uploads a document to Firebase Storage under the signed-in user's ID and the document's ID.
 * UploadAsync first uploads each local video file, then the cover if present, and last the JSON
 * with the document's metadata. It reports one progress fraction across all files, weighted by
 * byte size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BreakFast.Cloud.Functions;
using Cysharp.Threading.Tasks;
using Firebase.Auth;
using Firebase.Storage;

namespace BreakFast.Cloud
{
	/////////////////////////////////////////////////////////////////
	// ページの JSON・動画・カバー画像を BF Cloud (Firebase Storage) の
	// {ユーザー}/{ドキュメント ID}/ にアップロードする
	public class CloudUploader
	{
		public static readonly string DocumentFileName = "document.json";
		public static readonly string CoverFileName = "cover";

		private readonly CloudDocumentInfo documentInfo;
		private readonly JsonSerializer jsonSerializer;

		/////////////////////////////////////////////////////////////////
		public CloudUploader(CloudDocumentInfo documentInfo, JsonSerializer jsonSerializer)
		{
			this.documentInfo = documentInfo;
			this.jsonSerializer = jsonSerializer;
		}

		/////////////////////////////////////////////////////////////////
		// 動画のパスと、アップロード先の名前 (JSON の ExportVideoPath と同じ)
		private static IEnumerable<(string path, string name)> GetVideoFiles(IEnumerable<Element> elements)
		{
			foreach (var element in elements)
			{
				if (element is ElementImage image && image.Content.Type == ImageType.Video)
				{
					var path = image.GetVideoPath();
					if (System.IO.File.Exists(path))
					{
						yield return (path, image.Content.ImageGuid + Path.GetExtension(path));
					}
				}
				else if (element is ElementText text && text.Content.Common.BackgroundContentType == ImageType.Video)
				{
					var path = text.Content.Common.GetVideoPath();
					if (System.IO.File.Exists(path))
					{
						yield return (path, text.Content.Common.BackgroundImageGuid + Path.GetExtension(path));
					}
				}
			}
		}

		/////////////////////////////////////////////////////////////////
		// 動画、カバー、最後に JSON (メタデータ付き) の順に送る。progress は 0〜1
		public async UniTask UploadAsync(CancellationToken cancellationToken, Action<float> progress)
		{
			var user = FirebaseAuth.DefaultInstance.CurrentUser;
			// Without a signed-in user this throws before anything is serialized or sent.
			if (user == null)
			{
				throw new CloudFunctionsException(CloudFunctionsErrorType.InvalidAccountToken);
			}

			var json = Encoding.UTF8.GetBytes(jsonSerializer.Serialize(JsonSerializationOptions.EmbedImage));
			// A missing cover becomes Algorithm.ZeroBytes; the cover upload below runs only for a
			// non-empty array.
			var cover = documentInfo.CoverImageBytes ?? Algorithm.ZeroBytes;
			var videos = GetVideoFiles(jsonSerializer.Elements).ToList();

			// For example, with a 60-byte video, a 10-byte cover and 30 bytes of JSON, total is
			// 100. When 5 cover bytes have been sent, start is 60 and the reported progress is
			// 0.65. A total of 0 reports 1.
			long total = json.Length + cover.Length + videos.Sum(v => new FileInfo(v.path).Length);
			long sent = 0;
			IProgress<UploadState> Progress()
			{
				// The offset is captured when Progress() is called, before each upload, so each
				// callback adds the bytes of earlier finished files.
				var start = sent;
				return new StorageProgress<UploadState>(state => progress?.Invoke(total == 0 ? 1f : (float)(start + state.BytesTransferred) / total));
			}

			var folder = FirebaseStorage.DefaultInstance.RootReference.Child(user.UserId).Child(documentInfo.Id);

			foreach (var (path, name) in videos)
			{
				// The content type comes from the lowercased extension, so ".MP4" becomes
				// "video/mp4".
				await folder.Child(name).PutFileAsync(path, new MetadataChange { ContentType = "video/" + Path.GetExtension(path).TrimStart('.').ToLower() }, Progress(), cancellationToken);
				sent += new FileInfo(path).Length;
			}

			if (cover.Length > 0)
			{
				await folder.Child(CoverFileName).PutBytesAsync(cover, new MetadataChange { ContentType = BreakFast.IO.File.GetImageMimeType(cover) }, Progress(), cancellationToken);
				sent += cover.Length;
			}

			await folder.Child(DocumentFileName).PutBytesAsync(json, documentInfo.ConvertToMetadataChange(), Progress(), cancellationToken);
			// Completion is reported explicitly, whatever the last progress callback reported.
			progress?.Invoke(1f);
		}
	}
}
