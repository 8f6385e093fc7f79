/*
 * When the saved FTUE step equals ResetFtueStep on Awake, clears the listed triggers' seen counts.
 * A non-negative ResetStepTo also rewinds the step and notifies listeners.
 */
using UnityEngine;

public class FTUEResetTriggers : MonoBehaviour {

	public int ResetFtueStep;
	public string[] ResetTriggerID;
	public int ResetStepTo = -1;

	void Awake ()
	{
		if (Singleton<FTUEManager>.Instance.FtueStep == ResetFtueStep)
		{
			Singleton<FTUEManager>.Instance.ResetTriggers(ResetTriggerID);
			if (ResetStepTo >= 0)
			{
				Singleton<FTUEManager>.Instance.FtueStep = ResetStepTo;
				Singleton<FTUEManager>.Instance.OnFTUEStepChanged();
			}
		}
	}
}
