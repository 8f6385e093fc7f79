/*
 * Drives one HUD element per inspect state for the puzzle. The puzzle calls Init once its states
 * are set up: each element is paired with the state at the same index, extra elements are hidden,
 * all paired elements are refreshed, and a child hint presenter is initialized. As play goes on,
 * the puzzle calls ChangeToState, Refresh and DisableAllButtons. GetAvailableStateButton picks a
 * random element that still has clues.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InspectHUDManager : Singleton<InspectHUDManager>
{
    [Header("UI Elements")]
    [SerializeField] private List<InspectHUDElement> _stateUis;
    private MGInteractivePuzzle _coreMinigame;
    private HintPresenter _hintPresenter;
    public RectTransform UICanvasRT { get; private set; }

    public Camera UICamera { get; private set; }
    
    public void Init(MGInteractivePuzzle minigame)
    {
        _coreMinigame = minigame;
        UICanvasRT = GetComponentInChildren<RectTransform>();
        UICamera = GetComponentInChildren<Camera>();
        
        for (var i = 0; i < _stateUis.Count; i++)
        {
            var stateUI = _stateUis[i];
            // Elements past the number of states are hidden. For example, four elements and three
            // states leave the fourth inactive.
            if (i < _coreMinigame.inspectStates.Length)
            {
                stateUI.gameObject.SetActive(true);
                stateUI.Init(minigame, _coreMinigame.inspectStates[i]);
            }
            else
            {
                stateUI.gameObject.SetActive(false);
            }
        }
        
        Refresh();
        // Passing true lets the lookup find the presenter even when it starts inactive.
        _hintPresenter = GetComponentInChildren<HintPresenter>(true);
        _hintPresenter.Initialize(_coreMinigame);
    }

    public InspectHUDElement GetAvailableStateButton()
    {
        var availableStates = _stateUis.FindAll(e => e.HasCluesAvailable);
        if (availableStates.Count == 0)
        {
            return null;
        }

        // The int overload of Random.Range excludes its maximum, so the index stays in 0..Count-1.
        return availableStates[Random.Range(0,availableStates.Count)];
    }
    
    public void ChangeToState(int stateIndex)
    {
        _stateUis[stateIndex].SetAsMarked();
    }
    
    public void Refresh()
    {
        // Stops at the shorter of the two lists, so unpaired elements are never refreshed.
        for (var i = 0; i < _stateUis.Count && i < _coreMinigame.inspectStates.Length; i++)
        {
            var stateUI = _stateUis[i];
            stateUI.Refresh(_coreMinigame.inspectStates[i]);
        }
    }

    public void DisableAllButtons()
    {
        foreach (var stateUI in _stateUis)
        {
            stateUI.Disable();
        }
    }
}
