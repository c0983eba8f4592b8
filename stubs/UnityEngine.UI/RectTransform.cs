// Stand-in for Unity's UnityEngine RectTransform, Canvas and CanvasGroup (the Unity engine can't be had here).
using System;

namespace UnityEngine
{
    // Rect maths as Unity: the rect comes from the parent's rect, anchors, sizeDelta and pivot;
    // anchoredPosition is the local position relative to the anchor reference point.
    public partial class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        private Rect ParentRect()
        {
            var p = parent as RectTransform;
            // A RectTransform without a RectTransform parent resolves against a zero rect, so its
            // size is just sizeDelta; Unity drives a screen-space overlay canvas's root rect to
            // the screen size instead.
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            float ax = Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x);
            float ay = Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y);
            return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 l = localPosition;
                Vector2 r = AnchorReference();
                return new Vector2(l.x - r.x, l.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect();
                float w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // Screen point inside the world rect (overlay canvas: world units are pixels).
        internal bool ContainsScreenPoint(Vector2 p)
        {
            var c = new Vector3[4];
            GetWorldCorners(c);
            return p.x >= Mathf.Min(c[0].x, c[2].x) && p.x <= Mathf.Max(c[0].x, c[2].x)
                && p.y >= Mathf.Min(c[0].y, c[2].y) && p.y <= Mathf.Max(c[0].y, c[2].y);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
    }

    public partial class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

        // Walks t and its parents: false if an enabled group fails the test; stops at ignoreParentGroups.
        internal static bool Allows(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) return true;
            }
            return true;
        }
    }
}
