/*
 * Drives the game's profile and economy end to end on top of GameTest. Each test boots the first
 * scene, then changes the profile, the server's account file or the clock, and checks the profile,
 * the screens and the account. Private state is read and written through FirstScene.Get and
 * FirstScene.Set. The account JSON at GameSparksServer.AccountPath holds the backend's state:
 * Wallet reads it, and EditAccount and ServerStreak write it. Screens are built in code by
 * Screen<T>, popups are found in SceneTransitionManager's list of additive scenes, and
 * SaveAndRestart writes the save and then starts a fresh run on the same data folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DailyRewardsSystem;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using SceneManagement;
using TimeManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProfileEconomyTests : GameTest
{
	/// <summary>
	/// Read anew on each use, because a restart resets the statics and so the singleton a test sees
	/// can change after SaveAndRestart.
	/// </summary>
	static PlayerProfile Profile => Singleton<PlayerProfile>.Instance;
	static DailyRewardsManager Daily => DailyRewardsManager.Instance;

	#region J18 Profile start-up
	[Fact]
	public void J18_FirstRunSeedsTheProfileAndALaterRunRederivesIt()
	{
		Boot();
		// A fresh data folder gives a fresh profile: it records the running version, holds
		// STAFF_100 as its only staff, and starts with a full 30 energy.
		Assert.Equal(Application.version, FirstScene.Get<string>(Profile, "_currentGameVersion"));
		Assert.Equal(new[] { "STAFF_100" }, Profile.StaffRoster.Keys);
		Assert.Equal(30, Profile.CurrentEnergy);

		// The save of a later run, written under other curves: totals ahead of the ranks, a tier
		// over the cap, energy spent 650 s ago, a timer lost and a level out of range.
		FirstScene.Set(Profile, "_bigReputation", 300.0);
		// Districts() returns the profile's own dictionary, so these edits and the new D1 entry go
		// into the save that SaveAndRestart writes.
		Districts()["D0"].SafetyPoints = 200;
		Districts()["D1"] = new DistrictData("D1") { SafetyTier = 5, SafetyRank = 1, SafetyPoints = 70 };
		// 30 − 20 leaves 10 energy, used last 650 s ago once the next line moves the timestamp
		// back.
		Profile.ModifyEnergy(-20, true);
		FirstScene.Get<PlayerData>(Profile, "_playerData").LastTimeUsed -= TimeSpan.FromSeconds(650);
		Profile.StaffRoster["STAFF_100"].Level = 0;
		TimeManager.Instance.AddTask("Lost", null);
		SaveAndRestart();

		// The saved version is the running one, so no migration is recorded.
		Assert.Empty(Profile.olderVersionID);
		// Ranks are worked out again from totals: 300 reputation gives level 2 and D0's 200 points
		// give rank 2, whatever the save held.
		Assert.Equal(2, Profile.ReputationLevel);
		Assert.Equal(2, Districts()["D0"].SafetyRank);
		DistrictData d1 = Districts()["D1"];
		// Tier 5 is above the top tier, so it is brought down to 3, and rank and points are
		// cleared as at the top tier in J24.
		Assert.Equal((3, 0, 0), (d1.SafetyTier, d1.SafetyRank, d1.SafetyPoints));
		// The 650 s since the last use recover two points (10 → 12), the same two that J21 sees
		// over the same time (25 → 27).
		Assert.Equal(12, Profile.CurrentEnergy);
		Assert.Equal(1, Profile.StaffRoster["STAFF_100"].Level);
		Assert.False(TimeManager.Instance.RegisteredTasks.ContainsKey("Lost"));
	}

	[Fact]
	public void J18_ASaveFromAnOldVersionIsMigratedOnceAndAnAgeNeverGivenStaysUnset()
	{
		Boot();
		// An older version in the save makes the next start migrate it.
		FirstScene.Set(Profile, "_currentGameVersion", "0.11.0");
		FirstScene.Set(Profile, "_playerAge", 30);
		Profile.ModifyEnergy(-20, true);
		SaveAndRestart();

		Assert.Equal("0.11.0", Profile.olderVersionID);
		// A given age of 30 comes back as 1 after the migration, GDPR is asked again and energy is
		// refilled (10 → 30), per the asserts that follow.
		Assert.Equal(1, Profile.PlayerAge);
		Assert.True(Profile.ShowGDPR);
		Assert.Equal(30, Profile.CurrentEnergy);
		Assert.Equal(Application.version, FirstScene.Get<string>(Profile, "_currentGameVersion"));

		FirstScene.Set(Profile, "_currentGameVersion", "0.11.0");
		// An age of −1 means never given, and the next migration keeps it as −1.
		FirstScene.Set(Profile, "_playerAge", -1);
		SaveAndRestart();
		Assert.Equal(-1, Profile.PlayerAge);
		SaveAndRestart();
		// The previous start saved the current version, so a third start finds nothing to migrate.
		Assert.Empty(Profile.olderVersionID);
	}
	#endregion

	#region J19 Currency
	[Fact]
	public void J19_CurrencyChangesReachTheBackendWhenTheWholeAmountMoves()
	{
		Boot();
		// Off the map no status bar is there to update: its guard skips it.
		string log = Logged(() =>
		{
			Profile.ModifyCurrency(ECurrencyTypes.eSoftCurrency, 150);
			Profile.ModifyCurrency(ECurrencyTypes.eHardCurrency, -20);
			// Soft currency is a float: 2000 + 150 + 0.4 = 2150.4 locally, but the account holds
			// only the whole 2150. Gold goes 50 − 20 = 30 on both sides.
			Profile.ModifyCurrency(ECurrencyTypes.eSoftCurrency, 0.4f);
			EngineLoop.Frames(5);
		});

		Assert.DoesNotContain("[Exception]", log);
		Assert.Null(StatusBarManager.Instance);
		Assert.Equal(2150.4f, Profile.SoftC);
		Assert.Equal(30, Profile.HardC);
		Assert.Equal((2150L, 30L), Wallet());
	}

	[Fact]
	public void J19_AChangeTheBackendRefusesTakesItsBalanceAndIsReplayedAfterARestart()
	{
		Boot();
		// Spending 80 of 50 gold leaves the local balance at 50, while the request is still queued
		// for the backend.
		Profile.ModifyCurrency(ECurrencyTypes.eHardCurrency, -80);
		EngineLoop.Frames(5);
		Assert.Equal(50, Profile.HardC);

		// Sets the server's gold to 100 before the restart, so the profile's balance comes from
		// the server.
		EditAccount(a => a["currencies"]["gold"] = 100);
		SaveAndRestart();
		Assert.Equal(100, Profile.HardC);
		Singleton<GameSparksManager>.Instance.ProcessPendingRequests();
		// The queued −80 is replayed against 100, leaving 20 on the server.
		RunUntil(() => Wallet().Item2 == 20, 100);

		// A change the server never answered is queued too, and replayed once it is back.
		GameSparksServer.Offline = true;
		// Sent while offline, this goes to the pending queue and is replayed once online, so 20 +
		// 5 = 25.
		Profile.ModifyCurrency(ECurrencyTypes.eHardCurrency, 5);
		EngineLoop.Frames(5);
		GameSparksServer.Offline = false;
		Singleton<GameSparksManager>.Instance.ProcessPendingRequests();
		RunUntil(() => Wallet().Item2 == 25, 100);
	}
	#endregion

	#region J20 Reputation and rank-up
	[Fact]
	public void J20_ARankUpScreenPaysTheRankRewardsOnce()
	{
		Boot();
		Profile.ModifyEnergy(-10, true);
		// The second argument true queues a level-up scene; J20's next test passes false and none
		// is added.
		Profile.AddReputation(120, true);
		Assert.Equal(1, Profile.ReputationLevel);
		LevelUpSceneModel model = Added<LevelUpSceneModel>();
		Assert.True(model.openGacha);

		LevelUpSceneController screen = Screen<LevelUpSceneController>();
		// Running the sequence twice pays once: the asserts below see the reward a single time.
		Run(screen.InitSequence(model));
		Run(screen.InitSequence(model));
		RunUntil(() => Profile.Wallet.GachasAvailable.ContainsKey("CommonPack"), 100);

		Assert.Equal("2", FirstScene.Get<Text>(screen, "_rankLabel").text);
		// One rank-up pays 200 soft (2000 → 2200), 5 gold (50 → 55) and refills energy (20 → 30),
		// and the account matches.
		Assert.Equal((2200f, 55, 30), (Profile.SoftC, Profile.HardC, Profile.CurrentEnergy));
		Assert.Equal((2200L, 55L), Wallet());
		Assert.Equal(1, Profile.Wallet.GachasAvailable["CommonPack"]);
		screen.OnButtonClick();
		Assert.NotNull(Added<GachaWindowSceneModel>());
	}

	[Fact]
	public void J20_AGainOverSeveralRanksLandsOnTheLastAndAFailedPackGrantIsRetried()
	{
		Boot();
		// 500 reputation passes several thresholds in one call and lands on level 3.
		Profile.AddReputation(500, false);
		Assert.Equal(3, Profile.ReputationLevel);
		Assert.Null(Added<LevelUpSceneModel>());

		GameSparksServer.Offline = true;
		// Offline, the pack grant fails and a confirmation popup is shown; closing it once the
		// server is online retries the grant.
		Run(Screen<LevelUpSceneController>().InitSequence(new LevelUpSceneModel()));
		RunUntil(() => Added<GenericConfirmationPopupModel>() != null, 100);
		GameSparksServer.Offline = false;
		Added<GenericConfirmationPopupModel>().onClose();
		RunUntil(() => Profile.Wallet.GachasAvailable.ContainsKey("CommonPack"), 100);
		Assert.Equal(1, Profile.Wallet.GachasAvailable["CommonPack"]);
		// The retried grant leaves no GachaGrant entry in the manager's pending queue.
		IList pending = FirstScene.Get<IList>(FirstScene.Get<object>(Singleton<GameSparksManager>.Instance, "_requestHandler"), "_pendingRequests");
		Assert.DoesNotContain(pending.Cast<GameSparksRequestsHelpers.PendingRequest>(), r => r.errorType == GameSparksRequestsHelpers.GameSparksConnectionError.GachaGrant);
	}
	#endregion

	#region J21 Energy
	[Fact]
	public void J21_EnergySpentRecoversOverTimeAndIsRefilledWithGold()
	{
		Boot();
		// A full bar reports the text key "Common.Full" and not a time.
		Assert.Equal("Common.Full", Profile.TimeLeftToRecoverEnergy());
		Profile.ModifyEnergy(-5, true);
		PlayerData data = FirstScene.Get<PlayerData>(Profile, "_playerData");
		data.LastTimeUsed -= TimeSpan.FromSeconds(100);
		// After 5 energy is spent, moving the last use back 100 s leaves a countdown in minutes,
		// and a push notification for a full bar has been scheduled.
		Assert.StartsWith("3m ", Profile.TimeLeftToRecoverEnergy());
		Assert.False(string.IsNullOrEmpty(data.EnergyFullPushNotificationId));

		data.LastTimeUsed -= TimeSpan.FromSeconds(550);
		Profile.RecoverEnergyByTime();
		// With 650 s gone in all, two points have come back: 25 → 27.
		Assert.Equal(27, Profile.CurrentEnergy);

		Profile.BuyRefillPopup();
		HardCurrencyConfirmationPopupModel refill = Added<HardCurrencyConfirmationPopupModel>();
		// The refill price is 2 gold for each missing point: 3 missing costs 6, and J21's next
		// test prices 30 missing at 60.
		Assert.Equal(6, refill.HardCurrencyAmount);
		refill.onConfirm();
		EngineLoop.Frames(5);
		// The refill fills the bar and takes 50 − 6 = 44 gold, also on the server.
		Assert.Equal((30, 44), (Profile.CurrentEnergy, Profile.HardC));
		Assert.Equal(44L, Wallet().Item2);
	}

	[Fact]
	public void J21_EnergyStopsAtZeroARefillBeyondTheGoldGoesToTheStoreAndAFullBarOffersNone()
	{
		Boot();
		Profile.ModifyEnergy(-40, true);
		// Spending 40 of 30 stops at 0, and a failed energy check opens the refill popup read on
		// the next lines.
		Assert.Equal(0, Profile.CurrentEnergy);
		Assert.False(Profile.CheckForEnergy(1));
		HardCurrencyConfirmationPopupModel refill = Added<HardCurrencyConfirmationPopupModel>();
		Assert.Equal(60, refill.HardCurrencyAmount);
		refill.onConfirm();
		// 60 gold is more than the 50 held, so confirming opens the store popup and changes
		// neither energy nor gold.
		Assert.Equal(SceneIndexEnum.GoToStorePopup, Added<PopUpWindowSceneModel>().sceneIndex);
		Assert.Equal((0, 50), (Profile.CurrentEnergy, Profile.HardC));

		Profile.ModifyEnergy(30, true);
		int popups = AddedCount();
		Profile.BuyRefillPopup();
		// With a full bar, asking for a refill adds no popup.
		Assert.Equal(popups, AddedCount());
	}
	#endregion

	#region J22 Top bar
	[Fact]
	public void J22_TheTopBarFollowsTheProfile()
	{
		Boot();
		StatusBarManager bar = TopBar();
		// The labels are checked only after frames have run, since the bar reaches its values over
		// frames.
		EngineLoop.Frames(40);
		Assert.Equal(("2,000", "50", "1", "30/30"), (Label(bar, "_softCText"), Label(bar, "_hardCText"), Label(bar, "_reputationText"), Label(bar, "_globalEnergyText")));

		Profile.ModifyCurrency(ECurrencyTypes.eSoftCurrency, 500);
		Profile.ModifyEnergy(-6, true);
		Profile.AddReputation(300, false);
		Profile.AddSafetyPoints("D0", 70, false);
		EngineLoop.Frames(200);
		// The safety-rank label shows the stored rank plus one: 70 points is rank 1 and shows "2".
		Assert.Equal(("2,500", "3", "2", "24/30"), (Label(bar, "_softCText"), Label(bar, "_reputationText"), Label(bar, "_safetyRankText"), Label(bar, "_globalEnergyText")));
		// 300 reputation at level 2 is 50 of the 200 points of that level (the "50/200" below),
		// and 50/200 = 0.25.
		Assert.Equal(0.25f, FirstScene.Get<Slider>(bar, "_reputationSlider").value, 3);
		Assert.True(FirstScene.Get<Button>(bar, "_globalEnergyPlusButton").interactable);

		TopbarAmountIndicator indicator = Screen<TopbarAmountIndicator>();
		indicator.OnButtonPress((int)TopbarAmountIndicator.IndicatorType.Reputation);
		EngineLoop.Frame();
		Assert.Equal("50/200", indicator.amountIndicator.text);
		EngineLoop.Frames(70);
		indicator.OnButtonPress((int)TopbarAmountIndicator.IndicatorType.SafetyRank);
		EngineLoop.Frame();
		// This agrees with NormalizedSafetyRank(1, 105) = 0.5: a 90-point rank-1 span with 105 at
		// its middle starts at 60, and 70 points is 10 into it.
		Assert.Equal("10/90", indicator.amountIndicator.text);

		SimulatedStatusBar preview = Screen<SimulatedStatusBar>();
		// A preview bar is set up with its own starting values and animated without touching the
		// profile.
		preview.Init(0, 0, 2000, 50, 0.2f, 0.5f);
		preview.UpdateSoftCurrency(2300);
		preview.AnimateSafetyBar(new[] { 0, 0, 60, 30 }, new[] { 1, 60, 150, 105 });
		EngineLoop.Frames(60);
		Assert.Equal(("2,300", "2"), (Label(preview, "_currentSC"), Label(preview, "_safetyRank")));
		Assert.Equal(0.5f, FirstScene.Get<Image>(preview, "_gainedSafety").fillAmount, 3);
	}

	[Fact]
	public void J22_AnOverfullEnergyBarStaysFullAndAPrestigeStartsTheRankAgain()
	{
		Boot();
		DistrictData d0 = Profile.GetDistrictData("D0");
		(d0.SafetyPoints, d0.SafetyRank) = (1700, 8);
		StatusBarManager bar = TopBar();
		Profile.ModifyEnergy(10, true);
		Profile.AddSafetyPoints("D0", 100, false);
		EngineLoop.Frames(100);
		// 30 + 10 energy is shown as 40/30, while the slider stays at 1 and the plus button turns
		// off.
		Assert.Equal(("40/30", "1"), (Label(bar, "_globalEnergyText"), Label(bar, "_safetyRankText")));
		Assert.Equal(1f, FirstScene.Get<Slider>(bar, "_globalEnergySlider").value);
		Assert.False(FirstScene.Get<Button>(bar, "_globalEnergyPlusButton").interactable);
	}
	#endregion

	#region J23 Balance curves
	[Fact]
	public void J23_TheCurvesAndTheirInversesAgreeInsideAndBeyondTheTables()
	{
		Boot();
		// Past the table, the values double at each step: 22000 at level 19, 44000 at 20 and 88000
		// at 21.
		Assert.Equal(new[] { 100d, 22000d, 44000d, 88000d }, new[] { 1, 19, 20, 21 }.Select(BalanceFunctionDefinitions.ReputationFunction));
		// At each threshold the inverse gives that level, and one point below it gives the level
		// before.
		for (int level = 0; level < 24; level++)
		{
			double threshold = BalanceFunctionDefinitions.ReputationFunction(level);
			Assert.Equal(level, BalanceFunctionDefinitions.ReputationFunctionInverse(threshold));
			Assert.Equal(level - 1, BalanceFunctionDefinitions.ReputationFunctionInverse(threshold - 1));
		}
		Assert.Equal(0.5f, BalanceFunctionDefinitions.NormalizedReputation(1, 175));
		Assert.Equal(175d, BalanceFunctionDefinitions.LerpReputation(1, 0.5f));

		// Rank 3 starts at 270 points, so 269 is still rank 2. Large totals stop at rank 9, and
		// negative totals give −1.
		Assert.Equal(270, BalanceFunctionDefinitions.SafetyRankFunction(3));
		Assert.Equal(2, BalanceFunctionDefinitions.SafetyRankFunctionInverse(269));
		Assert.Equal(9, BalanceFunctionDefinitions.SafetyRankFunctionInverse(5000));
		Assert.Equal(-1, BalanceFunctionDefinitions.SafetyRankFunctionInverse(-5));
		Assert.Equal(0.5f, BalanceFunctionDefinitions.NormalizedSafetyRank(1, 105));
	}
	#endregion

	#region J24 District safety
	[Fact]
	public void J24_SafetyPointsRankADistrictUpAndThenMoveItUpATier()
	{
		Boot();
		TopBar();
		// Sets the case index the rank-up flow reads.
		Singleton<AssignmentCaseManager>.Instance.CurrentPartnerCaseIndex = 0;
		Profile.AddSafetyPoints("D0", 70);
		DistrictData d0 = Profile.GetDistrictData("D0");
		// 70 points reach rank 1 in tier 0 and queue a rank-up scene, whose screen shows "2".
		Assert.Equal((70, 1, 0), (d0.SafetyPoints, d0.SafetyRank, d0.SafetyTier));
		RankUpSceneController screen = Screen<RankUpSceneController>();
		Run(screen.InitSequence(Added<RankUpSceneModel>()));
		Assert.Equal("2", screen.rankText.text);

		Profile.AddSafetyPoints("D0", 2000, false);
		// 2000 more points finish the tier: points and rank start again at 0 in tier 1, and the
		// tier survives a save.
		Assert.Equal((0, 0, 1), (d0.SafetyPoints, d0.SafetyRank, d0.SafetyTier));
		SaveAndRestart();
		Assert.Equal(1, Profile.GetDistrictData("D0").SafetyTier);
	}

	[Fact]
	public void J24_ADistrictAtTheTopTierTakesNoMorePoints()
	{
		Boot();
		TopBar();
		DistrictData d0 = Profile.GetDistrictData("D0");
		d0.SafetyTier = 3;
		int popups = AddedCount();
		Profile.AddSafetyPoints("D0", 500);
		// At tier 3 the added points are dropped and no popup is queued, yet the UI shows rank 9,
		// the top rank.
		Assert.Equal((0, 0, 3), (d0.SafetyPoints, d0.SafetyRank, d0.SafetyTier));
		Assert.Equal(popups, AddedCount());
		Assert.Equal(9, d0.GetSafetyRankForUI());
	}
	#endregion

	#region J25 Daily rewards
	[Fact]
	public void J25_ClaimingADayPaysItAndCountsDownToTheNext()
	{
		Boot();
		DailyRewardsWindowHandler window = DailyWindow();
		window.ShowWindow();
		window.Claim();
		RunUntil(() => Daily.DaysRewarded == 1, 100);
		EngineLoop.Frames(5);
		// Claiming day one pays 200 soft (2000 → 2200) on the server and starts the countdown
		// shown in the waiting label.
		Assert.Equal(2200L, Wallet().Item1);
		Assert.False(Daily.CanClaimDailyReward());
		Assert.False(string.IsNullOrEmpty(FirstScene.Get<Text>(window, "_waitingLabel").text));

		// The next day: the server's last claim is a day old and the countdown runs out.
		ServerStreak(1, 1);
		// Ending the timer makes the window ask again, and the server's day-old claim allows the
		// next day.
		TimeManager.Instance.GetTaskWithId("DailyRewardTimer").FinishTask();
		RunUntil(() => Daily.CanClaimDailyReward(), 100);
		Profile.ModifyEnergy(-15, true);
		window.Claim();
		RunUntil(() => Daily.DaysRewarded == 2, 100);
		// The second day pays 10 energy: 30 − 15 + 10 = 25.
		Assert.Equal(25, Profile.CurrentEnergy);
	}

	[Fact]
	public void J25_PacksAndStaffAreGivenAndALostStreakStartsAgain()
	{
		Boot();
		DailyRewardsWindowHandler window = DailyWindow();
		// Day index 4 is changed to hand out STAFF_101, so claiming it can be checked against the
		// roster.
		Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems[4] = new DailyRewardItem(new GSData(new Dictionary<string, object> { { "RewardID", "STAFF_101" }, { "Amount", 1L } }));
		foreach (int day in new[] { 3, 4 })
		{
			ServerStreak(day, 1);
			// Fetching user data takes the streak from the server, so DaysRewarded follows
			// ServerStreak.
			Singleton<GameSparksManager>.Instance.GetUserData();
			RunUntil(() => Daily.DaysRewarded == day && Daily.CanClaimDailyReward(), 100);
			window.Claim();
			RunUntil(() => Daily.DaysRewarded == day + 1, 100);
		}
		// The day-3 claim gives a CommonPack and opens the pack window, and day 4 adds STAFF_101.
		RunUntil(() => Added<GachaWindowSceneModel>() != null, 100);
		Assert.Equal(1, Profile.Wallet.GachasAvailable["CommonPack"]);
		Assert.True(Profile.StaffRoster.ContainsKey("STAFF_101"));

		// A last claim 3 days ago breaks the streak: after a restart the count is back at 0, and
		// claiming pays day one's 200 soft again.
		ServerStreak(5, 3);
		SaveAndRestart();
		Assert.Equal(0, Daily.DaysRewarded);
		DailyWindow().Claim();
		RunUntil(() => Wallet().Item1 == 2200, 100);
	}

	[Fact]
	public void J25_AClaimTheServerRefusesShowsAnErrorAndBlocksClaiming()
	{
		Boot();
		DailyRewardsWindowHandler window = DailyWindow();
		// A claim already made today makes the server refuse this one.
		ServerStreak(0, 0);
		window.Claim();
		RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf, 100);
		Assert.False(Daily.CanClaimDailyReward());
		Assert.Equal(2000f, Profile.SoftC);

		// Once the server takes claims again, opening the screen from its button lets the claim through.
		ServerStreak(0, 1);
		// Sets the FTUE step before the button runs, as the screen it opens reads it.
		FTUEManager.Instance.FtueStep = Constants.FTUE_FirstEntryToPartner;
		new GameObject("DailyRewardsButton").AddComponent<LoadDailyRewardSceneOnClick>().LoadScene();
		window.Claim();
		RunUntil(() => Wallet().Item1 == 2200, 100);
	}

	[Fact]
	public void J25_AfterTheLastDayIsClaimedTheWindowStillShowsThatDayAsToday()
	{
		Boot();
		int last = Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems.Count - 1;
		ServerStreak(last, 1);
		Singleton<GameSparksManager>.Instance.GetUserData();
		RunUntil(() => Daily.DaysRewarded == last && Daily.CanClaimDailyReward(), 100);
		DailyRewardsWindowHandler window = DailyWindow();
		window.Claim();
		// Claiming the last day wraps the count back to 0 and blocks further claims.
		RunUntil(() => Daily.DaysRewarded == 0 && !Daily.CanClaimDailyReward(), 100);

		UnityEngine.Object.Destroy(window.gameObject);
		EngineLoop.Frame();
		DailyRewardObject[] slots = FirstScene.Get<DailyRewardObject[]>(DailyWindow(), "_rewards");
		// A newly built window still marks the last slot "Today" and not the first.
		Assert.Equal("Today", Label(slots[last], "_dayLabel"));
	}
	#endregion

	#region Helpers
	/// <summary>Saves, ends the run and starts the game again on the same data folder.</summary>
	void SaveAndRestart()
	{
		// Timers and the profile are saved before Restart, which resets the statics and would drop
		// anything unsaved. The frame in between lets the save finish.
		TimeManager.Instance.ForceSave();
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Profile);
		EngineLoop.Frame();
		Restart();
	}

	static Dictionary<string, DistrictData> Districts() => FirstScene.Get<Dictionary<string, DistrictData>>(Profile, "_districtsInformation");

	static JObject Account() => JObject.Parse(File.ReadAllText(GameSparksServer.AccountPath));

	/// <summary>
	/// Server balances as (cash, gold). Cash is compared with soft currency and gold with hard
	/// currency.
	/// </summary>
	static (long, long) Wallet() => ((long)Account()["currencies"]["cash"], (long)Account()["currencies"]["gold"]);

	static void EditAccount(Action<JObject> edit)
	{
		JObject account = Account();
		edit(account);
		File.WriteAllText(GameSparksServer.AccountPath, account.ToString());
	}

	/// <summary>The server's daily-reward state: the streak at day, last claimed daysAgo days ago.</summary>
	static void ServerStreak(int day, int daysAgo) => EditAccount(a => a["dailyRewards"] = new JObject { ["daysInARow"] = day, ["lastClaim"] = DateTime.UtcNow.Date.AddDays(-daysAgo).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") });

	static IList AddedScenes() => FirstScene.Get<IList>(SceneTransitionManager.Instance, "_additiveScenes");

	static int AddedCount() => AddedScenes().Count;

	/// <summary>The model of the scene added last with a model of type T.</summary>
	static T Added<T>() where T : SceneModel
	{
		// Searched from the end, so the latest scene with a matching model is returned, or null
		// when there is none.
		IList scenes = AddedScenes();
		for (int i = scenes.Count - 1; i >= 0; i--)
			if (FirstScene.Get<SceneModel>(scenes[i], "Model") is T model)
				return model;
		return null;
	}

	static void Run(IEnumerator routine)
	{
		// Steps the coroutine to its end at once. Yielded values are ignored, so no frames pass
		// between its steps.
		while (routine.MoveNext()) { }
	}

	static string Label(Component owner, string field) => FirstScene.Get<Text>(owner, field).text;

	/// <summary>
	/// A screen object as its scene holds it: under a root child, every serialized UI field gets
	/// an object of its own (in a group object, as labels sit in their rows); setup sets the rest
	/// before the object wakes.
	/// </summary>
	static T Screen<T>(Action<T> setup = null) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		// The object stays inactive so that the component wakes only after its fields and setup
		// are in place.
		go.SetActive(false);
		T screen = go.AddComponent<T>();
		Transform root = new GameObject("Root").transform;
		root.SetParent(go.transform);
		for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
				// Skips fields that are not serialized, already set, outside UnityEngine types, or
				// Transforms. Those outside UnityEngine keep their default value.
				if (!serialized || f.GetValue(screen) != null || f.FieldType.Namespace == null || !f.FieldType.Namespace.StartsWith("UnityEngine") || typeof(Transform).IsAssignableFrom(f.FieldType))
					continue;
				GameObject row = new GameObject(f.Name);
				row.transform.SetParent(root);
				// Each field gets a row with an item inside it, so the item's parent is its own
				// row and not the root.
				GameObject item = new GameObject(f.Name);
				item.transform.SetParent(row.transform);
				if (f.FieldType == typeof(GameObject))
					f.SetValue(screen, item);
				else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					f.SetValue(screen, item.AddComponent(f.FieldType));
			}
		setup?.Invoke(screen);
		go.SetActive(true);
		return screen;
	}

	/// <summary>The top bar of the district scenes, with an icon for each safety tier.</summary>
	static StatusBarManager TopBar() => Screen<StatusBarManager>(b => FirstScene.Set(b, "_rankTierIcons", new Sprite[4]));

	/// <summary>The daily-reward window with a slot for each reward of the config.</summary>
	static DailyRewardsWindowHandler DailyWindow()
	{
		int days = Singleton<GlobalConfigManager>.Instance.DailyRewards.DailyRewardItems.Count;
		// The slots are built first so that the window has them before it wakes.
		DailyRewardObject[] slots = new DailyRewardObject[days];
		for (int i = 0; i < days; i++)
			slots[i] = Screen<DailyRewardObject>();
		return Screen<DailyRewardsWindowHandler>(w => FirstScene.Set(w, "_rewards", slots));
	}
	#endregion
}
