/*
 * Singleton that keeps each district's PoliceStationData keyed by district ID, along with the
 * global GeneratedMissions counter. Both are marked for saving. Start turns the inspector lists of
 * missions, FTUE missions and prizes into ID lookups, which PoliceStationData uses when generating
 * missions. After the splash load finishes, every stored mission re-derives its enum types.
 * Mission calls without a district argument go through the latest active district.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HeadquartersSystem;
using SceneManagement;
using AnalyticsSystem;
using SaveSystem;

public class PoliceStationManager : Singleton<PoliceStationManager>
{
	#region Public Classes
	[Serializable]
	public class StringID
	{
		public string ID;
		[AssetPath(true, false)]
		public string Value;
	}
	#endregion

	#region Variables
	/// <summary>
	/// Counts every mission ever generated. PoliceStationData compares it with the FTUE list length
	/// to choose between scripted and random missions.
	/// </summary>
	[SaveData]
	private int _generatedMissions = 0;
	public int GeneratedMissions
	{
		get { return _generatedMissions; }
		set { _generatedMissions = value; }
	}

	public Dictionary<string, MissionData> MissionsDictionary	{ get; private set; }
	public Dictionary<string, MissionData> FTUEMissionsDictionary { get; private set; }
	public Dictionary<string, PrizeData> PrizesDictionary { get; private set; }

	// District ID + Police Station Data
	[SaveData]
	private Dictionary<string, PoliceStationData> _policeStationsList = new Dictionary<string, PoliceStationData>();

	// Missions
	[SerializeField] [Tooltip("General Missions Data")]
	private List<MissionData> _missionsData = new List<MissionData>();

	[SerializeField] [Tooltip("FTUE Missions Data")]
	private List<MissionData> _ftueMissionsData = new List<MissionData>();

	[SerializeField] [Tooltip("Prizes Data")]
	private List<PrizeData> _prizesData = new List<PrizeData>();
	#endregion

	protected override void onAwake()
	{
		SplashSceneLoader.OnPostLoad += OnPostLoad;
	}

	private void Start()
	{
		// Config data in Dictionary
		MissionsDictionary = new Dictionary<string, MissionData>();
		FTUEMissionsDictionary = new Dictionary<string, MissionData>();
		PrizesDictionary = new Dictionary<string, PrizeData>();

		// Dictionary.Add throws on a repeated ID, so each ID must be unique within its list.
		for (int i = 0; i < _missionsData.Count; ++i)
		{
			MissionsDictionary.Add(_missionsData[i].ID, _missionsData[i]);
		}

		for (int i = 0; i < _ftueMissionsData.Count; ++i)
		{
			FTUEMissionsDictionary.Add(_ftueMissionsData[i].ID, _ftueMissionsData[i]);
		}

		for (int i = 0; i < _prizesData.Count; ++i)
		{
			PrizesDictionary.Add(_prizesData[i].ID, _prizesData[i]);
		}
	}

	private void OnPostLoad()
	{
		// Enum types are not taken from the saved fields, so they are rebuilt here from each
		// mission's TypeID.
		foreach (var station in _policeStationsList.Values)
		{
			foreach (var mission in station.CurrentMissions)
			{
				mission.ParseTypes();
			}
		}
	}

	#region Public Methods
	// Accessors
	public PoliceStationData GetStationData(string districtID)
	{
		// Creates empty data on first request, and Init then raises it from level 0.
		if(!_policeStationsList.ContainsKey(districtID))
		{
			_policeStationsList.Add(districtID, new PoliceStationData());
		}

		return _policeStationsList[districtID];
	}

	public void SetStationData(PoliceStationHandler handler)
	{
		_policeStationsList[handler.DistrictID] = handler.Data;
		SaveDataManager.Instance.PartialSave(this);
	}

	public void SetStationData(string districtID, PoliceStationData data)
	{
		_policeStationsList[districtID] = data;
		SaveDataManager.Instance.PartialSave(this);
	}

	/// <summary>
	/// Indexes the active district directly, so that district must already have station data.
	/// </summary>
	public List<PoliceStationData.MissionDataCopy> CurrentMissions
	{
		get
		{
			return _policeStationsList[PlayerProfile.Instance.LatestActiveDistrict].CurrentMissions;
		}
	}

	public void AddMissionProgressToCurrentDistrict(EMissionTypes type, float progress, ETaskType task = ETaskType.eNone)
	{
		// Districts without station data ignore progress.
		if(_policeStationsList.ContainsKey(PlayerProfile.Instance.LatestActiveDistrict))
		{
			_policeStationsList[PlayerProfile.Instance.LatestActiveDistrict].AddProgress(type, progress, task);
		}
	}

	public void ClaimMissionInCurrentDistrict(PoliceStationData.MissionDataCopy mission)
	{
		_policeStationsList[PlayerProfile.Instance.LatestActiveDistrict].ClaimMission(mission);
		SaveDataManager.Instance.PartialSave(this);
	}
	#endregion
}
