/*
 * Drives the game's services end to end under xUnit: store purchases paid with in-game currency or
 * through billing, the rewarded-video cap and its timer, analytics events, achievements, push
 * notifications, the rate-us prompt, Facebook setup and coin-flight effects. Most tests call Boot,
 * act through real components, then step frames with RunUntil or EngineLoop.Frames until a state
 * can be observed. Results are read from singleton state such as PlayerProfile, from text captured
 * by Logged, and from the JSON files written under DataPath. The helpers at the end build inactive
 * GameObjects, fill their private fields with FirstScene.Set, and only then activate them, so the
 * components wake with their references in place, as in a loaded scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PushNotifications;
using SceneManagement;
using StoreSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ServicesTests : GameTest
{
	/// <summary>
	/// Names of the scenes loaded since this instance was built, in load order. Tests check it with
	/// Contains, or count entries when a scene must load a set number of times.
	/// </summary>
	readonly List<string> _scenes = new List<string>();

	public ServicesTests()
	{
		// xUnit builds a new instance for each test, so the list starts empty in every test.
		SceneManager.sceneLoaded += (scene, mode) => _scenes.Add(scene.name);
	}

	[Fact]
	public void J10_StoreListsTheGoodsInStoreOrderAndSellsThemForCurrencyOrThroughBilling()
	{
		Boot();
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		List<StoreItem> items = OpenStore();

		// The starter gacha is left out because no starter offer is shown in this test.
		// Assert.Equal on two sequences checks both count and order, so the tiles must match the
		// remaining configured short codes one for one.
		List<string> order = Singleton<GlobalConfigManager>.Instance.Player.StoreOrder.Where(c => c != GameSparksManager.s_starterGacha).ToList();
		Assert.Equal(order, items.Select(i => i.ShortCode));

		// A pack for cash: confirm, the server takes 1500 of 2000, the pack waits to be opened.
		Click(items, "SpecialPack", "_purchaseButton");
		// The confirm button sends the purchase. The load of GachaScreen marks that the server has
		// answered.
		Click(items, "SpecialPack", "_confirmPurchaseButton");
		RunUntil(() => _scenes.Contains("GachaScreen"));
		Assert.Equal(500, profile.SoftC);
		// The backend's copy of the account must show the same balance as the local profile, so
		// the charge is checked on both sides.
		Assert.Equal(500L, Account()["currencies"]["cash"]);
		Assert.Equal(1, profile.Wallet.GachasAvailable["SpecialPack"]);

		// 60 gold for a pack with 50: the server refuses, the popup says so, nothing changes.
		Click(items, "MegaPack", "_confirmPurchaseButton");
		// Confirm is pressed directly here, without the purchase button being pressed first.
		RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf);
		Assert.Equal(Constants.KEY_E_Store_InsuficientFunds, PopupMessage());
		Assert.Equal(50, profile.HardC);
		Assert.False(profile.Wallet.GachasAvailable.ContainsKey("MegaPack"));

		// Gold for money: billing declines, the failure popup replaces the waiting screen.
		FirstScene.ErrorPopup.gameObject.SetActive(false);
		Click(items, "handful_of_gold", "_purchaseButton");
		// The waiting screen must be up while billing is pending and gone once the failure popup
		// shows.
		Assert.True(WaitingScreen().activeSelf);
		RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf);
		// The key is built from the failure prefix, a dot, and the reason billing gave.
		Assert.Equal(Constants.KEY_E_Store_PurchaseFailurePrefix + ".PaymentDeclined", PopupMessage());
		Assert.False(WaitingScreen().activeSelf);
		Assert.Equal(50, profile.HardC);
	}

	[Fact]
	public void J10_TheStarterPackOnOfferLeadsTheStoreAndItsTileOpensItsOwnScene()
	{
		Boot();
		// Showing the starter offer for this event moves its tile to the front of the store.
		Singleton<TimeOfferManager>.Instance.ShowStarterPack(TimeOfferManager.StaterPackShowEvents.AfterSecondPartner);
		List<StoreItem> items = OpenStore();
		Assert.Equal(GameSparksManager.s_starterGacha, items[0].ShortCode);

		// Scenes loaded during boot and store setup are cleared, so the wait below sees only what
		// the click loads.
		_scenes.Clear();
		Click(items, GameSparksManager.s_starterGacha, "_purchaseButton");
		RunUntil(() => _scenes.Contains("StarterPack"));
		Assert.False(WaitingScreen().activeSelf);
	}

	[Fact]
	public void J10_AReceiptTheServerRefusesGrantsNothingAndOffersARetry()
	{
		Boot();
		List<StoreItem> items = OpenStore();
		// Billing pays the next purchase, so the flow gets as far as receipt validation on the
		// backend, and that request answers with an error.
		UnityEngine.Purchasing.BillingStandIn.PayNextPurchaseForTest = true;
		string log = Logged(() =>
		{
			Click(items, "handful_of_gold", "_purchaseButton");
			RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf);
		});
		Assert.Equal(Constants.KEY_E_Store_ReceiptValidationTimeOut, PopupMessage());
		// The count comes only from the log captured around the click: the validation request
		// failed exactly once.
		Assert.Equal(1, Count(log, "GooglePlayBuyGoodsRequest -> error"));
		Assert.Equal(50, Singleton<PlayerProfile>.Instance.HardC);

		// The new log covers only closing the popup. One more error in it shows that closing
		// retried the validation once, and the retry also failed, so the backend gold stays at 50.
		log = Logged(() =>
		{
			FirstScene.Get<Button>(FirstScene.ErrorPopup, "_closeButton").OnPointerClick(null);
			EngineLoop.Frames(5);
		});
		Assert.Equal(1, Count(log, "GooglePlayBuyGoodsRequest -> error"));
		Assert.Equal(50L, Account()["currencies"]["gold"]);
	}

	[Fact]
	public void J11_RewardedVideosPayGoldUpToTheCapAndTheAdsTimerLiftsIt()
	{
		Boot();
		AdManager ads = Singleton<AdManager>.Instance;
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		// maxAdsToSee sets the number of views. Each view adds 10 gold to the starting 50, so
		// after view n HardC is 50 + 10n. For example, it is 80 after the third view.
		int cap = Singleton<GlobalConfigManager>.Instance.Ads.maxAdsToSee;
		for (int seen = 1; seen <= cap; seen++)
		{
			Assert.True(ads.CanWatchAds());
			// The argument alternates between views, and every view must still pay the same 10.
			ads.ShowRewardVideo(seen % 2 == 0);
			RunUntil(() => profile.HardC == 50 + 10 * seen);
		}
		Assert.False(ads.CanWatchAds());
		// The backend total is polled rather than asserted once, so it may arrive some frames
		// after the local balance.
		RunUntil(() => (long)Account()["currencies"]["gold"] == 50 + 10 * cap);

		// The timer started by the first view lifts the cap when it ends.
		TimeManagement.TimedTask timer = Singleton<TimeManagement.TimeManager>.Instance.GetTaskWithId("AdsTimer");
		// The timer's length in hours comes from the config value timeToReceiveNewAds.
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Ads.timeToReceiveNewAds, timer.Hours);
		bool reset = false;
		ads.OnAdsSeenReset += () => reset = true;
		// Moving the finish time into the past lets the time manager complete the task within a
		// few frames instead of real hours.
		timer.FinishTime = DateTime.UtcNow.AddSeconds(-1);
		RunUntil(() => reset);
		Assert.True(ads.CanWatchAds());
		Assert.Null(Singleton<TimeManagement.TimeManager>.Instance.GetTaskWithId("AdsTimer"));

		// Offline the video never loads: the player is told and nothing is paid.
		Application.StandInReachability = NetworkReachability.NotReachable;
		try
		{
			ads.ShowRewardVideo(false);
			RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf);
			// Extra frames give any late reward time to land before the balance is compared.
			EngineLoop.Frames(5);
		}
		finally
		{
			Application.StandInReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
		Assert.Equal(50 + 10 * cap, profile.HardC);
	}

	[Fact]
	public void J11_TheAdTileLocksAtTheCapAndTheCountOutlivesARestart()
	{
		Boot();
		List<StoreItem> items = OpenStore();
		// The tile is found by the AdManager's store item id. Each click on its purchase button
		// plays a rewarded video.
		Button regular = FirstScene.Get<Button>(items.First(i => i.ShortCode == AdManager.RegularAdStoreItemID), "_purchaseButton");
		int cap = Singleton<GlobalConfigManager>.Instance.Ads.maxAdsToSee;
		for (int seen = 1; seen <= cap; seen++)
		{
			regular.OnPointerClick(null);
			RunUntil(() => Singleton<PlayerProfile>.Instance.HardC == 50 + 10 * seen);
		}
		// At the cap the button stops being interactable. A forced click below still pays nothing
		// over ten frames.
		Assert.False(regular.interactable);
		regular.OnPointerClick(null);
		EngineLoop.Frames(10);
		Assert.Equal(50 + 10 * cap, Singleton<PlayerProfile>.Instance.HardC);

		// After Restart the cap still holds and the AdsTimer task still exists, so both come back
		// with the restarted game.
		Restart();
		AdManager ads = Singleton<AdManager>.Instance;
		Assert.False(ads.CanWatchAds());
		Singleton<TimeManagement.TimeManager>.Instance.GetTaskWithId("AdsTimer").FinishTime = DateTime.UtcNow.AddSeconds(-1);
		RunUntil(() => ads.CanWatchAds());
	}

	[Fact]
	public void J12_AnalyticsStartsWithTheGameAndReportsTheFunnelOnceAndTheDistrictIds()
	{
		// Boot itself is captured. It must create the analytics manager, record the new-user
		// event, log the sign-up, and report funnel steps FUNN_100 and FUNN_101.
		string log = Logged(() => Boot());
		Assert.Contains("[AWS stand-in] MobileAnalyticsManager.GetOrCreateInstance", log);
		Assert.Contains("RecordEvent app=YOUR_MOBILE_ANALYTICS_APP_ID gen_nuu", log);
		Assert.Contains("[Answers stand-in] LogSignUp", log);
		Assert.Contains("at_5_step_id=FUNN_100", log);
		Assert.Contains("at_5_step_id=FUNN_101", log);

		AnalyticsSystem.AnalyticsManager analytics = Singleton<AnalyticsSystem.AnalyticsManager>.Instance;
		log = Logged(() =>
		{
			// A funnel step is requested again after boot. The DoesNotContain check below shows no
			// gam_ftue_funnel event goes out a second time.
			analytics.FTUEFunnelEvent(AnalyticsSystem.EFTUEFunnelStep.eStep2);
			// District D0 gives facility id FACI_100 and district id DIST_100, following the index
			// rule tested next.
			analytics.FacilityUpgradedEvent("D0", 2);
			analytics.SafetyRankUpEvent(Singleton<PlayerProfile>.Instance.GetCurrentDistrictData());
		});
		Assert.DoesNotContain("gam_ftue_funnel", log);
		Assert.Contains("gam_facility_upgraded attributes {", log);
		Assert.Contains("at_15_facility_id=FACI_100", log);
		Assert.Contains("at_11_district_id=DIST_100", log);
	}

	[Fact]
	public void J12_DistrictAndStationIdsFollowTheDistrictIndex()
	{
		// For indexes 0 and 1, the integer and the "D"-prefixed string give the same id, formed by
		// appending the index. For example, D1 gives DIST_101 and FACI_101.
		for (int district = 0; district < 2; district++)
		{
			Assert.Equal(AnalyticsSystem.AnalyticsIDs.GetDistrictID(district), AnalyticsSystem.AnalyticsIDs.GetDistrictID("D" + district));
			Assert.Equal("DIST_10" + district, AnalyticsSystem.AnalyticsIDs.GetDistrictID("D" + district));
			Assert.Equal("FACI_10" + district, AnalyticsSystem.AnalyticsIDs.GetPoliceStationID("D" + district));
		}
	}

	[Fact]
	public void J13_AchievementProgressIsSavedReportedAndCompletedOnce()
	{
		Boot();
		// Boot must leave the local social user authenticated before any progress is reported.
		Assert.True(Social.localUser.authenticated);
		// Eagle eye adds its share of 20 finds; fast-and-smart needs 60 s or less; each completes once.
		AchievementsManager achievements = Singleton<AchievementsManager>.Instance;
		string log = Logged(() =>
		{
			// The first 5 of 20 report 25. The next 15 reach 20 and report 100. The final 4 come
			// after completion, so each achievement's analytics id is logged once.
			achievements.AddProgress(EAchievements.Ach_EagleEye, 5);
			// A time of 90 s misses the 60 s limit and must not be reported as 0 progress. The
			// later 45 s completes the achievement.
			achievements.AddProgress(EAchievements.Ach_FastAndSmart, 90);
			achievements.AddProgress(EAchievements.Ach_EagleEye, 15);
			achievements.AddProgress(EAchievements.Ach_FastAndSmart, 45);
			achievements.AddProgress(EAchievements.Ach_EagleEye, 4);
			Singleton<SocialManager>.Instance.showAchievements();
			EngineLoop.Frame();
		});
		Assert.Contains("ReportProgress ach_eagleeye 25", log);
		Assert.Contains("ReportProgress ach_eagleeye 100", log);
		Assert.DoesNotContain("ReportProgress ach_fastandsmart 0", log);
		Assert.Equal(1, Count(log, "at_26_achievement_id=ACHI_102"));
		Assert.Equal(1, Count(log, "at_26_achievement_id=ACHI_103"));
		Assert.Contains("ShowAchievementsUI", log);
		// Progress is also written to playerprefs.json, which must name the fast-and-smart
		// achievement.
		Assert.Contains("ach_fastandsmart", File.ReadAllText(Path.Combine(DataPath, "playerprefs.json")));
	}

	[Fact]
	public void J14_PushesKeepTheirFrequencyCancelByIdAndARewardPushPays()
	{
		Boot();
		// The entry is read only after the frequencies have loaded.
		RunUntil(() => Singleton<GameNotifications>.Instance.Frequencies != null);
		PushNotificationsConfiguration.PushNotificationEntry done = Singleton<GameNotifications>.Instance[PushNotificationIdentifier.AssignmentTaskCompleted];
		List<string> posted = new List<string>();
		// 30 s is under the entry's minimum; at 0.5 a push, two within the range lock the frequency.
		done.Push(30, r => posted.Add((string)r["id"]));
		for (int i = 0; i < 3; i++)
			done.Push(3600, r => posted.Add((string)r["id"]));
		// The callback runs only for pushes that were posted, so the count is the number that got
		// through: none at 30 s, and two of the three at 3600 s.
		Assert.Equal(2, posted.Count);

		// Cancelling one by its OneSignal id frees a place.
		string cancelled = null;
		// The callback gets the id of the cancelled push, which must equal the id passed in.
		PushNotificationHandler.CancelNotification(posted[0], id => cancelled = id);
		RunUntil(() => cancelled != null);
		Assert.Equal(posted[0], cancelled);
		// With a place freed, the same request now posts, giving a third id.
		done.Push(3600, r => posted.Add((string)r["id"]));
		Assert.Equal(3, posted.Count);

		// A reward push pays gold through the backend; an amount that is no number pays nothing.
		OpenRewardPush("lots");
		OpenRewardPush("25");
		RunUntil(() => (long)Account()["currencies"]["gold"] == 75);
		Assert.Equal(75, Singleton<PlayerProfile>.Instance.HardC);
	}

	[Fact]
	public void J15_RateUsAsksOncePerSourceAfterTheDelayAndTheScreenSendsThePlayerToRate()
	{
		Boot();
		RateUsSystem.RateUsManager rateUs = Singleton<RateUsSystem.RateUsManager>.Instance;
		AssignmentCaseManager cases = Singleton<AssignmentCaseManager>.Instance;
		RateUsSystem.RateUsSceneController screen = null;
		// When the RateUs scene loads, its screen is built with RateUsScreen and kept for the
		// steps below.
		OnSceneLoad("RateUs", () => screen = RateUsScreen());
		// Neither source during the first partner case; once per source; not again within the delay.
		cases.CurrentPartnerCaseIndex = 0;
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.ePartner);
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.eConsulting);
		cases.CurrentPartnerCaseIndex = 1;
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.ePartner);
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.ePartner);
		// An index equal to the number of possible cases is past every partner case. The
		// consulting request that follows still falls within the delay started by the partner
		// showing.
		cases.CurrentPartnerCaseIndex = cases.PossiblePartnerCases.Count;
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.eConsulting);
		RunUntil(() => screen != null);
		// Extra frames let any second load happen before the count shows RateUs loaded once.
		EngineLoop.Frames(5);
		Assert.Equal(1, _scenes.Count(s => s == "RateUs"));

		// Rating opens the store page and closes the screen.
		string log = Logged(() =>
		{
			screen.OnRateUs();
			EngineLoop.Frames(5);
		});
		Assert.Contains("Application.OpenURL: market://details?id=", log);
		// Unity's overloaded == treats a destroyed component as null, so this checks that the
		// screen was destroyed. Assert.Null would compare only the reference.
		Assert.True(screen == null);

		// Once the delay is over, the consulting source asks too.
		FirstScene.Set(rateUs, "_lastShownTimestamp", DateTime.UtcNow.AddDays(-Singleton<GlobalConfigManager>.Instance.Player.RateUsPopupDelay - 1));
		rateUs.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.eConsulting);
		RunUntil(() => _scenes.Count(s => s == "RateUs") == 2);
	}

	[Fact]
	public void J16_FacebookIsInitializedOnceAndEveryManagerActivatesTheApp()
	{
		string log = Logged(() =>
		{
			// Two managers wake one after the other. The SDK init must be logged once, and
			// ActivateApp once for each manager.
			Live("Facebook", typeof(FacebookManager)).SetActive(true);
			Live("Facebook", typeof(FacebookManager)).SetActive(true);
		});
		Assert.Equal(1, Count(log, "[Facebook stand-in] Init"));
		Assert.Equal(2, Count(log, "[Facebook stand-in] ActivateApp"));
	}

	[Fact]
	public void J17_CoinsFlyToTheirTargetRepeatAndGoBackToThePool()
	{
		// RepeatTimes is 2, so after 45 frames two coin flights must be under the manager, both
		// resting on the target.
		ParticleVFX.VFXManager effects = Effects(2);
		RectTransform from = UiPoint(Vector3.zero), to = UiPoint(new Vector3(100, 50, 0));
		effects.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, from, to);
		EngineLoop.Frames(45);
		ParticleVFX.VFX[] coins = effects.GetComponentsInChildren<ParticleVFX.VFX>();
		Assert.Equal(2, coins.Length);
		Assert.All(coins, coin => Assert.Equal(to.position, coin.transform.position));

		// When the flights end, the manager disables itself and its coins and camera are
		// deactivated.
		RunUntil(() => !effects.enabled);
		Assert.All(coins, coin => Assert.False(coin.gameObject.activeSelf));
		Assert.False(effects.Camera.gameObject.activeSelf);

		// A world flight needs a registered target of its type.
		effects.ExecuteWorldUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, Vector3.zero);
		Assert.False(effects.enabled);
		GameObject target = Live("CashIcon", typeof(RectTransform), typeof(ParticleVFX.VFXUITarget));
		target.GetComponent<ParticleVFX.VFXUITarget>().VfxType = ParticleVFX.VFX.VFXId.SoftCurrency;
		target.transform.position = new Vector3(-40, 30, 0);
		// The target's type and position are set before activation, as for a scene object.
		target.SetActive(true);
		effects.ExecuteWorldUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, Vector3.zero);
		EngineLoop.Frames(40);
		Assert.Contains(effects.GetComponentsInChildren<ParticleVFX.VFX>(), coin => coin.transform.position == target.transform.position);
	}

	[Fact]
	public void J17_AFlightStoppedEarlyGoesBackToThePoolOnce()
	{
		ParticleVFX.VFXManager effects = Effects(1);
		RectTransform from = UiPoint(Vector3.zero), to = UiPoint(new Vector3(100, 50, 0));
		effects.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, from, to);
		EngineLoop.Frames(5);
		// The only pooled coin is stopped mid-flight. If it went back to the pool twice, the two
		// flights below could share it and fewer than two active coins would be found.
		effects.StopAllParticleSystems();
		EngineLoop.Frames(90);

		// Past the stopped flight's own timeout, two flights need two coins.

		effects.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, from, to);
		effects.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.SoftCurrency, to, from);
		EngineLoop.Frames(45);
		ParticleVFX.VFX[] coins = effects.GetComponentsInChildren<ParticleVFX.VFX>().Where(c => c.gameObject.activeSelf).ToArray();
		Assert.Equal(2, coins.Length);
	}

	#region Helpers
	static int Count(string text, string part)
	{
		// Escaping makes the part match literally, so brackets and dots in logged text are not
		// read as regex syntax. Matches are counted without overlap.
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	static RateUsSystem.RateUsSceneController RateUsScreen()
	{
		// The title text and five star handlers are set while the object is inactive, so they are
		// in place when it wakes.
		GameObject go = Live("RateUs", typeof(RateUsSystem.RateUsSceneController));
		RateUsSystem.RateUsSceneController screen = go.GetComponent<RateUsSystem.RateUsSceneController>();
		FirstScene.Set(screen, "_rateUsTitle", go.AddComponent<Text>());
		FirstScene.Set(screen, "_stars", Enumerable.Range(0, 5).Select(i => Live("Star", typeof(Animator), typeof(Button), typeof(RateUsSystem.RateUsStarHandler)).GetComponent<RateUsSystem.RateUsStarHandler>()).ToArray());
		foreach (RateUsSystem.RateUsStarHandler star in FirstScene.Get<RateUsSystem.RateUsStarHandler[]>(screen, "_stars"))
		{
			// The stars become children of the screen, so Unity destroys them along with it.
			star.transform.SetParent(go.transform);
			star.gameObject.SetActive(true);
		}
		go.SetActive(true);
		return screen;
	}

	static void OpenRewardPush(string amount)
	{
		// The additional data asks for a gold currency reward. The amount is passed as a string,
		// so a non-numeric value can be tried.
		OneSignal.OpenNotificationForTest(new OSNotificationOpenedResult
		{
			action = new OSNotificationAction(),
			notification = new OSNotification { payload = new OSNotificationPayload { body = "A gift", additionalData = new Dictionary<string, object> { { "Reward", "Currencies" }, { "Type", "gold" }, { "Amount", amount } } } }
		});
	}

	/// <summary>The effects manager with its camera and a pool of coin flights, and the scene camera it copies.</summary>
	static ParticleVFX.VFXManager Effects(int repeat)
	{
		// The coin prefab gets a ParticleSystem child, the given repeat count and a
		// DeactivationTime of 2.
		GameObject prefab = GameObject.CreatePrefab("Coins", typeof(ParticleVFX.VFX));
		Part(prefab, "Particles", typeof(ParticleSystem));
		ParticleVFX.VFX coins = prefab.GetComponent<ParticleVFX.VFX>();
		coins.RepeatTimes = repeat;
		coins.DeactivationTime = 2f;
		GameObject go = Live("VFXManager", typeof(ParticleVFX.VFXManager));
		new GameObject("VFXCamera", typeof(Camera)).transform.SetParent(go.transform);
		FirstScene.Set(go.GetComponent<ParticleVFX.VFXManager>(), "_possibleVFXs", new List<ParticleVFX.VFXManager.VFXAsset>
		{
			new ParticleVFX.VFXManager.VFXAsset { VfxPrefab = coins, InitialPoolSize = 1, Type = ParticleVFX.VFX.VFXId.SoftCurrency }
		});
		go.SetActive(true);
		// The main camera object carries both copy markers, each pointing back at its own camera
		// and canvas.
		GameObject main = Live("MainCamera", typeof(RectTransform), typeof(Camera), typeof(ParticleVFX.VFXCameraToCopy), typeof(ParticleVFX.VFXCanvasToCopy), typeof(Canvas));
		main.GetComponent<ParticleVFX.VFXCameraToCopy>().CoreCamera = main.GetComponent<Camera>();
		main.GetComponent<ParticleVFX.VFXCanvasToCopy>().CoreCamera = main.GetComponent<Camera>();
		main.GetComponent<ParticleVFX.VFXCanvasToCopy>().CoreCanvas = main.GetComponent<Canvas>();
		main.SetActive(true);
		return go.GetComponent<ParticleVFX.VFXManager>();
	}

	static RectTransform UiPoint(Vector3 position)
	{
		GameObject go = new GameObject("Point", typeof(RectTransform));
		// A bare RectTransform at a world position serves as the start or end point of a UI
		// flight.
		go.transform.position = position;
		return (RectTransform)go.transform;
	}

	/// <summary>The store scene's controller and window, run as the scene transition runs them; the tiles shown.</summary>
	List<StoreItem> OpenStore(string tab = null)
	{
		GameObject window = Live("StoreWindow", typeof(StoreWindowHandler));
		FirstScene.Set(window.GetComponent<StoreWindowHandler>(), "_storeItemPrefab", StoreItemPrefab());
		window.SetActive(true);
		GameObject scene = Live("StoreScene", typeof(StoreSceneController), typeof(Canvas), typeof(Camera));
		StoreSceneController controller = scene.GetComponent<StoreSceneController>();
		controller.windowHandlerObject = window;
		controller.windowMainCanvas = scene.GetComponent<Canvas>();
		controller.windowMainCanvas.worldCamera = scene.GetComponent<Camera>();
		scene.SetActive(true);
		// InitSequence and OnPostLoading run as one coroutine, in that order.
		controller.StartCoroutine(Sequence(controller.InitSequence(new StoreSceneModel { sceneIndex = SceneIndexEnum.StoreScreen, defaultTab = tab }), controller.OnPostLoading()));
		// The window's private tile list is held by reference, so it fills in as the coroutine
		// runs.
		List<StoreItem> items = FirstScene.Get<List<StoreItem>>(window.GetComponent<StoreWindowHandler>(), "_items");
		// Tiles present and the waiting screen gone mark the store as loaded. Three more frames
		// let the tiles finish setting up.
		RunUntil(() => items.Count > 0 && !WaitingScreen().activeSelf);
		EngineLoop.Frames(3);
		return items;
	}

	static IEnumerator Sequence(params IEnumerator[] steps)
	{
		// Yielding an enumerator from a coroutine makes Unity run it as a nested coroutine to its
		// end before the next step starts.
		foreach (IEnumerator step in steps)
			yield return step;
	}

	/// <summary>A store tile as its prefab holds it: texts, buttons, price boxes, the pack info.</summary>
	static GameObject StoreItemPrefab()
	{
		// Each private field read by StoreItem and GachaItemDesc is given a child object carrying
		// the component it expects.
		GameObject prefab = GameObject.CreatePrefab("StoreItem", typeof(StoreItem), typeof(GachaItemDesc));
		StoreItem item = prefab.GetComponent<StoreItem>();
		FirstScene.Set(item, "_assetContainer", Part(prefab, "Model").transform);
		FirstScene.Set(item, "_itemName", Part(prefab, "Name", typeof(Text)).GetComponent<Text>());
		FirstScene.Set(item, "_itemDesc", Part(prefab, "Desc", typeof(Text)).GetComponent<Text>());
		FirstScene.Set(item, "_purchaseButton", Part(prefab, "Buy", typeof(Button)).GetComponent<Button>());
		GameObject igc = Part(prefab, "IGC", typeof(RectTransform));
		Part(igc, "Cost", typeof(Text));
		Part(igc, "Icon", typeof(Image));
		FirstScene.Set(item, "_IGCButtonInfo", igc.transform);
		GameObject confirm = Part(prefab, "Confirm", typeof(RectTransform));
		FirstScene.Set(item, "_confirmPurchasePopup", confirm.transform);
		FirstScene.Set(item, "_confirmPurchaseButton", Part(confirm, "Ok", typeof(Button)).GetComponent<Button>());
		// The currency icons are listed cash first, then gold.
		FirstScene.Set(item, "_currencyIcons", new[] { Resources.Load<Sprite>("Icons/Cash"), Resources.Load<Sprite>("Icons/Gold") });
		GameObject iap = Part(prefab, "IAP", typeof(RectTransform));
		Part(iap, "Price", typeof(Text));
		FirstScene.Set(item, "_IAPButtonInfo", iap.transform);
		FirstScene.Set(item, "_longLabel", Part(prefab, "Long", typeof(Text)).GetComponent<Text>());
		FirstScene.Set(item, "_waitForAdsPanel", Part(prefab, "WaitAds"));
		FirstScene.Set(item, "_waitForAdsLabel", Part(prefab, "WaitAdsLabel", typeof(Text)).GetComponent<Text>());
		GachaItemDesc desc = prefab.GetComponent<GachaItemDesc>();
		FirstScene.Set(desc, "_infoButton", Part(prefab, "Info", typeof(Button)).GetComponent<Button>());
		FirstScene.Set(desc, "_infoPopup", Part(prefab, "InfoPopup"));
		// Each entry's text sits under its own row object, named after the field with Row
		// appended.
		foreach (string entry in new[] { "_newStaffEntry", "_rareStaffEntry", "_duplicatesEntry", "_softCurrencyEntry", "_hardCurrencyEntry" })
			FirstScene.Set(desc, entry, Part(Part(prefab, entry + "Row"), entry, typeof(Text)).GetComponent<Text>());
		return prefab;
	}

	static GameObject Part(GameObject parent, string name, params Type[] components)
	{
		GameObject part = GameObject.CreatePrefab(name, components);
		// Passing false keeps the part's local transform rather than its world position.
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	/// <summary>An inactive scene object: its fields are set before SetActive(true) wakes it, as a scene loads.</summary>
	static GameObject Live(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// Deactivating before adding components holds back Awake and OnEnable until
		// SetActive(true).
		go.SetActive(false);
		foreach (Type type in components)
			go.AddComponent(type);
		return go;
	}

	static void Click(List<StoreItem> items, string shortCode, string button)
	{
		// First throws when no tile has the short code, so the test fails at the click rather than
		// later.
		FirstScene.Get<Button>(items.First(i => i.ShortCode == shortCode), button).OnPointerClick(null);
	}

	static string PopupMessage()
	{
		return FirstScene.Get<Text>(FirstScene.ErrorPopup, "_messageText").text;
	}

	static GameObject WaitingScreen()
	{
		return FirstScene.Get<RawImage>(Singleton<ScreenFadeController>.Instance, "_waitingScreen").gameObject;
	}

	/// <summary>The backend's copy of the player's account.</summary>
	JObject Account()
	{
		// The file is read again on every call, so each read sees the backend's latest saved
		// account.
		return JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "gamesparks-account.json")));
	}
	#endregion
}
