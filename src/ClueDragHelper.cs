/*
 * Lets a clue fragment image be dragged out of a scroll view. Mostly vertical drags, and drags on
 * disabled fragments, are forwarded to the enclosing ScrollRect instead. While dragging, the image
 * is reparented to its fragment's canvas and follows the pointer. When the drag ends, the pointer
 * is lifted or the application regains focus, the image snaps back and raycasts are restored. The
 * drop target reads IsValidDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClueDragHelper : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler
{
	[System.NonSerialized]
	public ClueFragment Parent;
	[System.NonSerialized]
	public RectTransform FragmentTransform;
	[System.NonSerialized]
	public bool ElementDisabled;
	private ScrollRect _scrollWindow;
	private Vector3 _startingPosition;
	private Vector3 _offset;
	private Image _image;
	private bool _drag;
	private bool _firstPositionSet;

	public bool IsValidDrag { get; private set; }

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (Singleton<MGController>.Instance.isTimerStopped())
		{
			return;
		}

		// A normalized delta with an absolute y above 0.7 (steeper than about 44 degrees) counts
		// as a scroll. For example, a delta of (1,2) normalizes to (0.45,0.89), so the list
		// scrolls.
		if (Mathf.Abs(eventData.delta.normalized.y) > 0.7f || ElementDisabled)
		{
			_drag = false;
			IsValidDrag = _drag;
			_scrollWindow.SendMessage("OnBeginDrag", eventData);
			return;
		}
        
		// The slot position is recorded only on the first drag, so every later drag still returns
		// to the original place.
		if (!_firstPositionSet)
		{
			_startingPosition = FragmentTransform.anchoredPosition3D;
			_firstPositionSet = true;
		}
		FragmentTransform.SetParent(Parent.ParentCanvas.transform);
		// z is zeroed so that the offset and the following positions stay in the fragment plane.
		var worldPoint = Singleton<MGMatch>.Instance.MGCamera.ScreenToWorldPoint(eventData.position);
		worldPoint.z = 0;
		// Keeping this offset holds the grabbed point under the pointer instead of jumping the
		// image's pivot onto it.
		_offset = FragmentTransform.position - worldPoint;
		// Turning off raycasts on the dragged image lets the pointer reach whatever lies under it,
		// so the drop target receives OnDrop.
		_image.raycastTarget = false;
		_drag = true;
		IsValidDrag = _drag;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (Singleton<MGController>.Instance.isTimerStopped())
		{
			return;
		}

		if (_drag)
		{
		    var worldPoint = Singleton<MGMatch>.Instance.MGCamera.ScreenToWorldPoint(eventData.position);
		    worldPoint.z = 0;
		    FragmentTransform.position = worldPoint + _offset;
		}
		else
		{
			_scrollWindow.SendMessage("OnDrag", eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if(Singleton<MGController>.Instance.isTimerStopped() && !_drag)
		{
			return;
		}
		_scrollWindow.SendMessage("OnEndDrag", eventData);
		if (_firstPositionSet)
		{
			transform.SetParent(Parent.transform);
			FragmentTransform.anchoredPosition3D = _startingPosition;
			_image.raycastTarget = true;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	    if (_firstPositionSet)
	    {
	        transform.SetParent(Parent.transform);
	        FragmentTransform.anchoredPosition3D = _startingPosition;
	        _image.raycastTarget = true;
	        _drag = false;
	        IsValidDrag = _drag;
	    }
	}

    public void OnApplicationFocus(bool focus)
    {
        if (focus && _firstPositionSet)
        {
            FragmentTransform.anchoredPosition3D = _startingPosition;
            _image.raycastTarget = true;
            _drag = false;
            IsValidDrag = _drag;
        }
   }

    void Start()
	{
		Parent = GetComponentInParent<ClueFragment>();
		FragmentTransform  = GetComponent<RectTransform>();
		_image = GetComponent<Image>();
		_scrollWindow = GetComponentInParent<ScrollRect>();
	}
}
