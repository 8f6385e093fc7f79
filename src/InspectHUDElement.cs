/*
 * HUD entry for one inspect state of an interactive puzzle. It shows the state's title, or "?"
 * while undiscovered, a found/total clue counter, and a toggle that can be clicked only once the
 * state is discovered. Init finds the toggle and calls Refresh; later Refresh calls update the
 * same widgets. ChangeToState passes a chosen index on to the puzzle.
 */
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

public class InspectHUDElement : MonoBehaviour
{
    [SerializeField] public Text _stateText;
    private Toggle _stateButton;
    [SerializeField] private Text _currentClues;

    const string _undiscoveredString = "?";
    private MGInteractivePuzzle _minigame;
    public bool HasCluesAvailable
    {
        get;
        private set;
    }

    public void Init(MGInteractivePuzzle minigame, MGInteractivePuzzle.InspectState state)
    {
        _minigame = minigame;
        // Passing true includes inactive children, so a toggle under a hidden object is still
        // found.
        _stateButton = GetComponentInChildren<Toggle>(true);
        Refresh(state);
    }

    public void Refresh(MGInteractivePuzzle.InspectState state)
    {
        if (state.StepPoints.Count == 0)
        {
            // Hides the counter's parent object; Refresh never turns it back on.
            _currentClues.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            // For example, 2 found out of 5 step points shows "2/5".
            _currentClues.text = state.foundSteps + "/" + state.StepPoints.Count;
        }

        // True only for a discovered state with clues left. With 5 points and 2 found in the
        // Discovered state it is true; with 5 of 5 found it is false.
        HasCluesAvailable = state.foundSteps < state.StepPoints.Count && state.StepState == MGInteractivePuzzle.InspectState.State.Discovered;

        // Any other state leaves the label and toggle unchanged.
        switch (state.StepState)
        {
            case MGInteractivePuzzle.InspectState.State.Undiscovered:
                _stateText.text = _undiscoveredString;
                _stateButton.interactable = false;
                break;
            case MGInteractivePuzzle.InspectState.State.Discovered:
                _stateText.text = Applanga.GetString(state.titleKey, state.titleKey);
                _stateButton.interactable = true;
                break;
        }
    }

    public void SetAsMarked()
    {
        _stateButton.isOn = true;
    }

    public void Disable()
    {
        // _stateButton stays null until Init runs, hence the check.
        if (_stateButton != null)
        {
            _stateButton.interactable = false;
        }
    }

    public void ChangeToState(int stateIndex)
    {
        // The puzzle does the actual switch; this element only passes the index on.
        _minigame.ChangeToState(stateIndex);
    }
}
