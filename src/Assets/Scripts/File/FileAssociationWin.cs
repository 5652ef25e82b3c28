/*
 * Feeds .bf file paths to the shared path callback on Windows from two sources: the command line
 * at startup, and strings a native plugin sends through a registered callback. Init dispatches the
 * command-line path first, then registers the callback. Incoming strings are split into quoted
 * segments and filtered to those ending in .bf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace BreakFast.IO
{
    public class FileAssociationWin : FileAssociationPlatform
    {
        public FileAssociationWin(Action<IEnumerable<string>> pathReceived) : base(pathReceived) { }

        public override void Init()
        {
            DispatchOpenFilePathFromCommandLine();

            try
            {
                // ドラッグアンドドロップですべてのファイルパスを受け取る
                NativePluginAPI.SetCopyDataFunction(
                    Marshal.GetFunctionPointerForDelegate(
                        copyDataMessage = new CopyDataMessage(OnReceivedCopyDataMessage)
                    )
                );
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        [AOT.MonoPInvokeCallback(typeof(CopyDataMessage))]
        private static void OnReceivedCopyDataMessage(IntPtr str)
        {
            string marshalled = Marshal.PtrToStringUni(str);
            Debug.Log("[FileAssociationWin] OnReceived: " + marshalled);
            // Only quoted segments ending in .bf pass, so "C:\a.bf" "C:\b.png" forwards just
            // C:\a.bf and an unquoted path forwards nothing.
            IEnumerable<string> collection = ExtractStringsFromQuotes(marshalled).Where(c => c.EndsWith(".bf"));
            onFilePathReceived?.Invoke(collection);
        }

        /// <summary>
        /// Each pair of double quotes yields one entry, an empty one for "". Text outside quotes is
        /// dropped, and an unclosed trailing quote is discarded.
        /// </summary>
        private static IEnumerable<string> ExtractStringsFromQuotes(string text)
        {
            List<string> extractedStrings = new List<string>();
            string extractedText = string.Empty;
            bool isInQuotes = false;

            for (int i = 0; i < text.Length; i++)
            {
                char currentChar = text[i];

                if (currentChar == '"' && !isInQuotes)
                {
                    isInQuotes = true;
                }
                else if (currentChar == '"' && isInQuotes)
                {
                    isInQuotes = false;
                    extractedStrings.Add(extractedText);
                    extractedText = string.Empty;
                }
                else if (currentChar == ' ' && !isInQuotes)
                {
                    continue;
                }
                else if (isInQuotes)
                {
                    extractedText += currentChar;
                }
            }

            return extractedStrings;
        }

        private void DispatchOpenFilePathFromCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            // The first argument is the program itself, so fewer than two means no file was
            // passed.
            if (args.Length < 2)
            {
                return;
            }

            // Only the first argument ending in .bf is dispatched.
            string fileName = args
                .Where(arg => arg.EndsWith(".bf"))
                .FirstOrDefault();
            if (string.IsNullOrEmpty(fileName))
            {
                Debug.Log("[FileAssociationWin] FilePath not found.");
                return;
            }

            if (Path.IsPathRooted(fileName))
            {
                onFilePathReceived?.Invoke(new[] { fileName });
            }
            else
            {
                // A relative path is resolved against the current working directory.
                string fullPath = Path.Combine(Environment.CurrentDirectory, fileName);
                onFilePathReceived?.Invoke(new[] { fullPath });
            }

        }

        private delegate void CopyDataMessage(IntPtr str);

        /// <summary>
        /// The static field keeps the delegate from being garbage-collected while native code still
        /// holds the function pointer made from it.
        /// </summary>
        private static CopyDataMessage copyDataMessage;
    }
}
