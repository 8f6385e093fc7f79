/*
 * Implements a tool-selection button that reports its buttonType through a callback and shows
 * normal, pressed and disabled looks through Animator triggers. Init adds a PointerDown
 * EventTrigger at runtime that routes to OnButtonDown. While locked, a press shows a localized
 * tooltip instead of firing the callback. _isPressed turns repeat clicks into no-ops until
 * CancelHighlightedState clears it.
 */
using System;
using ApplangaSDK.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RevealHUDButton : MonoBehaviour
{
    public MGReveal.RevealTool buttonType;
    public string _onLockedTooltipKey;

    private bool _isPressed;
    private bool _isLocked;
    private Animator _anim;
    private Action<MGReveal.RevealTool> _onClickAction;

    public void Init(Action<MGReveal.RevealTool> onClickAction, bool mustDisableTool, bool mustLockTool, bool mustStartSelected)
    {
        //Setup animator
        _anim = gameObject.GetComponent<Animator>();

        //Setup delegate on primary action
        _onClickAction = onClickAction;

        //Add event trigger
        var evTrigger = gameObject.AddComponent<EventTrigger>();

        if (evTrigger != null)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            // The listener ignores the pointer event data and only forwards to OnButtonDown.
            entry.callback.AddListener((eventData) => { OnButtonDown(); });
            evTrigger.triggers.Add(entry);
        }

        //Optional config selection
        if (mustLockTool)
        {
            DisableButton(true, true);
        }
        else if (mustStartSelected)
        {
            OnButtonInmediateClick();
        }
        else
        {
            _anim.SetTrigger("Normal");
        }

        // Deactivation happens after the animator trigger has been set, so the chosen state is
        // already queued when the object is hidden.
        if (mustDisableTool)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnButtonInmediateClick()
    {
        if (_isLocked) return;

        // A pressed button ignores further clicks, so the callback fires once per selection until
        // CancelHighlightedState runs.
        if (!_isPressed)
        {
            _isPressed = true;
            _anim.SetTrigger("PressedNoTransition");

            if (_onClickAction != null)
            {
                _onClickAction.Invoke(buttonType);
            }
        }
    }

    public void OnButtonDown()
    {
        //Decide what to do depending if we're locked or not.
        if (_isLocked)
        {
            DisplayLockedTooltip();
            return;
        }

        OnButtonInmediateClick();
    }

    private void DisplayLockedTooltip()
    {
        if (string.IsNullOrEmpty(_onLockedTooltipKey))
        {
            return;
        }
        // The key doubles as fallback text, so an untranslated key is shown as is.
        var toolTipText = Applanga.GetString(_onLockedTooltipKey, _onLockedTooltipKey);
        TooltipController.Instance.ShowTooltip(toolTipText);
    }

    public void CancelHighlightedState()
    {
        _isPressed = false;
        _anim.SetTrigger("Normal");
    }

    public void DisableButton(bool value, bool useNoTransition)
    {
        // Unlocking does not clear _isPressed, so a button that was pressed before locking still
        // ignores clicks after unlocking.
        _isLocked = value;
        if (value)
        {
            var disabledTrigger = useNoTransition ? "DisabledNoTransition" : "Disabled";
            _anim.SetTrigger(disabledTrigger);
        }
        else
        {
            _anim.SetTrigger("Normal");
        }
    }
}
