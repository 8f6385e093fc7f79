/*
 * Hint presenter for the autopsy task. Until the correct tool is selected it points the hint at
 * that tool's button; once it is selected it points at the wound hint position, but only while a
 * body highlight is showing.
 */
using UnityEngine;

public class AutopsyHintPresenter: HintPresenter
{
    private AutopsyController _coreController;

    protected override void OnInitialize(object controller)
    {
        _coreController = (AutopsyController)controller;
    }

    protected override bool GetTargetPos(out Vector3 pos)
    {
        pos = Vector3.zero;
        _coreController.HintHurryHighlights();
        if (_coreController.CurrentTool == _coreController.CorrectTool)
        {
            if (_coreController.ShowingBodyHighlight)
            {
                pos = Singleton<WoundsHelperLogic>.Instance.OneHintPos;
                return true;
            }
            // Returning false here makes the base ExecuteHint skip the particle flight entirely.
            return false;
        }
            
        pos = Singleton<AutopsyToolsLogic>.Instance.GetCorrectButtonPos();
        return true;
    }

    protected override ETaskType GetTaskType()
    {
        return ETaskType.eAutopsy;
    }
}
