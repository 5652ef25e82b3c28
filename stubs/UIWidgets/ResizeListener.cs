// Stand-in for UIWidgets.ResizeListener: raises OnResize when its RectTransform's size changes.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UIWidgets
{
    public class ResizeListener : UIBehaviour
    {
        public UnityEvent OnResize = new UnityEvent();

        protected override void OnRectTransformDimensionsChange()
        {
            OnResize.Invoke();
        }
    }
}
