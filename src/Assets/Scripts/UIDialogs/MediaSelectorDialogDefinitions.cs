/*
 * Holds what the media selector reports on close: the chosen bytes and guid, whether anything was
 * picked, and the last tab and page.
 */
using UnityEngine.Networking;
using static BreakFast.IO.File;
using UnityEngine;
using UnityEngine.UI;

namespace BreakFast
{
    public class MediaSelectorResult
    {
        public MediaSelectorDialog.Media Media;
        public byte[] ImageByte;
        public string ImageGuID;
        public bool IsSelected;
        public int LatestPage;
        public int LatestTab;
    }

}
