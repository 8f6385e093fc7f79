// Stand-in for the Unity engine: UI layout, scrolling, scaling and raycasting components; no layout pass runs.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>There is no layout pass here; nothing moves.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>Nothing is hit.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    /// <summary>Drags move the content by the pointer's delta on the enabled axes; no inertia or elasticity.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        float _horizontalNormalizedPosition;
        float _verticalNormalizedPosition = 1f;

        public Vector2 velocity { get; set; }

        public float horizontalNormalizedPosition
        {
            get { return _horizontalNormalizedPosition; }
            set { _horizontalNormalizedPosition = value; onValueChanged.Invoke(normalizedPosition); }
        }

        public float verticalNormalizedPosition
        {
            get { return _verticalNormalizedPosition; }
            set { _verticalNormalizedPosition = value; onValueChanged.Invoke(normalizedPosition); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(_horizontalNormalizedPosition, _verticalNormalizedPosition); }
            set { _horizontalNormalizedPosition = value.x; _verticalNormalizedPosition = value.y; onValueChanged.Invoke(value); }
        }

        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null || eventData == null) return;
            Vector2 p = content.anchoredPosition;
            if (horizontal) p.x += eventData.delta.x;
            if (vertical) p.y += eventData.delta.y;
            content.anchoredPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
