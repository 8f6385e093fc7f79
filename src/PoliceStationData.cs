/*
 * Holds one police station's level and its active missions, and generates, advances and pays out
 * those missions. New missions draw on PoliceStationManager's config dictionaries. The first ones
 * are taken in order from the FTUE list. Later ones are picked at random and sized by a tier
 * derived from reputation and station level. Progress comes in through AddProgress, and
 * ClaimMission pays every prize to PlayerProfile before regenerating that mission's slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class PoliceStationData
{
	#region Public Classes
	[Serializable]
	public class MissionDataCopy
	{
		/// <summary>
		/// Type and TaskType are set only by ParseTypes, because they are derived from TypeID.
		/// PoliceStationManager re-runs ParseTypes on every stored mission after loading.
		/// </summary>
		public EMissionTypes Type { get; private set; }
		public ETaskType TaskType { get; private set; }
		public string DescriptionKey;
		public string TypeID;
		string _iconPath;
		/// <summary>
		/// The path is looked up lazily by TypeID while it is empty. The general missions
		/// dictionary is tried first, then the FTUE one.
		/// </summary>
		public string IconPath 
		{
			get
			{
				if (String.IsNullOrEmpty(_iconPath))
				{
					// retrieve iconpath from PoliceStationManager
					_iconPath = PoliceStationManager.Instance.MissionsDictionary.ContainsKey(TypeID) ? PoliceStationManager.Instance.MissionsDictionary[TypeID].IconPath : PoliceStationManager.Instance.FTUEMissionsDictionary[TypeID].IconPath;
				}

				return _iconPath;
			}

			set
			{
				_iconPath = value;
			}
		}
		public float TargetAmount;
		public float CurrentAmount;
		public bool IsNew;
		public MissionPrizeCopy[] Prizes;
		public bool IsClaiming;

		public bool IsComplete
		{
			get
			{
				return CurrentAmount >= TargetAmount;
			}
		}

		/// <summary>
		/// TypeID is read as an EMissionTypes name first. Any other ID becomes a minigame, and the
		/// same ID is then parsed as its ETaskType. Non-minigame missions keep TaskType eNone,
		/// which AddProgress matches against.
		/// </summary>
		public void ParseTypes()
		{
			EMissionTypes t;
			try
			{
				t = (EMissionTypes) Enum.Parse (typeof(EMissionTypes), TypeID);
			}
			catch (Exception)
			{
				t = EMissionTypes.eMinigames;
			}
			Type = t;
			TaskType = ETaskType.eNone;
			if (t == EMissionTypes.eMinigames)
			{
				TaskType = (ETaskType) Enum.Parse (typeof(ETaskType), TypeID);

			}

			foreach(var prize in Prizes)
			{
				prize.ParseTypes();
			}
		}
	}

	[Serializable]
	public class MissionPrizeCopy
	{
		public enum EPrizeType
		{
			eReputation,
			eSafety,
			eCurrency
		}

		public EPrizeType PrizeType { get; private set; }
		public string TypeID;
		public ECurrencyTypes CurrencyType { get; private set; }
		public float Amount;
		public string IconPath;

		/// <summary>
		/// A TypeID of eReputation or eSafety selects that prize type. Any other ID is read as an
		/// ECurrencyTypes name, so CurrencyType only matters for currency prizes.
		/// </summary>
		public void ParseTypes()
		{
			EPrizeType t;
			try
			{
				t = (EPrizeType) Enum.Parse (typeof(EPrizeType), TypeID);
			}
			catch (Exception)
			{
				t = EPrizeType.eCurrency;
			}
			PrizeType = t;
			CurrencyType = ECurrencyTypes.eSoftCurrency;
			if (t == EPrizeType.eCurrency)
			{
				CurrencyType = (ECurrencyTypes) Enum.Parse (typeof(ECurrencyTypes), TypeID);
			}
		}
	}
	#endregion

	#region Variables
	public int Level;
	public List<MissionDataCopy> CurrentMissions;

	const int c_maxLvl = 4;
	#endregion

	public PoliceStationData()
	{
		CurrentMissions = new List<MissionDataCopy>();
	}

	#region Public Methods
	// Level Up
	public bool IsMaxLvl()
	{
		return Level >= c_maxLvl;
	}

	/// <summary>
	/// Tops the list up to three missions and leaves the existing ones untouched.
	/// </summary>
	public void FillMissions()
	{
		while (CurrentMissions.Count < 3)
		{
			CurrentMissions.Add(GenerateNewMission());
		}
	}

	/// <summary>
	/// The old mission is still in the list while its replacement is generated. Its type is
	/// therefore excluded from the random pick, and the slot gets a different mission.
	/// </summary>
	public void SetNewMission(int index)
	{
		CurrentMissions[index] = GenerateNewMission();
	}

	/// <summary>
	/// Reputation and safety amounts are truncated to whole numbers, and safety goes to the latest
	/// active district. Soft currency is tagged as a cash mission reward and hard currency as a
	/// gold one. The slot is then found by reference, so m must be an element of CurrentMissions.
	/// </summary>
	public void ClaimMission(MissionDataCopy m)
	{
		foreach(var reward in m.Prizes)
		{
			switch (reward.PrizeType) 
			{
				case MissionPrizeCopy.EPrizeType.eReputation:
					PlayerProfile.Instance.AddReputation((int)(reward.Amount), true);
					break;
				case MissionPrizeCopy.EPrizeType.eSafety:
					PlayerProfile.Instance.AddSafetyPoints(PlayerProfile.Instance.LatestActiveDistrict, (int)reward.Amount, true);
					break;
				case MissionPrizeCopy.EPrizeType.eCurrency:
					switch(reward.CurrencyType)
					{
						case ECurrencyTypes.eSoftCurrency:
							PlayerProfile.Instance.ModifyCurrency(reward.CurrencyType, reward.Amount, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eMissionReward, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
							break;
						case ECurrencyTypes.eHardCurrency:
							PlayerProfile.Instance.ModifyCurrency(reward.CurrencyType, reward.Amount, false, AnalyticsSystem.EGoldSources.eMissionReward, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
							break;
					}
					break;
			}
		}
		AnalyticsSystem.AnalyticsManager.Instance.MissionCompletedEvent(m.TypeID);
		SetNewMission(CurrentMissions.IndexOf(m));
	}

	/// <summary>
	/// Only the first mission whose Type and TaskType both match gets the progress. With no match,
	/// nothing changes and nothing is saved.
	/// </summary>
	public void AddProgress(EMissionTypes type, float progress, ETaskType task)
	{
		var missionData = CurrentMissions.Find(m =>
			{
				return m.Type == type && m.TaskType == task;
			});
		if(missionData == null)
			return;

		var previous = missionData.IsComplete;
		// The amount is clamped to the range 0 to TargetAmount. For example, 8 of 10 plus 5 stores
		// 10, and negative progress can lower the amount but never below 0.
		missionData.CurrentAmount = Mathf.Clamp(missionData.CurrentAmount + progress, 0, missionData.TargetAmount);
		// The station UI is refreshed only when completion flips, while the save runs on every
		// call.
		if(DistrictsHandler.Instance != null && missionData.IsComplete != previous)
		{
			DistrictsHandler.Instance.GetCurrentPoliceStation().UpdateMissions();
		}

		SaveSystem.SaveDataManager.Instance.PartialSave(PoliceStationManager.Instance);
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Each call advances the shared GeneratedMissions counter, and that counter is what eventually
	/// moves generation past the FTUE list.
	/// </summary>
	private MissionDataCopy GenerateNewMission()
	{
		List<string> allMissions = PoliceStationManager.Instance.MissionsDictionary.Keys.ToList();
		List<string> allPrizes = PoliceStationManager.Instance.PrizesDictionary.Keys.ToList();

		// Don't repeat missions
		foreach(var m in CurrentMissions)
		{
			// Mission keys are task type names for minigames and mission type names otherwise.
			// Removing these strings leaves only missions that are not already active.
			if (m.Type == EMissionTypes.eMinigames)
				allMissions.Remove(m.TaskType.ToString());
			else
				allMissions.Remove(m.Type.ToString());
		}
			

		// Check FTUE
		var ftuein = GlobalConfigManager.Instance.Missions.FTUEMissions;
		MissionDataCopy generatedMission = new MissionDataCopy();
		// While the counter is below the FTUE list length, the mission at that index is used as
		// written. Its target is the first value of its range, and its prizes are copied one to
		// one.
		if (PoliceStationManager.Instance.GeneratedMissions < ftuein.Count)
		{
			var missionDef = ftuein[PoliceStationManager.Instance.GeneratedMissions];
			generatedMission.TypeID = missionDef.MissionType;
			generatedMission.DescriptionKey = PoliceStationManager.Instance.FTUEMissionsDictionary[generatedMission.TypeID].DescriptionKey;
			generatedMission.IconPath = PoliceStationManager.Instance.FTUEMissionsDictionary[generatedMission.TypeID].IconPath;

			generatedMission.TargetAmount = missionDef.TargetAmountRange[0];
			generatedMission.IsNew = true;
			generatedMission.Prizes = new MissionPrizeCopy[missionDef.Prizes.Length];
			for(int i = 0; i < generatedMission.Prizes.Length; ++i)
			{
				generatedMission.Prizes[i] = new MissionPrizeCopy();
				generatedMission.Prizes[i].TypeID = missionDef.Prizes[i].PrizeType;
				generatedMission.Prizes[i].IconPath = PoliceStationManager.Instance.PrizesDictionary[generatedMission.Prizes[i].TypeID].IconPath;
				generatedMission.Prizes[i].Amount = missionDef.Prizes[i].Amount;
			}
		}
		else
		{
			var randomMission = allMissions[UnityEngine.Random.Range(0, allMissions.Count)];
			generatedMission.TypeID = randomMission;
			generatedMission.DescriptionKey = PoliceStationManager.Instance.MissionsDictionary[generatedMission.TypeID].DescriptionKey;
			generatedMission.IconPath = PoliceStationManager.Instance.MissionsDictionary[generatedMission.TypeID].IconPath;
			generatedMission.IsNew = true;

			// For example, reputation 3 and station level 2 against maxima of 10 and 4 give an
			// average of 2.5 over 7. (int)(2.5*5/7) is 1, and adding one gives tier 2. At both
			// maxima the result is 6, which is capped to 5.
			float avgLevel = (PlayerProfile.Instance.ReputationLevel + Level) / 2.0f;
			float maxLevel = (GlobalConfigManager.Instance.Player.MaxReputationRank + GlobalConfigManager.Instance.PoliceStation.MaxStationLvl) / 2.0f;
			int tier = (int)(avgLevel * 5.0f / maxLevel);
			++tier;
			tier = Math.Min(tier, 5);

			var targetAmountRange = GlobalConfigManager.Instance.Missions.TargetAmounts[GetTierDictionaryKey(generatedMission.TypeID, tier)];
			generatedMission.TargetAmount = UnityEngine.Random.Range(targetAmountRange[0], targetAmountRange[1] + 1);

			// The integer Range excludes its upper bound, so there are one to three draws. A
			// repeated prize is merged in prizesDict with the tier amounts added, so a mission can
			// end up with fewer prizes than draws.
			int NPrizes = UnityEngine.Random.Range(1, 4);
			string prevPrize = string.Empty;
			Dictionary<string, int> prizesDict = new Dictionary<string, int>();
			for(int i = 0; i < NPrizes; ++i)
			{
				var chosenPrize = allPrizes[UnityEngine.Random.Range(0,allPrizes.Count)];

				const int MAX_ITERATION = 1000;
				int limit = 0;
				// Redraws up to 1000 times while the pick equals the blocked prize. After a
				// reputation pick, safety is blocked, and after a safety pick, reputation is. Any
				// other prize leaves the block unchanged.
				while (chosenPrize == prevPrize && limit < MAX_ITERATION)
				{
					chosenPrize = allPrizes[UnityEngine.Random.Range(0, allPrizes.Count)];
					limit++;
				}

				if (prizesDict.ContainsKey(chosenPrize))
				{
					prizesDict[chosenPrize] += GlobalConfigManager.Instance.Missions.Prizes[GetTierDictionaryKey(chosenPrize, tier)];
				}
				else
				{
					prizesDict.Add(chosenPrize, GlobalConfigManager.Instance.Missions.Prizes[GetTierDictionaryKey(chosenPrize, tier)]);
				}

				if (chosenPrize == "eReputation")
				{
					prevPrize = "eSafety";
				}
				else if (chosenPrize == "eSafety")
				{
					prevPrize = "eReputation";
				}
			}

			generatedMission.Prizes = new MissionPrizeCopy[prizesDict.Count];
			int n = 0;
			foreach (var kvp in prizesDict)
			{
				generatedMission.Prizes[n] = new MissionPrizeCopy();
				generatedMission.Prizes[n].TypeID = kvp.Key;
				generatedMission.Prizes[n].IconPath = PoliceStationManager.Instance.PrizesDictionary[kvp.Key].IconPath;
				generatedMission.Prizes[n].Amount = kvp.Value;
				++n;
			}
		}

		generatedMission.ParseTypes();
		PoliceStationManager.Instance.GeneratedMissions++;

		return generatedMission;
	}

	/// <summary>
	/// Joins an ID and a tier with an underscore; for example, eReputation and 3 give
	/// eReputation_3.
	/// </summary>
	private static string GetTierDictionaryKey(string prefix, int tier)
	{
		return prefix + "_" + tier;
	}
	#endregion
}
