// Stand-in for RenderHeads.Media.AVProVideo.DisplayUGUI, the uGUI component that shows a MediaPlayer's
// frames: a uGUI graphic; frames are blank, so it shows nothing of the video.
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
    }
}
