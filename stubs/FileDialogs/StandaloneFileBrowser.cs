// Stand-in for the StandaloneFileBrowser asset (namespace SFB): native file dialogs. There is no window
// here, so each dialog takes the next answer a test or driver queued (QueueAnswer) and is cancelled
// when none is queued; every dialog shown is recorded in OpenedDialogs.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    // Stand-in only: one dialog that was shown.
    public sealed class OpenedDialog
    {
        public string Kind;          // "OpenFile" or "SaveFile"
        public string Title;
        public string Directory;
        public string DefaultName;   // SaveFile only
        public ExtensionFilter[] Extensions;
        public bool Multiselect;     // OpenFile only
    }

    public static class StandaloneFileBrowser
    {
        static readonly object s_Lock = new object();
        static readonly Queue<string[]> s_Answers = new Queue<string[]>();
        static readonly List<OpenedDialog> s_Opened = new List<OpenedDialog>();

        // ---- stand-in only ----

        // The answer of the next dialog, first queued first used: the chosen paths (a save dialog takes
        // the first); no paths means the user cancels.
        public static void QueueAnswer(params string[] paths)
        {
            lock (s_Lock)
                s_Answers.Enqueue(paths ?? new string[0]);
        }

        // The dialogs shown so far, oldest first.
        public static IReadOnlyList<OpenedDialog> OpenedDialogs
        {
            get
            {
                lock (s_Lock)
                    return s_Opened.ToArray();
            }
        }

        // ---- the asset's API ----

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] answer = Show(new OpenedDialog
            {
                Kind = "OpenFile",
                Title = title,
                Directory = directory,
                Extensions = extensions,
                Multiselect = multiselect
            });
            if (!multiselect && answer.Length > 1)
                return new[] { answer[0] };
            return answer;
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string[] paths = OpenFilePanel(title, directory, extensions, multiselect);
            OnMainThread(() => cb?.Invoke(paths));
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string[] answer = Show(new OpenedDialog
            {
                Kind = "SaveFile",
                Title = title,
                Directory = directory,
                DefaultName = defaultName,
                Extensions = extensions
            });
            return answer.Length > 0 ? answer[0] ?? string.Empty : string.Empty;
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            string path = SaveFilePanel(title, directory, defaultName, extensions);
            OnMainThread(() => cb?.Invoke(path));
        }

        static string[] Show(OpenedDialog dialog)
        {
            lock (s_Lock)
            {
                s_Opened.Add(dialog);
                return s_Answers.Count > 0 ? s_Answers.Dequeue() : new string[0];
            }
        }

        static void OnMainThread(Action action)
        {
            SynchronizationContext context = EngineLoop.Context;
            if (EngineLoop.IsMainThread || context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
