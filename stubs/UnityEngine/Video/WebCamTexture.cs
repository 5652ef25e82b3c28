// Stand-in for UnityEngine.WebCamTexture and WebCamDevice. There are no cameras here: devices is empty and a
// WebCamTexture never receives frames (it keeps the 16x16 size the engine reports before the first frame).
namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name => m_Name;

        internal string m_Name;
    }

    public sealed class WebCamTexture : Texture
    {
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
        }

        public static WebCamDevice[] devices => new WebCamDevice[0];

        public override int width => 16;

        public override int height => 16;

        public void Play()
        {
            Debug.LogError("Cannot start the camera: no camera device is available");
        }

        public void Stop()
        {
        }
    }
}
