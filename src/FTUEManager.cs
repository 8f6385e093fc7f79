/*
 * Holds the saved FTUE progress: the current step counter and a map from trigger ID to how many
 * times that trigger has finished. StepFtue advances the step, saves it and raises
 * onChangeFtueStepEvent so listeners check again. Triggers ask CanTrigger before starting and
 * register while active. Unregistering raises their seen count and saves it. The class also shows
 * a rate-limited block narrative and the main story narrative, which loads the river district
 * scene when it completes. It can clear seen counts so that triggers fire again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NarrativesSystem;
using AnalyticsSystem;
using SceneManagement;
using SaveSystem;
using GameSparks.Api.Responses;

public class FTUEManager : Singleton<FTUEManager>
{
    public delegate void onChangeFtueStep();
    public event onChangeFtueStep onChangeFtueStepEvent;
    public delegate void extraTriggerEnable();
    public event extraTriggerEnable extraTriggerEnableEvent;

	[NarrativeField]
	public string startNarrative;
	[NarrativeField]
	public string blockNarrative;
    public float blockNarrativeTime;
	public float blockNarrativeDelayTime = 1.5f;
	[NarrativeField]
	public string mainStoryNarrative;

    [SaveData]
    private int _ftueStep;
	public int[] AllowedStepsToForceStaffInTray;

    [SaveData]
    public Dictionary<string, int> SeenFTUEObjectCounter = new Dictionary<string, int>();

	/// <summary>
	/// Unscaled time of the last block narrative shown, used to limit how often it repeats.
	/// </summary>
	float _lastBlockNarrativeTime;
	[HideInInspector]
	public bool blockExtraTrigger;

	public int FtueStep { get { return _ftueStep; } set { _ftueStep = value; } }

    List<ITriggerInfo> _activeFTUEs = new List<ITriggerInfo> ();
    
    public void StepFtue()
    {
		_ftueStep++;
        OnFTUEStepChanged();
    }
    
    public void OnFTUEStepChanged()
    {
		string ftueLogMessage = "<color=#b3ff99ff>Ftue step changed, current value is " + _ftueStep + "</color>";

		// Saves only the step field, by name, before notifying listeners.
		Singleton<SaveDataManager>.Instance.PartialSave(this, "_ftueStep");

		if (onChangeFtueStepEvent != null)
            onChangeFtueStepEvent();
    }

    public void ExtraEnableEvent()
    {
        if (blockExtraTrigger)
        {
            return;
        }
        if (extraTriggerEnableEvent != null)
        {
            extraTriggerEnableEvent();
        }
    }

    public void ShowBlockNarrative()
    {
        float time = UnityEngine.Time.unscaledTime;
        // Calls within blockNarrativeDelayTime seconds of the last shown narrative are ignored.
        // With 1.5, a first call at 10.0 shows, a call at 11.0 is dropped and a call at 11.6
        // shows.
        if(time - _lastBlockNarrativeTime > blockNarrativeDelayTime)
        {
            NarrativeConfig blockNarrativeConfig = NarrativesManager.Instance.GetNarrativeConfig(FTUEManager.Instance.blockNarrative, this).Clone();
            NarrativesManager.Instance.StartNarrative(blockNarrativeConfig, blockNarrativeTime);
            _lastBlockNarrativeTime = time;
        }
    }

    public void RegisterActiveFTUE(ITriggerInfo trigger)
    {
        // Null entries are cleared before adding. Duplicates are not checked, so registering twice
        // adds two entries.
        _activeFTUEs.RemoveAll(item => (item == null));
        _activeFTUEs.Add(trigger);
    }

    public void UnregisterActiveFTUE(ITriggerInfo trigger)
    {
        UpdateFTUECounter(trigger);
        _activeFTUEs.Remove(trigger);
    }

    public bool CanTrigger(ITriggerInfo trigger)
    {
        //Check Pre
        string preId = trigger.GetPreTriggerID();
        // A prerequisite counts as met once that trigger has finished at least once, meaning its
        // ID is a key in the seen map.
        if (!string.IsNullOrEmpty(preId) && !SeenFTUEObjectCounter.ContainsKey(preId))
        {
            return false;
        }

        // An unseen trigger may always run. A trigger already seen runs again only if it reports
        // reset-on-load.
        bool canResetOnLoad = trigger.GetResetTriggerOnLoad() || !SeenFTUEObjectCounter.ContainsKey(trigger.GetTriggerID());

        return canResetOnLoad;
    }

    void UpdateFTUECounter(ITriggerInfo trigger)
    {
        string ftueObjID = trigger.GetTriggerID();
        // The first finish adds the ID with a count of 1, and each later finish adds one, so a
        // third finish leaves 3.
        if (!SeenFTUEObjectCounter.ContainsKey(ftueObjID))
        {
            SeenFTUEObjectCounter.Add(ftueObjID, 1);
        }
        else
        {
            SeenFTUEObjectCounter[ftueObjID]++;
        }

        Singleton<SaveDataManager>.Instance.PartialSave(this, "SeenFTUEObjectCounter");
    }

	#region StoryNarrative

	public void ShowMainStoryNarrative(bool updateStepFTUE)
	{
		// Can advance the step before the story narrative plays.
		if (updateStepFTUE)
			StepFtue();
		NarrativeConfig startNarrativeConfig = NarrativesManager.Instance.GetNarrativeConfig(mainStoryNarrative, this).Clone();
		startNarrativeConfig.OnComplete += StoryNarrativeFinish;
		NarrativesManager.Instance.StartNarrative(startNarrativeConfig, -1f, false);
	}

    IEnumerator StoryNarrativeFinish()
    {
        // Runs as the narrative's completion handler: it logs funnel step 16 and then loads the
        // river district scene.
        AnalyticsManager.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep16);
        
        SceneModel sceneModel = new SceneModel();
        sceneModel.sceneIndex = SceneIndexEnum.D0_RiverDistrict;
        SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, sceneModel);

        yield break;
    }
	#endregion

	/// <summary>
	/// Removed IDs make CanTrigger treat those triggers as unseen again. IDs that are not present
	/// leave the map unchanged.
	/// </summary>
	public void ResetTriggers(string[] ids)
	{
		for (int i = 0; i < ids.Length; ++i)
		{
			SeenFTUEObjectCounter.Remove(ids[i]);
		}
		Singleton<SaveDataManager>.Instance.PartialSave(this, "SeenFTUEObjectCounter");
	}

    public void ResetAllTriggers()
    {
        SeenFTUEObjectCounter.Clear();
        Singleton<SaveDataManager>.Instance.PartialSave(this, "SeenFTUEObjectCounter");
    }

	public bool IsAStaffNeededForFTUEStep()
	{
		bool result = false;

		for (int i = 0; i < AllowedStepsToForceStaffInTray.Length; ++i)
		{
			// ORs a match across the whole list, so an empty list leaves the result false.
			result |= FtueStep == AllowedStepsToForceStaffInTray[i];
		}

		// A listed step counts only while it is below the first-partner-entry step constant.
		return result && FtueStep < Constants.FTUE_FirstEntryToPartner;
	}
}
