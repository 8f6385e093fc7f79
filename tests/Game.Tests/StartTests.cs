/*
 * Runs end-to-end tests of game start-up, login and config lookups, saving, asset bundles, scene
 * transitions, fades, and the settings, pause and player identification windows, each under xUnit.
 * Each test boots the game through the inherited Boot, Restart or FirstScene helpers and drives
 * frames by hand with EngineLoop.Frame, Frames or RunUntil, so later steps and asserts only see
 * what earlier frames processed. Scenes have no scene files here: WhenSceneLoads registers a
 * builder that creates a scene's objects under one inactive root when that scene name loads, and
 * the static builders below supply windows, forms and HUDs with their private fields set by
 * FirstScene.Set. Static engine switches such as the app version, network reachability and the
 * backend's Offline flag are restored in finally blocks or set back before the test ends, because
 * later tests in the process read the same statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetBundles;
using NarrativesSystem;
using SaveSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void J1_BootTakesTheFirstRunRouteOnceAndFindsTheSaveAgain()
	{
		// A first boot with no save is expected to take the first-run route: config ready, the
		// starter staff member present, energy at the configured start value and the FTUE start
		// narrative playing.
		Boot();

		Assert.True(Singleton<GlobalConfigManager>.Instance.IsReady);
		Assert.True(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Player.InitialEnergy, Singleton<PlayerProfile>.Instance.CurrentEnergy);
		Assert.Equal(Singleton<FTUEManager>.Instance.startNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		string user = Singleton<GameSparksManager>.Instance.UserID;

		// Changing the profile and writing it gives the next run something the first-run route
		// would undo, since that route adds STAFF_100 back.
		Singleton<PlayerProfile>.Instance.StaffRoster.Remove("STAFF_100");
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
		// One frame lets the partial save queued above reach storage before the restart.
		EngineLoop.Frame();
		Restart();

		// The same user ID and a roster still without STAFF_100 show that the second start loaded
		// the save instead of taking the first-run route again.
		Assert.Equal(user, Singleton<GameSparksManager>.Instance.UserID);
		Assert.False(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
	}

	[Fact]
	public void J1_AnOlderAppVersionThanTheConfigShowsTheForceUpdatePopup()
	{
		string version = Application.StandInVersion;
		// An app version lower than the config's required one; the finally block restores the real
		// value even if Boot throws, so later tests boot normally.
		Application.StandInVersion = "0.9.0";
		try
		{
			Boot();
		}
		finally
		{
			Application.StandInVersion = version;
		}

		// The force-update popup stays up and no first scene is ever chosen, so start-up halts
		// there.
		Assert.True(FirstScene.ErrorPopup.gameObject.activeSelf);
		Assert.Null(FirstSceneLoaded);
	}

	[Fact]
	public void J1_NoInternetKeepsTheRetryPopupUpUntilTheDeviceIsOnline()
	{
		Application.StandInReachability = NetworkReachability.NotReachable;
		try
		{
			Boot();
			// Closing the retry popup while unreachable must bring it back: three frames later it
			// is active again.
			FirstScene.ErrorPopup.Close();
			EngineLoop.Frames(3);
			Assert.True(FirstScene.ErrorPopup.gameObject.activeSelf);
			Application.StandInReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			FirstScene.ErrorPopup.Close();
			// Once reachable, a single close lets start-up continue until a first scene is loaded.
			RunUntil(() => FirstSceneLoaded != null);
		}
		finally
		{
			Application.StandInReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
		Assert.Equal(Singleton<FTUEManager>.Instance.startNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
	}

	[Fact]
	public void J1_AnOldSaveWaitsForConsentThenGoesToTheMapWithoutSocialSignIn()
	{
		// A save stamped with version 0.10.0 and FTUE step 40 counts as an old player's save,
		// which routes to the consent popup scene first.
		RebootWithSave("0.10.0", 40);
		Assert.Equal(SceneIndexEnum.GDPROldPlayersPopup.ToString(), FirstSceneLoaded);
		Assert.True(Singleton<PlayerProfile>.Instance.ShowGDPR);
		// Thirty frames without consent leave the game on the Splash scene, so nothing moves on
		// until the popup closes.
		EngineLoop.Frames(30);
		Assert.Equal("Splash", SceneManager.GetActiveScene().name);
		GenericConfirmationPopupWindowHandler.Instance.GetComponentInChildren<PopupHandler>().Close();
		RunUntil(() => SceneManager.GetActiveScene().name == SceneIndexEnum.D0_RiverDistrict.ToString(), 100);
		// This route reaches the map without signing in to the platform's social service.
		Assert.False(Social.localUser.authenticated);
	}

	[Fact]
	public void J1_AStartAfterPlayerIdentificationPlaysTheMainStory()
	{
		// A save already at the end of player identification skips the form: the main story plays,
		// the step moves one past the end and social sign-in happens.
		RebootWithSave("1.0.0", Constants.FTUE_EndPlayerIdentification);
		Assert.Equal(Singleton<FTUEManager>.Instance.mainStoryNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		Assert.Equal(Constants.FTUE_EndPlayerIdentification + 1, Singleton<FTUEManager>.Instance.FtueStep);
		Assert.True(Social.localUser.authenticated);
	}

	[Fact]
	public void J2_LoginReadsTheAccountAndSortsTheStoreByTheConfigOrder()
	{
		// A local account file the login reads; the last claim 20 hours back is inside one day,
		// and the test expects the stored streak of 3 to stand unchanged.
		File.WriteAllText(Path.Combine(DataPath, "gamesparks-account.json"), "{\"userId\":\"j2-player\",\"displayName\":\"Player\","
			+ "\"currencies\":{\"cash\":1234,\"gold\":56},\"virtualGoods\":{\"CommonPack\":2,\"SpecialPack\":1},"
			+ "\"dailyRewards\":{\"daysInARow\":3,\"lastClaim\":\"" + DateTime.UtcNow.AddHours(-20).ToString("o") + "\"}}");
		Boot();

		GameSparksManager backend = Singleton<GameSparksManager>.Instance;
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		// Country is asserted as US although the account file carries none, so it comes from
		// elsewhere in the login.
		Assert.Equal(new object[] { "j2-player", "US", 1234f, 56 }, new object[] { backend.UserID, backend.Country, profile.SoftC, profile.HardC });
		Assert.Equal(2, profile.Wallet.GachasAvailable["CommonPack"]);
		Assert.Equal(1, profile.Wallet.GachasAvailable["SpecialPack"]);
		Assert.Equal(3, Singleton<DailyRewardsSystem.DailyRewardsManager>.Instance.DaysRewarded);
		// The store list must follow the config's StoreOrder short codes exactly, in that order.
		Assert.Equal(config.Player.StoreOrder, backend.StoreAllInGameItemsSorted.Select(good => good.ShortCode));
		Assert.Equal(10, config.GoldNeededToRush(1830));
	}

	[Fact]
	public void J2_ALoginThatFailsIsSentAgainWhenTheBackendIsBack()
	{
		// Build starts the scene without Boot's waiting, so the test can cut the backend off while
		// the login is still in flight.
		FirstScene.Build();
		GameSparksManager backend = Singleton<GameSparksManager>.Instance;
		// Reads the manager's private _initialized state and waits until the login has started,
		// giving the eOngoing state.
		RunUntil(() => FirstScene.Get<object>(backend, "_initialized").ToString() == "eOngoing", 30);
		GameSparks.Core.GameSparksServer.Offline = true;
		EngineLoop.Frames(10);
		// With the backend offline neither the login nor the config finishes, however many frames
		// pass.
		Assert.False(backend.IsInitialized || Singleton<GlobalConfigManager>.Instance.IsReady);

		GameSparks.Core.GameSparksServer.Offline = false;
		// Back online, the pending login is sent again and start-up goes on to a first scene with
		// a user ID.
		RunUntil(() => FirstSceneLoaded != null, 300);
		Assert.False(string.IsNullOrEmpty(backend.UserID));
	}

	[Fact]
	public void J2_ConfigCurvesInterpolateBetweenTheirPointsAndTablesReuseTheirLastRow()
	{
		Boot();
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		// Rush prices as (seconds, gold) points; a time between two points takes the straight line
		// between their prices.
		config.Staff.SetTrainingRushPriceTables(new[] { new double[] { 60, 1 }, new double[] { 3600, 20 }, new double[] { 21600, 80 }, new double[] { 86400, 250 } });
		config.Staff.SetStaffRechargePriceTables(new[] { new double[] { 1, 1 }, new double[] { 10, 4 }, new double[] { 30, 10 }, new double[] { 100, 25 } });
		config.Staff.TrainingTime = new List<List<int>> { new List<int> { 2, 3 }, new List<int> { 8, 12 } };
		config.Staff.MaxStaffLevel = 10;
		config.Player.CashPerRank = new List<int> { 0, 200, 250 };

		// Worked case: 12600 s lies halfway from 3600 to 21600, so 20 + (80 - 20) * 0.5 = 50; 0 s,
		// below the first point, costs the first price of 1.
		Assert.Equal(new[] { 1, 1, 20, 50, 250 }, new[] { 0, 60, 3600, 12600, 86400 }.Select(t => config.GoldNeededToRush(t)));
		// Energy 5 lies between (1,1) and (10,4): 1 + 3 * 4/9 is about 2.33, and the expected 2
		// shows the result is cut to a whole number.
		Assert.Equal(new[] { 2, 10 }, new[] { 5, 30 }.Select(e => config.Staff.GoldNeededToRechargeEnergy(e)));
		// Rarity alternates 0,1,0,1 and picks the column; levels 0 and 1 read the first row (2,
		// 3), levels 2 and 9 the second (8, 12), so levels past the table reuse its last row.
		Assert.Equal(new[] { 2, 3, 8, 12 }, new[] { 0, 1, 2, 9 }.Select(level => config.Staff.GetTrainingTime(level, (StaffSystem.EStaffRarity)(level % 2))));
		// Ranks index the list directly: rank 1 gives 200, rank 2 gives 250, and rank 40, past the
		// end, reuses the last entry 250.
		Assert.Equal(new[] { 200, 250, 250 }, new[] { 1, 2, 40 }.Select(config.Player.GetCashPerRank));
	}

	[Fact]
	public void J3_PartialSavesAreWrittenAtLateUpdateAndLoadedByTheNextRun()
	{
		SavingTest sample;
		SettingsManager settings;
		// SaveScene starts the save manager with the two saved components before any values are
		// set.
		SaveDataManager save = SaveScene(out sample, out settings);
		FirstScene.Set(sample, "integer", 7);
		FirstScene.Set(sample, "word", "clue");
		FirstScene.Set(sample, "intList", new List<int> { 1, 2, 3 });
		FirstScene.Set(sample, "intDict", new Dictionary<int, int> { { 1, 10 }, { 2, 20 } });
		// A partial save only queues the write; nothing reaches PlayerPrefs until the frame's
		// LateUpdate, as the HasKey check below shows.
		save.PartialSave(sample);
		settings.AcceptanceTimes = 2;
		// Names a field SettingsManager lacks; the test expects this neither throws nor keeps
		// AcceptanceTimes from being stored.
		save.PartialSave(settings, "_noSuchField");
		// PlayerPrefs keys take the form type name, dot, field name.
		Assert.False(PlayerPrefs.HasKey("SavingTest.integer"));
		EngineLoop.Frame();
		save.Flush();

		// Reset drops the scene objects but PlayerPrefs stay, so the second SaveScene plays the
		// next run.
		EngineLoop.Reset();
		save = SaveScene(out sample, out settings);
		save.Load();
		Assert.Equal(7, FirstScene.Get<int>(sample, "integer"));
		Assert.Equal("clue", FirstScene.Get<string>(sample, "word"));
		Assert.Equal(new[] { 1, 2, 3 }, FirstScene.Get<List<int>>(sample, "intList"));
		Assert.Equal(20, FirstScene.Get<Dictionary<int, int>>(sample, "intDict")[2]);
		Assert.Equal(2, settings.AcceptanceTimes);
		// SkipAutopsies was never set, so it reads back as its default false.
		Assert.False(settings.SkipAutopsies);

		SettingsManager late = new GameObject("Late").AddComponent<SettingsManager>();
		// A component created after Load still gets its values by a partial load of its own.
		save.PartialLoad(late);
		Assert.Equal(2, late.AcceptanceTimes);
	}

	[Fact]
	public void J3_TheFileWriterKeepsEarlierEntriesWhenAPartialSaveIsWritten()
	{
		string file = Path.Combine(DataPath, "save.txt");
		SavingTest sample;
		SettingsManager settings;
		SaveDataManager save = SaveScene(out sample, out settings);
		// Writes to a text file instead of PlayerPrefs; the writer must be set before Load so
		// loading reads the same file.
		save.SetPersistanceWriter(new LocalFileWriter(file));
		save.Load();
		settings.SkipAutopsies = true;
		// This frame writes SkipAutopsies as part of the state the file keeps.
		EngineLoop.Frame();
		FirstScene.Set(sample, "integer", 7);
		// Saves only the integer field; the reload below checks that the earlier SkipAutopsies
		// line survived this write.
		save.PartialSave(sample, "integer");
		EngineLoop.Frame();

		EngineLoop.Reset();
		save = SaveScene(out sample, out settings);
		save.SetPersistanceWriter(new LocalFileWriter(file));
		save.Load();
		Assert.True(settings.SkipAutopsies);
		Assert.Equal(7, FirstScene.Get<int>(sample, "integer"));

		// A field that had no line yet is written by the next full save.
		FirstScene.Set(sample, "word", "clue");
		// A full save of all registered components, writing the word field that partial saves had
		// not written.
		save.Save();
		EngineLoop.Reset();
		save = SaveScene(out sample, out settings);
		save.SetPersistanceWriter(new LocalFileWriter(file));
		save.Load();
		Assert.Equal("clue", FirstScene.Get<string>(sample, "word"));
	}

	[Fact]
	public void J3_EnumAndNullableFieldsAreSavedAndLoaded()
	{
		SaveDataManager save = SaveScene(out _, out _);
		SavedKinds saved = new GameObject("Saved").AddComponent<SavedKinds>();
		// Loading before anything is saved leaves the field defaults, eHardCurrency and null.
		save.PartialLoad(saved);
		saved.Currency = ECurrencyTypes.eSoftCurrency;
		saved.Count = 3;
		save.PartialSave(saved);
		EngineLoop.Frame();

		// A second instance of the same type loads what the first saved, because the keys are
		// built from the type and field names, not from the object.
		SavedKinds loaded = new GameObject("Loaded").AddComponent<SavedKinds>();
		save.PartialLoad(loaded);
		// The enum and the nullable int both come back, showing neither kind is skipped by the
		// save.
		Assert.Equal((ECurrencyTypes.eSoftCurrency, (int?)3), (loaded.Currency, loaded.Count));
	}

	class SavedKinds : MonoBehaviour
	{
		/// <summary>
		/// Starts at eHardCurrency so a load that did nothing would show up as a different value.
		/// </summary>
		[SaveData] public ECurrencyTypes Currency = ECurrencyTypes.eHardCurrency;
		/// <summary>
		/// Null by default, so a loaded 3 proves the nullable value was written and read.
		/// </summary>
		[SaveData] public int? Count;
	}

	/// <summary>A first scene with the save manager, the sample saved component and the settings, started.</summary>
	static SaveDataManager SaveScene(out SavingTest sample, out SettingsManager settings)
	{
		// Kept inactive while the components are added so all three wake together when the object
		// turns active.
		GameObject go = new GameObject("Managers");
		go.SetActive(false);
		SaveDataManager save = go.AddComponent<SaveDataManager>();
		sample = go.AddComponent<SavingTest>();
		settings = go.AddComponent<SettingsManager>();
		go.SetActive(true);
		// One frame runs Start on the new components before the caller saves or loads.
		EngineLoop.Frame();
		return save;
	}

	[Fact]
	public void J4_AssetsAreFoundThroughTheLookupTableLoadedAndTheirBundlesUnloaded()
	{
		Boot();
		// Clears bundles that earlier tests left loaded so each load below starts from an unloaded
		// bundle.
		Unloaded("rcg-art", "rcg-timegate", "rcg-scenes");
		// Loads by asset name only; the manager finds the bundle through its lookup table.
		AssetBundleLoadAssetOperation layout = AssetBundleManager.LoadAssetAsync("RCG_Match_Layout", typeof(GameObject), true);
		AssetBundleManager.RegisterAssetBundleDownload("rcg-timegate");
		// One registration by bundle name and one flagged, by asset name; the asserts expect
		// rcg-timegate and rcg-scenes both loaded after the flush.
		AssetBundleManager.RegisterAssetBundleDownload("RCG_HiddenObject_01", true);
		bool flushed = false;
		// The flush routine runs as a coroutine on the manager, and Then raises the flag only
		// after it has run to its end.
		Singleton<AssetBundleManager>.Instance.StartCoroutine(Then(AssetBundleManager.FlushAssetBundleDownloadBuffer<GameObject>(), () => flushed = true));
		RunUntil(() => flushed && layout.IsDone(), 100);

		Assert.Equal("RCG_Match_Layout", layout.GetAsset<GameObject>().name);
		Assert.Equal("rcg-timegate", AssetBundleManager.GetAssetBundleForAssetName("RCG_TimeGate_Steps"));
		Assert.All(new[] { "rcg-timegate", "rcg-scenes" }, bundle => Assert.NotNull(AssetBundleManager.GetLoadedAssetBundle(bundle, out string error)));
		AssetBundleManager.UnloadAssetBundle("rcg-art");
		// After unloading, the loaded-bundle lookup returns null for rcg-art.
		Assert.Null(AssetBundleManager.GetLoadedAssetBundle("rcg-art", out string unloaded));
	}

	[Fact]
	public void J4_ABundleTheBackendCannotServeIsAskedForAgainAfterTheRetryPopup()
	{
		Boot();
		Unloaded("rcg-timegate");
		// With the backend offline the bundle cannot be fetched, and an error popup comes up
		// instead.
		GameSparks.Core.GameSparksServer.Offline = true;
		AssetBundleLoadAllAssetsOperation steps = AssetBundleManager.LoadAllAssets<GameObject>("rcg-timegate", true);
		RunUntil(() => FirstScene.ErrorPopup.gameObject.activeSelf, 30);
		EngineLoop.Frames(10);
		// Ten more frames with the popup up leave the operation pending, not failed.
		Assert.False(steps.IsDone());

		GameSparks.Core.GameSparksServer.Offline = false;
		// Closing the popup after the backend is back sends the request again, and the operation
		// completes with the bundle's asset.
		FirstScene.ErrorPopup.Close();
		RunUntil(steps.IsDone, 30);
		Assert.Equal("RCG_TimeGate_Steps", steps.GetAssets<GameObject>()[0].name);
	}

	/// <summary>Unloads what earlier runs in this process left of the bundles (the manager's tables are static).</summary>
	static void Unloaded(params string[] bundles)
	{
		// Loops while the bundle still shows as loaded, since one unload call may not release
		// every load made earlier in the process.
		foreach (string bundle in bundles)
			while (AssetBundleManager.GetLoadedAssetBundle(bundle, out string error) != null)
				AssetBundleManager.UnloadAssetBundle(bundle);
	}

	static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action done)
	{
		// Unity runs a yielded enumerator to its end before resuming, so done runs after the whole
		// routine.
		yield return routine;
		done();
	}

	[Fact]
	public void J5_ClicksOpenScenesAndBackClosesTheWindowOnTop()
	{
		Boot();
		SceneTransitionManager scenes = SceneTransitionManager.Instance;
		SceneController map = null;
		// The map scene gets a controller with a lights object, which the test checks is turned
		// off under windows and on again after.
		WhenSceneLoads(SceneIndexEnum.D0_RiverDistrict, root =>
		{
			map = root.AddComponent<SceneController>();
			map.SceneLights = new GameObject("Lights");
			map.SceneLights.transform.SetParent(root.transform);
		});
		// A click with SceneIndexEnum.None comes first; the test expects the map load after it to
		// go through.
		Click(SceneIndexEnum.None, LoadSceneMode.Single);
		Click(SceneIndexEnum.D0_RiverDistrict, LoadSceneMode.Single);
		RunUntil(() => map != null && scenes.IsAvailableForTransition(), 30);
		Assert.Same(map, scenes.CurrentSceneController);
		Assert.Equal(SceneIndexEnum.D0_RiverDistrict, map.GetSceneModel().sceneIndex);

		bool cancelled = false;
		PopUpWindowSceneModel model = new PopUpWindowSceneModel { Description = "Sure?", OnCancel = () => cancelled = true, sceneIndex = SceneIndexEnum.GoToStorePopup };
		WhenSceneLoads(SceneIndexEnum.GoToStorePopup, MessageWindow);
		// Opens the store prompt as an additive window above the map, with OnCancel recording a
		// cancel.
		scenes.AddScene(SceneIndexEnum.GoToStorePopup, model);
		RunUntil(scenes.IsAvailableForTransition, 30);
		WindowSceneController window = (WindowSceneController)scenes.GetLastSceneControllerOnScreen();
		Assert.Equal("Sure?", window.GetComponentInChildren<Text>().text);
		// The map's lights go off while a window is on top.
		Assert.False(map.SceneLights.activeSelf);

		// Closing by a model that matches no open scene must change nothing; the window is still
		// the one the back transition closes.
		scenes.CloseAdditiveSceneBySceneModel(new SceneModel());
		// Back on the window runs its cancel and closes it, leaving the map as the last controller
		// on screen with its lights back on.
		window.OnBackTransition();
		RunUntil(scenes.IsAvailableForTransition, 30);
		Assert.True(cancelled);
		Assert.Same(map, scenes.GetLastSceneControllerOnScreen());
		Assert.True(map.SceneLights.activeSelf);
	}

	[Fact]
	public void J5_AWindowClosedWhileLoadingNeverOpensAndALoadClosesTheWindowsLeftOpen()
	{
		Boot();
		SceneTransitionManager scenes = SceneTransitionManager.Instance;
		Click(SceneIndexEnum.D0_RiverDistrict, LoadSceneMode.Single);
		RunUntil(scenes.IsAvailableForTransition, 30);
		WhenSceneLoads(SceneIndexEnum.GoToStorePopup, MessageWindow);
		scenes.AddScene(SceneIndexEnum.GoToStorePopup, new PopUpWindowSceneModel { Description = "Closed at once" });
		// Closed in the same frame it was asked for, before its scene loaded.
		scenes.CloseCurrentAdditiveScene();
		RunUntil(scenes.IsAvailableForTransition, 30);
		Assert.False(scenes.IsAnyAdditiveSceneActive());
		// No window controller exists, so the closed request never built its scene.
		Assert.Null(UnityEngine.Object.FindObjectOfType<WindowSceneController>());

		bool disposed = false;
		// The settings scene gets a probe whose OnDispose reports when that scene is torn down.
		WhenSceneLoads(SceneIndexEnum.SettingsScreen, root => root.AddComponent<DisposeProbe>().Disposed = () => disposed = true);
		Click(SceneIndexEnum.SettingsScreen, LoadSceneMode.Additive);
		RunUntil(scenes.IsAvailableForTransition, 30);
		// A single-mode load must dispose and close every additive scene still open.
		Click(SceneIndexEnum.D0_RiverDistrict, LoadSceneMode.Single);
		RunUntil(scenes.IsAvailableForTransition, 30);
		Assert.True(disposed);
		Assert.False(scenes.IsAnyAdditiveSceneActive());
	}

	class DisposeProbe : SceneController
	{
		public Action Disposed;
		/// <summary>
		/// Calls Disposed unguarded, so the callback has to be set before the scene can be
		/// disposed.
		/// </summary>
		public override System.Collections.IEnumerator OnDispose() { Disposed(); yield break; }
	}

	[Fact]
	public void J6_NotEnoughCurrencyOffersTheStoreOnTheMatchingTab()
	{
		Boot();
		SceneTransitionManager scenes = SceneTransitionManager.Instance;
		// Runs the same flow for gold (hard currency) and cash (soft currency).
		foreach (bool gold in new[] { true, false })
		{
			SceneController store = null;
			WhenSceneLoads(SceneIndexEnum.GoToStorePopup, MessageWindow);
			// Builders are registered again each pass so each pass has its own store variable.
			WhenSceneLoads(SceneIndexEnum.StoreScreen, root => store = root.AddComponent<SceneController>());
			if (gold)
				StoreSceneController.DisplayNotEnoughHCPopUp();
			else
				StoreSceneController.DisplayNotEnoughSCPopUp(true);
			RunUntil(scenes.IsAvailableForTransition, 30);
			PopUpWindowController popup = UnityEngine.Object.FindObjectOfType<PopUpWindowController>();
			// The popup text shows the localisation key itself, which tells the two cases apart.
			Assert.Equal(gold ? "PopUp.Store.NotEnoughHard" : "PopUp.Store.NotEnoughSoft", popup.GetComponentInChildren<Text>().text);

			// Confirming opens the store with the tab of the missing currency and closes the
			// popup.
			popup.Confirm();
			RunUntil(() => store != null && scenes.IsAvailableForTransition(), 30);
			Assert.Equal(gold ? "hc" : "sc", ((StoreSceneModel)store.GetSceneModel()).defaultTab);
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopUpWindowController>());
			// Closes the store so the next pass starts with no window open.
			scenes.CloseCurrentAdditiveScene();
		}
	}

	[Fact]
	public void J6_FadesDarkenAndClearTheScreenAndTheDownloadBarFillsAsOperationsEnd()
	{
		Boot();
		ScreenFadeController fade = ScreenFadeController.Instance;
		Image image = FirstScene.Get<Image>(fade, "_fadeImage");
		fade.FadeOut(1f);
		// Two fade-outs in a row; the check after 31 frames expects full darkness, so the later,
		// longer call must not hold back the fade already running.
		fade.FadeOut(5f);
		EngineLoop.Frames(31);
		Assert.Equal(1f, image.color.a);
		fade.FadeIn(0.5f);
		EngineLoop.Frames(16);
		// A finished fade-in turns the fade image off entirely, not just clear.
		Assert.False(image.gameObject.activeSelf);

		Image bar = FirstScene.Get<Image>(fade, "_downloadProgress");
		// The bar counts operations left: with 4 in total and 1 left it shows 1 - 1/4 = 0.75.
		fade.ShowDownloadingScreen(4);
		fade.UpdateDownloadProgress(1);
		Assert.Equal(0.75f, bar.fillAmount);
		fade.HideDownloadingScreen();
		fade.ShowDownloadingScreen();
		fade.UpdateDownloadProgress(0);
		// Shown with no total and 0 left, the bar reads full.
		Assert.Equal(1f, bar.fillAmount);
	}

	[Fact]
	public void J6_AFlashOverAClearScreenShowsWhiteAndClearsAgain()
	{
		Boot();
		ScreenFadeController fade = ScreenFadeController.Instance;
		Image image = FirstScene.Get<Image>(fade, "_fadeImage");
		// A flash over a clear screen turns the fade image on right away and is above half alpha
		// after one frame.
		fade.ExecuteFlash(0.5f);
		EngineLoop.Frame();
		Assert.True(image.gameObject.activeInHierarchy);
		Assert.True(image.color.a > 0.5f);
		EngineLoop.Frames(16);
		// Sixteen frames after the 0.5-second flash the image is off again.
		Assert.False(image.gameObject.activeSelf);
	}

	[Fact]
	public void J7_SettingsShowTheSavedChoicesAndKeepWhatThePlayerToggles()
	{
		Boot();
		SettingsWindowHandler settings = null;
		WhenSceneLoads(SceneIndexEnum.SettingsScreen, root => settings = SettingsWindow(root));
		Click(SceneIndexEnum.SettingsScreen, LoadSceneMode.Additive);
		RunUntil(() => settings != null && SceneTransitionManager.Instance.IsAvailableForTransition(), 30);
		Toggle autopsies = FirstScene.Get<Toggle>(settings, "_showAutopsiesToggle");
		Toggle music = FirstScene.Get<Toggle>(settings, "_musicToggle");
		// All three toggles start on, matching the saved choices of a fresh player.
		Assert.True(autopsies.isOn && music.isOn && FirstScene.Get<Toggle>(settings, "_sfxToggle").isOn);
		Assert.Equal(Singleton<GameSparksManager>.Instance.UserID, FirstScene.Get<Text>(settings, "_playerID").text);

		// Toggles are inverted against the settings: switching autopsies off sets SkipAutopsies,
		// switching music off sets MuteMusic.
		autopsies.isOn = false;
		music.isOn = false;
		settings.ShowCredits(true);
		EngineLoop.Frame();
		// SFX was left on, so MuteSFX stays false; only the toggled values change.
		Assert.True(SettingsManager.Instance.SkipAutopsies && MAAudioManager.Instance.MuteMusic && !MAAudioManager.Instance.MuteSFX);
		Assert.Equal(0, SettingsManager.Instance.AcceptanceTimes);
		// The changed values are written to PlayerPrefs within that one frame, stored as the text
		// true.
		Assert.Equal("true", PlayerPrefs.GetString("SettingsManager._skipAutopsies"));
		Assert.Equal("true", PlayerPrefs.GetString("MAAudioManager._muteMusic"));
		Assert.True(FirstScene.Get<GameObject>(settings, "_creditsPopup").activeSelf);
		// Logged captures the log output of the call, which here names the achievements UI
		// request.
		Assert.Contains("ShowAchievementsUI", Logged(settings.ShowAchievements));
		// The issue report builds a mailto link whose encoded subject carries the user ID,
		// platform and version.
		string mail = Logged(settings.ReportIssue);
		Assert.Contains("mailto:", mail);
		Assert.Contains("%5D%5B" + Singleton<GameSparksManager>.Instance.UserID + "%5D%5BAndroid%5D%5B1.0.0%5D%20ALERT", mail);

		settings.GetComponentInParent<WindowSceneController>().OnBackTransition();
		// Back hides the window's root at once; the scene itself is destroyed a few frames later.
		Assert.False(FirstScene.Get<GameObject>(settings, "_root").activeSelf);
		// Comparing to null uses Unity's overloaded check, which turns true once the component is
		// destroyed.
		RunUntil(() => settings == null, 30);
	}

	/// <summary>The settings window: its first child is the shown root, the toggles call the handler as the scene wires them.</summary>
	static SettingsWindowHandler SettingsWindow(GameObject root)
	{
		GameObject window = new GameObject("Settings");
		window.transform.SetParent(root.transform);
		GameObject shown = new GameObject("Root");
		shown.transform.SetParent(window.transform);
		// Added after the children exist; the whole tree wakes only when WhenSceneLoads turns the
		// root on.
		SettingsWindowHandler settings = window.AddComponent<SettingsWindowHandler>();
		Toggle[] toggles = new Toggle[3];
		string[] names = { "_showAutopsiesToggle", "_musicToggle", "_sfxToggle" };
		for (int i = 0; i < 3; i++)
		{
			toggles[i] = new GameObject(names[i]).AddComponent<Toggle>();
			toggles[i].transform.SetParent(shown.transform);
			toggles[i].isOn = true;
			FirstScene.Set(settings, names[i], toggles[i]);
		}
		// Wires the toggles to the handler by hand, since no scene file does it here.
		toggles[0].onValueChanged.AddListener(on => settings.ToggleAutopsies());
		toggles[1].onValueChanged.AddListener(on => settings.ToggleMusic());
		toggles[2].onValueChanged.AddListener(on => settings.ToggleSFX());
		FirstScene.Set(settings, "_gameVersion", new GameObject("Version").AddComponent<Text>());
		FirstScene.Set(settings, "_playerID", new GameObject("PlayerID").AddComponent<Text>());
		GameObject credits = new GameObject("Credits");
		credits.transform.SetParent(shown.transform);
		credits.SetActive(false);
		FirstScene.Set(settings, "_creditsPopup", credits);
		// Points the window controller at the handler object so back transitions reach the
		// handler.
		root.AddComponent<WindowSceneController>().windowHandlerObject = window;
		return settings;
	}

	[Fact]
	public void J8_PauseStopsTheMinigameClockAndExitReturnsToTheCaseBoardOnceTheTutorialAllowsIt()
	{
		Boot();
		SceneModel board = new SceneModel { sceneIndex = SceneIndexEnum.FTUE_Prologue_000 };
		// The minigame scene model returns to the prologue board scene on exit.
		MinigameSceneModel minigame = new MinigameSceneModel("Case", board, 0, 3, "N1", string.Empty, null, false, 0) { sceneIndex = SceneIndexEnum.PR_HiddenObject };
		HUDManager hud = null;
		MGController clock = null;
		WhenSceneLoads(SceneIndexEnum.PR_HiddenObject, root =>
		{
			root.AddComponent<SceneController>();
			clock = root.AddComponent<MGController>();
			hud = Hud(root);
		});
		SceneTransitionManager.Instance.LoadScene(minigame.sceneIndex, minigame);
		RunUntil(() => hud != null && SceneTransitionManager.Instance.IsAvailableForTransition(), 30);
		// Lets the minigame clock run so pausing has a running clock to stop.
		FirstScene.Set(clock, "_canPlay", true);

		PauseWindowHandler pause = Pause(hud);
		// The description key joins Pause_ with the HUD's task type, eHidden.
		Assert.Equal("Pause_eHidden", FirstScene.Get<Text>(pause, "_mgDescription").text);
		// Exit stays off while the tutorial has not reached the case conclusion step.
		Assert.False(FirstScene.Get<Button>(pause, "_exitBtn").interactable);
		float stoppedAt = FirstScene.Get<float>(clock, "_currentTime");
		hud.PauseGame();
		EngineLoop.Frames(30);
		// The clock reads the same after 30 paused frames, and pressing pause again opens no
		// second window.
		Assert.Equal(stoppedAt, FirstScene.Get<float>(clock, "_currentTime"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<PauseWindowHandler>());

		pause.GetComponentInParent<WindowSceneController>().OnBackTransition();
		EngineLoop.Frames(30);
		// After back the pause screen is gone and the timer runs again.
		Assert.False(hud.PauseScreenActive || clock.isTimerStopped());
		Assert.Equal(1, hud.CurrentTime);

		// Moving FTUE to the case conclusion step makes the next pause window enable exit.
		Singleton<FTUEManager>.Instance.FtueStep = Constants.FTUE_PrologueCaseConclusionStep;
		pause = Pause(hud);
		Assert.True(FirstScene.Get<Button>(pause, "_exitBtn").interactable);
		pause.ExitGame();
		// Exit loads the board model's scene as the active scene.
		RunUntil(() => SceneManager.GetActiveScene().name == board.sceneIndex.ToString(), 30);
	}

	/// <summary>Presses the HUD's pause button and returns the pause window once its scene is up.</summary>
	PauseWindowHandler Pause(HUDManager hud)
	{
		PauseWindowHandler pause = null;
		// Registered on each call, so every pause opens a window with fresh fields.
		WhenSceneLoads(SceneIndexEnum.PauseScreen, root =>
		{
			GameObject window = new GameObject("Pause");
			window.transform.SetParent(root.transform);
			new GameObject("Root").transform.SetParent(window.transform);
			pause = window.AddComponent<PauseWindowHandler>();
			FirstScene.Set(pause, "_mgDescription", window.AddComponent<Text>());
			FirstScene.Set(pause, "_musicToggle", new GameObject("Music").AddComponent<Toggle>());
			FirstScene.Set(pause, "_sfxToggle", new GameObject("SFX").AddComponent<Toggle>());
			Button exit = new GameObject("Exit").AddComponent<Button>();
			exit.gameObject.AddComponent<Animator>();
			FirstScene.Set(pause, "_exitBtn", exit);
			FirstScene.Set(pause, "_exitConfirmationPopup", new GameObject("ExitConfirmation"));
			root.AddComponent<WindowSceneController>().windowHandlerObject = window;
		});
		hud.PauseGame();
		RunUntil(() => pause != null && SceneTransitionManager.Instance.IsAvailableForTransition(), 30);
		// The window is only returned once the HUD reports pause and the minigame timer has
		// stopped.
		Assert.True(hud.PauseScreenActive && MGController.Instance.isTimerStopped());
		return pause;
	}

	/// <summary>The minigame HUD with the parts its Start reads.</summary>
	static HUDManager Hud(GameObject root)
	{
		GameObject go = new GameObject("HUD");
		go.transform.SetParent(root.transform);
		HUDManager hud = go.AddComponent<HUDManager>();
		// The timer needs a RectTransform with a Text on it.
		RectTransform timer = new GameObject("Timer").AddComponent<RectTransform>();
		timer.SetParent(go.transform);
		timer.gameObject.AddComponent<Text>();
		FirstScene.Set(hud, "_timer", timer);
		FirstScene.Set(hud, "_score", go.AddComponent<Text>());
		// An empty bar array, so the HUD has no multiplier bars to update.
		FirstScene.Set(hud, "_multiplierBars", new MultiplierSectionHandler[0]);
		FirstScene.Set(hud, "_rightActionPrefab", new GameObject("RightAction"));
		hud.TaskType = ETaskType.eHidden;
		return hud;
	}

	[Fact]
	public void J9_ANameOfThreeLettersWithGenderAndAgeIsSavedAndTheMainStoryFollows()
	{
		Boot();
		PlayerIdentificationSceneController form = OpenIdentificationForm();

		InputField name = FirstScene.Get<InputField>(form, "_nameLabel");
		Button ok = FirstScene.Get<Button>(form, "_okButton");
		// Two letters, below the three-letter minimum, so OK stays disabled and a click saves no
		// name.
		name.text = "Al";
		Choose(form, "_genders", "1");
		Choose(form, "_ageRanges", "2");
		EngineLoop.Frame();
		Assert.False(ok.interactable);
		form.OnButtonClick();
		Assert.Equal(string.Empty, Singleton<PlayerProfile>.Instance.PlayerName);

		name.text = "Alex";
		EngineLoop.Frame();
		Assert.True(ok.interactable);
		// The click logs the analytics line with the chosen name.
		Assert.Contains("at_21_name -> Alex", Logged(form.OnButtonClick));
		EngineLoop.Frame();
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		Assert.Equal(new object[] { "Alex", 1, 2 }, new object[] { profile.PlayerName, profile.PlayerGender, profile.PlayerAge });
		// The name is stored in PlayerPrefs as a quoted JSON string.
		Assert.Equal("\"Alex\"", PlayerPrefs.GetString("PlayerProfile._playerName"));
		// Saving moves the FTUE step to the end of identification; the main story starts only
		// later.
		Assert.Equal(Constants.FTUE_EndPlayerIdentification, Singleton<FTUEManager>.Instance.FtueStep);

		// After 151 frames the confirmation has finished and the main story narrative runs with
		// the step one further on.
		EngineLoop.Frames(151);
		Assert.Equal(Singleton<FTUEManager>.Instance.mainStoryNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		Assert.Equal(Constants.FTUE_EndPlayerIdentification + 1, Singleton<FTUEManager>.Instance.FtueStep);
	}

	[Fact]
	public void J9_ASecondTapOnOkDuringTheConfirmationIsIgnored()
	{
		Boot();
		PlayerIdentificationSceneController form = OpenIdentificationForm();
		Button ok = FirstScene.Get<Button>(form, "_okButton");
		ok.onClick.AddListener(form.OnButtonClick);
		FirstScene.Get<InputField>(form, "_nameLabel").text = "Alex";
		Choose(form, "_genders", "1");
		Choose(form, "_ageRanges", "2");
		EngineLoop.Frame();

		// Two taps in one frame, then one after the button is disabled; the step still ends one
		// past the end, so the flow ran only once.
		ok.OnPointerClick(null);
		ok.OnPointerClick(null);
		EngineLoop.Frame();
		Assert.False(ok.interactable);
		ok.OnPointerClick(null);
		EngineLoop.Frames(151);
		Assert.Equal(Constants.FTUE_EndPlayerIdentification + 1, Singleton<FTUEManager>.Instance.FtueStep);
		Assert.Equal(Singleton<FTUEManager>.Instance.mainStoryNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
	}

	/// <summary>Opens the identification form at the step before its end and waits until its fields show.</summary>
	PlayerIdentificationSceneController OpenIdentificationForm()
	{
		// The step just before the end lets the form open and accept input.
		Singleton<FTUEManager>.Instance.FtueStep = Constants.FTUE_EndPlayerIdentification - 1;
		PlayerIdentificationSceneController form = null;
		WhenSceneLoads(SceneIndexEnum.PlayerIdentification, root => form = IdentificationForm(root));
		// Adds the identification scene as a window, passing the scene manager's extra flags.
		SceneTransitionManager.Instance.AddScene(SceneIndexEnum.PlayerIdentification, new PlayerIdentificationSceneModel(), false, false, true);
		// Waits until the form shows its input container, not just until the scene exists.
		RunUntil(() => form != null && FirstScene.Get<GameObject>(form, "_identificationContainer").activeSelf, 30);
		return form;
	}

	/// <summary>Turns on the toggle with the id in one of the form's toggle groups, as a tap does.</summary>
	static void Choose(PlayerIdentificationSceneController form, string group, string id)
	{
		foreach (ExtensionsToggle toggle in FirstScene.Get<ExtensionsToggleGroup>(form, group).GetComponentsInChildren<ExtensionsToggle>())
			if (toggle.UniqueID == id)
				toggle.OnPointerClick(null);
	}

	/// <summary>The player identification scene; its intro narrative has no steps, so the form opens at once.</summary>
	static PlayerIdentificationSceneController IdentificationForm(GameObject root)
	{
		PlayerIdentificationSceneController form = root.AddComponent<PlayerIdentificationSceneController>();
		GameObject container = new GameObject("Identification");
		container.transform.SetParent(root.transform);
		FirstScene.Set(form, "_identificationContainer", container);
		FirstScene.Set(form, "_nameLabel", container.AddComponent<InputField>());
		foreach (string group in new[] { "_genders", "_ageRanges" })
		{
			ExtensionsToggleGroup toggles = new GameObject(group).AddComponent<ExtensionsToggleGroup>();
			toggles.transform.SetParent(container.transform);
			for (int i = 0; i < 3; i++)
			{
				ExtensionsToggle toggle = new GameObject(group + i).AddComponent<ExtensionsToggle>();
				// IDs 0 to 2 give Choose something to match; the tests pick 1 and 2.
				toggle.UniqueID = i.ToString();
				toggle.transform.SetParent(toggles.transform);
			}
			FirstScene.Set(form, group, toggles);
		}
		FirstScene.Set(form, "_okButton", new GameObject("OK").AddComponent<Button>());
		FirstScene.Set(form, "_confirmationAnim", new GameObject("Confirmation"));
		FirstScene.Set(form, "_confirmationAnimName", new GameObject("ConfirmationName").AddComponent<Text>());
		FirstScene.Set(form, "_minCharactersAnimator", new GameObject("MinCharacters").AddComponent<Animator>());
		FirstScene.Set(form, "_introContainer", new GameObject("Intro"));
		FirstScene.Set(form, "_backgroundImg", new GameObject("Background").AddComponent<Image>());
		FirstScene.Set(form, "_textContainer", new GameObject("Text").AddComponent<CanvasGroup>());
		// Points the form at a narrative that plays no intro steps.
		FirstScene.Set(form, "_narrativeID", "PlayerIdentification_NoIntro");
		return form;
	}

	/// <summary>A button that loads a scene (a window scene when added), clicked.</summary>
	static void Click(SceneIndexEnum scene, LoadSceneMode mode)
	{
		LoadSceneOnClick button = new GameObject("Button").AddComponent<LoadSceneOnClick>();
		FirstScene.Set(button, "_sceneToLoad", scene);
		FirstScene.Set(button, "_loadMode", mode);
		// Additive loads are treated as windows, single loads as full scenes.
		FirstScene.Set(button, "_isWindow", mode == LoadSceneMode.Additive);
		button.LoadScene();
	}

	/// <summary>A window scene whose handler is a PopUpWindowController with a message text.</summary>
	static void MessageWindow(GameObject root)
	{
		GameObject popup = new GameObject("Window");
		popup.transform.SetParent(root.transform);
		PopUpWindowController handler = popup.AddComponent<PopUpWindowController>();
		GameObject message = new GameObject("Message");
		message.transform.SetParent(popup.transform);
		FirstScene.Set(handler, "_messageText", message.AddComponent<Text>());
		// The controller reaches the popup's handler through windowHandlerObject.
		root.AddComponent<WindowSceneController>().windowHandlerObject = popup;
	}

	/// <summary>Boots once, edits the saved version stamp and FTUE step, and starts again.</summary>
	void RebootWithSave(string version, int ftueStep)
	{
		Boot();
		// Version and step are written in the stored format: the version as a quoted string, the
		// step as a plain number.
		PlayerPrefs.SetString("PlayerProfile._currentGameVersion", "\"" + version + "\"");
		PlayerPrefs.SetString("FTUEManager._ftueStep", ftueStep.ToString());
		// Registered before the restart so the consent scene has its objects if start-up loads it.
		WhenSceneLoads(SceneIndexEnum.GDPROldPlayersPopup, ConsentWindow);
		Restart();
	}

	/// <summary>Builds a scene's objects under one root, woken once built, as the scene file would, when sceneIndex loads.</summary>
	void WhenSceneLoads(SceneIndexEnum sceneIndex, Action<GameObject> build)
	{
		OnSceneLoad(sceneIndex.ToString(), () =>
		{
			GameObject root = new GameObject(sceneIndex.ToString());
			// Inactive while built, so Awake and OnEnable run only after the builder has set every
			// private field.
			root.SetActive(false);
			build(root);
			root.SetActive(true);
		});
	}

	/// <summary>The consent popup scene: a window whose handler shows a PopupHandler.</summary>
	static void ConsentWindow(GameObject root)
	{
		WindowSceneController controller = root.AddComponent<WindowSceneController>();
		// The handler sits on the root itself, and the J1 test reaches it through
		// GenericConfirmationPopupWindowHandler.Instance.
		GenericConfirmationPopupWindowHandler handler = root.AddComponent<GenericConfirmationPopupWindowHandler>();
		GameObject popup = new GameObject("Popup");
		popup.transform.SetParent(root.transform);
		FirstScene.Set(handler, "_popup", popup.AddComponent<PopupHandler>());
		// The controller's handler object is the root, which holds the handler.
		controller.windowHandlerObject = root;
	}
}
