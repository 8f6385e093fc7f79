/*
 * Hint presenter for the 3D inspect task. It leaves both the target position and whether a target
 * exists to the interactive puzzle controller.
 */
using UnityEngine;

public class InspectHintPresenter : HintPresenter
{
    private MGInteractivePuzzle _coreMinigame;

    protected override void OnInitialize(object controller)
    {
        _coreMinigame = (MGInteractivePuzzle)controller;
    }

    protected override bool GetTargetPos(out Vector3 pos)
    {
        return _coreMinigame.GetHintPos(out pos);
    }

    protected override ETaskType GetTaskType()
    {
        return ETaskType.e3DInspect;
    }
}
