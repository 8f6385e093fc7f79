/*
 * Singleton that owns the tool buttons under this object and links them to the active
 * AutopsyController. Start finds the buttons and hides them. InitializeForAutopsyPart, called at
 * each part start, shows the buttons the controller's parts use and sets up the hint presenter.
 * Button presses go back to the controller through SetTool. Highlight calls come from the
 * controller's timers and from FTUE checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class AutopsyToolsLogic: Singleton<AutopsyToolsLogic>
{
    private AutopsyController   _coreController;
    private AutopsyToolButton[]  _autopsyButtons;
    private GraphicRaycaster    _graphicRaycaster;
    private HintPresenter       _hintPresenter;

    /// <summary>
    /// Raycasts the current mouse position against this canvas's GraphicRaycaster; it is true if
    /// any graphic is under it, whatever finger position the caller got.
    /// </summary>
    public bool IsUIElement
    {
        get
        {
            PointerEventData e = new PointerEventData(null) { position = Input.mousePosition };
            List<RaycastResult> results = new List<RaycastResult>();

            _graphicRaycaster.Raycast(e, results);
            return results.Count > 0;
        }
    }

    protected void Start()
    {
        _graphicRaycaster = GetComponent<GraphicRaycaster>();
        _autopsyButtons = GetComponentsInChildren<AutopsyToolButton>(true);
        // Searched for as an AutopsyHintPresenter, inactive children included, and stored as
        // HintPresenter.
        _hintPresenter = GetComponentInChildren<AutopsyHintPresenter>(true);

        foreach (var button in _autopsyButtons)
        {
            button.gameObject.SetActive(false);
            button.Initialize();
        }
    }

    public void InitializeForAutopsyPart(AutopsyController controller)
    {
        _coreController = controller;

        List<AutopsyTools> tools = controller.GetCurrentAutopsyTools();

        foreach (var button in _autopsyButtons)
        {
            // The controller's list covers every part, so the same buttons show at each part
            // start.
            button.gameObject.SetActive(tools.Contains(button.ToolType));
        }

        _hintPresenter.Initialize(_coreController);
    }

    public void CheckFTUEHighlight(AutopsyTools targetTool, bool isFirstOperation)
    {
        foreach (var button in _autopsyButtons)
        {
            if (button.ToolType != targetTool)
                continue;

            // The button is highlighted on the first operation, or when the FTUE system allows it,
            // and is registered as the active FTUE.
            bool triggerFTUE = isFirstOperation || FTUEManager.Instance.CanTrigger(button);
            if (triggerFTUE)
            {
                FTUEManager.Instance.RegisterActiveFTUE(button);
                SetHighlight(targetTool);
            }
        }
    }

    /// <summary>
    /// Returns the correct tool's button position in the parent canvas's local space, or zero if no
    /// button has that tool.
    /// </summary>
    public Vector3 GetCorrectButtonPos()
    {
        Canvas autopsyCanvas = GetComponentInParent<Canvas>();
        foreach (var button in _autopsyButtons)
        {
            if (button.ToolType == _coreController.CorrectTool)
            {
                Vector3 buttonGlobalPos = button.transform.position;
                return autopsyCanvas.transform.InverseTransformPoint(buttonGlobalPos);
            }
        }
        return Vector3.zero;
    }

    public void ShowHint(bool highlightTool)
    {
        HUDManager.Instance.CurrentHints++;

        // Unlike the cached presenter, this lookup finds only an active presenter.
        GetComponentInChildren<AutopsyHintPresenter>().RequestHint();

        if (highlightTool)
            WoundsHelperLogic.Instance.ShowHelper();
    }

    /// <summary>
    /// Clears highlights only up to the matching button before it returns; buttons after it keep
    /// theirs, and with no match every button is cleared.
    /// </summary>
    public void SetHighlight(AutopsyTools targetTool)
    {
        foreach (var button in _autopsyButtons)
        {
            button.StopHighlight();
            if (button.ToolType == targetTool)
            {
                button.ExecuteHighlight();

                return;
            }
        }
    }

    public bool SetTool(AutopsyTools targetTool)
    {
        if (_coreController != null)
            return _coreController.setCurrentTool(targetTool);

        return false;
    }

    public void RemoveHighlightAllButtons()
    {
        foreach (var button in _autopsyButtons)
        {
            button.StopHighlight();
        }
    }

    public void CancelAllButtonsSelection(AutopsyToolButton exception = null)
    {
        foreach (var button in _autopsyButtons)
        {
            if (button != exception)
                button.CancelTool();
        }
    }

    public void EnableAllButtons(bool enable)
    {
        if (enable)
        {
            foreach (var button in _autopsyButtons)
            {
                button.Activate();
            }
        }
        else
        {
            foreach (var button in _autopsyButtons)
            {
                button.Deactivate();
            }
        }
    }
}
