/*
 * Implements one tool button on the scan minigame HUD. Init caches the Button and Animator, stores
 * the click callback and adds a pointer-down EventTrigger, so a locked button can still respond to
 * touches with a tooltip. A tool that is both locked and selected starts locked.
 * OnButtonInmediateClick reports the tool only once until CancelHighlightedState clears the
 * pressed flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;

[Serializable]
public class ScanHUDButton : MonoBehaviour
{
	public MGScan.ScanTool buttonType;

	public string _onLockedTooltipKey = null;

	private Animator _anim = null;

	private Action<MGScan.ScanTool> _onClickAction;

    private bool _isPressed = false;
    private bool _isLocked = false;

    Button button;

	public void Init(Action<MGScan.ScanTool> onClickAction, bool mustDisableTool, bool mustLockTool, bool mustStartSelected)
    {
        button = GetComponent<Button>();
		_anim = gameObject.GetComponent<Animator>();

		_onClickAction = onClickAction;

        EventTrigger eventTrigger = gameObject.AddComponent<EventTrigger>();

        if (eventTrigger != null) {
            EventTrigger.Entry pointerDownEvent = new EventTrigger.Entry();
            pointerDownEvent.eventID = EventTriggerType.PointerDown;
            pointerDownEvent.callback.AddListener((eventData) => { OnButtonDown(); });
            eventTrigger.triggers.Add (pointerDownEvent);
        }

        if (mustLockTool)
        {
            // Locking uses the no-transition disabled state and sets _isLocked, so a later
            // mustStartSelected click is ignored.
            DisableButton(true, true);
        } else if (mustStartSelected)
        {
            OnButtonInmediateClick();
        } else
        {
			_anim.SetTrigger("Normal");
		}

        if (mustDisableTool)
        {
            // The animator triggers above are still set before a disabled tool is hidden.
            gameObject.SetActive(false);
        }
    }    

	public void OnButtonInmediateClick()
	{
        if(_isLocked)
        {
            return;
        }

		// The guard stops repeated presses from re-invoking the callback until
		// CancelHighlightedState resets _isPressed.
		if(!_isPressed)
		{
			_isPressed = true;

			if(_anim != null)
			{
				_anim.SetTrigger("PressedNoTransition");
			}

			if(_onClickAction != null)
			{
				_onClickAction(buttonType);
			}
		}
	}

    public void OnButtonDown()
    {
        if(_isLocked)
        {
            DisplayLockedTooltip();
        }
    }

    private void DisplayLockedTooltip()
    {
        if (string.IsNullOrEmpty(_onLockedTooltipKey))
        {
            return;
        }

		// The key itself is passed as the fallback text when no translation is found.
		string applangaString = ApplangaSDK.Unity.Applanga.GetString(_onLockedTooltipKey, _onLockedTooltipKey);
		Singleton<TooltipController>.Instance.ShowTooltip(applangaString);
    }

	public void CancelHighlightedState()
	{
		_isPressed = false;
		_anim.SetTrigger("Normal");
	}

    public void DisableButton(bool value, bool useNoTransition)
    {
        _isLocked = value;

        if (value)
        {
            string triggerName = (useNoTransition) ? "DisabledNoTransition" : "Disabled";
            _anim.SetTrigger(triggerName);
        } else
        {
            _anim.SetTrigger("Normal");
        }
    }
}
