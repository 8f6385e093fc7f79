/*
 * Hint presenter for the reveal task. It gets a random hint position from the reveal controller,
 * converts it to local space, and always reports a target.
 */
using UnityEngine;

public class RevealHintPresenter: HintPresenter
{
	private MGReveal _coreMinigame;

	protected override void OnInitialize(object controller)
	{
		_coreMinigame = (MGReveal)controller;
	}

	protected override bool GetTargetPos(out Vector3 pos)
	{
		_coreMinigame.GetRandomHintPosition(out pos);
		pos = transform.InverseTransformPoint(pos);
		return true;
	}

	protected override ETaskType GetTaskType()
	{
		return ETaskType.eReveal;
	}
}
