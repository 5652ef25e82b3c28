/*
 * Sends one authenticated JSON request and reads the JSON reply. SendRequestAsync needs a
 * signed-in Firebase user: without one, nothing is sent and it throws CloudFunctionsException with
 * InvalidAccountToken. Otherwise it serializes the body with JsonUtility, sends it with the user's
 * ID token as a bearer header, and turns the reply text into TResponse.
 */
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast.Cloud.Functions
{
	/////////////////////////////////////////////////////////////////
	// Cloud Functions への JSON リクエスト
	public static class WebRequestHelper
	{
		/////////////////////////////////////////////////////////////////
		// リクエスト本文を JSON で送り、応答の JSON を TResponse にして返す。
		// ログイン中はユーザーの ID トークンを Authorization に付ける。
		public static async UniTask<TResponse> SendRequestAsync<TRequest, TResponse>(string url, string method, TRequest body, CancellationToken token)
		{
			var user = FirebaseAuth.DefaultInstance.CurrentUser;
			if (user == null)
			{
				throw new CloudFunctionsException(CloudFunctionsErrorType.InvalidAccountToken);
			}
			// Passing false lets Firebase return its cached ID token, which it refreshes only when
			// the token has expired.
			var idToken = await user.TokenAsync(false);

			using (var request = new UnityWebRequest(url, method))
			{
				request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
				request.downloadHandler = new DownloadHandlerBuffer();
				request.SetRequestHeader("Content-Type", "application/json");
				request.SetRequestHeader("Authorization", "Bearer " + idToken);

				// Cancelling the token throws OperationCanceledException out of this await.
				// UniTask also throws UnityWebRequestException when the request ends in a
				// connection or HTTP error, so the reply is parsed only after a successful
				// request. Leaving the using block disposes the request in every case.
				await request.SendWebRequest().WithCancellation(token);

				// JsonUtility fills only the fields of TResponse that match keys in the reply and
				// ignores any other keys.
				return JsonUtility.FromJson<TResponse>(request.downloadHandler.text);
			}
		}
	}
}
