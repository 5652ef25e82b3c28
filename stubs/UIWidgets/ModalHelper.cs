// Stand-in for UIWidgets.ModalHelper: a full-screen, click-blocking image put over everything under the
// topmost canvas; Open returns its id, Close(id) removes it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class ModalHelper : MonoBehaviour, IPointerClickHandler
    {
        static readonly Dictionary<int, ModalHelper> used = new Dictionary<int, ModalHelper>();

        readonly UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }

        // Opens a modal layer as the last child of the topmost canvas above parent, stretched over it,
        // showing sprite in color (clear when none), calling onClick when it is clicked.
        public static int Open(Transform parent, Sprite sprite = null, Color? color = null, UnityAction onClick = null)
        {
            var go = new GameObject("ModalHelper", typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(FindTopmostCanvas(parent), false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            rect.SetAsLastSibling();

            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color ?? Color.clear;
            image.raycastTarget = true;

            var modal = go.AddComponent<ModalHelper>();
            if (onClick != null)
            {
                modal.onClick.AddListener(onClick);
            }
            int id = modal.GetInstanceID();
            used.Add(id, modal);
            return id;
        }

        // Removes the modal layer with this id; unknown ids are ignored.
        public static void Close(int index)
        {
            if (!used.TryGetValue(index, out var modal))
            {
                return;
            }
            used.Remove(index);
            if (modal != null)
            {
                modal.onClick.RemoveAllListeners();
                modal.gameObject.SetActive(false);
                Destroy(modal.gameObject);
            }
        }

        static Transform FindTopmostCanvas(Transform current)
        {
            Transform topmost = null;
            for (var t = current; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null)
                {
                    topmost = t;
                }
            }
            return topmost != null ? topmost : current;
        }
    }
}
