/** GameSparksManager handles logging in, loads the player data and game configuration
	and stores user authentication details. */

using UnityEngine;
using System;
using System.Collections;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using System.Linq;
using SaveSystem;
using ApplangaSDK.Unity;
using UnityEngine.Purchasing;
using UnityEngine.Networking;
using Fabric.Crashlytics;

using Random = UnityEngine.Random;

/// <summary>
/// Singleton that owns the GameSparks session. It authenticates the device once the service reports
/// it is available, then loads account details and the store's virtual goods. Through
/// GetPropertyBundle it copies the PropertiesBundle property set into GlobalConfigManager. Static
/// helpers send currency, purchase and gacha requests, and failed ones are parked in
/// _requestHandler so they can be retried later.
/// </summary>
public class GameSparksManager : Singleton<GameSparksManager>
{
    /// <summary>
    /// Tracks authentication progress so that OnAvailable has at most one authentication in flight.
    /// IsInitialized is true only in eFinished, which is reached in OnAuthSucceeded.
    /// </summary>
    private enum EInitProcess
    {
        eNotStarted,
        eOngoing,
        eFinished
    }

    #region Public constants
    public static readonly string s_commonGacha = "CommonPack";
    public static readonly string s_specialGacha = "SpecialPack";
    public static readonly string s_megaGacha = "MegaPack";
    public static readonly string s_premiumGacha = "PremiumPack";
    public static readonly string s_starterGacha = "StarterPack";
    public static readonly string s_archiveGacha = "ArchivePack";
    public static readonly string s_dailyReward = "DailyReward";

    /// <summary>
    /// Holds the six gacha pack short codes in the order they are declared above. s_dailyReward is
    /// not part of this array.
    /// </summary>
    public static readonly string[] s_gachaComparisonArray =
        {
            s_commonGacha,
            s_specialGacha,
            s_megaGacha,
            s_premiumGacha,
            s_starterGacha,
            s_archiveGacha
        };

    /// <summary>
    /// Maps each currency type to its backend short code. GetCurrencyType searches the values of
    /// this table for the reverse lookup, so both directions depend on each code appearing only
    /// once here.
    /// </summary>
    public static readonly Dictionary<ECurrencyTypes, string> s_currencyIDs = new Dictionary<ECurrencyTypes, string>
        {
            { ECurrencyTypes.eSoftCurrency, "cash" },
            { ECurrencyTypes.eHardCurrency, "gold" }
        };
    #endregion

    #region Public events
    /// <summary>
    /// Raised at the end of OnVirtualGoods, after both store tables are rebuilt and the combined
    /// list has been sorted by the configured store order.
    /// </summary>
    public static event Action OnVirtualGoodsReceived;
    /// <summary>
    /// Raised from OnPlayerData once Country and UserID are set from a successful account response.
    /// This happens before the virtual goods request is sent and before currencies and gachas are
    /// applied.
    /// </summary>
    public static event Action OnPlayerCountryReceived;
    #endregion

    #region Private members
    private EInitProcess _initialized = EInitProcess.eNotStarted;

    /// <summary>
    /// Marked for the save system. After each change to the pending queue, the code saves this
    /// field by passing its name as a string to PartialSave. Renaming the field means renaming
    /// every "_requestHandler" string argument too.
    /// </summary>
    [SaveData]
    private GameSparksRequestsHelpers.GameSparkRequestHandler _requestHandler = new GameSparksRequestsHelpers.GameSparkRequestHandler();
    /// <summary>
    /// Copied from the authentication response and read later by OnPlayerData to decide whether to
    /// fire the new-user analytics events.
    /// </summary>
    private bool _isNewPlayer = false;
    #endregion

    #region Public properties
    /// <summary>
    /// Null until the first successful account details response arrives. If that response has
    /// errors, it is set to an empty string instead.
    /// </summary>
    public string UserID { get; private set; }
    /// <summary>
    /// Follows the same lifecycle as UserID. It is also sent with score events and embedded in
    /// leaderboard short codes, so it should be read only after OnPlayerCountryReceived has fired.
    /// </summary>
    public string Country { get; private set; }
    public bool IsInitialized { get { return _initialized == EInitProcess.eFinished; } }
    #endregion

    /// <summary>
    /// Collects every store-tagged good, both IAP and in-game, and is reordered in place by
    /// SortWithStoreOrderConfig after each virtual goods response.
    /// </summary>
    public List<ListVirtualGoodsResponse._VirtualGood> StoreAllInGameItemsSorted = new List<ListVirtualGoodsResponse._VirtualGood>();

    // Use this for initialization
    void Start()
    {
        // GameSparks reports availability through this event, and it may fire more than once.
        // OnAvailable decides whether a given signal starts authentication.
        GS.GameSparksAvailable += OnAvailable;
    }

    private void OnAvailable(bool available)
    {
        // Authentication starts only on an availability signal while the state is eNotStarted. A
        // failed authentication sets the state back to eNotStarted, so the next signal retries it.
        if (available && _initialized == EInitProcess.eNotStarted)
        {
            _initialized = EInitProcess.eOngoing;

            GSRequestData whatever = new GSRequestData();
            // Attaches segment data to the device authentication. The PLATFORM_SEG value is the
            // fixed string shown here, whatever platform the game runs on.
            whatever.AddString("PLATFORM_SEG", "ANDROID_SEG");

            // Authenticates by device with the display name "Player". OnAuthSucceeded receives
            // both successful and error responses, despite its name.
            new DeviceAuthenticationRequest().SetSegments(whatever).SetDisplayName("Player").Send(OnAuthSucceeded);
        }
    }
    /// <summary>
    /// Public entry point for retrying queued requests. It runs as a coroutine on this
    /// MonoBehaviour, so the manager's GameObject must be active.
    /// </summary>
    public void ProcessPendingRequests()
    {
        this.StartCoroutine(this.ProcessPendingRequestsInternal());
    }
    public IEnumerator ProcessPendingRequestsInternal()
    {
        // Waits on whatever ProcessQueue yields, then saves the handler so the stored queue
        // matches its state after processing.
        yield return this._requestHandler.ProcessQueue();
        Singleton<SaveDataManager>.Instance.PartialSave(this, "_requestHandler");
    }
    /// <summary>
    /// Drops the most recently queued pending request and saves the shortened queue right away, so
    /// a restart does not bring the removed item back from storage.
    /// </summary>
    public void RemoveLastQueuedItem()
    {
        this._requestHandler.DequeueLastItem();
        Singleton<SaveDataManager>.Instance.PartialSave(this, "_requestHandler");
    }
    #region Authentication
    private void OnAuthSucceeded(AuthenticationResponse authResponse)
    {
        if (!authResponse.HasErrors)
        {
            // Marks initialization finished before the follow-up requests are sent, so
            // IsInitialized is already true while account data and configuration are still
            // loading.
            _initialized = EInitProcess.eFinished;
            // When the response carries no NewPlayer flag, the account is treated as an existing
            // player.
            _isNewPlayer = authResponse.NewPlayer.HasValue ? authResponse.NewPlayer.Value : false;

            // Sends the account details request, then starts GlobalConfigManager initialization
            // immediately without waiting for that response. The two loads proceed independently.
            GetUserData();
            Singleton<GlobalConfigManager>.Instance.Init();
        }
        else
        {
            // Resets the state so that OnAvailable will start a new authentication the next time
            // availability is reported.
            _initialized = EInitProcess.eNotStarted;
        }
    }

    /// <summary>
    /// Sends an account details request, and OnPlayerData applies the response. It can be called
    /// again later to refresh Country, UserID, currencies and gacha counts.
    /// </summary>
    public void GetUserData()
    {
        new AccountDetailsRequest().Send(OnPlayerData);
    }

    /// <summary>
    /// On success, applies in order: location and ID, daily reward streak, the country event, the
    /// virtual goods request, currencies, gacha counts, analytics flags, the Crashlytics user and
    /// new-player events. On error it only blanks Country and UserID.
    /// </summary>
    private void OnPlayerData(AccountDetailsResponse response)
    {
        if (!response.HasErrors)
        {
            Country = response.Location.Country;
            UserID = response.UserId;
            
            GSData dailyReward;
            // Players whose script data has no DailyRewards entry get an empty GSData. The daily
            // rewards manager then receives whatever an empty object returns for daysInARow and
            // lastClaim.
            if (response.ScriptData != null && response.ScriptData.ContainsKey("DailyRewards"))
            {
                dailyReward = response.ScriptData.GetGSData("DailyRewards");
            }
            else
            {
                dailyReward = new GSData();
            }

            DailyRewardsSystem.DailyRewardsManager.Instance.SetDailyRewardData(dailyReward.GetInt("daysInARow"), dailyReward.GetString("lastClaim"));

            if (OnPlayerCountryReceived != null)
                OnPlayerCountryReceived();

            // Request virtual goods list at the same time
            // We want to know how many gacha of each type player has
            new ListVirtualGoodsRequest().SetTags(new List<string> {"store"}).Send(OnVirtualGoods);
            // Also parse the currencies from the account
            foreach (KeyValuePair<string, object> listData in response.Currencies.BaseData)
            {
                // Each backend currency key is mapped through s_currencyIDs. A key other than
                // "cash" or "gold" makes GetCurrencyType throw, which stops the rest of this
                // method.
                ECurrencyTypes type = GetCurrencyType(listData.Key);
                Singleton<PlayerProfile>.Instance.SetCurrencyFromBackend(type, Convert.ToDouble(listData.Value));
            }
            // And the virtual goods!
            foreach (KeyValuePair<string, object> listData in response.VirtualGoods.BaseData)
            {
                // Sets the owned count for each virtual good short code in the wallet, overwriting
                // an existing entry or adding a new one. Goods missing from the response keep any
                // count already stored.
                Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable[listData.Key] = Convert.ToInt32(listData.Value);
            }

            // Reset global parameters
            Singleton<AnalyticsSystem.AnalyticsManager>.Instance.GlobalParameterModified = true;

            // Update user in crashlytics record
            Crashlytics.SetUserIdentifier(UserID);

            // Check if player is new
            if (_isNewPlayer)
            {
                // Runs only for accounts the authentication reported as new. It logs the
                // unique-user event and then the first step of the FTUE funnel.
                Singleton<AnalyticsSystem.AnalyticsManager>.Instance.NewUniqueUserEvent();
                Singleton<AnalyticsSystem.AnalyticsManager>.Instance.FTUEFunnelEvent(AnalyticsSystem.EFTUEFunnelStep.eStep1);
            }
        }
        else
        {
            // On error both values become empty strings rather than staying null. Leaderboard
            // codes built afterwards therefore contain an empty country segment.
            Country = string.Empty;
            UserID = string.Empty;
        }
    }

    /// <summary>
    /// Splits the received goods into IAP and in-game tables based on their store product IDs, adds
    /// every good to StoreAllInGameItemsSorted, sorts that list by the configured store order, then
    /// raises OnVirtualGoodsReceived.
    /// </summary>
    private void OnVirtualGoods(ListVirtualGoodsResponse response)
    {
        // Fill the table of store items
        StoreInGameItemsTable = new Dictionary<string, ListVirtualGoodsResponse._VirtualGood>();
        // Both tables are replaced with new dictionaries on every response, so entries from an
        // earlier response never survive into the new tables.
        StoreIAPItemsTable = new Dictionary<string, ListVirtualGoodsResponse._VirtualGood>();
        // Dictionary.Add throws on a repeated key, so short codes must be unique within one
        // response or this loop stops part way.
        foreach (ListVirtualGoodsResponse._VirtualGood good in response.VirtualGoods)
        {
            if (IsIAP(good))
            {
                StoreIAPItemsTable.Add(good.ShortCode, good);
                StoreAllInGameItemsSorted.Add(good);
            }
            else
            {
                StoreInGameItemsTable.Add(good.ShortCode, good);
                StoreAllInGameItemsSorted.Add(good);
            }
        }

        // Sorting reads Player.StoreOrder, which GetPlayerConfig fills from the property bundle.
        // That bundle must already be parsed when the goods response arrives.
        SortWithStoreOrderConfig(StoreAllInGameItemsSorted);

        if (OnVirtualGoodsReceived != null)
            OnVirtualGoodsReceived();
    }

	/// <summary>
	/// We re-sort the gacha list in-place in order to match the StoreOrder config order as the Gachas are not correctly
	/// ordered in game sparks.  Gacha's index at i needs to be in the same order as i
	/// </summary>
	public void SortWithStoreOrderConfig(List<ListVirtualGoodsResponse._VirtualGood> list)
	{
		// Index of the next slot to fill. Every slot before it already holds an item placed
		// according to StoreOrder.
		int compareIndex = 0;

		//loop over all items in configuration
		for(int i = 0; i < Singleton<GlobalConfigManager>.Instance.Player.StoreOrder.Count; ++i)
		{
			//get order
			string currItem = Singleton<GlobalConfigManager>.Instance.Player.StoreOrder[i];

			// Example: for list [A,B,C] and StoreOrder [C,A], C matches at index 2 and swaps with
			// slot 0, giving [C,B,A]. A then matches at index 2 and swaps with slot 1, giving
			// [C,A,B]. Items not named in StoreOrder end up after all named ones.
			for (int p = 0; p < list.Count; p++)
			{
				//if this is the one then move it to the right position
				if (list[p].ShortCode == currItem)
				{
					// When an item already sits in its slot, the swap is skipped but compareIndex
					// still advances. Several goods with the same short code each take their own
					// consecutive slot.
					if(compareIndex != p)
					{
						ListVirtualGoodsResponse._VirtualGood temp = list[compareIndex];
						list[compareIndex] = list[p];
						list[p] = temp;
					}

					compareIndex++;
				}
			}
		}
	}

    /// <summary>
    /// Fetches the PropertiesBundle property set and passes each named sub-object to its parser in
    /// the order listed. Once every parser has run inside the same callback, it marks
    /// GlobalConfigManager ready.
    /// </summary>
    public void GetPropertyBundle()
    {
        new GetPropertySetRequest().SetPropertySetShortCode("PropertiesBundle")
            .Send((response) =>
            {
                // The keys below must match the bundle's property names exactly as stored on the
                // backend, including BDailyRewardsCfg. Each parser reads its own sub-object
                // directly.
                GSData bundle = response.PropertySet;
                GetPlayerConfig(bundle.GetGSData("PlayerCfg"));
                GetStaffConfig(bundle.GetGSData("StaffCfg"));
                GetTaskConfig(bundle.GetGSData("TaskCfg"));
                GetAssignmentConfig(bundle.GetGSData("AssignmentCfg"));
                GetConsultantConfig(bundle.GetGSData("ConsultantCfg"));
                GetMapConfig(bundle.GetGSData("MapCfg"));
                GetPartnerCaseConfig(bundle.GetGSData("PartnerCfg"));
                GetMinigamesConfig(bundle.GetGSData("MinigameCfg"));
                GetPoliceStationConfig(bundle.GetGSData("StationCfg"));
                GetMissionsConfig(bundle.GetGSData("MissionCfg"));
                GetArchiveConfig(bundle.GetGSData("ArchiveCfg"));
                GetStoreConfig(bundle.GetGSData("StoreCfg"));
                GetAdsConfig(bundle.GetGSData("AdsCfg"));
                GetAchievementsConfig(bundle.GetGSData("AchievementsCfg"));
                GetDailyRewardsConfig(bundle.GetGSData("BDailyRewardsCfg"));
                GetPushNotificationsConfig(bundle.GetGSData("PushNotificationCfg"));
                GetDistrictsConfig(bundle.GetGSData("DistrictCfg"));
                GetHQRoomsConfig(bundle.GetGSData("HQRoomsCfg"));

                // Set only after every parser has returned, so code polling IsReady sees the whole
                // configuration. GetHQRoomsConfig, the last parser, sets the same flag just before
                // this.
                Singleton<GlobalConfigManager>.Instance.IsReady = true;
            });
    }
    #endregion

    #region Properties Bundle data getters
    /// <summary>
    /// Reads the player section: lists indexed by rank, scalar limits for energy, prestige and the
    /// rate-us popup, and the StoreOrder list that SortWithStoreOrderConfig uses.
    /// </summary>
    public void GetPlayerConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Player.ReputationPerRank = ParseListResponse<double>("repPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Player.SafetyPointsPerRank = ParseListResponse<int>("safetyPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Player.CashPerRank = ParseListResponse<int>("cashPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Player.GoldPerRank = ParseListResponse<int>("goldPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Player.GachasPerRank = ParseListResponse<int>("gachaPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Player.GachaPointsNeeded = ParseIntResponse("gachaPointsNeeded", response);
        Singleton<GlobalConfigManager>.Instance.Player.StoreOrder = ParseListStringResponse("storeOrder", response);
        // A missing key throws from the indexer. A value that is present but is not a string
        // leaves GameVersion null because of the as cast.
        Singleton<GlobalConfigManager>.Instance.Player.GameVersion = response.BaseData["gameVersion"] as string;
        Singleton<GlobalConfigManager>.Instance.Player.RateUsPopupDelay = ParseIntResponse("rateUsPopupDelay", response);
        Singleton<GlobalConfigManager>.Instance.Player.InitialEnergy = ParseIntResponse("initialEnergy", response);
        Singleton<GlobalConfigManager>.Instance.Player.MaxEnergy = ParseIntResponse("maxEnergy", response);
        // These values are parsed as double and then narrowed to float. For example, 1.5 becomes
        // 1.5f.
        Singleton<GlobalConfigManager>.Instance.Player.TimeToRecoverEnergy = (float)ParseDoubleResponse("timeToRecoverEnergy", response);
        Singleton<GlobalConfigManager>.Instance.Player.CostToRecoverEnergy = (float)ParseDoubleResponse("costToRecoverEnergy", response);
        // Convert.ChangeType to bool accepts a JSON boolean, and also accepts a number, where zero
        // becomes false and any other value becomes true.
        Singleton<GlobalConfigManager>.Instance.Player.LevelUpRechargeEnergy = ParsePrimitiveResponse<bool>("levelUpRechargeEnergy", response);
        Singleton<GlobalConfigManager>.Instance.Player.RankToPrestige = ParseIntResponse("rankToPrestige", response);
        Singleton<GlobalConfigManager>.Instance.Player.MaxPrestige = ParseIntResponse("maxPrestige", response);
    }
    /// <summary>
    /// Reads the staff section: per-level matrices, the rush and recharge price tables passed on as
    /// jagged double arrays, scalar multipliers, and hint counts keyed by rarity name.
    /// </summary>
    public void GetStaffConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Staff.TrainingTime = ParsePseudoMatrixResponse<int>("trainingTime", response);
        Singleton<GlobalConfigManager>.Instance.Staff.DuplicatesToLvlUp = ParsePseudoMatrixResponse<int>("duplicatesToLvlUp", response);
        Singleton<GlobalConfigManager>.Instance.Staff.CashToLvlUp = ParsePseudoMatrixResponse<int>("cashToLvlUp", response);
        Singleton<GlobalConfigManager>.Instance.Staff.MaxEnergyPerLvl = ParsePseudoMatrixResponse<int>("energyPerLvl", response);
        Singleton<GlobalConfigManager>.Instance.Staff.SafetyPointsPerLvl = ParsePseudoMatrixResponse<int>("safetyPointsPerLvl", response);
        Singleton<GlobalConfigManager>.Instance.Staff.SetTrainingRushPriceTables(ParseTableResponse("trainingRushTable", response));
        Singleton<GlobalConfigManager>.Instance.Staff.SetStaffRechargePriceTables(ParseTableResponse("energyRechargeTable", response));
        Singleton<GlobalConfigManager>.Instance.Staff.ProtectCashGenerated = ParsePseudoMatrixResponse<double>("protectCashGeneratedPerHour", response);
        Singleton<GlobalConfigManager>.Instance.Staff.ProtectEnergyConsumed = ParseDoubleResponse("protectEnergyConsumedPerHour", response);
        Singleton<GlobalConfigManager>.Instance.Staff.ProtectMaxCash = ParsePseudoMatrixResponse<double>("protectMaxCash", response);
        Singleton<GlobalConfigManager>.Instance.Staff.SecondsToRecoverEnergy = ParseDoubleResponse("secondsToRecoverEnergy", response);
        // Every key in hintsPerRarity must be the exact name of an EStaffRarity member, or
        // ParseEnumDictionary throws.
        Singleton<GlobalConfigManager>.Instance.Staff.HintsPerRarity = ParseEnumDictionary<StaffSystem.EStaffRarity>("hintsPerRarity", response);
        Singleton<GlobalConfigManager>.Instance.Staff.ScoreMultiplier = ParseDoubleResponse("scoreMultiplier", response);
        Singleton<GlobalConfigManager>.Instance.Staff.ReputationMultiplier = ParseDoubleResponse("reputationMultiplier", response);
        Singleton<GlobalConfigManager>.Instance.Staff.MaxStaffLevel = ParseIntResponse("maxStaffLevel", response);
        Singleton<GlobalConfigManager>.Instance.Staff.CooldownTimePerLevel = ParseListResponse<int>("cooldownTimePerLevel", response);
    }
    /// <summary>
    /// Reads the assignment section. Each list holds one entry per safety rank, with waiting times
    /// as doubles and the others as ints.
    /// </summary>
    public void GetAssignmentConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Assignment.SafetyPointsPerSafetyRank = ParseListResponse<int>("safetyPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.CashRewardedPerSafetyRank = ParseListResponse<int>("cashRewarded", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.EnergyNeededPerSafetyRank = ParseListResponse<int>("energyNeeded", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.StaffNeededPerSafetyRank = ParseListResponse<int>("staffNeeded", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.WaitingTimePerSafetyRank = ParseListResponse<double>("waitingTime", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.ExpirationTimePerSafetyRank = ParseListResponse<int>("expirationTime", response);
        Singleton<GlobalConfigManager>.Instance.Assignment.GenerationInterval = ParseIntResponse("spawnTimeInterval", response);
    }
    /// <summary>
    /// Reads the task section: per-rank lists, base and FTUE hint counts keyed by ETaskType names,
    /// and the retry penalty narrowed to float.
    /// </summary>
    public void GetTaskConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Task.EnergyNeededPerRank = ParseListResponse<int>("energyNeededPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Task.ReputationPerRank = ParseListResponse<int>("reputationPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Task.StaffPerRank = ParseListResponse<int>("staffPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Task.TimeToCompletePerRank = ParseListResponse<int>("timeToCompletePerRank", response);
        Singleton<GlobalConfigManager>.Instance.Task.BaseHints = ParseEnumDictionary<ETaskType>("baseHints", response);
        Singleton<GlobalConfigManager>.Instance.Task.FTUEHints = ParseEnumDictionary<ETaskType>("ftueHints", response);
        Singleton<GlobalConfigManager>.Instance.Task.ScorePerHint = ParseIntResponse("scorePerHint", response);
        Singleton<GlobalConfigManager>.Instance.Task.RetryPenalizationMultiplier = (float)ParseDoubleResponse("retryPenalizationMultiplier", response);
        Singleton<GlobalConfigManager>.Instance.Task.MinigamesForGachaPerRank = ParseListResponse<int>("minigamesForGachaPerRank", response);
    }
    /// <summary>
    /// Reads the consultant section. It uses the same key names as the assignment section but reads
    /// them from its own sub-object, so the values are independent.
    /// </summary>
    public void GetConsultantConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Consultant.SafetyPointsPerSafetyRank = ParseListResponse<int>("safetyPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Consultant.CashRewardedPerSafetyRank = ParseListResponse<int>("cashRewarded", response);
        Singleton<GlobalConfigManager>.Instance.Consultant.TasksPerSafetyRank = ParseListResponse<int>("consultingCasesTasks", response);
        Singleton<GlobalConfigManager>.Instance.Consultant.GenerationInterval = ParseIntResponse("spawnTimeInterval", response);
    }
    /// <summary>
    /// Reads the map section: per-rank case counts, the assignment spawn probability as a double,
    /// and the partner case unlock ranks.
    /// </summary>
    public void GetMapConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Map.AssignmentsAmountPerSafetyRank = ParseListResponse<int>("assignmentsPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Map.ConsultingAmountPerSafetyRank = ParseListResponse<int>("consultingPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Map.MinCasesPerSafetyRank = ParseListResponse<int>("minCasesPerRank", response);
        // The key is read exactly as spelled here and must match the bundle's spelling.
        Singleton<GlobalConfigManager>.Instance.Map.AssigmentSpawnProbability = ParseDoubleResponse("assigmentSpawnProbability", response);
        Singleton<GlobalConfigManager>.Instance.Map.PartnerCaseUnlockRank = ParseListResponse<int>("partnerCaseUnlockRank", response);
    }
    /// <summary>
    /// Reads the partner case section: per-rank cash rewards, the score to reputation factor, and
    /// per-partner rank requirements.
    /// </summary>
    public void GetPartnerCaseConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.PartnerCase.CashRewardPerSafetyRank = ParseListResponse<int>("cashPerSafety", response);
        Singleton<GlobalConfigManager>.Instance.PartnerCase.ScoreToReputationFactor = ParseDoubleResponse("scoreToRepFactor", response);
        Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankPerPartner = ParseListResponse<int>("safetyRankPerPartner", response);
        Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankNeededForPartnerUnlock = ParseListResponse<int>("safetyRankNeededForPartnerUnlock", response);
    }
    /// <summary>
    /// Reads the minigame section. Its last tables are keyed by ETaskType, and Newtonsoft turns
    /// each JSON property name into the matching enum member.
    /// </summary>
    public void GetMinigamesConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Minigame.RevealMaxBrushSpeed = ParseDoubleResponse("revealMaxBrushSpeed", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.RevealMinAOE = ParseDoubleResponse("revealMinAOE", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.RevealMaxAOE = ParseDoubleResponse("revealMaxAOE", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.ScanTimeToStart = ParseDoubleResponse("scanTimeToStart", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.ScanSpeedToComplete = ParseDoubleResponse("scanSpeedToComplete", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.MatchTransitionTime = ParseDoubleResponse("matchTransitionTime", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.TimeToScoreBaseScore = ParseDoubleResponse("timeToScoreBase", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.TimeToScoreMaxSeconds = ParseDoubleResponse("timeToScoreMaxTime", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.ActionScoreTable = ParseListByMinigameType<int>("actionScoreTable", response);

        Singleton<GlobalConfigManager>.Instance.Minigame.FreeHintTimeTable = ParseListByMinigameType<int>("freeHintTimeTable", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.HelperActivationTimeTable = ParseListByMinigameType<int>("helperActivationTimeTable", response);

        Singleton<GlobalConfigManager>.Instance.Minigame.ScanLensThresholdDetectionRadius = ParseDoubleResponse("scanLensThresholdDetectionRadius", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.ScanLensSmoothAdjustTime = ParseDoubleResponse("scanLensSmoothAdjustTime", response);
        Singleton<GlobalConfigManager>.Instance.Minigame.DefaultMinigameEnergyCost = ParseIntResponse("defaultMinigameEnergyCost", response);
        // Holds per-type energy costs. A type missing from this dictionary has no entry here;
        // DefaultMinigameEnergyCost, read above, is stored separately.
        Singleton<GlobalConfigManager>.Instance.Minigame.MinigameEnergyCost = ParseGenericByMinigameType<int>("minigameEnergyCost", response);
    }
    /// <summary>
    /// Reads the police station upgrade section, with one list entry per station level.
    /// </summary>
    public void GetPoliceStationConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.PoliceStation.SafetyRankNeededPerLvl = ParseListResponse<int>("upgradeSafetyRankPerLvl", response);
        Singleton<GlobalConfigManager>.Instance.PoliceStation.SectorsCompletedNeededPerLvl = ParseListResponse<int>("upgradeSectorsRequiredPerLvl", response);
        Singleton<GlobalConfigManager>.Instance.PoliceStation.TimeNeededPerLvl = ParseListResponse<double>("upgradeTimePerLvl", response);
        Singleton<GlobalConfigManager>.Instance.PoliceStation.CashNeededPerLvl = ParseListResponse<int>("upgradeCashPerLvl", response);
        Singleton<GlobalConfigManager>.Instance.PoliceStation.MaxSectorsProtectedPerLvl = ParseListResponse<int>("maxSectorsProtectedPerLvl", response);
    }
    /// <summary>
    /// Reads the missions section. FTUE mission definitions are deserialized from each entry's
    /// JSON, then target ranges and prizes from five tiers are flattened into dictionaries keyed by
    /// type and tier.
    /// </summary>
    public void GetMissionsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.Missions;

        var missionsList = response.GetGSDataList("FTUEMissions");

        // The list and both dictionaries are rebuilt from scratch, so parsing the bundle again
        // replaces the previous values instead of merging with them.
        config.FTUEMissions = new List<GlobalConfigManager.MissionsConfig.MissionDef>();

        foreach (var mission in missionsList)
        {
            config.FTUEMissions.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<GlobalConfigManager.MissionsConfig.MissionDef>(mission.JSON));
        }

        config.TargetAmounts = new Dictionary<string, int[]>();

		// The tiers run from 1 to 5, and each must have a "tierNTargetAmount" list, such as
		// "tier3TargetAmount", in this section.
		for(int i = 1; i <= 5; i++)
		{
			var targetDict = ParseTargetList("tier" + i + "TargetAmount", response);
			foreach (var targetEntry in targetDict.Keys)
			{
				// Example: a tier 2 entry with type X, min 3 and max 7 is stored as "X_2" mapped
				// to [3, 7]. The same type in different tiers produces distinct keys.
				config.TargetAmounts.Add(targetEntry + "_" + i, targetDict[targetEntry]);
			}
		}


        config.Prizes = new Dictionary<string, int>();

		for(int i = 1; i <= 5; i++)
		{
			var prizeDict = ParsePrizesList("tier" + i + "Prizes", response);
			foreach (var prizeEntry in prizeDict.Keys)
			{
				// Prizes use the same "type_tier" keys as TargetAmounts, so one composite key
				// looks up both a target range and its prize.
				config.Prizes.Add(prizeEntry + "_" + i, prizeDict[prizeEntry]);
			}
		}
    }
    /// <summary>
    /// Reads the archive section: scalar scoring and hint values, a targets table of string to int,
    /// and per-rank energy and staff lists.
    /// </summary>
    public void GetArchiveConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Archive.ScorePerAction = ParseIntResponse("scorePerAction", response);
        Singleton<GlobalConfigManager>.Instance.Archive.ScoreToReputationFactor = ParseDoubleResponse("scoreToRepFactor", response);
        Singleton<GlobalConfigManager>.Instance.Archive.BaseHints = ParseIntResponse("baseHints", response);

        // targetsTable must be a JSON object in the bundle. Its JSON text is deserialized into a
        // plain string to int dictionary.
        GSData dictResponse = response.BaseData["targetsTable"] as GSData;
        Singleton<GlobalConfigManager>.Instance.Archive.TargetsTable = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(dictResponse.JSON);

        Singleton<GlobalConfigManager>.Instance.Archive.EnergyNeededPerRank = ParseListResponse<int>("energyNeededPerRank", response);
        Singleton<GlobalConfigManager>.Instance.Archive.StaffPerRank = ParseListResponse<int>("staffPerRank", response);
    }
    /// <summary>
    /// Reads the store section. The IAP prices table is required, while starter pack info is read
    /// only when present.
    /// </summary>
    public void GetStoreConfig(GSData response)
    {
        GSData dictResponse = response.BaseData["iapPricesTable"] as GSData;
        Singleton<GlobalConfigManager>.Instance.Store.IAPPricesTable = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, double>>(dictResponse.JSON);
		// When starterPackInfo is absent, StarterPackInfo keeps whatever value it already had.
		if (response.BaseData.ContainsKey("starterPackInfo"))
		{
			dictResponse = response.BaseData["starterPackInfo"] as GSData;
			Singleton<GlobalConfigManager>.Instance.Store.StarterPackInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(dictResponse.JSON);
		}
    }

    /// <summary>
    /// Reads the ads section, whose keys use snake_case in the bundle.
    /// </summary>
    public void GetAdsConfig(GSData response)
    {
        Singleton<GlobalConfigManager>.Instance.Ads.maxAdsToSee = ParseIntResponse("max_ads_to_see", response);
        Singleton<GlobalConfigManager>.Instance.Ads.timeToReceiveNewAds = ParseIntResponse("time_to_receive_new_ads", response);
    }

    /// <summary>
    /// Reads the achievements section. Each list entry's JSON is deserialized into an
    /// AchievementDefinition, keeping the bundle's order.
    /// </summary>
    public void GetAchievementsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.Achievements;

        var achievementsList = response.GetGSDataList("achievementsList");

        config.AchievementsList = new List<AchievementDefinition>();

        foreach (var achievement in achievementsList)
        {
			config.AchievementsList.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<AchievementDefinition>(achievement.JSON));
        }

    }

    /// <summary>
    /// Reads the daily rewards section: the server timeout narrowed to float, the expiration in
    /// days, and one DailyRewardItem built from each raw entry of the DailyRewards list.
    /// </summary>
    public void GetDailyRewardsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.DailyRewards;

        config.ServerTimeout = (float)ParseDoubleResponse("ServerTimeout", response);
        config.DaysForExpiration = ParseIntResponse("DaysForExpiration", response);
        var rewardsList = response.GetGSDataList("DailyRewards");

        config.DailyRewardItems = new List<DailyRewardsSystem.DailyRewardItem>();

        foreach (var reward in rewardsList)
        {
            config.DailyRewardItems.Add(new DailyRewardsSystem.DailyRewardItem(reward));
        }
     }

    /// <summary>
    /// Reads the push notification section, building one frequency configuration per list entry
    /// from its identifier, ticks per range and hours range.
    /// </summary>
    public void GetPushNotificationsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.PushNotifications;

        var pushNotificationsList = response.GetGSDataList("pushNotificationsList");
               
        config.PushNotificationsFrequencyList = new List<PushNotifications.PushFrequencyConfiguration>();

        foreach (var pushNotification in pushNotificationsList)
        {
            string pushIdentifier = pushNotification.GetString("PushNotificationIdentifier");
            // ParseDoubleResponse works on any GSData, so here it reads fields of a single list
            // entry rather than the section object.
            float tickRange = (float)ParseDoubleResponse("TicksPerRange", pushNotification);
            float hoursRange = (float)ParseDoubleResponse("HoursRange", pushNotification);
                       
            PushNotifications.PushFrequencyConfiguration pushNotificationFrequencyConfig = new PushNotifications.PushFrequencyConfiguration(pushIdentifier, tickRange, hoursRange);
            // Adds through the singleton path, which refers to the same object as config, so the
            // entry lands in the list created above.
            Singleton<GlobalConfigManager>.Instance.PushNotifications.PushNotificationsFrequencyList.Add(pushNotificationFrequencyConfig);
        }
    }
    
    /// <summary>
    /// Reads the district section. Each sector upgrade entry's JSON is deserialized in order into a
    /// fresh list.
    /// </summary>
    public void GetDistrictsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.DistrictsConfiguration;

        var sectorList = response.GetGSDataList("sectorUpgradeConfigurationList");
        
        config.SectorsConfigList = new List<SectorUpgradeConfigDefinition>();

        foreach (var sector in sectorList)
        {
            config.SectorsConfigList.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<SectorUpgradeConfigDefinition>(sector.JSON));
        }
    }

    /// <summary>
    /// Reads the HQ rooms section: room upgrade definitions, unlock definitions, and an index from
    /// each unlocked room ID to all unlock definitions for that room.
    /// </summary>
    public void GetHQRoomsConfig(GSData response)
    {
        var config = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration;

        var sectorList = response.GetGSDataList("roomUpgradeConfigurationList");

        config.HQRoomsConfigList = new List<HeadquartersSystem.RoomUpgradeConfigDefinition>();

        config.HQUpgradeUnlockByIdDatabase = new Dictionary<string, List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>>();

        config.HQUpgradeUnlockConfiguration = new List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>();

        foreach (var sector in sectorList)
        {
            config.HQRoomsConfigList.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<HeadquartersSystem.RoomUpgradeConfigDefinition>(sector.JSON));
        }

        // The same variable is reused to hold the unlock configuration list, which is parsed after
        // the room list.
        sectorList = response.GetGSDataList("upgradeUnlockConfiguration");

        foreach (var sector in sectorList)
        {
            config.HQUpgradeUnlockConfiguration.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>(sector.JSON));
        }

        // The first occurrence of each UnlockedRoomID gathers every matching entry in list order,
        // and later occurrences are skipped by the ContainsKey check. Example: entries for R1, R2,
        // R1 give R1 mapped to the first and third entries, and R2 to the second.
        foreach (HeadquartersSystem.RoomUpgradeUnlockConfigDefinition unlockConfig in config.HQUpgradeUnlockConfiguration)
        {
            string roomUnlockedID = unlockConfig.UnlockedRoomID;
            if (!config.HQUpgradeUnlockByIdDatabase.ContainsKey(roomUnlockedID))
            {
                config.HQUpgradeUnlockByIdDatabase.Add(roomUnlockedID, config.HQUpgradeUnlockConfiguration.
                    Where(e => (e.UnlockedRoomID == roomUnlockedID)).
                    ToList());
            }
        }

        // Also marks the configuration ready. When called from GetPropertyBundle, this runs just
        // before the bundle callback sets the same flag.
        Singleton<GlobalConfigManager>.Instance.IsReady = true;
    }

    #region Multipurpose parsers
    /// <summary>
    /// Reads a list of objects with type, min and max fields into type mapped to [min, max]. A
    /// missing min or max becomes 0, and a type repeated within one list makes Add throw.
    /// </summary>
    private Dictionary<string, int[]> ParseTargetList(string entryName, GSData resp)
    {
        var RetVal = new Dictionary<string, int[]>();
        var targetList = resp.GetGSDataList(entryName);
        foreach (var target in targetList)
        {
			string type = target.GetString("type");
			int? min = target.GetInt("min");
            int? max = target.GetInt("max");

            RetVal.Add(type, new int[2]{ min.HasValue ? min.Value : 0, max.HasValue ? max.Value : 0 });
        }

        return RetVal;
    }

    /// <summary>
    /// Reads a list of objects with type and prize fields into type mapped to prize. A missing
    /// prize becomes 0, and a repeated type throws.
    /// </summary>
    private Dictionary<string, int> ParsePrizesList(string entryName, GSData resp)
    {
        var RetVal = new Dictionary<string, int>();
        var targetList = resp.GetGSDataList(entryName);
        foreach (var target in targetList)
        {
			string type = target.GetString("type");
			int? prize = target.GetInt("prize");

			RetVal.Add(type, prize.HasValue ? prize.Value : 0);
        }

        return RetVal;
    }

    /// <summary>
    /// Converts each element with Convert.ChangeType. For example, a JSON integer held as long 3
    /// becomes int 3, and 2.5 converted to int rounds to even, giving 2. An absent key throws from
    /// the BaseData indexer.
    /// </summary>
    private List<T> ParseListResponse<T>(string entryName, GSData resp)
    {
        IEnumerable response = resp.BaseData[entryName] as IEnumerable;
        var RetVal = new List<T>();

        foreach (var entry in response)
        {
            RetVal.Add((T)Convert.ChangeType(entry, typeof(T)));
        }

        return RetVal;
    }
    /// <summary>
    /// Reads a list of lists, one inner list per row. Rows may differ in length, and each element
    /// is converted to T the same way as in ParseListResponse.
    /// </summary>
    private List<List<T>> ParsePseudoMatrixResponse<T>(string entryName, GSData resp)
    {
        List<object> response = resp.BaseData[entryName] as List<object>;
        var RetVal = new List<List<T>>();

        for (int i = 0; i < response.Count; i++)
        {
            IEnumerable subResp = response[i] as IEnumerable;
            var list = subResp.Cast<object>().Select(o => (T)Convert.ChangeType(o, typeof(T))).ToList();
            RetVal.Add(list);
        }

        return RetVal;
    }
    /// <summary>
    /// Turns each element of the list into its string form with Convert.ToString, keeping the
    /// original order.
    /// </summary>
    private List<string> ParseListStringResponse(string entryName, GSData resp)
    {
        IEnumerable response = resp.BaseData[entryName] as IEnumerable;
        return response.Cast<object>().Select(Convert.ToString).ToList();
    }
    /// <summary>
    /// Converts with Convert.ToInt32, so a stored long or double is narrowed. For example, 7.0
    /// becomes 7.
    /// </summary>
    private int ParseIntResponse(string entryName, GSData resp)
    {
        return Convert.ToInt32(resp.BaseData[entryName]);
    }
    private double ParseDoubleResponse(string entryName, GSData resp)
    {
        return Convert.ToDouble(resp.BaseData[entryName]);
    }
    private T ParsePrimitiveResponse<T>(string entryName, GSData resp)
    {
        return (T)Convert.ChangeType(resp.BaseData[entryName], typeof(T));
    }
    /// <summary>
    /// Deserializes a JSON object whose property names are ETaskType member names and whose values
    /// are single T values.
    /// </summary>
    private Dictionary<ETaskType, T> ParseGenericByMinigameType<T>(string entryName, GSData resp)
    {
        GSData rawData = resp.BaseData[entryName] as GSData;
        var RetVal = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<ETaskType, T>>(rawData.JSON);
        return RetVal;
    }
    /// <summary>
    /// Works like ParseGenericByMinigameType, but each task type maps to a list of T.
    /// </summary>
    private Dictionary<ETaskType, List<T>> ParseListByMinigameType<T>(string entryName, GSData resp)
    {
        GSData rawData = resp.BaseData[entryName] as GSData;
        var RetVal = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<ETaskType, List<T>>>(rawData.JSON);
        return RetVal;
    }
    /// <summary>
    /// Builds a jagged double array with one row per inner list. index tracks the row while foreach
    /// walks the outer list, and rows keep their own lengths.
    /// </summary>
    private double[][] ParseTableResponse(string entryName, GSData resp)
    {
        List<object> rawResp = resp.BaseData[entryName] as List<object>;
        double[][] RetVal = new double[rawResp.Count][];
        int index = 0;
        foreach (var resp1 in rawResp)
        {
            List<object> subList = resp1 as List<object>;
            RetVal[index] = subList.Cast<object>().Select(Convert.ToDouble).ToArray();
            index++;
        }

        return RetVal;
    }
    /// <summary>
    /// Turns a JSON object into an enum-keyed dictionary. Enum.Parse is case-sensitive here, so a
    /// key that is not an exact member name of T throws an ArgumentException.
    /// </summary>
    private Dictionary<T, int> ParseEnumDictionary<T>(string entryName, GSData resp)
    {
        Dictionary<T, int> RetVal = new Dictionary<T, int>();

        GSData rawData = resp.GetGSData(entryName);

        foreach (string value in rawData.BaseData.Keys)
        {
            T enumVal = (T)Enum.Parse(typeof(T), value);
            int retValue = Convert.ToInt32(rawData.BaseData[value]);
            RetVal.Add(enumVal, retValue);
        }

        return RetVal;
    }
    #endregion

#endregion

    #region LogEvents
    /// <summary>
    /// Logs a gachaDrop event with the pack type and the player's collection. The caller's callback
    /// receives the raw response.
    /// </summary>
    public static void TriggerGachaEvent(string gacha_type, List<string> player_collection, Action<LogEventResponse> callback)
    {
        new LogEventRequest().SetEventKey("gachaDrop")
        .SetEventAttribute("gacha_type", gacha_type)
        .SetEventAttribute("player_collection", player_collection)
        .Send(callback);
    }

    /// <summary>
    /// Logs a serverTime event. All handling of the reply is left to the callback.
    /// </summary>
    public static void TriggerServerTimeEvent(Action<LogEventResponse> callback)
    {
        new LogEventRequest().SetEventKey("serverTime").Send(callback);
    }

    /// <summary>
    /// Sends the score along with the current Country and player name. Country is still null if
    /// account details have not arrived yet.
    /// </summary>
    public void SetScore(int score, string gameID, Action<LogEventResponse> callback)
    {
        new LogEventRequest().SetEventKey("setScore")
        .SetEventAttribute("score", score)
        .SetEventAttribute("country", Country)
        .SetEventAttribute("game", gameID)
        .SetEventAttribute("name", Singleton<PlayerProfile>.Instance.PlayerName)
        .Send(callback);
    }

    public void GetLeaderboard(string leaderboardShortCode, Action<LogEventResponse> callback)
    {
        // Asks the backend for a fixed entryCount of 2, using a short code such as one built by
        // GetLeaderboardShortCode.
        new LogEventRequest().SetEventKey("GetLeaderboard")
        .SetEventAttribute("leaderboardShortCode", leaderboardShortCode)
        .SetEventAttribute("entryCount", 2)
        .Send(callback);
    }

    /// <summary>
    /// Example: name "weekly", Country "US" and game "g1" give "weekly.country.US.game.g1". An
    /// empty Country gives "weekly.country..game.g1".
    /// </summary>
    public string GetLeaderboardShortCode(string leaderboardName, string gameID)
    {
        return string.Format("{0}.country.{1}.game.{2}", leaderboardName, Country, gameID);
    }
    #endregion

    // Asset bundle request
    public void DownloadAssetBundle(string bundleName, Action<GetDownloadableResponse> callback)
    {
        // Hyphens become underscores to form the downloadable's short code. For example, "ui-main"
        // becomes "ui_main".
        string bundleNameShortCode = bundleName.Replace("-", "_");
        
        new GetDownloadableRequest()
            .SetShortCode(bundleNameShortCode) 
            .Send(callback);
    }
    
    #region Store Methods
    /// <summary>
    /// Null until the first virtual goods response arrives. After that, each of these two tables is
    /// keyed by the good's ShortCode.
    /// </summary>
    public Dictionary<string, ListVirtualGoodsResponse._VirtualGood> StoreInGameItemsTable { get; private set; }
    public Dictionary<string, ListVirtualGoodsResponse._VirtualGood> StoreIAPItemsTable { get; private set; }

    public static ECurrencyTypes GetCurrencyType(string shortCode)
    {
        // Uses First, which throws an InvalidOperationException when no entry has the given code.
        return s_currencyIDs.First(id => id.Value == shortCode).Key;
    }

    static bool IsIAP(ListVirtualGoodsResponse._VirtualGood good)
    {
        // A good counts as IAP when either its Google Play or its App Store product ID is
        // non-empty.
        return (!string.IsNullOrEmpty(good.GooglePlayProductId) || !string.IsNullOrEmpty(good.IosAppStoreProductId));
    }

    /// <summary>
    /// Sends a signed change to a currency balance. On success it only invokes OnSuccess. On error
    /// it applies any currency values the server returned, queues the change for a retry, and then
    /// invokes OnError.
    /// </summary>
    public static void ModifyCurrency(ECurrencyTypes type, int diff, Action OnSuccess = null, Action OnError = null)
    {
        new LogEventRequest().SetEventKey("changeCurrency")
            .SetEventAttribute("amount", diff)
            .SetEventAttribute("currencyID", s_currencyIDs[type])
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    // This is OK!
                    if (OnSuccess != null)
                        OnSuccess();
                }
                else
                {
                    // Response will have updated values, unless the request never reached the server
                    GSData currencies = response.ScriptData != null ? response.ScriptData.GetGSData("currencies") : new GSData();

                    // When the response has no ScriptData, an empty GSData is used, so this loop
                    // does nothing and local balances stay as they were.
                    foreach (KeyValuePair<string, object> listData in currencies.BaseData)
                    {
                        ECurrencyTypes typeResp = GetCurrencyType(listData.Key);
                        Singleton<PlayerProfile>.Instance.SetCurrencyFromBackend(typeResp, Convert.ToDouble(listData.Value));
                    }

                    // Adding this request to pending
                    GameSparksRequestsHelpers.PendingRequest request = new GameSparksRequestsHelpers.PendingRequest();
                    // The arguments are stored as type first, then diff. Whatever replays
                    // ModifyCurrency requests must read them in that order.
                    request.errorType = GameSparksRequestsHelpers.GameSparksConnectionError.ModifyCurrency;
                    request.Args.Add(type);
                    request.Args.Add(diff);
                    // This static callback reaches the instance through the singleton, so a
                    // GameSparksManager must exist when the response arrives.
                    Singleton<GameSparksManager>.Instance._requestHandler.EnqueueForProcessingLater(request);
                    Singleton<SaveDataManager>.Instance.PartialSave(Singleton<GameSparksManager>.Instance, "_requestHandler");

                    if (OnError != null)
                        OnError();
                }
            });
    }

    /// <summary>
    /// Buys one unit of a virtual good with the given currency. On success onComplete receives the
    /// amount consumed, or 0 if the response does not report one. Errors show popups instead.
    /// </summary>
    public static void PurchaseVirtualGood(string itemID, ECurrencyTypes type, StoreItem.PurchaseAction onComplete)
    {
        string currengyID = s_currencyIDs[type];

        new BuyVirtualGoodsRequest()
                                    .SetQuantity(1)
                                    .SetShortCode(itemID)
                                    .SetCurrencyShortCode(currengyID)
                                    .Send((response) =>
                                    {
                                        if (!response.HasErrors)
                                        {
                                            // Good game!
                                            onComplete(itemID, type, response.CurrencyConsumed.HasValue ? response.CurrencyConsumed.Value : 0);
                                        }
                                        else
                                        {
                                            // The waiting screen is hidden here only on the error
                                            // path. On success this method leaves it as it is and
                                            // calls onComplete.
                                            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
                                            // Handle errors!
                                            foreach (var error in response.Errors.BaseData)
                                            {
                                                string errorString = string.Empty;

                                                // Only the currencyShortCode error key separates
                                                // insufficient funds from other purchase failures.
                                                // Any other key is reported as server unreachable,
                                                // and each error entry shows its own popup.
                                                switch (error.Key)
                                                {
                                                    case "currencyShortCode":
                                                        switch ((string)error.Value)
                                                        {
                                                            case "INSUFFICIENT_FUNDS":
                                                                // The localization key is also passed as the
                                                                // fallback text, so the key itself is shown when no
                                                                // translation is found.
                                                                errorString = Applanga.GetString(Constants.KEY_E_Store_InsuficientFunds, Constants.KEY_E_Store_InsuficientFunds);
                                                                Singleton<ScreenFadeController>.Instance.ShowErrorPopup(errorString);
                                                                break;
                                                            default:
                                                                errorString = Applanga.GetString(Constants.KEY_E_Store_ItemPurchaseFail, Constants.KEY_E_Store_ItemPurchaseFail);
                                                                Singleton<ScreenFadeController>.Instance.ShowErrorPopup(errorString);
                                                                break;
                                                        }
                                                        break;
                                                    default:
                                                        errorString = Applanga.GetString(Constants.KEY_E_System_ServerUnreachable, Constants.KEY_E_System_ServerUnreachable);
                                                        Singleton<ScreenFadeController>.Instance.ShowErrorPopup(errorString);
                                                        break;
                                                }
                                            }
                                        }
                                    });
    }

    /// <summary>
    /// Reads a Unity IAP Google receipt. The outer JSON has a Payload string, which is itself JSON
    /// holding the signed purchase data and its signature, and both are forwarded to GameSparks.
    /// </summary>
    public void GooglePurchaseVirtualGood(string receipt, Action<BuyVirtualGoodResponse> callback, Action<BuyVirtualGoodResponse> error)
    {
        string signature = string.Empty;
        string data = string.Empty;

        // If either JSON parse throws, the method returns without sending anything, without
        // calling either callback, and without hiding the waiting screen.
        try
        {
            PurchaseReceipt pRec = JsonUtility.FromJson<PurchaseReceipt>(receipt);
            GooglePurchasePayload payload = JsonUtility.FromJson<GooglePurchasePayload>(pRec.Payload);

            data = payload.json;
            signature = payload.signature;
        }
        catch
        {
            // Failure!
            return;
        }

        // Only this null case hides the waiting screen before returning.
        if (signature == null || data == null)
        {
            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
            // Nothing more to do!
            return;
        }

        // Hands the signature and signed data to GameSparks, which routes the response to callback
        // or to error.
        new GooglePlayBuyGoodsRequest()
            .SetSignature(signature)
            .SetSignedData(data)
            .Send(callback, error);
    }

    /// <summary>
    /// Reads the Apple receipt's Payload field and sends it unchanged as the receipt. A parse
    /// failure here is not caught.
    /// </summary>
    public void ApplePurchaseVirtualGood(string receipt, Action<BuyVirtualGoodResponse> callback, Action<BuyVirtualGoodResponse> error)
    {
        PurchaseReceipt pRec = JsonUtility.FromJson<PurchaseReceipt>(receipt);

        new IOSBuyGoodsRequest()
            .SetReceipt(pRec.Payload)
            .Send(callback, error);

    }

    /// <summary>
    /// JsonUtility matches JSON keys to field names exactly, so these lowercase names must match
    /// the payload's keys.
    /// </summary>
    [Serializable]
    struct GooglePurchasePayload
    {
        public string json;
        public string signature;
    }

    /// <summary>
    /// Matches the receipt's capitalized Payload key, again because JsonUtility maps by field name.
    /// </summary>
    [Serializable]
    struct PurchaseReceipt
    {
        public string Payload;
    }
    #endregion

    #region Gachas
    /// <summary>
    /// Grants an amount of a gacha pack. With no network the request is queued at once and onError
    /// runs without contacting the server. An online failure is queued the same way.
    /// </summary>
    public static void GrantGacha(string ID, int amount, Action onSuccess = null, Action onError = null)
    {
        // This check only reports whether any network is present. When there is one, the outcome
        // still depends on the server's response.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameSparksRequestsHelpers.PendingRequest request = new GameSparksRequestsHelpers.PendingRequest();
            request.errorType = GameSparksRequestsHelpers.GameSparksConnectionError.GachaGrant;
            request.Args.Add(ID);
            // The arguments are stored as ID, then amount, for whatever replays GachaGrant
            // requests.
            request.Args.Add(amount);
            Singleton<GameSparksManager>.Instance._requestHandler.EnqueueForProcessingLater(request);
            Singleton<SaveDataManager>.Instance.PartialSave(Singleton<GameSparksManager>.Instance, "_requestHandler");

            if (onError != null)
                onError();
        }
        else
        {
            new LogEventRequest().SetEventKey("giveGacha")
                .SetEventAttribute("ID", ID)
                .SetEventAttribute("amount", amount)
                .Send((response) =>
                    {
                        // Success means we get transactions received
                        if (!response.HasErrors)
                        {
                            // Update the inventory amounts!
                            GSData data = response.ScriptData.GetGSData("goods");
                            // The server returns the updated goods counts under "goods", and these
                            // replace the local gacha inventory amounts.
                            Singleton<PlayerProfile>.Instance.UpdateGachaInventory(data);

                            if (onSuccess != null)
                                onSuccess();
                        }
                        else
                        {
                            // Adding this request to pending
                            GameSparksRequestsHelpers.PendingRequest request = new GameSparksRequestsHelpers.PendingRequest();
                            request.errorType = GameSparksRequestsHelpers.GameSparksConnectionError.GachaGrant;
                            request.Args.Add(ID);
                            request.Args.Add(amount);
                            Singleton<GameSparksManager>.Instance._requestHandler.EnqueueForProcessingLater(request);
                            Singleton<SaveDataManager>.Instance.PartialSave(Singleton<GameSparksManager>.Instance, "_requestHandler");

                            if (onError != null)
                                onError();
                        }
                    });
        }
    }

    /// <summary>
    /// Consumes one gacha pack on the server. Unlike GrantGacha there is no reachability check, so
    /// every failure, including a missing connection, goes through the error branch and is queued.
    /// </summary>
    public static void ConsumeGacha(string ID, Action OnSuccess = null, Action OnError = null)
    {
        new LogEventRequest().SetEventKey("consumeGacha").SetEventAttribute("ID", ID).Send((response) =>
        {
            if (!response.HasErrors)
            {
                // Only common packs increase the opened counter, and the wallet is saved right
                // away so the count persists independently of the inventory update.
                if(ID == s_commonGacha)
                {
                    Singleton<PlayerProfile>.Instance.Wallet.CommonGachaOpened++;
                    Singleton<SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance, "Wallet");
                }
                // Update the inventory amounts!
                GSData data = response.ScriptData.GetGSData("goods");
                Singleton<PlayerProfile>.Instance.UpdateGachaInventory(data);

                if (OnSuccess != null)
                    OnSuccess();
            }
            else
            {
                // Adding this request to pending
                GameSparksRequestsHelpers.PendingRequest request = new GameSparksRequestsHelpers.PendingRequest();
                request.errorType = GameSparksRequestsHelpers.GameSparksConnectionError.GachaConsume;
                // Only the ID is stored, because consuming takes no amount.
                request.Args.Add(ID);
                Singleton<GameSparksManager>.Instance._requestHandler.EnqueueForProcessingLater(request);
                Singleton<SaveDataManager>.Instance.PartialSave(Singleton<GameSparksManager>.Instance, "_requestHandler");

                if (OnError != null)
                    OnError();
            }
        }
        );
    }
    #endregion
}
