// Stand-in for Unity UI foundations (UnityEngine): RectTransform, Canvas, CanvasGroup, CanvasRenderer, GUI helpers; they keep layout values and draw nothing.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Reads and writes localPosition directly, without regard to anchors, unlike Unity. There,
        /// anchoredPosition is measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); } }
        public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); } }
        RectTransform ParentRect => parent as RectTransform;
        public Rect rect
        {
            get
            {
                var ps = ParentRect ? ParentRect.rect.size : new Vector2(Screen.width, Screen.height);
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ps);
                return new Rect(-Vector2.Scale(size, pivot), size);
            }
        }
    }


    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

}
