/*
 * Remembers picked file paths per media type, stored as a JSON string array in PlayerPrefs. Add
 * appends to the list and caps its length. GetMediaList returns the paths newest first as Media
 * entries with only Path set, which the dialog shows like any other list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BreakFast
{
    public static class MediaSelectorHistoryHelper
    {
        /// <summary>
        /// Indexed by MediaType; CoverImage and Image share one history.
        /// </summary>
        static readonly string[] PlayerPrefsKay = new string[] { "MediaImageHistory", "MediaImageHistory", "MediaVideoHistory", "MediaSoundHistory" };
        
        [Serializable]
        public class MediaSelectorHistoryList
        {
            public string[] path;
        }

        const int MAX_HISTORY_COUNT = 15;
        public static void Add(MediaSelectorDialog.MediaType mediaType, string path)
        {
            string playerPrefsKey = PlayerPrefsKay[(int)mediaType];
            MediaSelectorHistoryList mediaList = new MediaSelectorHistoryList();
            
            try
            {
                string histories = PlayerPrefs.GetString(playerPrefsKey, "");
                List<string> currentHistories = new List<string>();
                if (histories != "")
                {
                    mediaList = JsonUtility.FromJson<MediaSelectorHistoryList>(histories);
                    currentHistories = new List<string>(mediaList.path);
                }

                currentHistories.Add(path);
                // Example: with 15 stored, adding a 16th drops index 0, the oldest; a repeated
                // path is kept as a second entry.
                if (currentHistories.Count > MAX_HISTORY_COUNT)
                {
                    currentHistories.RemoveAt(0);
                }
                
                mediaList.path = currentHistories.ToArray();
                histories = JsonUtility.ToJson(mediaList);
                PlayerPrefs.SetString(playerPrefsKey, histories);
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.Log("MediaSelectorHistoryHelper:Add Error");
                Debug.Log(e.ToString());
                // Any failure, such as unreadable JSON, clears the stored history for this type.
                PlayerPrefs.SetString(playerPrefsKey, "");
                PlayerPrefs.Save();
            }
        }
        
        public static MediaSelectorDialog.MediaList GetMediaList(MediaSelectorDialog.MediaType mediaType)
        {
            MediaSelectorDialog.MediaList mediaList = new MediaSelectorDialog.MediaList() { Media = new MediaSelectorDialog.Media[0] };
            string playerPrefsKey = PlayerPrefsKay[(int)mediaType];
            
            try
            {
                string histories = PlayerPrefs.GetString(playerPrefsKey, "");
                List<string> currentHistories = new List<string>();
                if (histories == "")
                {
                    // No stored history yields an empty array, never null.
                    return mediaList;
                }

                currentHistories = new List<string>(JsonUtility.FromJson<MediaSelectorHistoryList>(histories).path);
                // Paths are stored oldest first, so reversing puts the latest pick at index 0 and
                // on the first page.
                currentHistories.Reverse();
                mediaList.Media = new MediaSelectorDialog.Media[currentHistories.Count];
                for (int i = 0; i < currentHistories.Count; i++)
                {
                    // There is no Thumbnail, so the grid item loads its preview from Path itself.
                    mediaList.Media[i] = new MediaSelectorDialog.Media()
                    {
                        Title = new MediaSelectorDialog.MediaTitle() { Japanese = "", English = "" },
                        Path = currentHistories[i],
                        Thumbnail = ""
                    };
                }
            }
            catch (Exception e)
            {
                Debug.Log("MediaSelectorHistoryHelper:GetMediaList Error");
                Debug.Log(e.ToString());
            }

            // On an error the list is returned as it stands, having started as an empty array.
            return mediaList;
        }
    }
}
