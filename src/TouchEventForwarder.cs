using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static UnityEngine.EventSystems.EventTrigger;

/// <summary>
/// Drop it in game object that has a collider 2d and it will call the attached method
/// when the user presses.
/// </summary>
public class TouchEventForwarder : MonoBehaviour, IPointerClickHandler
{
    private Action _onPressEvent;

    private Action<PointerEventData> _onPressEventWithParameter;
    
    // Can be set through the editor. Drag an object here which has a public 'event'
    // on it and assign the callback.
    [SerializeField]
    private UnityEvent _onPressEventWithoutParameter;
    
    Collider2D _collider;

    private bool _isActive = true;
    
    /// <summary>
    /// Assign a callback method for touch.
    /// </summary>
    public void Initialize(Action onPressEvent)
    {
        _onPressEvent = onPressEvent;

        // Only this overload looks up the collider; if only the other overload is used, SetActive
        // changes the flag but leaves the hit area on.
        _collider = GetComponent<Collider2D>();
    }

    public void SetActive(bool state)
    {
        _isActive = state;

        if (_collider != null)
        {
            _collider.enabled = state;
        }
    }

    /// <summary>
    /// Assign a callback method for touch.
    /// </summary>
    public void Initialize(Action<PointerEventData> onPressEvent)
    {
        _onPressEventWithParameter = onPressEvent;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The flag is still checked because the collider may be missing and so never get switched
        // off.
        if (!_isActive) return;
        
        _onPressEvent?.Invoke();
        _onPressEventWithParameter?.Invoke(eventData);
        _onPressEventWithoutParameter?.Invoke();
    }

    /// <summary>
    /// Backup for the interface defined above
    /// </summary>
    void OnMouseDown()
    {
        if (!_isActive) return;
        
        // No PointerEventData exists here, so the parameterised callback is never called from this
        // path.
        _onPressEvent?.Invoke();
        _onPressEventWithoutParameter?.Invoke();
    }
}
