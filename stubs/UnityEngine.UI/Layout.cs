// Stand-in for Unity's UnityEngine.UI layout, scaler and raycaster components (nothing is laid out) (the Unity engine can't be had here).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
    }

    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode;
        public float scaleFactor = 1f;
    }

    // Hits the raycast-target graphics under this object whose rect holds the screen point
    // (world units taken as pixels, as for an overlay canvas), front-most first.
    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                RectTransform rt = g.rectTransform;
                if (!g.raycastTarget || !g.isActiveAndEnabled || rt == null) continue;
                if (!rt.ContainsScreenPoint(eventData.position)) continue;
                if (!CanvasGroup.Allows(g.transform, c => c.blocksRaycasts)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    depth = i,
                    index = resultAppendList.Count,
                    screenPosition = eventData.position
                });
            }
        }
    }
}
