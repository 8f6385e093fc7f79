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
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>There is no layout pass here; nothing moves.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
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
        public bool horizontal = true;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        float _horizontalNormalizedPosition;
        float _verticalNormalizedPosition = 1f;

        public float horizontalNormalizedPosition
        {
            get { return _horizontalNormalizedPosition; }
            set { _horizontalNormalizedPosition = value; onValueChanged.Invoke(normalizedPosition); }
        }

        /// <summary>
        /// Setting this, or horizontalNormalizedPosition, only stores the value and fires
        /// onValueChanged. Unity moves the content to match. Drags here move the content without
        /// updating the stored position.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return new Vector2(_horizontalNormalizedPosition, _verticalNormalizedPosition); }
            set { _horizontalNormalizedPosition = value.x; _verticalNormalizedPosition = value.y; onValueChanged.Invoke(value); }
        }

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
