/*
 * Hint presenter for the scan task. It sends hints to a random scan position in local space and
 * keeps the button off until the FTUE has passed the scan step.
 */
using UnityEngine;

public class ScanHintPresenter: HintPresenter
{
    private MGScan _coreMinigame;

    protected override void OnInitialize(object controller)
    {
        _coreMinigame = (MGScan)controller;
        // The base Update rewrites interactable every frame, so the enabled flag set below is what
        // keeps the button off before that step.
        _coreButton.interactable = Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_ScanStep;
        _coreButton.enabled = Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_ScanStep;
    }

    protected override bool GetTargetPos(out Vector3 pos)
    {
        _coreMinigame.GetRandomHintPosition(out pos);
        pos = transform.InverseTransformPoint(pos);
        return true;
    }

    protected override ETaskType GetTaskType()
    {
        return ETaskType.eSearch;
    }
}
