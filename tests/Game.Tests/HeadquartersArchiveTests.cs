using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArchiveSystem;
using CasesSystem;
using LeaderboardSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HeadquartersArchiveTests : GameTest
{
	/// <summary>
	/// A scene object as the scene file gives it: made inactive, its component added, every serialized
	/// reference it leaves unset wired (engine components and GameObjects as children, arrays and lists
	/// empty, serializable classes filled the same way), setup run, then woken.
	/// </summary>
	static T Make<T>(GameObject parent = null, Action<T> setup = null) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent.transform);
		T component = go.AddComponent<T>();
		Wire(component, go);
		setup?.Invoke(component);
		go.SetActive(true);
		return component;
	}

	static void Wire(object target, GameObject owner)
	{
		for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.GetValue(target) != null || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
					continue;
				Type type = f.FieldType;
				if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly))
				{
					GameObject child = new GameObject(f.Name);
					child.transform.SetParent(owner.transform);
					f.SetValue(target, type == typeof(GameObject) ? (object)child : child.GetComponent(type) ?? child.AddComponent(type));
				}
				else if (type.IsArray)
					f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
				else if (type == typeof(string))
					f.SetValue(target, "");
				else if (type.IsClass && (type.IsDefined(typeof(SerializableAttribute), false) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					object value = Activator.CreateInstance(type);
					Wire(value, owner);
					f.SetValue(target, value);
				}
			}
	}

	static GameObject Inactive(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent.transform);
		return go;
	}

	/// <summary>Builds a scene's objects when the scene manager brings the scene in, as its scene file would.</summary>
	static void OnLoad(SceneIndexEnum scene, Action build)
	{
		UnityAction<Scene, LoadSceneMode> handler = null;
		handler = (loaded, mode) =>
		{
			if (loaded.name != scene.ToString())
				return;
			SceneManager.sceneLoaded -= handler;
			Scene active = SceneManager.GetActiveScene();
			SceneManager.SetActiveScene(loaded);
			build();
			SceneManager.SetActiveScene(active);
		};
		SceneManager.sceneLoaded += handler;
	}

	static void Tap()
	{
		Input.SimulatePointer(Vector2.zero, true);
		Input.SimulatePointer(Vector2.zero, false);
		EngineLoop.Frames(3);
	}

	// J43/J50: the archive hidden-object scene (its controller, MGController with one block, HUD) and
	// the tally scene MGController adds (TallySceneController, TallyManager, the archive TaskTallyHandler
	// with its ArchiveRewardsStep and the leaderboard step).
	MGController _minigame;
	TallySceneController _tallyScene;
	ArchiveRewardsStep _rewards;
	LeaderboardStep _leaderboard;

	TaskTallyHandler PlayArchiveMinigame(string archiveID)
	{
		OnLoad(SceneIndexEnum.RCG_HiddenObject_Drugs_Lair, () =>
		{
			GameObject root = Inactive("Minigame");
			GameObject controller = Make<MinigameSceneController>(root).gameObject;
			Make<HUDManager>(root, hud => FirstScene.Get<RectTransform>(hud, "_timer").gameObject.AddComponent<Text>());
			_minigame = Make<MGController>(controller, mg => FirstScene.Set(mg, "_minigameBlocks", new List<MinigameBlock> { Make<MinigameBlock>(mg.gameObject, b => b.HasHUDActive = false) }));
			root.SetActive(true);
		});
		OnLoad(SceneIndexEnum.TaskTallyScreen, () =>
		{
			GameObject root = Inactive("Tally");
			GameObject manager = Inactive("TallyManager", root);
			GameObject handler = Make<Canvas>(manager).gameObject;
			TaskTallyHandler tally = Make<TaskTallyHandler>(handler, h =>
			{
				h._fakeScoreBar = Make<SimulatedScoreBar>(h.gameObject);
				h._fakeStatusBar = Make<SimulatedStatusBar>(h.gameObject);
				_leaderboard = Make<LeaderboardStep>(h.gameObject, l =>
				{
					GameObject board = GameObject.CreatePrefab("Leaderboard", typeof(LeaderboardHandler));
					GameObject row = GameObject.CreatePrefab("Row");
					for (int i = 0; i < 3; i++)
						new GameObject("Cell").AddComponent<Text>().transform.SetParent(row.transform);
					Wire(board.GetComponent<LeaderboardHandler>(), board);
					FirstScene.Set(board.GetComponent<LeaderboardHandler>(), "_entryPrefab", row);
					FirstScene.Set(l, "_leaderboardHandlerPrefab", board);
				});
				_leaderboard.gameObject.SetActive(false);
				_rewards = Make<ArchiveRewardsStep>(h.gameObject, r =>
				{
					r.gameObject.AddComponent<Animator>();
					FirstScene.Set(r, "_leaderBoardStep", _leaderboard.gameObject);
				});
				FirstScene.Set(h, "_tallySteps", new[] { _rewards.GetComponent<Animator>() });
			});
			TallyManager tallies = manager.AddComponent<TallyManager>();
			Wire(tallies, manager);
			Type pointerType = typeof(TallyManager).GetNestedType("TallyPointer", BindingFlags.NonPublic);
			object pointer = Activator.CreateInstance(pointerType);
			FirstScene.Set(pointer, "type", TallyManager.TallyType.Archive);
			FirstScene.Set(pointer, "tallyHandler", tally.gameObject);
			FirstScene.Get<IList>(tallies, "_talliesObjects").Add(pointer);
			_tallyScene = Make<TallySceneController>(root, c => c.windowHandlerObject = manager);
			manager.SetActive(true);
			root.SetActive(true);
		});

		ArchiveManager.Instance.CurrentArchiveSceneID = archiveID;
		MinigameSceneModel model = new MinigameSceneModel("caseName", new SceneModel { sceneIndex = SceneIndexEnum.ArchiveScreen }, 0f, 0f, "", "", null, false, -1)
		{
			sceneIndex = SceneIndexEnum.RCG_HiddenObject_Drugs_Lair,
			IsArchive = true
		};
		SceneTransitionManager.Instance.LoadScene(model.sceneIndex, model);
		RunUntil(() => _tallyScene != null && SceneTransitionManager.Instance.IsAvailableForTransition());
		return TallyManager.Instance.GetTallyAs<TaskTallyHandler>(TallyManager.TallyType.Archive);
	}
	static T Ui<T>(GameObject parent = null, string name = "ui") where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	// J42: the consultant briefing window of a special case, as its scene holds it.
	static T Briefing<T>() where T : ConsultantBriefingWindowHandler
	{
		GameObject window = new GameObject("Briefing");
		window.SetActive(false);
		new GameObject("Root").transform.SetParent(window.transform);
		T handler = window.AddComponent<T>();
		FirstScene.Set(handler, "_victimPresenter", Person());
		FirstScene.Set(handler, "_suspectPresenter", Person());
		FirstScene.Set(handler, "_causeOfDeath", Ui<Text>());
		FirstScene.Set(handler, "_location", Ui<Text>());
		FirstScene.Set(handler, "_briefingNarrative", new ConsultantBriefingWindowHandler.NarrativePresenter
		{
			OriginatorImage = Ui<Image>(), OriginatorName = Ui<Text>(), OriginatorJobDesc = Ui<Text>(), NarrativeText = Ui<Text>()
		});
		window.SetActive(true);
		return handler;
	}

	static ConsultantBriefingWindowHandler.PersonPresenter Person()
	{
		return new ConsultantBriefingWindowHandler.PersonPresenter { Surname = Ui<Text>(), Lastname = Ui<Text>(), Age = Ui<Text>(), Gender = Ui<Text>() };
	}

	[Fact]
	public void J42_SpecialConsultantBriefingShowsTheBundledCaseAndLoadsItsBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		Assert.Equal("SCC_Townsend_00", scc.ID);

		ConsultantBriefingWindowHandler window = Briefing<ConsultantBriefingWindowHandler>();
		window.ShowWindow(scc, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		ConsultantBriefingWindowHandler.NarrativePresenter narrative = FirstScene.Get<ConsultantBriefingWindowHandler.NarrativePresenter>(window, "_briefingNarrative");
		Assert.Equal("Character.HomicideDet.Name", narrative.OriginatorName.text);
		Assert.Contains("Walter Hale was shot", narrative.NarrativeText.text);
		Assert.Contains("Irene Moss was the last", narrative.NarrativeText.text);
		Assert.True(DistrictSceneController.IsAnyWindowOpen());

		window.LoadCase();
		Assert.False(DistrictSceneController.IsAnyWindowOpen() || window.transform.GetChild(0).gameObject.activeSelf);
		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}

	[Fact]
	public void J42_AnUnknownPreCaseboardNarrativeStillLoadsTheSpecialBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		SpecialConsultantCase other = new SpecialConsultantCase
		{
			ID = "SCC_Townsend_01", CaseMapType = GameCase.CaseType.SpecialConsultant, SceneToLoad = SceneIndexEnum.SCC_Townsend_01_Caseboard_00,
			Victim = scc.Suspect, Suspect = scc.Victim, Originator = scc.Originator, StartNarrativeID = scc.StartNarrativeID, PreCaseboardNarrativeId = "SCC_NoSuchNarrative"
		};

		SpecialConsultantBriefingWindowHandler window = Briefing<SpecialConsultantBriefingWindowHandler>();
		window.ShowWindow(other, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		Assert.Equal("Irene", FirstScene.Get<ConsultantBriefingWindowHandler.PersonPresenter>(window, "_victimPresenter").Surname.text);
		window.LoadCase();

		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_01_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_01"));
		Assert.False(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}

	[Fact]
	public void J43_TheTallyShowsOverTheMinigameSkipsOnATapAndClosesBackToItsScreen()
	{
		Boot();
		double reputation = PlayerProfile.Instance.Reputation;
		TaskTallyHandler tally = PlayArchiveMinigame("RCG_HiddenObject_Drugs_Lair");
		Assert.Equal(TallyManager.TallyType.Archive, TallyManager.Instance.GetCurrentType);
		Assert.True(tally.MGModel.IsArchive);
		Assert.False(TallyManager.Instance.Canvas.gameObject.activeSelf);

		_minigame.MinigameBlockCompleted();
		EngineLoop.Frame();
		Assert.True(TallyManager.Instance.Canvas.gameObject.activeSelf);
		Assert.True(tally.TotalScore > 0);
		Assert.True(PlayerProfile.Instance.Reputation > reputation);

		Tap();
		Assert.False(tally.Skipped);
		TallyManager.Instance.OnIntroAnimFinished();
		Assert.True(TallyManager.Instance.skipTally.gameObject.activeSelf);
		Tap();
		Assert.True(tally.Skipped);
		Assert.False(TallyManager.Instance.skipTally.gameObject.activeSelf);
		RunUntil(() => FirstScene.Get<Text>(_rewards, "_scoreLabel").text == tally.TotalScore.ToString(), 100);

		_tallyScene.OnBackTransition();
		RunUntil(() => SceneManager.GetActiveScene().name == "ArchiveScreen");
	}

	// J50: the archive screen's handler with its thumbnail prefab, entries and two FTUE triggers.
	ArchiveHandler ArchiveScreen(params string[] caseIDs)
	{
		GameObject thumb = GameObject.CreatePrefab("Thumbnail", typeof(Image), typeof(Button), typeof(ArchiveButton));
		thumb.GetComponent<Button>().image = thumb.GetComponent<Image>();
		Wire(thumb.GetComponent<ArchiveButton>(), thumb);
		foreach (Transform state in thumb.transform)
			state.gameObject.AddComponent<Animator>();
		return Make<ArchiveHandler>(null, archive =>
		{
			FirstScene.Set(archive, "ThumbnailPrefab", thumb.GetComponent<ArchiveButton>());
			FirstScene.Set(archive, "EntriesList", caseIDs.Select(id => new ArchiveHandler.ArchiveEntry { CaseID = id, CaseNameLocKey = id, HOScene = (SceneIndexEnum)Enum.Parse(typeof(SceneIndexEnum), id) }).ToList());
			GameObject triggers = Inactive("FTUE", archive.gameObject);
			FirstScene.Set(archive, "_ftueTriggers", new[] { triggers.AddComponent<FTUETrigger>(), triggers.AddComponent<FTUETrigger>() });
			foreach (FTUETrigger trigger in FirstScene.Get<FTUETrigger[]>(archive, "_ftueTriggers"))
			{
				trigger.TriggerID = "Archive" + trigger.GetHashCode();
				trigger.enabled = false;
			}
		});
	}

	[Fact]
	public void J50_ArchiveOpensAnUnlockedCaseAndItsTallyScoresProgressAndTheLeaderboard()
	{
		Boot();
		const string drugs = "RCG_HiddenObject_Drugs_Lair", hitman = "RCG_HiddenObject_Hitman_Room", alley = "RCG_HiddenObject_Followers_Alley";
		ArchiveManager archive = ArchiveManager.Instance;
		Assert.True(archive.CheckAndAddToJustCompletedCases(drugs));
		Assert.False(archive.CheckAndAddToJustCompletedCases(drugs));
		archive.LevelsScoreProgress[drugs] = 4990;
		archive.LevelsScoreProgress[alley] = 5000;

		ArchiveHandler screen = ArchiveScreen(drugs, hitman, alley);
		EngineLoop.Frame();
		Transform container = FirstScene.Get<Transform>(screen, "ThumbnailsContainer");
		Assert.Equal(8, container.childCount);
		Assert.Empty(archive.JustCompletedCases);
		ArchiveButton[] buttons = container.GetComponentsInChildren<ArchiveButton>().Take(3).ToArray();
		Assert.Equal("99%", FirstScene.Get<Text>(buttons[0], "_scoreLabel").text);
		Assert.True(FirstScene.Get<GameObject>(buttons[1], "_blockedObj").activeSelf);
		Assert.True(FirstScene.Get<GameObject>(buttons[2], "_completedObj").activeSelf);

		buttons[0].GetComponent<Button>().onClick.Invoke();
		Assert.Null(archive.CurrentArchiveSceneID);
		buttons[0].OnUnlockAnimationReady();
		buttons[0].GetComponent<Button>().onClick.Invoke();
		Assert.Equal(drugs, archive.CurrentArchiveSceneID);
		Assert.True(SceneTransitionManager.Instance.IsAnyAdditiveSceneActive());

		TaskTallyHandler tally = PlayArchiveMinigame(drugs);
		_minigame.MinigameBlockCompleted();
		LevelUpSceneController levelUp = null;
		OnLoad(SceneIndexEnum.ReputationLevelUp, () => levelUp = Make<LevelUpSceneController>());
		TallyManager.Instance.OnIntroAnimFinished();
		RunUntil(() => levelUp != null && !_rewards.CanSkipRightNow());
		levelUp.OnButtonClick();
		RunUntil(() => _rewards.GetComponent<Animator>().parameters.Any(p => p.name == "ShowButtons"), 900);
		Assert.Equal(5000, archive.LevelsScoreProgress[drugs]);
		Assert.Equal("5000/5000", FirstScene.Get<Text>(_rewards, "_gachaPointText").text);
		Assert.Equal(1, PlayerProfile.Instance.Wallet.GachasAvailable[GameSparksManager.s_archiveGacha]);

		_leaderboard.gameObject.SetActive(true);
		RunUntil(() => _leaderboard.GetComponentsInChildren<Text>().Length > 0);
		string[] cells = _leaderboard.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
		Assert.Contains(tally.TotalScore.ToString(), cells);
		Assert.Contains("Det. Harper", cells);
	}

	[Fact]
	public void J50_ACompletedArchiveStillOpensItsBriefingAndLetsTheTutorialGoOn()
	{
		Boot();
		ArchiveManager.Instance.LevelsScoreProgress["RCG_HiddenObject_Followers_Alley"] = 5000;
		ArchiveHandler screen = ArchiveScreen("RCG_HiddenObject_Followers_Alley");
		EngineLoop.Frame();

		Assert.True(FirstScene.Get<FTUETrigger[]>(screen, "_ftueTriggers")[0].enabled);
		FirstScene.Get<Transform>(screen, "ThumbnailsContainer").GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal("RCG_HiddenObject_Followers_Alley", ArchiveManager.Instance.CurrentArchiveSceneID);
	}
}
