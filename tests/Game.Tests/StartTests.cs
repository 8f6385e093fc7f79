using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NarrativesSystem;
using SaveSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	/// <summary>Scene builders of WhenSceneLoads still waiting for their scene; a new test drops them.</summary>
	static readonly List<UnityEngine.Events.UnityAction<Scene, LoadSceneMode>> s_sceneBuilders = new List<UnityEngine.Events.UnityAction<Scene, LoadSceneMode>>();

	public StartTests()
	{
		s_sceneBuilders.ForEach(builder => SceneManager.sceneLoaded -= builder);
		s_sceneBuilders.Clear();
	}

	[Fact]
	public void J1_BootTakesTheFirstRunRouteOnceAndFindsTheSaveAgain()
	{
		Boot();

		Assert.True(Singleton<GlobalConfigManager>.Instance.IsReady);
		Assert.True(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Player.InitialEnergy, Singleton<PlayerProfile>.Instance.CurrentEnergy);
		Assert.Equal(Singleton<FTUEManager>.Instance.startNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		string user = Singleton<GameSparksManager>.Instance.UserID;

		Singleton<PlayerProfile>.Instance.StaffRoster.Remove("STAFF_100");
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
		EngineLoop.Frame();
		EngineLoop.Reset();
		FirstSceneLoaded = null;
		Boot();

		Assert.Equal(user, Singleton<GameSparksManager>.Instance.UserID);
		Assert.False(Singleton<PlayerProfile>.Instance.StaffRoster.ContainsKey("STAFF_100"));
	}

	[Fact]
	public void J1_AnOlderAppVersionThanTheConfigShowsTheForceUpdatePopup()
	{
		string version = Application.StandInVersion;
		Application.StandInVersion = "0.9.0";
		try
		{
			Boot();
		}
		finally
		{
			Application.StandInVersion = version;
		}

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
			FirstScene.ErrorPopup.Close();
			EngineLoop.Frames(3);
			Assert.True(FirstScene.ErrorPopup.gameObject.activeSelf);
			Application.StandInReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			FirstScene.ErrorPopup.Close();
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
		RebootWithSave("0.10.0", 40);
		Assert.Equal(SceneIndexEnum.GDPROldPlayersPopup.ToString(), FirstSceneLoaded);
		Assert.True(Singleton<PlayerProfile>.Instance.ShowGDPR);
		EngineLoop.Frames(30);
		Assert.Equal("Splash", SceneManager.GetActiveScene().name);
		GenericConfirmationPopupWindowHandler.Instance.GetComponentInChildren<PopupHandler>().Close();
		RunUntil(() => SceneManager.GetActiveScene().name == SceneIndexEnum.D0_RiverDistrict.ToString(), 100);
		Assert.False(Social.localUser.authenticated);
	}

	[Fact]
	public void J1_AStartAfterPlayerIdentificationPlaysTheMainStory()
	{
		RebootWithSave("1.0.0", Constants.FTUE_EndPlayerIdentification);
		Assert.Equal(Singleton<FTUEManager>.Instance.mainStoryNarrative, Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
		Assert.Equal(Constants.FTUE_EndPlayerIdentification + 1, Singleton<FTUEManager>.Instance.FtueStep);
		Assert.True(Social.localUser.authenticated);
	}

	[Fact]
	public void J2_LoginReadsTheAccountAndSortsTheStoreByTheConfigOrder()
	{
		File.WriteAllText(Path.Combine(DataPath, "gamesparks-account.json"), "{\"userId\":\"j2-player\",\"displayName\":\"Player\","
			+ "\"currencies\":{\"cash\":1234,\"gold\":56},\"virtualGoods\":{\"CommonPack\":2,\"SpecialPack\":1},"
			+ "\"dailyRewards\":{\"daysInARow\":3,\"lastClaim\":\"" + DateTime.UtcNow.AddHours(-20).ToString("o") + "\"}}");
		Boot();

		GameSparksManager backend = Singleton<GameSparksManager>.Instance;
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		Assert.Equal(new object[] { "j2-player", "US", 1234f, 56 }, new object[] { backend.UserID, backend.Country, profile.SoftC, profile.HardC });
		Assert.Equal(2, profile.Wallet.GachasAvailable["CommonPack"]);
		Assert.Equal(1, profile.Wallet.GachasAvailable["SpecialPack"]);
		Assert.Equal(3, Singleton<DailyRewardsSystem.DailyRewardsManager>.Instance.DaysRewarded);
		Assert.Equal(config.Player.StoreOrder, backend.StoreAllInGameItemsSorted.Select(good => good.ShortCode));
		Assert.Equal(10, config.GoldNeededToRush(1830));
	}

	[Fact]
	public void J2_ABackendThatIsDownAtStartIsLoggedIntoOnceItIsUp()
	{
		GameSparks.Core.GameSparksServer.Offline = true;
		FirstScene.Build();
		EngineLoop.Frames(30);
		Assert.False(Singleton<GameSparksManager>.Instance.IsInitialized);
		Assert.False(Singleton<GlobalConfigManager>.Instance.IsReady);

		GameSparks.Core.GameSparksServer.Offline = false;
		RunUntil(() => FirstSceneLoaded != null, 300);
		Assert.True(Singleton<GlobalConfigManager>.Instance.IsReady);
	}

	[Fact]
	public void J2_RushPricesFollowTheConfigCurveBetweenItsPoints()
	{
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		config.Staff.SetTrainingRushPriceTables(new[] { new double[] { 60, 1 }, new double[] { 3600, 20 }, new double[] { 21600, 80 }, new double[] { 86400, 250 } });
		config.Staff.SetStaffRechargePriceTables(new[] { new double[] { 1, 1 }, new double[] { 10, 4 }, new double[] { 30, 10 }, new double[] { 100, 25 } });

		Assert.Equal(new[] { 1, 1, 20, 50, 250 }, new[] { 0, 60, 3600, 12600, 86400 }.Select(t => config.GoldNeededToRush(t)));
		Assert.Equal(new[] { 2, 10 }, new[] { 5, 30 }.Select(e => config.Staff.GoldNeededToRechargeEnergy(e)));
	}

	[Fact]
	public void J2_ConfigTablesReuseTheirLastRowPastTheEnd()
	{
		Boot();
		GlobalConfigManager config = Singleton<GlobalConfigManager>.Instance;
		Assert.Equal(new[] { 200, 2000, 2000 }, new[] { 1, 19, 40 }.Select(config.Player.GetCashPerRank));
		Assert.Equal(new[] { 2, 5, 200, 200 }, new[] { Tuple.Create(1, 0), Tuple.Create(0, 2), Tuple.Create(10, 0), Tuple.Create(25, 0) }
			.Select(p => config.Staff.GetTrainingTime(p.Item1, (StaffSystem.EStaffRarity)p.Item2)));
	}

	[Fact]
	public void J3_PartialSavesAreWrittenAtLateUpdateAndLoadedByTheNextRun()
	{
		SavingTest sample;
		SettingsManager settings;
		SaveDataManager save = SaveScene(out sample, out settings);
		FirstScene.Set(sample, "integer", 7);
		FirstScene.Set(sample, "word", "clue");
		FirstScene.Set(sample, "intList", new List<int> { 1, 2, 3 });
		FirstScene.Set(sample, "intDict", new Dictionary<int, int> { { 1, 10 }, { 2, 20 } });
		save.PartialSave(sample);
		settings.AcceptanceTimes = 2;
		save.PartialSave(settings, "_noSuchField");
		Assert.False(PlayerPrefs.HasKey("SavingTest.integer"));
		EngineLoop.Frame();
		save.Flush();

		EngineLoop.Reset();
		save = SaveScene(out sample, out settings);
		save.Load();
		Assert.Equal(7, FirstScene.Get<int>(sample, "integer"));
		Assert.Equal("clue", FirstScene.Get<string>(sample, "word"));
		Assert.Equal(new[] { 1, 2, 3 }, FirstScene.Get<List<int>>(sample, "intList"));
		Assert.Equal(20, FirstScene.Get<Dictionary<int, int>>(sample, "intDict")[2]);
		Assert.Equal(2, settings.AcceptanceTimes);
		Assert.False(settings.SkipAutopsies);

		SettingsManager late = new GameObject("Late").AddComponent<SettingsManager>();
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
		save.SetPersistanceWriter(new LocalFileWriter(file));
		settings.SkipAutopsies = true;
		EngineLoop.Frame();
		FirstScene.Set(sample, "integer", 7);
		save.PartialSave(sample, "integer");
		EngineLoop.Frame();

		EngineLoop.Reset();
		save = SaveScene(out sample, out settings);
		save.SetPersistanceWriter(new LocalFileWriter(file));
		save.Load();
		Assert.True(settings.SkipAutopsies);
		Assert.Equal(7, FirstScene.Get<int>(sample, "integer"));
	}

	/// <summary>A first scene with the save manager, the sample saved component and the settings, started.</summary>
	static SaveDataManager SaveScene(out SavingTest sample, out SettingsManager settings)
	{
		GameObject go = new GameObject("Managers");
		go.SetActive(false);
		SaveDataManager save = go.AddComponent<SaveDataManager>();
		sample = go.AddComponent<SavingTest>();
		settings = go.AddComponent<SettingsManager>();
		go.SetActive(true);
		EngineLoop.Frame();
		return save;
	}

	/// <summary>Boots once, edits the saved version stamp and FTUE step, and starts again.</summary>
	void RebootWithSave(string version, int ftueStep)
	{
		Boot();
		PlayerPrefs.SetString("PlayerProfile._currentGameVersion", "\"" + version + "\"");
		PlayerPrefs.SetString("FTUEManager._ftueStep", ftueStep.ToString());
		EngineLoop.Reset();
		FirstSceneLoaded = null;
		WhenSceneLoads(SceneIndexEnum.GDPROldPlayersPopup, PopupWindow<GenericConfirmationPopupWindowHandler>);
		Boot();
	}

	/// <summary>Builds a scene's objects as the scene file would, when sceneIndex loads.</summary>
	protected static void WhenSceneLoads(SceneIndexEnum sceneIndex, Action<GameObject> build)
	{
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> handler = null;
		handler = (scene, mode) =>
		{
			if (scene.name != sceneIndex.ToString())
				return;
			SceneManager.sceneLoaded -= handler;
			GameObject root = new GameObject(scene.name);
			root.SetActive(false);
			build(root);
			SceneManager.MoveGameObjectToScene(root, scene);
			root.SetActive(true);
		};
		SceneManager.sceneLoaded += handler;
		s_sceneBuilders.Add(handler);
	}

	/// <summary>A window scene: WindowSceneController with a handler T whose popup is a PopupHandler.</summary>
	protected static void PopupWindow<T>(GameObject root) where T : Component
	{
		WindowSceneController controller = root.AddComponent<WindowSceneController>();
		T handler = root.AddComponent<T>();
		GameObject popup = new GameObject("Popup");
		popup.transform.SetParent(root.transform);
		FirstScene.Set(handler, "_popup", popup.AddComponent<PopupHandler>());
		controller.windowHandlerObject = root;
	}
}
