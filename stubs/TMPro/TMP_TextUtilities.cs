// Stand-in for TMPro.TMP_TextUtilities: hit tests of a screen point against the characters and links
// of a laid-out text (the plain character boxes of TMP_Text.textInfo).
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        // The index of the character under a screen point, or -1.
        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
        {
            var info = text.textInfo;
            var local = ToLocal(text, position, camera);
            for (int i = 0; i < info.characterCount; i++)
            {
                var c = info.characterInfo[i];
                if (visibleOnly && !c.isVisible) continue;
                if (Inside(c, local)) return i;
            }
            return -1;
        }

        // The index in textInfo.linkInfo of the link under a screen point, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var info = text.textInfo;
            var local = ToLocal(text, position, camera);
            for (int k = 0; k < info.linkCount; k++)
            {
                var link = info.linkInfo[k];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                {
                    if (Inside(info.characterInfo[i], local)) return k;
                }
            }
            return -1;
        }

        static Vector2 ToLocal(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out var local);
            return local;
        }

        static bool Inside(TMP_CharacterInfo c, Vector2 p) =>
            p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y;
    }
}
