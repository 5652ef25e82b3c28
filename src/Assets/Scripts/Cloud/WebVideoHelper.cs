/*
 * Turns a YouTube or Vimeo page URL into a ServiceResponse holding the service, thumbnail URL,
 * video ID and the thumbnail as PNG bytes. GetVideoServiceResponse classifies the URL by substring
 * signatures and hands it to the matching per-service method. Vimeo uses two requests in sequence:
 * an oEmbed JSON lookup, then the thumbnail download. YouTube derives the ID locally and probes
 * fixed thumbnail URLs until one downloads. Failures surface as VideoUrlParseException,
 * VideoNetworkException or VideoHttpException.
 */
using System;
using System.Linq;

using Cysharp.Threading.Tasks;

using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast
{
	public static class WebVideoHelper
	{
		/// <summary>
		/// Also used by ParseUrlToYoutubeVideoId, which treats a URL containing it as a short link
		/// whose last path segment holds the ID.
		/// </summary>
		public static readonly string YoutubeShortenSignature = "youtu.be/";
		/// <summary>
		/// Matched as plain substrings anywhere in the URL, not only in the host part.
		/// </summary>
		public static readonly string[] YoutubeSignatures = new string[]
		{
			YoutubeShortenSignature,
			"www.youtube",
			"youtube.com/embed/",
		};
		public static readonly string[] VimeoSignatures = new string[]
		{
			"vimeo.com",
		};
		/// <summary>
		/// GetYoutubeResponse tries these in this order and the first that downloads wins, so the
		/// order sets which resolution is preferred.
		/// </summary>
		public static readonly string[] YoutubeThumbnailUrlFormats = new string[]
		{
			"https://img.youtube.com/vi/{0}/maxresdefault.jpg", //最高画質
            "https://img.youtube.com/vi/{0}/hqdefault.jpg", //標準画質
            "https://img.youtube.com/vi/{0}/sddefault.jpg", //高画質
            "https://img.youtube.com/vi/{0}/mqdefault.jpg", //中画質
            "https://img.youtube.com/vi/{0}/default.jpg", //低画質
        };
		public static readonly string VimeoApiUrlFormat = "https://vimeo.com/api/oembed.json?url={0}&width=1280";


		/// <summary>
		/// YouTube is checked first, so a URL matching both lists counts as YouTube.
		/// </summary>
		public static bool IsValidVideoUrl(this string url)
		{
			return url.IsYoutubeUrl() || url.IsVimeoUrl();
		}

		public static bool IsYoutubeUrl(this string url)
		{
			// Contains is ordinal and case-sensitive, and a null url throws NullReferenceException
			// instead of returning false.
			foreach (var signature in YoutubeSignatures)
			{
				if (url.Contains(signature))
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsVimeoUrl(this string url)
		{
			foreach (var signature in VimeoSignatures)
			{
				if (url.Contains(signature))
				{
					return true;
				}
			}
			return false;
		}

		public static string ParseUrlToVimeoApiUrl(this string url)
		{
			var escaped = System.Uri.EscapeDataString(url);
			return string.Format(VimeoApiUrlFormat, escaped);
		}

		public static string ParseUrlToYoutubeVideoId(this string url)
		{
			if (url.Contains(YoutubeShortenSignature) || url.Contains("youtube.com/embed/"))
			{
				//常に末尾11文字
				return url.Split('/').Last().Substring(0, 11);
			}

			// Only the text after the first '?' is scanned, so "watch?list=x&v=abc" yields "abc".
			// With no '?' or a pair without '=', this throws IndexOutOfRangeException, which
			// GetYoutubeResponse turns into VideoUrlParseException.
			var vars = url.Split('?')[1].Split('&');
			foreach (var kv in vars)
			{
				var arrKv = kv.Split('=');
				var key = arrKv[0];
				var val = arrKv[1];
				if (key.Equals("v"))
				{
					return val;
				}
			}

			return string.Empty;
		}

		public static async UniTask<ServiceResponse> GetVideoServiceResponse(string url)
		{
			// Same YouTube-first precedence as IsValidVideoUrl; a URL matching neither list is
			// rejected before any request is sent.
			if (url.IsYoutubeUrl())
			{
				return await GetYoutubeResponse(url);
			}
			else if (url.IsVimeoUrl())
			{
				return await GetVimeoResponse(url);
			}
			else
			{
				throw new VideoUrlParseException("[VideoUrlHelper] Invalid url.");
			}
		}


		public static async UniTask<ServiceResponse> GetVimeoResponse(string url)
		{
			if (!url.IsVimeoUrl())
			{
				throw new VideoUrlParseException("[VideoUrlHelper] Invalid url.");
			}

			var apiUrl = url.ParseUrlToVimeoApiUrl();
			var request = UnityWebRequest.Get(apiUrl);
			await request.SendWebRequest();

			if (request.isNetworkError)
			{
				throw new VideoNetworkException("[VideoUrlHelper] VimeoAPI Network Error.");
			}
			else if (request.isHttpError)
			{
				throw new VideoHttpException("[VideoUrlHelper] VimeoAPI Http Error.");
			}

			var responseText = request.downloadHandler.text;
			// JsonUtility maps JSON keys onto ServiceResponse's serialized field names, so
			// thumbnail_url and video_id come from the oEmbed reply.
			var response = JsonUtility.FromJson<ServiceResponse>(responseText);
			var thumbnailUrl = response.ThumbnailUrl;
			// This request needs the URL read from the first reply, so the two cannot run in
			// parallel.
			var thumbnailRequest = UnityWebRequestTexture.GetTexture(thumbnailUrl);
			await thumbnailRequest.SendWebRequest();

			if (thumbnailRequest.isNetworkError)
			{
				throw new VideoNetworkException("[VideoUrlHelper] TextureRequest Network Error.");
			}
			else if (thumbnailRequest.isHttpError)
			{
				throw new VideoHttpException("[VideoUrlHelper] TextureRequest Http Error.");
			}

			// The texture is needed only to produce PNG bytes, so it is destroyed right after
			// encoding to free its native memory.
			var texture = DownloadHandlerTexture.GetContent(thumbnailRequest);
			var bytes = texture.EncodeToPNG();
			UnityEngine.Object.Destroy(texture);
			return new ServiceResponse(WebVideoService.Vimeo, thumbnailUrl, response.VideoId, bytes);
		}

		//いつAPIの仕様が変わるか分からないので、
		//動画IDを与えると各種サムネイルURLを列挙して、エラーがでない限り、成功したとみなす方式を行う
		public static async UniTask<ServiceResponse> GetYoutubeResponse(string url)
		{
			if (!url.IsYoutubeUrl())
			{
				throw new VideoUrlParseException("[VideoUrlHelper] Invalid Url.");
			}

			var id = string.Empty;
			try
			{
				id = url.ParseUrlToYoutubeVideoId();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				throw new VideoUrlParseException("[VideoUrlHelper] Invalid Url.");
			}

			if(string.IsNullOrEmpty(id))
			{
				throw new VideoUrlParseException("[VideoUrlHelper] Invalid Url.");
			}

			// Declared outside the loop so that, once every format has failed, the last attempt's
			// error flags choose the exception.
			UnityWebRequest request = null;

			foreach (var format in YoutubeThumbnailUrlFormats)
			{
				var thumbnailUrl = string.Format(format, id);
				request = UnityWebRequestTexture.GetTexture(thumbnailUrl);
				Debug.Log("[VideoUrlHelper] Send request... -> " + thumbnailUrl);

				var isCatched = false;

				try
				{
					// A failed request throws from this await; the catch marks the attempt as
					// failed, and the loop pauses 100 ms and tries the next format.
					await request.SendWebRequest();
				}
				catch
				{
					isCatched = true;
				}

				if (isCatched)
				{
					if (request.isNetworkError)
					{
						Debug.LogError($"[VideoUrlHelper] NetworkError: {thumbnailUrl}");
					}
					else if (request.isHttpError)
					{
						Debug.LogErrorFormat("[VideoUrlHelper] HttpError({0}): {1}", request.responseCode, thumbnailUrl);
					}

					//少し待つ
					await UniTask.Delay(100);
					continue;
				}
				else
				{
					//成功
					var texture = DownloadHandlerTexture.GetContent(request);
					var bytes = texture.EncodeToPNG();
					UnityEngine.Object.Destroy(texture);
					return new ServiceResponse(WebVideoService.YouTube, thumbnailUrl, id, bytes);
				}
			}

			// HTTP errors are checked before network errors here, the reverse of the order in
			// GetVimeoResponse.
			if (request.isHttpError)
			{
				throw new VideoHttpException("[VideoUrlHelper] HttpError.");
			}
			else if (request.isNetworkError)
			{
				throw new VideoNetworkException("[VideoUrlHelper] NetworkError.");
			}
			else
			{
				throw new Exception("[VideoUrlHelper] UnknownError.");
			}
		}

		/// <summary>
		/// thumbnail_bytes is NonSerialized because it comes from the image download, not the JSON.
		/// </summary>
		[Serializable]
		public class ServiceResponse
		{
			[SerializeField] private WebVideoService webvideo_service;
			[SerializeField] private string thumbnail_url = "Error";
			[SerializeField] private string video_id = "Error";
			[NonSerialized] private byte[] thumbnail_bytes = Algorithm.ZeroBytes;

			public WebVideoService Service => webvideo_service;
			public string ThumbnailUrl => thumbnail_url;
			public string VideoId => video_id;
			public byte[] ThumbnailBytes => thumbnail_bytes;

			public ServiceResponse(WebVideoService service, string thumbnailUrl, string videoId, byte[] thumbnailBytes)
			{
				webvideo_service = service;
				thumbnail_url = thumbnailUrl;
				video_id = videoId;
				thumbnail_bytes = thumbnailBytes;
				Algorithm.AvoidNull(ref thumbnail_bytes, Algorithm.ZeroBytes);
			}
		}
	}
}
