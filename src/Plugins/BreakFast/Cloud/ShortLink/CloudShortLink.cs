/*
 * Requests a shortened URL from the shortlink-create Functions endpoint. RequestAsync sends the
 * CloudShortLink instance itself as the POST body, so its longUrl field is the payload. It returns
 * the response's shortUrl and throws CloudFunctionsException when that is null or empty.
 */
using System.Threading;
using BreakFast.Cloud.Functions;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast.Cloud
{
    [System.Serializable]
    public class CloudShortLink
    {
        [SerializeField] private string longUrl;
        public string LongUrl
        {
            get => longUrl;
            set => longUrl = value;
        }

        /// <param name="longUrl">短縮する長いURL</param>
        public CloudShortLink(string longUrl)
        {
            this.longUrl = longUrl;
        }
        
     
        
        /// <summary>
        /// リクエストをクラウドに送る
        /// </summary>
        public async UniTask<string> RequestAsync( CancellationToken cancellationToken = default)
        {
            var url = CloudConfig.Urls.Functions + "/shortlink-create";
            // Because this object is the body, setting LongUrl before the call changes which URL
            // is shortened.
            var response = await WebRequestHelper.SendRequestAsync<CloudShortLink, Response>(url,
                UnityWebRequest.kHttpVerbPOST,this , cancellationToken);
            
            // An empty shortUrl is the only failure check here, and the exception is raised
            // without an error type.
            if(string.IsNullOrEmpty(response.shortUrl))
            {
                throw new CloudFunctionsException();
            }
            
            return response.shortUrl;
        }

       
        [System.Serializable]
        public class Response
        {
            public string shortUrl;
        }
    }
}
