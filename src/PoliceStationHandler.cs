/*
 * Shows a district's police station on the map and runs its timed upgrades. Init loads the station
 * data and resumes any stored upgrade task. It then sets the meshes, labels and mission badge and
 * starts a polling coroutine for the timer, so it must run before the other members. StartUpgrade
 * registers a TimedTask with TimeManager under the prefix plus district ID. When that task
 * completes, OnDoLevelUp raises the level, refills missions, saves, and closes the station popups.
 */
using System.Collections;
using System.Collections.Generic;
using TimeManagement;
using HeadquartersSystem;
using UnityEngine;
using UnityEngine.UI;
using SceneManagement;
using PushNotifications;

public class PoliceStationHandler : MonoBehaviour
{
	#region Variables
	/// <summary>
	/// This is the same object PoliceStationManager stores for the district, so level and mission
	/// changes made here are what SetStationData saves.
	/// </summary>
	public PoliceStationData Data { get; protected set; }
	public string DistrictID { get; protected set; }

	protected const string c_taskIDPrefix = "StationUpgrade_";

	// UI
	[Header("UI")]
	[SerializeField] private RectTransform _buildButton = null;
	[SerializeField] private RectTransform _timer = null;
	[SerializeField] private bool _canDisplayTimer = false;
	[SerializeField] private RectTransform _upgradeButton = null;
	[SerializeField] private RectTransform _missionsCompletedNotif = null;

	// Upgrades
	[Header("Upgrades")]
	[SerializeField][Tooltip("Reference to the highlight that indicates the player can upgrade the police station")]
	private Animator _canUpgradeHighlight = null;
	[SerializeField][Tooltip("Reference to the highlight that indicates a room in the headquarters finished its upgrade")]
	private Animator _upgradeReadyHighlight = null;
	[SerializeField][Tooltip("If enabled, the upgrade highlight will be shown if the police station can be upgraded")]
	private bool _displayPoliceStationUpgradeHighlight = false;
	[SerializeField][Tooltip("If enabled, the upgrade highlight will be shown if a room in the headquarters can be upgraded")]
	private bool _displayHeadquarterRoomsUpgradeHighlight = false;
	[SerializeField][Tooltip("Reference to the feedback that shows when the police station gets upgraded")]
	private Animator _upgradeCompleteFeedback = null;

	// Meshes
	[Header("Meshes")]
	[SerializeField][Tooltip("Objects in scene, ordered")]
	private GameObject[] _buildingStates = null;
	[SerializeField] private GameObject _inConstructionState = null;
	[SerializeField] private bool _canDisplayInConstructionState = false;
	
	// Refs
	protected TimedTask _upgradeTask = null;
	protected Text _timerLabel = null;
	protected Text _levelLbl = null;
	protected PoliceStationSceneModel _psSceneModel = null;

	/// <summary>
	/// Set on quit so that OnDisable does not stop the coroutine during shutdown.
	/// </summary>
	protected bool isApplicationQuiting = false;
	protected IEnumerator updateUI = null;
	#endregion

	#region Unity Methods
	private void OnApplicationQuit()
	{
		isApplicationQuiting = true;
	}

	private void OnDisable()
	{
		if(!isApplicationQuiting)
		{
			StopCoroutine(updateUI);
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Coroutine that updates the UI.
	/// </summary>
	private IEnumerator UpdateUI()
	{
		// Polls every 0.1 seconds and rewrites the label only when the task reports that its
		// seconds have changed.
		while (true)
		{
			if(_upgradeTask != null && _upgradeTask.HaveSecondsChanged())
			{
				UpdateTimer();
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	protected void CheckForPoliceStationUpgradeHighlight() {
        if (_displayPoliceStationUpgradeHighlight) {
            if (CheckIfCanUpgrade()) {
                _canUpgradeHighlight.gameObject.SetActive(true);
                _canUpgradeHighlight.SetBool("CanUpgrade", true);
            } else {
                _canUpgradeHighlight.gameObject.SetActive(false);
                _canUpgradeHighlight.SetBool("CanUpgrade", false);
            }
        }
    }
	#endregion

	#region Public Methods
	public virtual void Init()
	{
		DistrictID = PlayerProfile.Instance.LatestActiveDistrict;
		Data = PoliceStationManager.Instance.GetStationData(DistrictID);
		// Level 0 marks a station that has never been set up. It is raised to level 1, given its
		// three missions and saved at once.
		if (Data.Level == 0)
		{
			Data.Level++;
			Data.FillMissions();
			PoliceStationManager.Instance.SetStationData(this);
		}

		// A task stored under this ID survives reloads, so an upgrade started earlier continues
		// with the same completion callback.
		_upgradeTask = TimeManager.Instance.GetTaskWithId(c_taskIDPrefix + DistrictID);
		_timerLabel = _timer.GetComponentInChildren<Text>(true);
		_levelLbl = _upgradeButton.GetComponentInChildren<Text>(true);

		if (_upgradeTask != null)
			StartCoroutine(_upgradeTask.ResumeTask(OnLvlUpComplete));

		UpdateVisuals();

		UpdateMissions();

		updateUI = UpdateUI();
		StartCoroutine(updateUI);

		// Both checks drive _canUpgradeHighlight. The station check runs second, so when it is
		// enabled its result overrides the room check's.
		CheckIfCanShowRoomUpgradeHighlight();
        CheckForPoliceStationUpgradeHighlight();
	}

	private void UpdateTimer()
	{
		if(_upgradeTask == null)
			return;

		_timerLabel.text = _upgradeTask.GetTimeLeftText();
	}

	/// <summary>
	/// Upgrading requires enough completed sectors and soft currency for the next level, and no
	/// upgrade task in progress.
	/// </summary>
	private bool CheckIfCanUpgrade()
	{
		var sectorsNeeded = GlobalConfigManager.Instance.PoliceStation.GetSectorsCompletedNeededPerLvl(Data.Level+1);
		if (PlayerProfile.Instance.GetCurrentDistrictData().GetTotalSectorsCompleted() < sectorsNeeded)
		{
			return false;
		}

		var cashNeeded = GlobalConfigManager.Instance.PoliceStation.GetCashNeededPerLvl(Data.Level+1);
		if (PlayerProfile.Instance.SoftC < cashNeeded)
		{
			return false;
		}

		if (_upgradeTask != null)
		{
			return false;
		}

		return true;
	}

    public void CheckIfCanShowRoomUpgradeHighlight() {
        if (_displayHeadquarterRoomsUpgradeHighlight) {
            bool overrideStationHighlight = false;

            // A finished room upgrade shows the ready highlight and suppresses the can-upgrade
            // highlight, so only one of the two is lit.
            if (_upgradeReadyHighlight != null) {
                if (HeadquartersManager.Instance.HasAnyRoomUpgradeFinished()) {
                    _upgradeReadyHighlight.SetBool("CanUpgrade", true);
                    _upgradeReadyHighlight.gameObject.SetActive(true);
                    overrideStationHighlight = true;
                } else {
                    _upgradeReadyHighlight.SetBool("CanUpgrade", false);
                    _upgradeReadyHighlight.gameObject.SetActive(false);
                }
            }

            if (HeadquartersManager.Instance.HasAnyRoomUpgradeAvailable() && !overrideStationHighlight) {
                _canUpgradeHighlight.SetBool("CanUpgrade", true);
                _canUpgradeHighlight.gameObject.SetActive(true);
            } else {
                _canUpgradeHighlight.SetBool("CanUpgrade", false);
                _canUpgradeHighlight.gameObject.SetActive(false);
            }
        } 
    }

	public virtual void UpdateVisuals()
	{
		bool canBuild = Data.Level == 0;
		_buildButton.gameObject.SetActive(canBuild);
		_upgradeButton.gameObject.SetActive(!canBuild);
		_levelLbl.text = Data.Level.ToString();

        if (_canDisplayTimer) {
		    _timer.gameObject.SetActive(_upgradeTask != null);
        } else {
            _timer.gameObject.SetActive(false);
        }

		// Hide al meshes of police station
		for (int i = 0; i < _buildingStates.Length; ++i)
		{
			_buildingStates[i].SetActive(false);
		}

		_inConstructionState.SetActive(false);
		// While an upgrade is running, the construction mesh replaces the level mesh. Otherwise
		// _buildingStates is indexed by level, so it needs one entry per level from 0 up.
		if (_upgradeTask != null && _upgradeTask.IsRunning() && _canDisplayInConstructionState)
		{
			_inConstructionState.SetActive(true);
		}
		else
		{
			_buildingStates[Data.Level].SetActive(true);
		}
		UpdateTimer();
		CheckIfCanShowRoomUpgradeHighlight();
        CheckForPoliceStationUpgradeHighlight();
	}

	public void UpdateMissions()
	{
		var completedMissions = 0;
		// Counts the missions of the latest active district through the manager rather than Data.
		// The badge shows that count and is hidden at zero.
		foreach (var m in PoliceStationManager.Instance.CurrentMissions)
		{
			if(m.IsComplete)
			{
				++completedMissions;
			}
		}

		if(_missionsCompletedNotif != null)
		{
			_missionsCompletedNotif.gameObject.SetActive(completedMissions > 0);
			_missionsCompletedNotif.GetComponentInChildren<Text>(true).text = completedMissions.ToString();
		}
			
	}

	public virtual void OpenStationScreen()
	{
		var ftueBlocker = GetComponent<FTUEBlocker>();
		if (ftueBlocker != null && !ftueBlocker.CanClick())
		{
			FTUEManager.Instance.ShowBlockNarrative();
			return;
		}

		HeadquartersManager.Instance.LoadHeadquartersScene();
	}

	/// <summary>
	/// The config gives minutes per level; for example, 30 minutes becomes a 1800-second task for
	/// the next level.
	/// </summary>
	public void StartUpgrade()
	{
		var secs = GlobalConfigManager.Instance.PoliceStation.GetTimeNeededPerLvl(Data.Level + 1) * 60d;
		_upgradeTask = new TimedTask{Seconds = (int)secs};

		StartCoroutine(_upgradeTask.StartTask(OnLvlUpComplete));

		if (_upgradeTask != null)
		{
			_upgradeTask.TriggerPushNotification(PushNotificationIdentifier.PoliceStationUpgradeReady);
		}

		// Registering the task under the district's ID is what lets Init find and resume it later.
		TimeManager.Instance.AddTask(c_taskIDPrefix + DistrictID, _upgradeTask);
		UpdateVisuals();
	}

	public void RushUpgrade()
	{
		// The TimeManager save is forced right after the task is finished.
		_upgradeTask.FinishTask();
		TimeManager.Instance.ForceSave();
	}

	protected virtual void OnLvlUpComplete()
	{
		OnDoLevelUp();
		UpdateVisuals();
	}

	/// <summary>
	/// The push notification is cancelled and the task removed before the reference is cleared, so
	/// the finished upgrade is not resumed by a later Init.
	/// </summary>
	protected void OnDoLevelUp()
	{
		if (_upgradeTask != null)
		{
			_upgradeTask.CancelPushNotification();
		}
		TimeManager.Instance.RemoveTask(c_taskIDPrefix + DistrictID);
		_upgradeTask = null;
		Data.Level++;
		Data.FillMissions();
		PoliceStationManager.Instance.SetStationData(this);
		UpdateMissions();
		if (DistrictsHandler.Instance != null)
		{
			DistrictsHandler.Instance.RefreshDistricts();
		}

		if (_upgradeCompleteFeedback != null) {
			_upgradeCompleteFeedback.SetTrigger("UpgradePoliceStation");
		}

		// Close subwindows
		if (PoliceStationWindowHandler.Instance != null)
		{
			// Closes the station window and its additive scenes, including the rush popup when one
			// exists and the popup model stored by OpenStationScreen.
			PoliceStationWindowHandler.Instance.HideWindow();
			List<SceneModel> list = new List<SceneModel>();
			HardCurrencyConfirmationPopupModel rushModel = PoliceStationWindowHandler.Instance.GetRushModel();
			if (rushModel != null)
			{
				list.Add(rushModel);
			}
			list.Add(_psSceneModel);
			SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(list);
		}

		
		Singleton<AnalyticsSystem.AnalyticsManager>.Instance.FacilityUpgradedEvent(DistrictID, Data.Level);
	}

	/// <summary>
	/// An offset of 1 returns the value for the next level, e.g. to preview an upgrade.
	/// </summary>
	public int MaxSectorsProtected(int offset = 0)
	{
		return GlobalConfigManager.Instance.PoliceStation.GetMaxSectorsProtectedPerLvl(Data.Level + offset);
	}

	// Accessors
	public bool IsUpgrading()
	{
		return _upgradeTask != null && _upgradeTask.IsRunning();
	}

	public bool MustUpdateTimer()
	{
		return IsUpgrading() && _upgradeTask.HaveSecondsChanged();
	}

	/// <summary>
	/// Both getters below expect a task in progress; IsUpgrading tells callers whether one exists.
	/// </summary>
	public string GetTimeLeftText()
	{
		return _upgradeTask.GetTimeLeftText();
	}

	public double GetTimeLeft()
	{
		return _upgradeTask.TimeLeft.TotalSeconds;
	}
	#endregion
}
