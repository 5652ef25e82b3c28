/*
 * Finds the preset images bundled under StreamingAssets and produces random cover images from
 * them. Paths come either from a directory scan filtered by file name or from a JSON list of file
 * names relative to Preset/Image. The two random methods each pick one path from their JSON list,
 * decode that file into a temporary texture and re-encode it as JPEG at quality 80. On any error
 * they log it and return ZeroBytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace BreakFast {
    public static class PresetAsset {
        [Serializable]
        private class AssetList {
            /// <summary>
            /// The field name must match the JSON key that JsonUtility reads into this class.
            /// </summary>
            public string[] FilePaths = { };
        }

        public static IEnumerable<string> GetPresetImagePaths() {
            FileInfo[] info = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Preset/Image")).GetFiles();
            var paths = new List<string>();
            foreach (var fileInfo in info) {
                // Accepts names such as bf_preset_image_0001_thmb.jpg, with exactly four digits.
                if (System.Text.RegularExpressions.Regex.IsMatch(fileInfo.Name, @"^bf_preset_image_\d{4}_thmb.jpg$")) {
                    paths.Add(fileInfo.FullName);
                }
            }
            return paths;
        }

        public static IEnumerable<string> GetPresetCoverImagePaths(string jsonFileName) {
            string RelativeDirectory = Path.Combine(Application.streamingAssetsPath, "Preset/");
            string SubDir = "Preset/Image/";
            string json = Path.Combine(RelativeDirectory, jsonFileName);
            return JsonUtility.FromJson<AssetList>(File.ReadAllText(json)).FilePaths
                .Select(path => Path.Combine(Application.streamingAssetsPath, SubDir, path)).ToList();
        }

        public static byte[] GetPresetColorImageBytesRandom() {
            try {
                var paths = GetPresetCoverImagePaths("preset_random_color.json");
                // Random.Range with int arguments excludes its upper bound, so the index runs from
                // 0 to Count-1. With an empty list, indexing throws and the catch returns
                // ZeroBytes.
                var path = paths.ToArray()[UnityEngine.Random.Range(0, paths.Count())];
                // The 8x8 size is only the starting size. LoadImage resizes the texture to match
                // the decoded file.
                var texture = new Texture2D(8, 8);
                try {
                    texture.LoadImage(File.ReadAllBytes(path));
                    return texture.EncodeToJPG(80);
                }
                finally {
                    // The texture is destroyed after the JPEG bytes are produced, and also when
                    // decoding or encoding throws.
                    UnityEngine.Object.Destroy(texture);
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
                return Algorithm.ZeroBytes;
            }
        }

        public static byte[] GetPresetImageBytesRandom() {
            try {
                // Same steps as GetPresetColorImageBytesRandom, but the path list comes from
                // preset_random.json.
                var paths = GetPresetCoverImagePaths("preset_random.json");
                var path = paths.ToArray()[UnityEngine.Random.Range(0, paths.Count())];
                var texture = new Texture2D(8, 8);
                try {
                    texture.LoadImage(File.ReadAllBytes(path));
                    return texture.EncodeToJPG(80);
                }
                finally {
                    UnityEngine.Object.Destroy(texture);
                }
            }
            catch (Exception ex) {
                Debug.LogException(ex);
                return Algorithm.ZeroBytes;
            }
        }
    }
}
