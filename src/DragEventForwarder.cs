using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lets an item inside a scroll view be clicked and still scroll the view: drags are handed to
/// the nearest ScrollRect above it, and a click that was not part of a drag raises onClick.
/// </summary>
public class DragEventForwarder : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public System.Action onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!eventData.dragging && onClick != null)
        {
            onClick();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        IBeginDragHandler scroll = GetParentScroll();
        if (scroll != null)
        {
            scroll.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        IDragHandler scroll = GetParentScroll();
        if (scroll != null)
        {
            scroll.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        IEndDragHandler scroll = GetParentScroll();
        if (scroll != null)
        {
            scroll.OnEndDrag(eventData);
        }
    }

    private ScrollRect GetParentScroll()
    {
        return transform.parent != null ? transform.parent.GetComponentInParent<ScrollRect>() : null;
    }
}
