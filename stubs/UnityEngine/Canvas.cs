// Stand-in for UnityEngine.Canvas, Camera and RectTransformUtility. A root canvas covers the screen
// (screen pixels are its world space, as for an overlay canvas); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        float m_ScaleFactor = 1f;

        // A root canvas is scaled by its scale factor, so that its world space stays screen pixels.
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = value;
                if (transform != null && transform.parent == null && renderMode != RenderMode.WorldSpace)
                    transform.localScale = new Vector3(value, value, value);
            }
        }

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool pixelPerfect { get; set; }

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public float planeDistance { get; set; } = 100f;

        public Camera worldCamera { get; set; }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get
            {
                var canvases = GetComponentsInParent<Canvas>(true);
                return canvases.Length == 0 ? this : canvases[canvases.Length - 1];
            }
        }

        public static void ForceUpdateCanvases() => RenderCanvases();

        internal static void RenderCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera found counts here, unlike Unity, which returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        /// <summary>
        /// Returns the position unchanged in this stub, unlike Unity, which projects it through the
        /// camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored and the result is always true, unlike Unity, which uses
        /// the camera for camera-space canvases.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }

        // The bounds of the child and everything under it, in the space of root.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            var points = new List<Vector3>();
            foreach (var rt in child.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                    points.Add(root.InverseTransformPoint(c));
            }
            if (points.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var bounds = new Bounds(points[0], Vector3.zero);
            foreach (var p in points)
                bounds.Encapsulate(p);
            return bounds;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }

    public static partial class GUIUtility
    {
        // The OS clipboard, kept in this process.
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
