/*
 * Reads the signed-in user's cloud data: upload quotas and plan from a Functions POST endpoint,
 * whether a document name is already taken, and the stored document list read directly from
 * Firestore under profiles/{userId}/storage. GetCachedAccountInfoAsync returns the account last
 * fetched by GetAccountInfoAsync from a static field, and clears that field whenever CloudAuth
 * reports no authenticated user, so the next call fetches again. CheckUploadability works on an
 * Account from either call and does no I/O. The nested serializable classes define the request and
 * response bodies passed to WebRequestHelper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BreakFast.Cloud.Functions;
using Cysharp.Threading.Tasks;
using Firebase.Firestore;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast.Cloud
{
    public static class CloudProfile
    {
        public static string SlideListUrl => CloudConfig.Urls.Top + "slide-list";

        /// <summary>
        /// ユーザーのアカウント情報を取得する
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async UniTask<Account> GetAccountInfoAsync(CancellationToken token)
        {
            var url = CloudConfig.Urls.Functions + "/editor-getUploadAccountInfo";
            var responseBody = await WebRequestHelper.SendRequestAsync<RequestBodyAccount, ResponseBodyAccount>(
                url,
                UnityWebRequest.kHttpVerbPOST,
                new RequestBodyAccount(),
                token);

            // A false result flag becomes CloudFunctionsException with InvalidAccountToken, so
            // callers see failure as an exception rather than a null account, and the cache keeps
            // its previous value.
            if (!responseBody.result)
            {
                // 失敗
                throw new CloudFunctionsException(CloudFunctionsErrorType.InvalidAccountToken);
            }
            
            // Read by GetCachedAccountInfoAsync; each successful fetch overwrites the previous
            // account.
            cachedAccountInfo = responseBody.data;
            
            return responseBody.data;
        }

        /// <summary>
        /// キャッシュ取得
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async UniTask<Account> GetCachedAccountInfoAsync(CancellationToken token = default)
        {
            // Clearing whenever no user is authenticated stops a previous user's account from
            // being returned once a logout is seen here.
            if (!CloudAuth.IsUserAuthenticated)
            {
                // ログアウト時はキャッシュしない
                cachedAccountInfo = null;
            }

            if (cachedAccountInfo != null)
            {
                return cachedAccountInfo;
            }

            // On a cache miss the account is fetched, and GetAccountInfoAsync fills the cache.
            return await GetAccountInfoAsync(token);
        }

        private static Account cachedAccountInfo;

        /// <summary>
        /// アップロードできる状態か
        /// </summary>
        /// <returns></returns>
        public static bool CheckUploadability(Account account, long uploadByteLength = 0)
        {
            // アップロード可能フラグ
            bool isUploadable = false;

            // ファイル数のチェック
            isUploadable = account.uploaded < account.max_upload;

            // ファイルのバイト数チェック
            if (account.uploaded_bytes + uploadByteLength >= account.max_upload_bytes)
            {
                // Reaching a limit exactly also blocks: with uploaded_bytes 900, uploadByteLength
                // 100 and max_upload_bytes 1000 the sum is 1000, which is not below the limit. The
                // count check uses < the same way, so uploaded 5 of max_upload 5 already gives
                // false.
                isUploadable = false;
            }

            return isUploadable;
        }

        /// <summary>
        /// 現在ログイン中のアカウントで、クラウドに過去にアップロードされたドキュメントの存在チェック
        /// </summary>
        /// <param name="documentName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async UniTask<ExistDocumentResult> GetExistDocumentAsync(string documentName,
            CancellationToken token)
        {
            // Asks the Functions endpoint whether the signed-in account already holds a document
            // with this name, sent as document_name in the POST body.
            var url = CloudConfig.Urls.Functions + "/editor-getDocumentExists";

            var requestBody = new RequestBodyExistDocument
            {
                document_name = documentName
            };

            var responseBody = await WebRequestHelper.SendRequestAsync<RequestBodyExistDocument,
                ResponseBodyExistDocument>(
                url,
                UnityWebRequest.kHttpVerbPOST,
                requestBody,
                token);

            // A false result flag becomes CloudFunctionsException with InvalidDocumentId;
            // otherwise data carries is_exists, document_id and upload_date.
            if (!responseBody.result)
            {
                // 失敗
                throw new CloudFunctionsException(CloudFunctionsErrorType.InvalidDocumentId);
            }

            return responseBody.data;
        }

        /// <summary>
        /// 現在ログイン中のアカウントで、クラウドに過去にアップロードされたドキュメントを取得する
        /// </summary>
        /// <returns></returns>
        public static async UniTask<IEnumerable<Document>> GetDocumentsAsync(CancellationToken token)
        {
            // Returns an empty array instead of throwing when nobody is signed in, so callers can
            // treat that case as an empty list.
            if (!CloudAuth.IsUserAuthenticated)
            {
                // ログインしていない場合クラウドプロフィールは取得出来ない
                return new Document[0];
            }


            var firestore = FirebaseFirestore.DefaultInstance;
            // CurrentUser is dereferenced without a null check, relying on the IsUserAuthenticated
            // test above.
            var userId = Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser.UserId;

            var query = firestore.Collection("profiles/" + userId + "/storage");

            var querySnapshot = await query.GetSnapshotAsync(Source.Default);
            // Cancellation is checked only after the snapshot arrives, because the Firestore call
            // itself is not given the token.
            token.ThrowIfCancellationRequested();

            var documents = new List<Document>();

            foreach (var document in querySnapshot.Documents)
            {
                try
                {
                    // password becomes true only when the field exists and is non-empty; the
                    // password value itself is not kept.
                    documents.Add(new Document
                    {
                        id = document.Id,
                        title = document.GetValue<string>("title"),
                        date = document.GetValue<Timestamp>("date"),
                        // passwordフィールド存在チェック
                        password = document.TryGetValue<string>("password", out string passwordValue) &&
                                   !string.IsNullOrEmpty(passwordValue)
                    });
                }
                catch (Exception ex)
                {
                    // A document whose title or date cannot be read throws from GetValue and is
                    // logged and skipped, so one bad entry does not lose the whole list.
                    Debug.LogException(ex);
                    continue;
                }
            }

            return documents;
        }

        /// <summary>
        /// GetPlanType casts plan_id to these values.
        /// </summary>
        public enum PlanType
        {
            Free = 0,
            Personal = 1,
            Pro = 2,
            Enterprise = 3,
        }

        [Serializable]
        public class Account
        {
            public int plan_id;
            public int uploaded;
            public int max_upload;
            public long uploaded_bytes;
            public long max_upload_bytes;
            public long max_upload_file_bytes;
            public Teams[] teams;

            [Serializable]
            public class Teams
            {
                public string team_id;
                public string name;
                public bool owner;
                public int status;
                public string start_date;
                public string end_date;
            }

            public PlanType GetPlanType()
            {
                // エンタープライズプランは、teamsに所属チームを持つ
                if (teams.Length > 0)
                {
                    // Any team membership overrides plan_id. Example: plan_id 1 with one team
                    // gives Enterprise, and plan_id 1 with an empty teams array gives Personal.
                    return PlanType.Enterprise;
                }

                // A plan_id outside 0 to 3 is cast without a check and yields an unnamed PlanType
                // value.
                return (PlanType)plan_id;
            }
        }


        [Serializable]
        public class ExistDocumentResult
        {
            public bool is_exists;
            public string document_id;
            public string upload_date;
        }


        [Serializable]
        public class Document
        {
            public string id;
            public string title;

            /// <summary>
            /// Firestoreのタイムスタンプは、常にUTCとして扱われている
            /// </summary>
            public Timestamp date;

            /// <summary>
            /// Records only whether the stored document has a non-empty password field, as set in
            /// GetDocumentsAsync.
            /// </summary>
            public bool password;

            public DateTime GetDateTimeInLocalTimeZone()
            {
                var localTimeZone = TimeZoneInfo.Local;
                // ToDateTime gives a UTC DateTime, and ConvertTime shifts it to the machine's
                // current local zone.
                return TimeZoneInfo.ConvertTime(date.ToDateTime(), localTimeZone);
            }
        }

        #region Response Request

        /* アカウント情報取得 */
        [Serializable]
        public class RequestBodyAccount
        {
        }

        [Serializable]
        public class ResponseBodyAccount
        {
            public bool result;
            /// <summary>
            /// GetAccountInfoAsync reads data only after it has checked result.
            /// </summary>
            public Account data;
        }

        /* 同じプロファイルに既に存在しているファイル名のチェック */
        [Serializable]
        public class RequestBodyExistDocument
        {
            public string document_name;
        }

        [Serializable]
        public class ResponseBodyExistDocument
        {
            public bool result;

            public ExistDocumentResult data;
        }

        #endregion
    }
}
