/*
 * Opens the license page: asks the local HTTP server for it and opens that URL on a 200 reply,
 * otherwise opens the bundled HTML under streaming assets.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class LicenseLink : MonoBehaviour
{
    public static readonly string FileName = "index.html";
    public static string LicensePageUrl => string.Format("http://localhost:{0}/licenses/", HttpServer.Instance.httpPort);

    public void Open()
    {
        // Runs the check without awaiting it; exceptions escaping OpenAsync are only logged.
        OpenAsync().Forget(e =>
        {
            Debug.LogException(e);
        });
    }

    public async UniTask OpenAsync()
    {
        try
        {
            string url = LicensePageUrl;
            var req = await UnityWebRequest.Get(url).SendWebRequest();
            if (req.responseCode == 200)
            {
                Application.OpenURL(url);
            }
            else
            {
                OpenLocalFile();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            OpenLocalFile();
        }
    }

    public void OpenLocalFile()
    {
        // Wrapping the combined path in a Uri turns it into a file URI that OpenURL can open.
        Uri url = new Uri(System.IO.Path.Combine(Application.streamingAssetsPath, "Licenses/", FileName));
        Debug.LogFormat("[LicenseLink] Open {0}.", url.AbsoluteUri);
        Application.OpenURL(url.AbsoluteUri);
    }
}
