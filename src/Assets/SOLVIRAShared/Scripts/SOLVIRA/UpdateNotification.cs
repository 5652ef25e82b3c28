/*
 * Checks a remote JSON document for a newer build and remembers whether the user chose to skip a
 * version. GetUpdateAsync downloads the document and deserializes it into a Content value.
 * Content.IsNewerThanCurrent then uses CompareVersion and the release timestamp to decide whether
 * to offer the update, and OpenUrl opens its link. Skip choices live in PlayerPrefs under two keys
 * that RegisterSkipHistory writes together and CheckForSkipHistory reads back, so only one skipped
 * version is remembered at a time.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast
{
    public static class UpdateNotification
    {
        /// <summary>
        /// PlayerPrefs keys. RegisterSkipHistory writes both, and CheckForSkipHistory treats the
        /// history as absent unless both exist.
        /// </summary>
        private static readonly string skippedHistoryKey = "Notification Is Skipped";
        private static readonly string skippedVersionKey = "Notification Skipped Version";

        public static string JsonUrl => "https://updates.example/update_beta.json";

        /// <summary>
        /// Overwrites any earlier record, so only the latest version passed here is remembered.
        /// skipped is stored as 1 or 0 because PlayerPrefs has no bool type.
        /// </summary>
        public static void RegisterSkipHistory(string version, bool skipped)
        {
            Debug.LogFormat("[Update Notification] Register Skip History: {0}, {1}", version, skipped);
            PlayerPrefs.SetInt(skippedHistoryKey, skipped ? 1 : 0);
            PlayerPrefs.SetString(skippedVersionKey, version);
        }

        public static bool CheckForSkipHistory(string version)
        {
            if (!PlayerPrefs.HasKey(skippedHistoryKey) || !PlayerPrefs.HasKey(skippedVersionKey))
            {
                Debug.Log("[Update Notification] PlayerPref does not have \"Notification Is Skipped\" and \"Notification Skipped Version\"");
                return false;
            }

            if (PlayerPrefs.GetString(skippedVersionKey) != version)
            {
                Debug.LogFormat("[Update Notification] PlayerPref has {0} history.", version);
                return false;
            }

            var skipped = PlayerPrefs.GetInt(skippedHistoryKey);
            if (skipped == 0)
            {
                return false;
            }

            Debug.LogFormat("[Update Notification] {0} is skipped.", version);
            return true;
        }

        public static void DeleteSkipHistory()
        {
        }

        /// <summary>
        /// バージョンをドット区切りで比較する。
        /// 「0.6.1.1」と「0.6.1」であれば「1」を返す
        /// </summary>
        /// <param name="versionA"></param>
        /// <param name="versionB"></param>
        /// <returns>
        /// Aの方が新しいバージョン: 1
        /// Bの方が新しいバージョン: -1
        /// バージョンが一致 :       0
        /// </returns>
        public static int CompareVersion(string versionA, string versionB)
        {
            // This check runs outside the try block, so a version without any dot throws to the
            // caller instead of returning 0. IsNewerThanCurrent catches that and answers false.
            if (!versionA.Contains('.') || !versionB.Contains('.'))
            {
                throw new Exception("version numbers are invalid.");
            }

            try
            {
                var partsA = versionA.Split('.', StringSplitOptions.None);
                // int.Parse throws on empty or non-numeric parts, such as those from "1..2" or
                // "1.0-beta".
                var numbersA = partsA.Select(str => int.Parse(str)).ToArray();
                var partsB = versionB.Split('.', StringSplitOptions.None);
                var numbersB = partsB.Select(str => int.Parse(str)).ToArray();

                // Only the shared leading parts are compared pairwise, and the first difference
                // decides. For example, "0.10" vs "0.9" gives 1 because 10 > 9 as numbers, unlike
                // a string comparison.
                var countMax = Math.Min(numbersA.Length, numbersB.Length);

                for (var i = 0; i < countMax; i++)
                {
                    var a = numbersA[i];
                    var b = numbersB[i];
                    if (a != b)
                    {
                        return a > b ? 1 : -1;
                    }
                }

                if (numbersA.Length == numbersB.Length)
                {
                    return 0;
                }
                else
                {
                    return numbersA.Length > numbersB.Length ? 1 : -1;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[Update Notification] Failed to parse update version strings.");
                Debug.LogException(e);

                // Any parse failure is reported as 0 (equal versions), which IsNewerThanCurrent
                // reads as not newer.
                return 0;
            }
        }

        private static readonly int[] alphaVersionNumbers = new int[] { 0, 7 };
        private static readonly int[] betaVersionNumbers = new int[] { 0, 9 };

        /// <summary>
        /// Prefix test that is true when a begins with every element of versionNumbers. For
        /// example, {0, 9, 3} against {0, 9} gives true, and {0, 7} against {0, 9} gives false. An
        /// empty versionNumbers gives true, and an a shorter than versionNumbers gives false before
        /// any index is read.
        /// </summary>
        public static bool ContainsVersionNumbers(int[] a, int[] versionNumbers)
        {
            if (a.Length < versionNumbers.Length)
            {
                return false;
            }

            var contains = true;

            for (var i = 0; i < versionNumbers.Length; i++)
            {
                contains &= a[i] == versionNumbers[i];
            }

            return contains;
        }

        public enum VersionType { Alpha, Beta, Public };

        /// <summary>
        /// Shape of the update JSON. JsonUtility matches the public field names Version, UpdateTime
        /// and Url to the document's keys, and a missing key leaves its field null.
        /// </summary>
        public struct Content
        {
            public string Version;
            public string UpdateTime;
            public string Url;

            public Content(string version, string updateTime, string url)
            {
                Version = version;
                UpdateTime = updateTime;
                Url = url;

            }

            /// <summary>
            /// UpdateTime holds Unix seconds as a decimal string. long.Parse throws on null or
            /// non-numeric text, so callers outside IsNewerThanCurrent must handle that.
            /// </summary>
            public DateTimeOffset GetUpdateTime()
            {
                var num = long.Parse(UpdateTime);
                return DateTimeOffset.FromUnixTimeSeconds(num);
            }

            /// <summary>
            /// Offers the update only when Version is strictly greater than currentVersion and the
            /// release time is at or before currentTime. Equal versions, future releases and any
            /// parse error all give false.
            /// </summary>
            public bool IsNewerThanCurrent(string currentVersion, DateTimeOffset currentTime)
            {
                try
                {
                    var compare = CompareVersion(Version, currentVersion);

                    if (compare <= 0)
                    {
                        Debug.LogFormat("[Update Notification] Version {0} is not newer than current version {1}.", Version, currentVersion);
                        return false;
                    }

                    var timeCompare = GetUpdateTime().CompareTo(currentTime);

                    // CompareTo returns 1 only when the release time is later, so a release
                    // stamped exactly at currentTime still counts as available.
                    if (timeCompare == 1)
                    {
                        Debug.LogFormat(
                            "[Update Notification] Version {0} is released at {1}, which is future than current time {2}.",
                            Version,
                            GetUpdateTime(),
                            currentTime
                        );
                        return false;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
            }

            /// <summary>
            /// When Url is null or empty it only logs a warning. Any URL outside the expected
            /// prefix is ignored without a message.
            /// </summary>
            public void OpenUrl()
            {
                if (string.IsNullOrEmpty(Url))
                {
                    Debug.LogWarning("[Update Notification] Url is empty.");
                    return;
                }

                // URL が来るはずのドメインと関係ない URL は開かない
                if (Url.StartsWith("https://tools.example/breakfast/"))
                {
                    Application.OpenURL(Url);
                }
            }
        }

        /// <summary>
        /// Downloads JsonUrl and deserializes the body into Content. Any non-success result, such
        /// as a connection or HTTP error, throws UnityWebRequestException. Cancelling the token
        /// ends the wait with an OperationCanceledException.
        /// </summary>
        public static async UniTask<Content> GetUpdateAsync(CancellationToken cancellationToken = default)
        {
            UnityWebRequest www = UnityWebRequest.Get(JsonUrl);
            await www.SendWebRequest().WithCancellation(cancellationToken);  // 通信が終わるのを待つ

            if (www.result != UnityWebRequest.Result.Success)
            {
                throw new UnityWebRequestException(www);
            }

            return JsonUtility.FromJson<Content>(www.downloadHandler.text);
        }
    }
}
