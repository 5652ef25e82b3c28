// Stand-in for UIWidgets.Dialog: a dialog window; Hide closes it (the window is deactivated).
using UnityEngine;

namespace UIWidgets
{
    public class Dialog : MonoBehaviour
    {
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
