/*
 * Hint presenter for the match task. It takes a random hint position from the match controller,
 * converts it into this presenter's local space, and always reports a target.
 */
using UnityEngine;

public class MatchHintPresenter: HintPresenter
{

    private MGMatch _coreMinigame;

    protected override void OnInitialize(object controller)
    {
        _coreMinigame = (MGMatch)controller;
    }

    protected override bool GetTargetPos(out Vector3 pos)
    {
        pos = _coreMinigame.GetRandomHintPosition();
        pos = transform.InverseTransformPoint(pos);
        return true;
    }

    protected override ETaskType GetTaskType()
    {
        return ETaskType.eMatch;
    }
}
