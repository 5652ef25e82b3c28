/*
 * Forwards file URLs handed to the app as deep links to the shared path callback, one path per
 * call, covering both links arriving while running and the URL the app was launched with.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast.IO
{
    public class FileAssociationMac : FileAssociationPlatform
    {
        public FileAssociationMac(Action<IEnumerable<string>> pathReceived) : base(pathReceived) { }

        public override void Init()
        {
            Application.deepLinkActivated += onDeepLinkActivated;
            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                // Cold boot State
                onDeepLinkActivated(Application.absoluteURL);
            }
        }

        private void onDeepLinkActivated(string url)
        {
            Debug.Log("[FileAssociationMac] Received: " + url);
            string path = Algorithm.GetNFCNormalizedString(Uri.UnescapeDataString(url).Replace("file://", ""));
            Debug.Log("[FileAssociationMac] Unescapaed: " + path);
            onFilePathReceived?.Invoke(new[] { path });
        }
    }
}
