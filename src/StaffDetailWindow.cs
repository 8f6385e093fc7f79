/*
 * Drives a singleton window showing one staff card: its level, duplicate progress, location,
 * solved cases and tasks, and training state, with level-up, rush and recharge actions. ShowWindow
 * must run first, because it sets Staff, swaps in the card's figurine and registers HideWindow
 * with the case board. Each action opens a confirmation pop-up through SceneTransitionManager. Its
 * onConfirm callback rechecks currency or state before changing PlayerProfile, then calls
 * RefreshStaffInfo. Update completes a running training itself when its time runs out, and
 * _freeRush carries a tutorial free rush from RefreshStaffInfo to the rush callbacks.
 */
using ApplangaSDK.Unity;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using SectorProtectionSystem;
using NarrativesSystem;
using CasesSystem;
using TimeManagement;
using static CasesSystem.GameCase;
using StaffSystem;

public class StaffDetailWindow : Singleton<StaffDetailWindow>, IWindowHandler
{
    [SerializeField]
    Button _upgradeStaffButton;
    [SerializeField]
    Button _cantUpgradeStaffButton;
    [SerializeField]
    Button _rushStaffButton;
    [SerializeField]
    Button _rechargeButton;

    [SerializeField]
    Text[] _upgradeCost;
    [SerializeField]
    Text _rushCost;
    [SerializeField]
    StaffCardController _cardController;
    [SerializeField]
    Text _duplicatesText;
    [SerializeField]
    Text _currentLevelText;
    [SerializeField]
    Text _energyText;
    [SerializeField]
    Text _locationText;
    [SerializeField]
    Text _casesSolvedText;
    [SerializeField]
    Text _tasksSolvedText;
    [SerializeField]
    Text _timeRemainingText;
    [SerializeField]
    Slider _duplicatesSlider;
    /// <summary>
    /// Marked obsolete; ShowWindow hides it and nothing here reads its value.
    /// </summary>
    [System.Obsolete]
    [SerializeField]
    Slider _energySlider;
    [SerializeField]
    GameObject _rushArea;

    [SerializeField]
    private Text _currentLocationText;
    [SerializeField]
    private GameObject _maxLevelBadge;

    [SerializeField]
    Transform _figurineHolder;
    /// <summary>
    /// The figurine instance under _figurineHolder; ShowWindow destroys it before creating the next
    /// card's one, so only one exists at a time.
    /// </summary>
    GameObject _figurine;

    [SerializeField]
    FTUETrigger _rushTrigger;
    /// <summary>
    /// Set by RefreshStaffInfo when the tutorial grants a free rush, and cleared when training
    /// ends, by rush or by time, so it covers one rush only.
    /// </summary>
    bool _freeRush = false;
    
    [SerializeField]
    FTUETrigger _leveledUpTrigger;

    [System.NonSerialized]
    public StaffSystem.StaffMemberDatabase.StaffCard Staff;
    GameObject _root;
    GameObject _parent;

    protected override void onAwake()
    {
        // The first child holds all visible content, so hiding it rather than this object keeps
        // this component's Update running.
        _root = transform.GetChild(0).gameObject;
        _root.SetActive(false);
    }

	public void HideWindow()
	{
        // Undoes the ToggleActiveManager.TurnOff and the handler registration made in ShowWindow,
        // so the two methods must stay paired.
        ToggleActiveManager.TurnOn();
		_root.SetActive(false);
        CaseBoardSceneController.UnregisterWindowHandler(HideWindow);
    }

    public void ShowWindow(params object[] args)
    {
        ToggleActiveManager.TurnOff(_root);
		// An empty args array, or a first argument that is not a StaffCard, throws here.
		Staff = (StaffSystem.StaffMemberDatabase.StaffCard)args[0];

	    if (_figurine != null)
	    {
	        Destroy(_figurine);
	    }

	    _figurine = Instantiate(Staff.FigurinePrefab, _figurineHolder, false);
	    // Only the figurine's root object takes the window's layer; its children keep the layers
	    // from the prefab.
	    _figurine.layer = gameObject.layer;

        _energySlider.gameObject.SetActive(false);

        _cardController.Init(Staff);
        RefreshStaffInfo();

        CaseBoardSceneController.RegisterWindowHandler(HideWindow);
        _root.SetActive(true);
    }

    void Update()
    {
        // Testing _root.activeSelf first keeps Staff, unset before ShowWindow, from being read
        // while the window is hidden. The body runs only on frames where the training task reports
        // that its seconds changed.
        if (_root.activeSelf && Staff.RosterPointer.State == EStaffStatus.Leveling
			&& Staff.RosterPointer.UpgradeTask != null 
			&& Staff.RosterPointer.UpgradeTask.HaveSecondsChanged())
        {
			if(Staff.RosterPointer.UpgradeTask.TimeLeft <= System.TimeSpan.Zero)
			{
                // Read before FinishLevelUp raises the level, so the pop-up can show the old and
                // new levels and the safety points for the level left behind.
                int prevLevel = Staff.RosterPointer.Level;

				PlayerProfile.Instance.FinishLevelUp(Staff.RosterPointer);
				// A free rush not used before the training ended is not kept for a later rush.
				_freeRush = false;

                var data = new LeveledUpPopUpModel
                {
                    sceneIndex = SceneIndexEnum.LeveledUpPopUp,
                    StaffName = Staff.Name,
                    DistrictName = Staff.RosterPointer.GetLocationName(),
                    LevelBefore = prevLevel.ToString(),
                    LevelAfter = Staff.RosterPointer.Level.ToString(),
                    SafetyPoints = GlobalConfigManager.Instance.Staff.GetSafetyPointsPerLvl(prevLevel, Staff.Rarity).ToString(),
                };

                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.LeveledUpPopUp, data);

                // If training ends on its own while the rush tutorial narrative is on screen, that
                // narrative is ended after clearing the trigger's clickObjectOnFinish.
                if (_rushTrigger.gameObject.activeSelf && NarrativesManager.Instance.IsShowingNarrative())
                {
                    _rushTrigger.clickObjectOnFinish = null;
                    NarrativesManager.Instance.FinishNarrative();
                }
                
                // With no time left, isLeveling is false in the refresh, so the rush area hides
                // and the upgrade controls return.
                RefreshStaffInfo();
			}
			else
			{
				_timeRemainingText.text = Staff.RosterPointer.UpgradeTask.GetTimeLeftText();
			}
        }
    }

    public void RefreshStaffInfo()
    {
        _cardController.UpdateCard();
        var maxLevel = GlobalConfigManager.Instance.Staff.MaxStaffLevel;
        int maxDuplicates = Staff.DuplicatesToLevel(Staff.RosterPointer.Level);
        // A card counts as leveling only while time is left, so a finished task that Update has
        // not completed yet shows no rush area. UpgradeTask is read only when the state is
        // Leveling.
        bool isLeveling = Staff.RosterPointer.State == EStaffStatus.Leveling && Staff.RosterPointer.UpgradeTask.TimeLeft > System.TimeSpan.Zero;
        int upgradeSCCost = Staff.UpgradeCostSoftCurrency(Staff.RosterPointer.Level);
        // With no training task the rush cost is 0; it is displayed only while leveling.
        int rushHCCost = Staff.RosterPointer.UpgradeTask != null ? Staff.TrainingRushCost(Staff.RosterPointer.UpgradeTask.TimeLeft.TotalSeconds) : 0;
        bool isMaxLevel = Staff.RosterPointer.Level >= maxLevel;
        _locationText.text = Staff.RosterPointer.GetLocationName();
        _rechargeButton.interactable = Staff.RosterPointer.State == EStaffStatus.Resting;
        
        // At max level the bar is full and only the raw count is shown. Otherwise 3 of 5
        // duplicates gives 0.6 and "3/5", and 7 of 5 is clamped to 1.
        if (isMaxLevel)
        {
            _duplicatesSlider.value = 1;
            _duplicatesText.text = $"{Staff.RosterPointer.Duplicates}";
        }
        else
        {
            _duplicatesSlider.value = Mathf.Clamp01((float)Staff.RosterPointer.Duplicates / maxDuplicates);
            _duplicatesText.text = $"{Staff.RosterPointer.Duplicates}/{maxDuplicates}";
        }
        
        _currentLevelText.text = Staff.RosterPointer.Level.ToString();

        // Needs both enough duplicates and enough soft currency; ShowCantUpgradeStaffMessage
        // checks the same two conditions to report which one is missing.
        bool canLevelUp = Staff.RosterPointer.Duplicates >= maxDuplicates && PlayerProfile.Instance.SoftC >= upgradeSCCost;

        // Below max level and not leveling, exactly one of the two upgrade buttons is active;
        // while leveling both hide and the rush area shows instead.
        _upgradeStaffButton.gameObject.SetActive(!isLeveling && canLevelUp && !isMaxLevel);
        _cantUpgradeStaffButton.gameObject.SetActive(!isLeveling && !canLevelUp && !isMaxLevel);
        _maxLevelBadge.SetActive(isMaxLevel);
        
        foreach (var cost in _upgradeCost)
            cost.text = upgradeSCCost.ToString();

        _rushArea.SetActive(isLeveling);

		// Index 0 holds solved cases and index 1 solved tasks; a type missing from SolvedCases
		// leaves 0, because TryGetValue writes the default on a miss.
		int[] taskTypesCompleted = new int[2];
        Staff.RosterPointer.SolvedCases.TryGetValue(StaffCaseType.Case, out taskTypesCompleted[0]);
        Staff.RosterPointer.SolvedCases.TryGetValue(StaffCaseType.Task, out taskTypesCompleted[1]);

		_casesSolvedText.text = $"{taskTypesCompleted[0]}";
		_tasksSolvedText.text = $"{taskTypesCompleted[1]}";

        if (isLeveling)
        {
            _rushCost.text = rushHCCost.ToString();
            _timeRemainingText.text = Staff.RosterPointer.UpgradeTask.GetTimeLeftText();
            
            // The free rush is offered only for tutorial steps from one past FTUE_CardLevelUpStep
            // up to, but not including, FTUE_FirstEntryToPartner.
            if (FTUEManager.Instance.FtueStep >= Constants.FTUE_CardLevelUpStep + 1 && FTUEManager.Instance.FtueStep < Constants.FTUE_FirstEntryToPartner)
            {
                if (FTUEManager.Instance.CanTrigger(_rushTrigger) || _freeRush)
                {
                    _rushCost.text = Applanga.GetString("Common.Free", "Free");
                    _rushTrigger.gameObject.SetActive(true);

                    // Once the free rush is granted it stays granted until it is used,
                    // even if the trigger can no longer fire.
                    _freeRush = true;
                }
            }
        }
        
        // Fires only at exactly one step past FTUE_CardLevelUpStep, whether or not the card is
        // leveling.
        if (FTUEManager.Instance.FtueStep == Constants.FTUE_CardLevelUpStep + 1 && FTUEManager.Instance.CanTrigger(_leveledUpTrigger))
        {
            _leveledUpTrigger.gameObject.SetActive(true);
        }
	}

	public void ShowCantUpgradeStaffMessage()
	{
		// Currency is checked before duplicates, so a player short on both sees only the
		// soft-currency pop-up; if neither is short, nothing is shown.
		if(PlayerProfile.Instance.SoftC < Staff.UpgradeCostSoftCurrency(Staff.RosterPointer.Level))
		{
			StoreSceneController.DisplayNotEnoughSCPopUp(true);
			return;
		}

		if(Staff.RosterPointer.Duplicates < Staff.DuplicatesToLevel(Staff.RosterPointer.Level))
		{
            StoreSceneController.DisplayNotEnoughCardsPopUp();
			return;
		}
	}

    public void UpgradeStaff()
    {
        // At max level the method does nothing and opens no pop-up.
        if (Staff.RosterPointer.Level >= GlobalConfigManager.Instance.Staff.MaxStaffLevel)
        {
            return;
        }

        if (Staff.RosterPointer.State == EStaffStatus.Busy)
        {
            // A protecting staff member gets a confirmation whose onConfirm frees them and calls
            // UpgradeStaff again. A member busy on a task gets only an alert with no confirm
            // action, and any other busy level shows nothing.
            if (Staff.RosterPointer.BusyLevel == EStaffBusyLevel.Protecting)
            {
                string msg = "Staff_Detail_Popup_Sector_Protection_Confirm";

                var data = new GenericConfirmationPopupModel
                {
                    sceneIndex = SceneIndexEnum.GenericConfirmationPopUp,
                    msgKey = msg,
                    onConfirm = SectorProtectionDisableCallback
                };

                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, data);
            }
            else if (Staff.RosterPointer.BusyLevel == EStaffBusyLevel.Task)
            {
                string msg = "Staff_Detail_Popup_Task_Alert";

                var data = new GenericConfirmationPopupModel
                {
                    sceneIndex = SceneIndexEnum.GenericConfirmationPopUp,
                    msgKey = msg
                };

                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, data);
            }
        }
        else
        {
            int eventualLevel = Staff.RosterPointer.Level + 1;
            int eventualMaxSoft = GlobalConfigManager.Instance.Staff.GetMaxEnergyPerLvl(eventualLevel, Staff.Rarity);
            int eventualMaxProtect = (int)GlobalConfigManager.Instance.Staff.GetProtectMaxCash(eventualLevel, Staff.Rarity);

            // The training time is taken in minutes for the current level, so 90 becomes a
            // TimeSpan of 1 h 30 min for the pop-up text.
            int currentLvlTime = GlobalConfigManager.Instance.Staff.GetTrainingTime(Staff.RosterPointer.Level, Staff.Rarity);
            System.TimeSpan upgradeDuration = new System.TimeSpan(0, currentLvlTime, 0);
            int cost = GlobalConfigManager.Instance.Staff.GetCashToLvlUp(Staff.RosterPointer.Level, Staff.Rarity);

            var eventualGenerationProtect = GlobalConfigManager.Instance.Staff.GetProtectCashGenerated(eventualLevel, Staff.Rarity);

            // Sets current-level protection figures against next-level ones; the level-up itself
            // happens only in LevelUpCallback, on confirm.
            var data = new LevelUpConfirmPopUpModel
            {
                sceneIndex = SceneIndexEnum.LevelUpConfirmPopUp,
                CurrentSoft = GlobalConfigManager.Instance.Staff.GetProtectCashGenerated(Staff.RosterPointer.Level, Staff.Rarity).ToString(),
                CurrentMaxSoft = Staff.MaxCashGeneration.ToString(),
                NewSoft = eventualGenerationProtect.ToString(),
                NewMaxSoft = eventualMaxProtect.ToString(),
                TimeToLevelUp = TimeManager.GetHumanFormattedTimeSpan(upgradeDuration, true),
                LevelUpCost = cost.ToString(),
                onConfirm = LevelUpCallback
            };

            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.LevelUpConfirmPopUp, data);
        }
    }

	public void RushUpgrade()
	{
		string msg = "Staff_Detail_Popup_Rush_LevelUp_Confimation";
        // Priced from the seconds left at click time. RushLevelCallback prices it again on
        // confirm, because the timer keeps running while the pop-up is open.
        int rushCost = Staff.TrainingRushCost(Staff.RosterPointer.UpgradeTask.TimeLeft.TotalSeconds);

        // A granted free rush skips the hard-currency confirmation and rushes at once.
        if (_freeRush)
        {
            RushLevelCallback();
        }
        else
        {
            var data = new HardCurrencyConfirmationPopupModel
            {
                sceneIndex = SceneIndexEnum.HardCurrencyConfirmPopUp,
                HardCurrencyAmount = rushCost,
                msgKey = msg,
                onConfirm = RushLevelCallback,
            };

            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.HardCurrencyConfirmPopUp, data);
        }
	}

    public void RechargeStaff()
    {
        string msg = "Staff_Detail_Popup_Recharge_Confirmation";

        var data = new HardCurrencyConfirmationPopupModel
        {
            sceneIndex = SceneIndexEnum.HardCurrencyConfirmPopUp,
            HardCurrencyAmount = Staff.GoldToRecoverFatigue,
            msgKey = msg,
            onConfirm = RechargeEnergyCallback
        };

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.HardCurrencyConfirmPopUp, data);
    }

	private void RushLevelCallback()
	{
        // A free rush bypasses the currency check. _freeRush is passed to StaffLevelUpRush and
        // then cleared, so the grant is used only once.
        if (_freeRush || PlayerProfile.Instance.HardC >= Staff.TrainingRushCost(Staff.RosterPointer.UpgradeTask.TimeLeft.TotalSeconds))
		{
            int prevLevel = Staff.RosterPointer.Level;

            PlayerProfile.Instance.StaffLevelUpRush(Staff, _freeRush);
            _freeRush = false;

            var data = new LeveledUpPopUpModel
            {
                sceneIndex = SceneIndexEnum.LeveledUpPopUp,
                StaffName = Staff.Name,
                DistrictName = Staff.RosterPointer.GetLocationName(),
                LevelBefore = prevLevel.ToString(),
                LevelAfter = Staff.RosterPointer.Level.ToString(),
                SafetyPoints = GlobalConfigManager.Instance.Staff.GetSafetyPointsPerLvl(prevLevel, Staff.Rarity).ToString(),
            };

            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.LeveledUpPopUp, data
            );

			RefreshStaffInfo();
		}
        else
        {
            StoreSceneController.DisplayNotEnoughHCPopUp();
        }
	}

	private void LevelUpCallback()
	{
		// Checked again on confirm because currency or duplicates may change while the pop-up is
		// open; if either fails, nothing happens and no message appears.
		if(Staff.RosterPointer.Duplicates >= Staff.DuplicatesToLevel(Staff.RosterPointer.Level)
			&& PlayerProfile.Instance.SoftC >= Staff.UpgradeCostSoftCurrency(Staff.RosterPointer.Level))
		{
			PlayerProfile.Instance.StaffLevelUp(Staff.UID);
			RefreshStaffInfo();
		}
	}

    private void RechargeEnergyCallback()
    {
        // The price is read again at confirm time; a player without enough hard currency gets the
        // store's not-enough pop-up instead.
        int costHC = Staff.GoldToRecoverFatigue;
        
        if (PlayerProfile.Instance.HardC >= costHC)
		{
            PlayerProfile.Instance.RemoveStaffFatigue(Staff.UID, costHC);
            RefreshStaffInfo();
		}
        else
        {
            StoreSceneController.DisplayNotEnoughHCPopUp();
        }
    }

    void SectorProtectionDisableCallback()
    {
        RosterItem staff = null;
        // A missing roster entry leaves staff null and skips the state change.
        PlayerProfile.Instance.StaffRoster.TryGetValue(Staff.UID, out staff);
        if (staff != null && staff.State == EStaffStatus.Busy)
        {
            PlayerProfile.Instance.SetStaffState(Staff.UID, EStaffStatus.Resting, EStaffBusyLevel.None);
        }

        // With no SectorProtectionManager instance, the UID is added to StaffManager's
        // QueuedUnassignStaff and that manager is saved at once, instead of removing the sector
        // assignment now.
        if (SectorProtectionManager.Instance == null)
        {
            //sector protection is not unlocked yet
            StaffManager.Instance.QueuedUnassignStaff.Add(Staff.UID);
            SaveSystem.SaveDataManager.Instance.PartialSave(StaffManager.Instance);
        }
        else
        {
            SectorProtectionManager.Instance.RemoveSectorAssigmentByStaff(Staff.UID);
        }

        RefreshStaffInfo();
        // With the staff member now Resting, this second UpgradeStaff call reaches the level-up
        // confirmation instead of the protection prompt.
        UpgradeStaff();
    }
}
