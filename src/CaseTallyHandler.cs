/*
 * Runs the results screen shown after a partner case is solved. Init must run first: it caches the
 * tally step components, sets the cash and safety roll-up targets and subscribes to the
 * TallyManager force-update event. ShowTally records the player's pre-reward safety and currency
 * values in a simulated status bar, then starts StepsCoroutine. That coroutine grants the roll-up
 * rewards, closes the case, releases its staff and saves before it plays each step in turn.
 * CloseTally unsubscribes and then runs the stored completion callback, or loads the river
 * district scene when there is none.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using AnalyticsSystem;

public class CaseTallyHandler : MonoBehaviour, ITallyWindowHandler {
	[SerializeField]
	private Image _guiltyImage;
	[SerializeField]
	private Animator[] _tallySteps = null;

	[SerializeField]
	private CaseInfoStep _caseInfoStep = null;
	[SerializeField]
	private RollUpLabelStep _safetyStep = null;
	[SerializeField]
	private RollUpLabelStep _cashStep = null;

	System.Action _onComplete;

	public SimulatedStatusBar _fakeStatusBar;

	/// <summary>
	/// Holds four values for the simulated safety bar, in this order: the rank, the points that
	/// rank starts at, the points the next rank starts at, and the current points. They are taken
	/// before the reward is granted, and UpdateSimulatedSafetyBar animates from them to the values
	/// after the reward.
	/// </summary>
	private int[] _previousRankValues = new int[4];

	/*
	 * Properties
	 */

	public Animator[] TallyAnimators { get { return _tallySteps; } }

	public ITallyStep[] TallySteps { get; private set; }

	public bool Skipped { get; set; }

	/*
	 * Initialize
	 */
	public void Init() 
	{
		TallySteps = new ITallyStep[_tallySteps.Length];
		// CloseTally removes this subscription, so each Init should be matched by a CloseTally;
		// without it the handler stays registered.
		Singleton<TallyManager>.Instance.OnForceValuesUpdate += ForceSimulationValues;
		//Cache important steps
		for (int i = 0; i < _tallySteps.Length; i++) 
		{
			// The steps play in the same order as the serialized animator array. Each animator
			// must carry an ITallyStep component, otherwise the entry is null.
			TallySteps[i] = _tallySteps[i].GetComponent<ITallyStep>();
		}

		//Fill info of case
		_caseInfoStep.SetUpCaseInfoValues(Singleton<CaseBoardNodesHandler>.Instance.caseNameKey, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames - 1, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames, new string[0]);

		//Init values of roll up labels
		DistrictData districtData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
		// The cash end value depends on the district's SafetyRank at Init time, before this case's
		// safety points are added.
		_cashStep.SetRollupValues(0, Singleton<GlobalConfigManager>.Instance.PartnerCase.GetCashRewardPerSafetyRank(districtData.SafetyRank));

		// The partner's CaseIndex is capped at the last entry of SafetyRankPerPartner. For
		// example, with 3 entries and CaseIndex 5 the index becomes min(5, 2) = 2, so later
		// partners reuse the last reward.
		_safetyStep.SetRollupValues(0, Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankPerPartner[Mathf.Min(Singleton<AssignmentCaseManager>.Instance.GetCurrentPartnerCase().CaseIndex, Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankPerPartner.Count - 1)]);

		Skipped = false;
	}

	public void ShowTally(params object[] args) 
	{
		// Expects a CaseTallySceneModel as the first argument; any other type makes the cast
		// throw.
		CaseTallySceneModel model = (CaseTallySceneModel)args[0];
		_onComplete = model.OnComplete;

		#region SetValues of own status bar
        int currentCurrency = Singleton<PlayerProfile>.Instance.ReputationLevel;
		DistrictData districtData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
		int safetyRank = districtData.GetSafetyRankForUI();
		int safetyPointsForCurrentRank = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
		int safetyPointsForNextRank = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);

		// This snapshot must come before ShowTally starts StepsCoroutine. The coroutine adds the
		// safety points synchronously, before its first yield, so taking the snapshot afterwards
		// would record post-reward values.
		_previousRankValues[0] = safetyRank;
		_previousRankValues[1] = safetyPointsForCurrentRank;
		_previousRankValues[2] = safetyPointsForNextRank;
		_previousRankValues[3] = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints;

		// The last argument is the bar's fill within the current rank. For example, thresholds of
		// 100 and 200 with 150 points give InverseLerp = 0.5.
		_fakeStatusBar.Init(
			currentCurrency, 
			safetyRank, 
			(int)Singleton<PlayerProfile>.Instance.SoftC, 
			Singleton<PlayerProfile>.Instance.HardC, 
			BalanceFunctionDefinitions.NormalizedReputation(currentCurrency, Singleton<PlayerProfile>.Instance.Reputation), 
			Mathf.InverseLerp(safetyPointsForCurrentRank, safetyPointsForNextRank, Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints)
		);
		#endregion

		// _onComplete is already taken from the model, so the completion path depends on what the
		// scene model supplies.
		ShowTally(model.BackImage);

        Singleton<FTUEManager>.Instance.StepFtue();

		// Paired with ToggleActiveManager.TurnOn in CloseTally.
		ToggleActiveManager.TurnOff(Singleton<TallyManager>.Instance.Canvas.gameObject);
    }

	/// <summary>
	/// Invoked through the TallyManager event to copy the profile's actual soft and hard currency
	/// onto the simulated bar.
	/// </summary>
	private void ForceSimulationValues() {
		_fakeStatusBar.UpdateSoftCurrency((int)Singleton<PlayerProfile>.Instance.SoftC);
		_fakeStatusBar.UpdateHardCurrency(Singleton<PlayerProfile>.Instance.HardC);
	}

    public void ShowTally(Sprite guiltyPicture)
    {
        _guiltyImage.sprite = guiltyPicture;

		if(Singleton<StatusBarManager>.Instance != null)
		{
			Singleton<StatusBarManager>.Instance.Activate();
		}

        // Both this overload and the Action overload end by starting the same reward-and-steps
        // coroutine. Calling both would grant the rewards twice.
        StartCoroutine(StepsCoroutine());
    }

    public void ShowTally(System.Action onComplete)
    {
        _onComplete = onComplete;

		if(Singleton<StatusBarManager>.Instance != null)
		{
			Singleton<StatusBarManager>.Instance.Activate();
		}

        StartCoroutine(StepsCoroutine());
    }

	public System.Collections.IEnumerator StepsCoroutine()
    {
		// The rank is captured before the points are added, so the comparison after the steps can
		// detect a rank-up.
		int prevSafetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
		// The rewards are the roll-ups' EndValue set in Init, not what the labels show during the
		// animation.
		Singleton<PlayerProfile>.Instance.AddSafetyPoints(Singleton<PlayerProfile>.Instance.LatestActiveDistrict, _safetyStep.EndValue, false);
		Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, _cashStep.EndValue, false, EGoldSources.eNone, ECashSources.ePartnerReward, ECashProductPurchasable.eNone, EGoldProductPurchasable.eNone);

		Singleton<CaseBoardProgressionManager>.Instance.CompleteCase(Singleton<CaseBoardNodesHandler>.Instance.caseCode);
		Singleton<HeadquartersSystem.HeadquartersManager>.Instance.OnNewCrimeSolved(false);

		// Release the staffs used on the case
		List<string> timedTaskKeys = new List<string>();
		// Any registered task key that contains the case code as a substring is treated as
		// belonging to this case.
		foreach (string taskKey in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks.Keys)
		{
			if (taskKey.Contains(Singleton<CaseBoardNodesHandler>.Instance.caseCode))
			{
				timedTaskKeys.Add(taskKey);
			}
		}

		// Keys are gathered into a list first because RemoveTask changes RegisteredTasks, and
		// removing entries while enumerating its Keys would break the enumeration.
		foreach (string taskKey in timedTaskKeys)
		{
			foreach(string staffcode in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks[taskKey].AssignedStaffs)
			{
				Singleton<PlayerProfile>.Instance.SetStaffState(staffcode, StaffSystem.EStaffStatus.Inactive, StaffSystem.EStaffBusyLevel.None);
			}

			Singleton<TimeManagement.TimeManager>.Instance.RemoveTask(taskKey);
		}

		//Progress achievements
		Singleton<AchievementsManager>.Instance.AddProgress(EAchievements.Ach_Partner, 1);
		//Add to completed cases for Archive
		Singleton<ArchiveSystem.ArchiveManager>.Instance.CheckAndAddToJustCompletedCases(AnalyticsIDs.GetPartnerArchiveCaseCode(Singleton<CaseBoardNodesHandler>.Instance.caseCode));

		AnalyticsSystem.AnalyticsManager analytics = Singleton<AnalyticsSystem.AnalyticsManager>.Instance;
		analytics.SafetyPointsEarntEvent(AnalyticsSystem.ESafetyPointsSources.ePartnerReward, _safetyStep.EndValue);
		analytics.PartnerCaseCompletedEvent(Singleton<CaseBoardNodesHandler>.Instance.caseCode);

		Singleton<PoliceStationManager>.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.ePartner, 1);

		Singleton<TimeOfferManager>.Instance.AddPartnerCaseCompleted();

        // The profile and the case progression are saved before any step animation plays.
        Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<CaseBoardProgressionManager>.Instance);

        for (int i = 0; i < TallySteps.Length; i++)
        {
            // Each step's PlayStep is yielded in turn, so a step starts only after the previous
            // one has finished.
            yield return TallySteps[i].PlayStep();
        }

		// A changed rank queues the safety rank-up scene with the new rank once all steps have
		// played.
		if(prevSafetyRank != Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank)
		{
			RankUpSceneModel rankUpModel = new RankUpSceneModel();
			rankUpModel.sceneIndex = SceneManagement.SceneIndexEnum.SafetyRankLevelUp;
			rankUpModel.rank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
			Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(rankUpModel.sceneIndex, rankUpModel, false, false, true);
		}
    }

	public void CloseTally() 
	{
		ToggleActiveManager.TurnOn();
		Singleton<TallyManager>.Instance.OnForceValuesUpdate -= ForceSimulationValues;

		// A null callback means no caller supplied a follow-up, so the main map is loaded as the
		// default exit.
		if(_onComplete == null) {
			StartCoroutine(LoadMainMap());
		} else {
			_onComplete();
		}
	}
	
	private System.Collections.IEnumerator LoadMainMap()
    {
        // Waits one frame before requesting the scene load.
        yield return null;

		//Load D0
		SceneManagement.SceneModel model = new SceneManagement.SceneModel();
		model.sceneIndex = SceneManagement.SceneIndexEnum.D0_RiverDistrict;
		Singleton<SceneManagement.SceneTransitionManager>.Instance.LoadScene(SceneManagement.SceneIndexEnum.D0_RiverDistrict, model);
	}

	public void DisplayTally()  {}

	public void UpdateSimulatedSoftCurrencyAmount(int finalValue)
	{
		_fakeStatusBar.UpdateSoftCurrency((int)Singleton<PlayerProfile>.Instance.SoftC);
	}

	public void UpdateSimulatedSafetyBar(int finalValue)
	{
		int safetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
		int safetyPointsForCurrentRank = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
		int safetyPointsForNextRank = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);

		// Built in the same four-slot layout as _previousRankValues, so AnimateSafetyBar can pair
		// old and new values slot by slot.
		int[] tempValues = new int[]{
			safetyRank,
			safetyPointsForCurrentRank,
			safetyPointsForNextRank,
			Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints
		};

		// No animation is played once the district reports max prestige.
		if(!Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().CheckMaxPrestige())
		{
			_fakeStatusBar.AnimateSafetyBar(_previousRankValues, tempValues);
		}
	}
}
