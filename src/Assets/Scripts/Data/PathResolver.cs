/*
 * Converts file paths between absolute form and form relative to one document file, with every
 * separator turned into a forward slash. The constructor fixes the document path and rejects a
 * relative one. ParseToAbsolute resolves a relative path against the document's folder, and
 * ParseToRelative does the reverse through Uri.MakeRelativeUri. Normalize is applied to the inputs
 * and to the results alike.
 */
using System;
using UnityEngine;
using System.IO;

namespace BreakFast
{
    public class PathResolver
    {
        /// <summary>
        /// Set only in the constructor, already normalized and rooted, and read by both
        /// conversions.
        /// </summary>
        private string documentPath = string.Empty;

        public PathResolver(string documentPath)
        {
            var normalizedPath = Normalize(documentPath);
            if (!Path.IsPathRooted(normalizedPath))
                throw new Exception("[PathResolver] documentPath must be absolute. " + normalizedPath);

            this.documentPath = normalizedPath;
        }

        /// <summary>
        /// documentPath を起点に相対パスを絶対パスに変換します
        /// </summary>
        public string ParseToAbsolute(string relativePath)
        {
            // Resolves against the folder that holds the document, not the document itself, and
            // GetFullPath collapses dot segments: document /docs/book/main.json with ../img/a.png
            // gives /docs/img/a.png.
            return Normalize(Path.GetFullPath(Path.Combine(Normalize(Path.GetDirectoryName(documentPath)), Normalize(relativePath))));
        }

        /// <summary>
        /// documentPath を起点に絶対パスを相対パスに変換します
        /// </summary>
        public string ParseToRelative(string absolutePath)
        {
            absolutePath = Normalize(absolutePath);
            if (!Path.IsPathRooted(absolutePath))
                throw new Exception("[PathResolver] absolutePath must be absolute. " + absolutePath);

            try {
                // The document file URI is the base, so MakeRelativeUri measures from its folder:
                // /docs/book/main.json and /docs/book/img/a.png give img/a.png, and unescaping
                // turns %20 back into a space.
                var doc = new Uri(Path.GetFullPath(documentPath));
                var rel = new Uri(Path.GetFullPath(absolutePath));
                return Uri.UnescapeDataString(doc.MakeRelativeUri(rel).OriginalString);
            } catch (Exception e) {
                Debug.LogError("[PathResolve] Error Document: " + documentPath);
                Debug.LogError("[PathResolve] Error AbsolutePath: " + absolutePath);
                Debug.LogException(e);
                return string.Empty;
            }
        }

        public static string Normalize(string path)
        {
            // Null, empty and whitespace-only input comes back unchanged.
            if (string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(path)) return path;
            var normalized = path.Replace("\\", "/");
            // On a root such as /, the drive name trims to empty, so only the separator change
            // applies; otherwise every occurrence of the drive name is removed.
            if (normalized.StartsWith(GetCurrentDrivePath()) && GetCurrentDriveName().Length > 0) {
                return normalized.Replace(GetCurrentDriveName(), "");
            }
            return normalized;
        }

        public static string GetCurrentDriveName()
        {
            var currentDrivePath = GetCurrentDrivePath();
            return currentDrivePath.TrimEnd('\\').TrimEnd('/');
        }

        public static string GetCurrentDrivePath()
        {
            var currentPath = Directory.GetCurrentDirectory();
            return Path.GetPathRoot(currentPath);
        }
    }
}
