/*
 * Opens the OS open and save file panels through StandaloneFileBrowser and hands results back as
 * callback(canceled, path) or as a UniTask. The library's callback only queues the work on
 * FileBrowserDispatcher, so results run in that component's Update after
 * FileBrowserDispatcher.Init has created it. IsOpening is true from the request until the queued
 * callback runs.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using SFB;

namespace BreakFast
{
    /// <summary>
    /// The OS file dialogs (StandaloneFileBrowser). The result comes back on the main thread through
    /// FileBrowserDispatcher: callback(canceled, path).
    /// </summary>
    public static class FileBrowser
    {
        public static bool IsOpening { get; private set; }

        static ExtensionFilter[] Filters(string[] extensions, string filterName)
        {
            // No extensions means no filter, so the panel shows every file.
            if (extensions == null || extensions.Length == 0)
            {
                return new ExtensionFilter[0];
            }
            // Leading dots are stripped. For example, [".png", "jpg"] gives ["png", "jpg"], and
            // without a filterName the filter is named "png, jpg".
            var exts = extensions.Select(e => e.TrimStart('.')).ToArray();
            return new[] { new ExtensionFilter(filterName ?? string.Join(", ", exts), exts) };
        }

        public static void OpenFilePanel(string title, string directory, string[] extensions, string filterName, Action<bool, string> callback)
        {
            IsOpening = true;
            // Only one file may be chosen (multiselect is false), and a null directory is passed
            // as "".
            StandaloneFileBrowser.OpenFilePanelAsync(title, directory ?? "", Filters(extensions, filterName), false, paths =>
            {
                FileBrowserDispatcher.Dispatch(() =>
                {
                    IsOpening = false;
                    var path = paths?.FirstOrDefault();
                    // No selection, or an empty path, is reported as canceled with path "".
                    callback(string.IsNullOrEmpty(path), path ?? "");
                });
            });
        }

        public static void SaveFilePanel(string title, string directory, string defaultName, string[] extensions, string filterName, Action<bool, string> callback)
        {
            IsOpening = true;
            StandaloneFileBrowser.SaveFilePanelAsync(title, directory ?? "", defaultName ?? "", Filters(extensions, filterName), path =>
            {
                FileBrowserDispatcher.Dispatch(() =>
                {
                    IsOpening = false;
                    // An empty or null path from the save panel counts as canceled, and "" is
                    // passed on.
                    callback(string.IsNullOrEmpty(path), path ?? "");
                });
            });
        }

        /// <summary>
        /// The chosen path; OperationCanceledException when the dialog is canceled.
        /// </summary>
        public static UniTask<string> OpenFilePanelAsync(string title, string directory, string[] extensions, string filterName = null)
        {
            var source = new UniTaskCompletionSource<string>();
            OpenFilePanel(title, directory, extensions, filterName, (canceled, path) =>
            {
                // TrySetCanceled makes an awaiting caller see OperationCanceledException. A cancel
                // is never returned as an empty string.
                if (canceled) source.TrySetCanceled();
                else source.TrySetResult(path);
            });
            return source.Task;
        }

        /// <summary>
        /// The chosen path; OperationCanceledException when the dialog is canceled.
        /// </summary>
        public static UniTask<string> SaveFilePanelAsync(string title, string directory, string defaultName, string[] extensions, string filterName = null)
        {
            var source = new UniTaskCompletionSource<string>();
            SaveFilePanel(title, directory, defaultName, extensions, filterName, (canceled, path) =>
            {
                if (canceled) source.TrySetCanceled();
                else source.TrySetResult(path);
            });
            return source.Task;
        }
    }
}
