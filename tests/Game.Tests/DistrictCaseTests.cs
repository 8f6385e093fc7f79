/*
 * Drives district-map and case-board flows end to end, building each scene's objects in code when
 * a scene of that name loads. OnLoad stores a builder under the scene name in _scenes;
 * BuildLoadedScene, hooked to SceneManager.sceneLoaded for each test instance, runs it and moves
 * the root into the new scene. A test boots, sets the tutorial step and profile counts, registers
 * builders, calls LoadMap, then clicks labels and nodes and runs frames with RunUntil until
 * transitions settle. Builders set _map and _board for the tests to read, and assemble objects
 * inactive, filling engine-typed serialized fields by reflection before activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CasesSystem;
using SceneManagement;
using SectorProtectionSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test and disposes it afterwards, so each test has its own
/// scene builders and its own sceneLoaded subscription.
/// </summary>
public class DistrictCaseTests : GameTest, IDisposable
{
	/// <summary>The first partner case's ID, which its board scene holds as its case code.</summary>
	const string J5S = "P01_SA_J5S_";
	/// <summary>
	/// Cleared by LoadMap and set by the map builder during the scene load, so a non-null value
	/// means the newly loaded map exists; being a component, it also compares equal to null once
	/// destroyed, through UnityEngine.Object's equality.
	/// </summary>
	DistrictsHandler _map;
	/// <summary>
	/// Set by BuildBoard or BuildGeneratedBoard whenever a board scene loads; the waits pair it
	/// with IsInitialized and a finished transition before a test touches the board.
	/// </summary>
	CaseBoardNodesHandler _board;
	/// <summary>
	/// Keyed by the enum member name, which BuildLoadedScene compares with Scene.name; registering
	/// a scene again replaces its builder, as each LoadMap call does for the map.
	/// </summary>
	readonly Dictionary<string, Func<GameObject>> _scenes = new Dictionary<string, Func<GameObject>>();

	public DistrictCaseTests()
	{
		// Per-instance subscription; Dispose removes it so this test's builders never run for
		// scene loads in later tests.
		SceneManager.sceneLoaded += BuildLoadedScene;
	}

	/// <summary>
	/// The builder runs on every load, so reloads and returns to the map get fresh objects; moving
	/// the root into the loaded scene ties its lifetime to that scene.
	/// </summary>
	void BuildLoadedScene(Scene scene, LoadSceneMode mode)
	{
		Func<GameObject> build;
		if (_scenes.TryGetValue(scene.name, out build))
			SceneManager.MoveGameObjectToScene(build(), scene);
	}

	void IDisposable.Dispose()
	{
		// The hook is removed first, so no builder fires while the rest of the teardown runs.
		SceneManager.sceneLoaded -= BuildLoadedScene;
		Dispose();
	}

	/// <summary>The scene's objects are made each time it loads, as its scene file holds them.</summary>
	void OnLoad(SceneIndexEnum scene, Func<GameObject> build)
	{
		// Must run before the load that needs it: a scene loaded with no builder under its name
		// stays empty.
		_scenes[scene.ToString()] = build;
	}

	#region J34 District map

	[Fact]
	public void J34_MapStartsSectorsStationAndProtectionThenChainsTheStartupPopups()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_FirstEntryToPartner;
		// Three sectors of two sub-sectors each.
		LoadMap(3, 2);

		Assert.Equal("D0", PlayerProfile.Instance.LatestActiveDistrict);
		// Sector states come in hierarchy order, S0 to S2 as BuildMap adds them; only S0 starts
		// open on this profile.
		Assert.Equal(new[] { SectorPresenter.SectorState.Available, SectorPresenter.SectorState.Locked, SectorPresenter.SectorState.Locked },
			_map.GetComponentsInChildren<SectorPresenter>(true).Select(s => s.State));
		// Sub-sector presenters are listed depth-first: S0's Ss0 and Ss1 are 0 and 1, S1's Ss0 is
		// 2, so index 3 is S1's second sub-sector, D0S1Ss1.
		Assert.Equal("D0S1Ss1", _map.GetComponentsInChildren<SubSectorPresenter>(true)[3].FullID);
		Assert.Equal(1, PoliceStationManager.Instance.GetStationData("D0").Level);
		Assert.Equal(1, _map.GetSectorsAvailableForProtectionInDistrict());
		Assert.True(DistrictSceneController.s_sceneLoaded);
		// the first popup of the chain that can show is opened: the daily reward
		Assert.Equal(SceneIndexEnum.DailyRewardScreen, TopModel().sceneIndex);
	}

	[Fact]
	public void J34_AfterTheStarterPackEachFocusOfTheMapOpensTheNextPopupAndEarlyTutorialStepsOpenNone()
	{
		Boot();
		// Below the first-entry step the map opens no popup, which the next assertion checks on a
		// one-sector map.
		FTUEManager.Instance.FtueStep = Constants.FTUE_FirstEntryToPartner - 1;
		LoadMap(1, 1);
		Assert.False(SceneTransitionManager.Instance.IsAnyAdditiveSceneActive());

		// Past the forced steps and with a common gacha in the wallet, the reload starts the chain
		// at the starter pack.
		FTUEManager.Instance.FtueStep = Constants.FTUE_EndForcedStep + 1;
		PlayerProfile.Instance.Wallet.GachasAvailable[GameSparksManager.s_commonGacha] = 1;
		LoadMap(1, 1);
		Assert.Equal(SceneIndexEnum.StarterPack, FirstScene.Get<SceneIndexEnum>(TopScene(), "SceneIndex"));
		// Each popup is closed and frames run until the transition manager is free, after which
		// the map has opened the next popup of the chain, in this order.
		foreach (SceneIndexEnum next in new[] { SceneIndexEnum.DailyRewardScreen, SceneIndexEnum.GenericConfirmationPopUp })
		{
			SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
			RunUntil(() => SceneTransitionManager.Instance.IsAvailableForTransition());
			Assert.Equal(next, FirstScene.Get<SceneIndexEnum>(TopScene(), "SceneIndex"));
		}
	}

	#endregion

	#region J35 Case spawning

	[Fact]
	public void J35_ProtectedSectorSpawnsItsCaseFlowAndTheSavedCasesComeBackOnTheLabels()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_CompletedHQTutorial + 2;
		LoadMap(2, 2);
		AssignmentCaseManager cases = AssignmentCaseManager.Instance;
		Assert.Empty(cases.AllCurrentAssignedCases);

		// Protecting S0 spawns its first case, an assignment, shown on exactly one active label.
		Protect(0);
		GameCase assignment = Assert.Single(cases.AllCurrentAssignedCases).Value;
		Assert.Equal(GameCase.CaseType.Assignment, assignment.CaseMapType);
		Assert.Single(_map.GetComponentsInChildren<AssigmentCaseLabel>(true), l => l.gameObject.activeSelf);
		DistrictPresenter district = _map.GetComponentInChildren<DistrictPresenter>();
		// Removing the assignment and reporting it solved moves sector 0 on: a consultant case
		// spawns with a hidden-object theme and the sector's generated count reaches 2.
		district.RemoveAssigmentCaseFromDistrict((AssignmentCase)assignment);
		district.OnNewCaseSolved();
		ConsultantCase consultant = Assert.Single(cases.CurrentConsultantCases).Value;
		Assert.Equal("RCGTheme_HiddenObject", consultant.RCGData.IdMinigameConfigurations[0].ThemeFileName);
		Assert.Equal(2, PlayerProfile.Instance.GetDistrictData("D0").GetSectorCasesGenerated("0"));

		EngineLoop.Frame();
		// After Restart a fresh map must bring the saved consultant case back on a consultant
		// label whose case info holds the same ID.
		Restart();
		LoadMap(2, 2);
		ConsultantCaseLabel label = _map.GetComponentsInChildren<ConsultantCaseLabel>(true).Single(l => l.gameObject.activeSelf);
		Assert.Equal(consultant.ID, FirstScene.Get<IConsultantInfo>(label, "_caseInfo").GetID());
	}

	[Fact]
	public void J35_CasesGoOnlyToFreeSubSectorsOfTheDistrictAndTheSectorFlowStopsAtItsEnd()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_CompletedHQTutorial + 2;
		// One sector with sub-sectors Ss0 and Ss1 only.
		LoadMap(1, 2);
		DistrictPresenter district = _map.GetComponentInChildren<DistrictPresenter>();
		// Ss7 does not exist on this map, so generation fails; Ss1 takes one case and then,
		// occupied, refuses a second.
		Assert.False(district.GenerateConsultantCaseInSubSector("D0S0Ss7"));
		Assert.True(district.GenerateConsultantCaseInSubSector("D0S0Ss1"));
		Assert.False(district.GenerateConsultantCaseInSubSector("D0S0Ss1"));
		Assert.Single(AssignmentCaseManager.Instance.AllCurrentAssignedCases);

		// i takes 1 and 2, so two more generated cases are counted for sector 0, after which the
		// sector has no next case and protecting it adds nothing to the single case already
		// listed.
		for (int i = 1; i < 3; i++)
			PlayerProfile.Instance.GetDistrictData("D0").AddSectorCasesGenerated("0");
		Assert.Null(district.GetNextCaseForSectorConfiguration(0));
		Protect(0);
		Assert.Single(AssignmentCaseManager.Instance.AllCurrentAssignedCases);
	}

	/// <summary>Puts the profile's staff card on the sector's figurine slot, as the slot's tray does.</summary>
	void Protect(int sector)
	{
		// Slots come in hierarchy order, one per sector as BuildMap adds them, so index 0 is
		// sector S0's slot.
		_map.GetComponentsInChildren<FigurineSlotController>(true)[sector].AssignStaff(PlayerProfile.Instance.GetStaff("STAFF_100"));
	}

	#endregion

	#region J36 Partner case board

	[Fact]
	public void J36_PartnerLabelOpensItsBoardWhereEachCompletedNodeUnlocksItsChildren()
	{
		MapWithPartnerCase();
		// Case labels start inactive in BuildMap, so the one active partner label is the one the
		// spawned partner case turned on.
		PartnerCaseLabel label = _map.GetComponentsInChildren<PartnerCaseLabel>(true).Single(l => l.gameObject.activeSelf);
		Assert.Equal("1", FirstScene.Get<Text>(label, "_caseIndex").text);

		label.OnCaseLabelClick();
		// Opening the board must mark the case seen and move the tutorial one step on.
		RunUntil(() => _board != null && _board.IsInitialized && !SceneTransitionManager.Instance.IsLoading);
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase(J5S));
		Assert.Equal(Constants.FTUE_FirstEntryToPartner + 1, FTUEManager.Instance.FtueStep);
		CaseNode minigame = Node("M1"), assignment = Node("A2");
		// M1 has no parent and is highlighted as the step to play; A2 sits under M1 and stays
		// locked and hidden until M1 is done.
		Assert.True(minigame.isHighlighted);
		Assert.True(assignment.IsLocked);
		Assert.False(assignment.gameObject.activeSelf);

		// A click on the locked A2 opens nothing.
		assignment.OnClick();
		Assert.False(SceneTransitionManager.Instance.IsAnyAdditiveSceneActive());
		// The briefing is on top without running frames and carries the clicked node and M1's
		// entry narrative from BuildBoard.
		minigame.OnClick();
		CaseWindowSceneModel briefing = Assert.IsType<CaseWindowSceneModel>(TopModel());
		Assert.Same(minigame, briefing.origin);
		Assert.Equal("P01_M1_In", briefing.narrativeID);

		// Refresh makes the board pick up the completion: A2, child of M1, unlocks and M1 loses
		// its highlight.
		CaseBoardProgressionManager.Instance.CompleteNode(minigame.FullNodeID, true);
		_board.Refresh();
		Assert.False(assignment.IsLocked);
		Assert.False(minigame.isHighlighted);
		// After recalculation, one of the five nodes counted as minigames is complete.
		_board.CalculateCompletionVariables();
		Assert.Equal(1f, _board.CompletedMinigames);
		Assert.Equal(5f, _board.TotalMinigames);
	}

	/// <summary>The district map and the first partner case's board scene; the first sector's flow is at its partner
	/// case, which protecting the sector spawns.</summary>
	void MapWithPartnerCase()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_FirstEntryToPartner;
		// Two generated cases leave sector 0 where J35 leaves it after its assignment and
		// consultant case, so protecting it spawns the partner case next.
		PlayerProfile.Instance.GetDistrictData("D0").AddSectorCasesGenerated("0");
		PlayerProfile.Instance.GetDistrictData("D0").AddSectorCasesGenerated("0");
		// The builder waits in _scenes until the partner label opens the board scene.
		OnLoad(SceneIndexEnum.Partner01_SA_J5S, () => BuildBoard(J5S));
		LoadMap(1, 2);
		Protect(0);
	}

	CaseNode Node(string id)
	{
		// Single throws when no node or more than one has the ID, so IDs on a board must be
		// unique.
		return _board.nodesList.Single(n => n.nodeID == id);
	}

	#endregion

	#region J37 Minigame node and task tally

	[Fact]
	public void J37_MinigameNodeBriefsLoadsItsSceneAndTheTallyRewardsAndCompletesTheNode()
	{
		MapWithPartnerCase();
		// J5S_Scan_bottle is the scene BuildBoard gives M1 as its MGScene.
		BriefingAndTaskTallyScenes(SceneIndexEnum.J5S_Scan_bottle);
		OpenBoard();

		Node("M1").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		// The briefing title shows M1's windowTitleID key as set in BuildBoard.
		Assert.Equal("Case.P01.Title", FirstScene.Get<Text>(MGBriefingWindowHandler.Instance, "WindowTitle").text);
		MinigameSceneModel minigame = PlayBriefedMinigame();
		Assert.Equal(J5S + "M1", minigame.OwnerNodeID);
		Assert.False(minigame.IsReplay);
		// Hints are set before the score is read, so the expected value and the tally see the same
		// HUD state.
		HUDManager.Instance.CurrentHints = 2;
		int score = HUDManager.Instance.GetTotalScore();
		double reputation = PlayerProfile.Instance.Reputation;
		TallyManager.Instance.DisplayTally();
		// The gain is the score times the partner factor, cut to an int: a score of 1001 with
		// factor 0.5 adds 500.
		Assert.Equal(reputation + (int)(score * GlobalConfigManager.Instance.PartnerCase.ScoreToReputationFactor), PlayerProfile.Instance.Reputation);
		Assert.Equal(1, PlayerProfile.Instance.Wallet.CommonGachaPoints);
		Assert.True(CaseBoardProgressionManager.Instance.IsNodeCompleted(J5S + "M1"));
		Assert.Equal(J5S + "M1", CaseBoardProgressionManager.Instance.lastCompletedMinigame);

		// Closing the tally returns to a freshly built board whose state comes from progression,
		// so A2 is open and one minigame counts as done.
		TallyManager.Instance.CloseTally();
		RunUntil(() => _board != null && _board.IsInitialized && !SceneTransitionManager.Instance.IsLoading);
		Assert.False(Node("A2").IsLocked);
		Assert.Equal(1f, _board.CompletedMinigames);
	}

	[Fact]
	public void J37_HiddenObjectNodeBriefsItsNextStepOnceUnlockedAndAReplayWithoutNarratives()
	{
		MapWithPartnerCase();
		// H3 has no parent, so it opens a briefing while M1 is still unplayed.
		OpenBoard();
		CaseWindowSceneModel first = ClickForBriefing("H3");
		// A first visit starts at step 0 with the entry narrative, and the energy requirement is
		// the global hidden-object cost.
		Assert.Equal(0, first.currentNodeStepIndex);
		Assert.Equal("P01_H3_In", first.narrativeID);
		Assert.Equal(GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eHidden], ((CNHOMinigame)Node("H3")).Requirements.EnergyRequirement);

		// With step 0 done and A2, the return step's prerequisite, not yet done, a click is a
		// replay: step -1 and no narrative.
		CaseBoardProgressionManager.Instance.CompleteNodeStep(J5S + "H3", 0);
		CaseWindowSceneModel replay = ClickForBriefing("H3");
		Assert.Equal(-1, replay.currentNodeStepIndex);
		Assert.Equal(string.Empty, replay.narrativeID);

		// Completing A2 opens the HOReturnStep added in BuildBoard, so the briefing moves to step
		// 1 with its Back narrative.
		CaseBoardProgressionManager.Instance.CompleteNode(J5S + "A2");
		CaseWindowSceneModel back = ClickForBriefing("H3");
		Assert.Equal(1, back.currentNodeStepIndex);
		Assert.Equal("P01_H3_Back", back.narrativeID);
	}

	CaseWindowSceneModel ClickForBriefing(string node)
	{
		// The cast expects the click to put the briefing on top at once; closing it leaves the
		// bare board for the next click.
		Node(node).OnClick();
		CaseWindowSceneModel model = (CaseWindowSceneModel)TopModel();
		SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
		return model;
	}

	#endregion

	#region J38 Assignment node on the board

	[Fact]
	public void J38_AssignmentNodeRunsItsTimerAcrossAReloadAndItsTallyUnlocksTheConclusion()
	{
		MapWithPartnerCase();
		// The TimedProcess window gets three staff slots with Remove buttons, waiting and claim
		// anchors, and a Root with a Canvas moved to first child, as CaseWindow does for its
		// handlers.
		OnLoad(SceneIndexEnum.TimedProcess, () => Window<TimedProcessWindowHandler>(h =>
		{
			FirstScene.Set(h, "_uIStaffSlots", Enumerable.Range(0, 3).Select(i => Filled<StaffSlotHandler>(h.gameObject, "Slot" + i, slot => Child(slot.gameObject, "Remove").AddComponent<Button>())).ToArray());
			FirstScene.Set(h, "_assignedStaffSlots", new[] { Child(h.gameObject, "Waiting").transform, Child(h.gameObject, "Claim").transform });
			Child(h.gameObject, "Root").AddComponent<Canvas>().transform.SetSiblingIndex(0);
		}));
		OnLoad(SceneIndexEnum.TaskTallyScreen, () => TallyScreen(TallyManager.TallyType.Assignment, Filled<SimplifiedTallyHandler>(new GameObject("TallyHandlers"), "Assignment", t =>
		{
			t._fakeStatusBar = Filled<SimulatedStatusBar>(t.gameObject, "StatusBar");
			FirstScene.Set(t, "_caseInfo", Filled<CaseInfoStep>(t.gameObject, "CaseInfo"));
		})));
		// M1 is done before the board opens, so A2 starts unlocked.
		CaseBoardProgressionManager.Instance.CompleteNode(J5S + "M1", true);
		OpenBoard();
		int energy = PlayerProfile.Instance.CurrentEnergy;

		Node("A2").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		// Starting the task must register a timer under A2's full ID and spend the assignment
		// energy cost.
		TimedProcessWindowHandler.Instance.StartTask();
		RunUntil(() => TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "A2") != null);
		Assert.Equal(energy - GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eAssignment], PlayerProfile.Instance.CurrentEnergy);

		// The reload builds a new board; the wait needs the rebuilt A2 to show as running from the
		// timer that outlived the old board.
		SceneTransitionManager.Instance.ReloadCurrentScene();
		RunUntil(() => _board != null && _board.IsInitialized && ((CNAssignment)Node("A2")).IsRunning && !SceneTransitionManager.Instance.IsLoading);
		TimeManagement.TimedTask timer = TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "A2");
		// Both times moved a minute into the past make the 30-second task already over, so the
		// next frames move A2 to step 1.
		timer.FinishTime = timer.StartTime = DateTime.Now.AddMinutes(-1);
		RunUntil(() => Node("A2").GetCurrentStepIndex() == 1);

		double reputation = PlayerProfile.Instance.Reputation;
		Node("A2").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		// Claiming pays A2's reputation reward, removes its timer and makes A2 the second
		// completed minigame.
		TimedProcessWindowHandler.Instance.Claim();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading && TopModel() is TallyManagerModel);
		Assert.Equal(reputation + ((CNAssignment)Node("A2")).RewardReputation, PlayerProfile.Instance.Reputation);
		Assert.Null(TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "A2"));
		Assert.Equal(2f, _board.CompletedMinigames);

		// Closing the tally unlocks PC4, whose parent is A2.
		TallyManager.Instance.CloseTally();
		Assert.False(Node("PC4").IsLocked);
	}

	#endregion

	#region J39 Conclusions

	[Fact]
	public void J39_ConclusionsCompleteTheirNodeAndThePartialConclusionTallyClosesTheCase()
	{
		MapWithPartnerCase();
		OnLoad(SceneIndexEnum.ConclusionWindow, () => CaseWindow<ConclusionWindowHandler>());
		OnLoad(SceneIndexEnum.PartialConclusionWindow, () => CaseWindow<PartialConclusionWindowHandler>());
		OnLoad(SceneIndexEnum.TaskTallyScreen, () => TallyScreen(TallyManager.TallyType.PartialConclusion, Filled<PartialConclusionTallyHandler>(new GameObject("TallyHandlers"), "Partial", t =>
		{
			t._fakeStatusBar = Filled<SimulatedStatusBar>(t.gameObject, "StatusBar");
			FirstScene.Set(t, "_caseInfoStep", Filled<CaseInfoStep>(t.gameObject, "CaseInfo"));
			FirstScene.Set(t, "_softAndRepStep", Filled<MultipleRollUpLabelStep>(t.gameObject, "Rewards"));
		})));
		// M1 and A2 done open C8, under M1, and PC4, under A2.
		CaseBoardProgressionManager.Instance.CompleteNode(J5S + "M1", true);
		CaseBoardProgressionManager.Instance.CompleteNode(J5S + "A2");
		OpenBoard();

		// Opening C8 completes it with no further input; S5 stays locked because its parent is
		// PC4.
		Node("C8").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		Assert.Equal("P01.Motive", FirstScene.Get<Text>(ConclusionWindowHandler.Instance, "_entry").text);
		Assert.True(CaseBoardProgressionManager.Instance.IsNodeCompleted(J5S + "C8"));
		Assert.True(Node("S5").IsLocked);

		Node("PC4").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		Assert.True(CaseBoardProgressionManager.Instance.IsNodeCompleted(J5S + "PC4"));
		float cash = PlayerProfile.Instance.SoftC;
		int safety = PlayerProfile.Instance.GetDistrictData("D0").SafetyPoints;
		// The continue button completes the case and pays sector 0's first safety rank in cash and
		// safety points.
		FirstScene.Get<Button>(PartialConclusionWindowHandler.Instance, "_continueButton").onClick.Invoke();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading && CaseBoardProgressionManager.Instance.isCaseCompleted(J5S));
		Assert.Equal(cash + GlobalConfigManager.Instance.PartnerCase.GetCashRewardPerSafetyRank(0), PlayerProfile.Instance.SoftC);
		Assert.Equal(safety + GlobalConfigManager.Instance.PartnerCase.SafetyRankPerPartner[0], PlayerProfile.Instance.GetDistrictData("D0").SafetyPoints);

		// Closing the tally goes back to the map, where the case is no longer assigned.
		TallyManager.Instance.CloseTally();
		RunUntil(() => _map != null && FirstScene.Get<bool>(_map, "_started"));
		Assert.Empty(AssignmentCaseManager.Instance.CurrentAssignedCases);
	}

	[Fact]
	public void J39_TutorialConclusionClosesThroughItsWindowIntoTheArchiveAndPlayerIdentification()
	{
		// The prologue's board, case code F00_00_ (its minigame's node is F00_00_01), as its minigame's tally returns to it.
		Boot();
		// One step before the end of player identification, closing the prologue's conclusion
		// leads into the player-identification scene.
		FTUEManager.Instance.FtueStep = Constants.FTUE_EndPlayerIdentification - 1;
		OnLoad(SceneIndexEnum.FTUE_Prologue_000, () => BuildBoard("F00_00_"));
		OnLoad(SceneIndexEnum.PartialConclusionWindow, () => CaseWindow<PartialConclusionWindowHandler>());
		CaseBoardProgressionManager.Instance.CompleteNode("F00_00_M1", true);
		// The prologue board loads straight as the main scene, not through the map.
		SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.FTUE_Prologue_000, new SceneModel { sceneIndex = SceneIndexEnum.FTUE_Prologue_000 });
		RunUntil(() => _board != null && _board.IsInitialized && !SceneTransitionManager.Instance.IsLoading);
		Assert.False(Node("F9").IsLocked);

		Node("F9").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		// Continuing closes the tutorial case: F9 completes and the case code joins both archive
		// lists.
		FirstScene.Get<Button>(PartialConclusionWindowHandler.Instance, "_continueButton").onClick.Invoke();
		RunUntil(() => TopModel() is PlayerIdentificationSceneModel);
		Assert.True(CaseBoardProgressionManager.Instance.IsNodeCompleted("F00_00_F9"));
		Assert.Contains("F00_00_", ArchiveSystem.ArchiveManager.Instance.UnlockedRCGArchives);
		Assert.Contains("F00_00_", ArchiveSystem.ArchiveManager.Instance.JustCompletedCases);
	}

	#endregion

	#region J40 Close a case

	[Fact]
	public void J40_WrongSuspectLocksTheCloseCaseNodeAndTheRightOneIsRewardedByTheCaseTally()
	{
		MapWithPartnerCase();
		OnLoad(SceneIndexEnum.CloseCaseWindow, () => CaseWindow<CloseCaseWindowHandler>(h =>
		{
			// Three toggles for two suspects, each object also carrying an Image and an Animator.
			FirstScene.Set(h, "_suspectToggles", Enumerable.Range(0, 3).Select(i => new GameObject("Suspect" + i, typeof(Image), typeof(Animator), typeof(Toggle)).GetComponent<Toggle>()).ToArray());
			// The entry prefab gets one icon per clue type, exonerating and incriminating, the two
			// EEntryType values Suspect uses.
			ProfileEntryHandler entry = Filled<ProfileEntryHandler>(h.gameObject, "EntryPrefab", e => FirstScene.Set(e, "_clueTypeIcons", new[] { Child(e.gameObject, "Exonerating").AddComponent<Image>(), Child(e.gameObject, "Incriminating").AddComponent<Image>() }));
			FirstScene.Set(h, "_entryPrefab", entry.gameObject);
		}));
		OnLoad(SceneIndexEnum.TaskTallyScreen, () => TallyScreen(TallyManager.TallyType.CaseResolved, Filled<CaseTallyHandler>(new GameObject("TallyHandlers"), "Case", t =>
		{
			t._fakeStatusBar = Filled<SimulatedStatusBar>(t.gameObject, "StatusBar");
			FirstScene.Set(t, "_caseInfoStep", Filled<CaseInfoStep>(t.gameObject, "CaseInfo"));
			FirstScene.Set(t, "_cashStep", Filled<RollUpLabelStep>(t.gameObject, "Cash"));
			FirstScene.Set(t, "_safetyStep", Filled<RollUpLabelStep>(t.gameObject, "Safety"));
		})));
		// With M1, A2 and PC4 done, the close-case node under PC4 is open, still at step 0.
		foreach (string node in new[] { J5S + "M1", J5S + "A2", J5S + "PC4" })
			CaseBoardProgressionManager.Instance.CompleteNode(node);
		OpenBoard();
		CloseCaseWindowHandler window = OpenCloseCaseWindow();
		// Suspects follow nodesList order, S5 Ann then S6 Bob.
		Assert.Equal(new[] { "Ann", "Bob" }, _board.SuspectsInfoList.Select(p => p.Name));
		Assert.Equal(0, CaseBoardProgressionManager.Instance.GetLastCompletedNodeStepIndex(J5S + "CC7"));

		// Bob was set up as not guilty, so accusing him fails.
		window.SelectSuspect(1);
		Assert.Equal("Bob", FirstScene.Get<Text>(window, "_name").text);
		window.Accuse();
		// A wrong accusation starts a fail-lock timer under CC7's ID and leaves the node
		// incomplete; while the timer runs, a click on CC7 opens nothing.
		RunUntil(() => TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "CC7") != null);
		Assert.False(CaseBoardProgressionManager.Instance.IsNodeCompleted(J5S + "CC7"));
		SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
		RunUntil(() => !SceneTransitionManager.Instance.IsAnyAdditiveSceneActive() && SceneTransitionManager.Instance.IsAvailableForTransition());
		Node("CC7").OnClick();
		Assert.False(SceneTransitionManager.Instance.IsAnyAdditiveSceneActive());
		TimeManagement.TimedTask failLock = TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "CC7");
		// Backdating ends the five-minute lock at once, and the following frames remove the timer.
		failLock.FinishTime = failLock.StartTime = DateTime.Now.AddMinutes(-1);
		RunUntil(() => TimeManagement.TimeManager.Instance.GetTaskWithId(J5S + "CC7") == null);

		window = OpenCloseCaseWindow();
		float cash = PlayerProfile.Instance.SoftC;
		// Ann is guilty, so this accusation completes CC7 and closes the case.
		window.SelectSuspect(0);
		string log = Logged(() =>
		{
			window.Accuse();
			RunUntil(() => !SceneTransitionManager.Instance.IsLoading && CaseBoardProgressionManager.Instance.isCaseCompleted(J5S));
		});
		Assert.True(CaseBoardProgressionManager.Instance.IsNodeCompleted(J5S + "CC7"));
		Assert.Equal(cash + GlobalConfigManager.Instance.PartnerCase.GetCashRewardPerSafetyRank(0), PlayerProfile.Instance.SoftC);
		Assert.Equal(1, TimeOfferManager.Instance.PartnerCasesCompleted);
		// The partner achievement is the first partner case closed; the case's archive opens.
		Assert.Contains("ReportProgress ach_partner 100", log);
		// The archive entry is J5S without its leading P and trailing underscore.
		Assert.Contains("01_SA_J5S", ArchiveSystem.ArchiveManager.Instance.UnlockedPartnerArchives);

		TallyManager.Instance.CloseTally();
		RunUntil(() => _map != null && FirstScene.Get<bool>(_map, "_started"));
	}

	CloseCaseWindowHandler OpenCloseCaseWindow()
	{
		Node("CC7").OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		return CloseCaseWindowHandler.Instance;
	}

	#endregion

	#region J41 Consultant case

	[Fact]
	public void J41_ConsultantLabelBriefsItsMinigameAndAGeneratedBoardClosesThroughItsTally()
	{
		ConsultantCase mapCase = MapWithConsultantCase();
		// The map label opens the briefing at once; its origin is a minigame node flagged as
		// started from the map.
		CaseWindowSceneModel briefing = OpenMapConsultantBriefing();
		AssignmentCaseManager cases = AssignmentCaseManager.Instance;
		Assert.Same(mapCase, cases.CurrentConsultantInfo);
		Assert.True(((CNMinigame)briefing.origin).TriggerFromDistrictMap);
		Assert.Equal("RCGTheme_HiddenObject", briefing.config.RawTheme.name);

		OnLoad(SceneIndexEnum.ConsultantCaseBriefingWindow, () => Window<ConsultantBriefingWindowHandler>(ConsultantBriefing));
		OnLoad(SceneIndexEnum.RCG_Caseboard, BuildGeneratedBoard);
		OnLoad(SceneIndexEnum.NarrativeBottom, BuildNarrative);
		OnLoad(SceneIndexEnum.TaskTallyScreen, () => TallyScreen(TallyManager.TallyType.RCGStat, Filled<RCGCaseTallyHandler>(new GameObject("TallyHandlers"), "RCG", t =>
		{
			t._fakeStatusBar = Filled<SimulatedStatusBar>(t.gameObject, "StatusBar");
			FirstScene.Set(t, "_caseInfoStep", Filled<CaseInfoStep>(t.gameObject, "CaseInfo"));
			FirstScene.Set(t, "_softAndRepStep", Filled<MultipleRollUpLabelStep>(t.gameObject, "Rewards"));
		})));
		// A fixed seed makes the generated case the same on every run.
		UnityEngine.Random.InitState(7);
		ConsultantCase boardCase = new ConsultantCase { ID = "RCG_Board", RCGData = new RandomCaseGeneration.RCGeneratorLogic(cases.AttributesDatabase, cases.OriginatorNarrativeDatabase, cases.NamesDatabase).GenerateRandomCaseData("RCG_Board") };
		// The generated case is handed straight to the briefing window rather than coming from the
		// map.
		SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ConsultantCaseBriefingWindow, new RCGWindowSceneModel { coreData = boardCase, rcgAttributesDatabase = cases.AttributesDatabase, rcgOriginatorDatabase = cases.OriginatorNarrativeDatabase });
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		ConsultantBriefingWindowHandler.Instance.LoadCase();
		RunUntil(() => _board != null && _board.IsInitialized && !SceneTransitionManager.Instance.IsLoading);
		Assert.Equal("RCG_Board", _board.caseCode);
		Assert.True(cases.HasSeenCase("RCG_Board"));
		// Task nodes beyond the case's configurations are disabled, so the enabled ones match the
		// configuration count, at most the six BuildGeneratedBoard makes.
		RCGMinigame[] tasks = _board.nodesList.OfType<RCGMinigame>().Where(n => !n.isDisabled).ToArray();
		Assert.Equal(boardCase.RCGData.IdMinigameConfigurations.Count, tasks.Length);
		Assert.InRange(tasks.Length, 2, 6);
		RCGCloseCase close = ((RCGCaseBoardNodesHandler)_board).CaseCloseNode;
		Assert.True(close.IsLocked);

		// Once every enabled task is complete and the board refreshes, the close-case node opens.
		foreach (RCGMinigame task in tasks)
			CaseBoardProgressionManager.Instance.CompleteNode(task.FullNodeID, true);
		_board.Refresh();
		Assert.False(close.IsLocked);
		float cash = PlayerProfile.Instance.SoftC;
		// Closing shows a narrative first; the case completes only after FinishNarrative.
		close.OnClick();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading && NarrativesSystem.NarrativesManager.Instance.IsShowingNarrative());
		NarrativesSystem.NarrativesManager.Instance.FinishNarrative();
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading && CaseBoardProgressionManager.Instance.isCaseCompleted("RCG_Board"));
		Assert.Equal(cash + _board.GetGlobalConfigSoftCurrencyReward(), PlayerProfile.Instance.SoftC);
	}

	[Fact]
	public void J41_ConsultantMinigameFromTheMapIsTalliedAsAMapCaseAndLeavesTheMap()
	{
		ConsultantCase mapCase = MapWithConsultantCase();
		// The minigame scene comes from the briefing's hidden-object config, so the briefing is
		// opened first and the scene registered from it.
		BriefingAndTaskTallyScenes(((MGHiddenObject.RCGHiddenObjectConfig)OpenMapConsultantBriefing().config).sceneIndex);
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);

		MinigameSceneModel minigame = PlayBriefedMinigame();
		// A minigame started from the map is tallied as the map case: the case completes, leaves
		// the consultant list and counts as completed for sector 0.
		Assert.True(minigame.IsTriggeredFromMap);
		TallyManager.Instance.DisplayTally();
		Assert.True(CaseBoardProgressionManager.Instance.isCaseCompleted(mapCase.ID));
		TallyManager.Instance.CloseTally();
		RunUntil(() => _map != null && FirstScene.Get<bool>(_map, "_started"));
		Assert.DoesNotContain(mapCase.ID, AssignmentCaseManager.Instance.CurrentConsultantCases.Values.Select(c => c.ID));
		Assert.Equal(1, PlayerProfile.Instance.GetDistrictData("D0").GetSectorCasesCompleted("0"));
	}

	/// <summary>The map with the first sector's flow at its consultant case, which protecting the sector spawns.</summary>
	ConsultantCase MapWithConsultantCase()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_EndForcedStep + 1;
		// One generated case puts sector 0 where J35's assignment leaves it, so protecting spawns
		// the consultant case.
		PlayerProfile.Instance.GetDistrictData("D0").AddSectorCasesGenerated("0");
		LoadMap(1, 2);
		Protect(0);
		return Assert.Single(AssignmentCaseManager.Instance.CurrentConsultantCases).Value;
	}

	CaseWindowSceneModel OpenMapConsultantBriefing()
	{
		// IsType asserts the briefing model is on top straight after the click, with no frames
		// run.
		_map.GetComponentsInChildren<ConsultantCaseLabel>(true).Single(l => l.gameObject.activeSelf).OnCaseLabelClick();
		return Assert.IsType<CaseWindowSceneModel>(TopModel());
	}

	static void ConsultantBriefing(ConsultantBriefingWindowHandler window)
	{
		Child(window.gameObject, "Root").transform.SetSiblingIndex(0);
		// Each presenter gets its own four labels; only the child names repeat between victim and
		// suspect.
		foreach (string field in new[] { "_victimPresenter", "_suspectPresenter" })
			FirstScene.Set(window, field, new ConsultantBriefingWindowHandler.PersonPresenter { Surname = Label(window, "Surname"), Lastname = Label(window, "Lastname"), Age = Label(window, "Age"), Gender = Label(window, "Gender") });
		FirstScene.Set(window, "_briefingNarrative", new ConsultantBriefingWindowHandler.NarrativePresenter { OriginatorImage = Child(window.gameObject, "Originator").AddComponent<Image>(), OriginatorName = Label(window, "Name"), OriginatorJobDesc = Label(window, "Job"), NarrativeText = Label(window, "Text") });
	}

	static Text Label(Component parent, string name)
	{
		return Child(parent.gameObject, name).AddComponent<Text>();
	}

	/// <summary>The generated case board: six task nodes in a row (those past the case's tasks are hidden) and the close-case node.</summary>
	GameObject BuildGeneratedBoard()
	{
		GameObject root = new GameObject("GeneratedBoard");
		root.SetActive(false);
		Fill(root.AddComponent<RCGCaseBoardSceneController>());
		RCGCaseBoardNodesHandler handler = root.AddComponent<RCGCaseBoardNodesHandler>();
		// _board is set before activation, so waits see it at once but hold until IsInitialized.
		_board = handler;
		root.AddComponent<CaseBoardBranchesDrawer>();
		handler.lockedNodePrefab = Child(root, "LockedNode");
		handler.caseboardMargins = Child(root, "Margins").AddComponent<RectTransform>();
		handler.RCGIconDB = AssignmentCaseManager.Instance.MinigameIconsByTypeForMap;
		Filled<CaseDetailCard>(root, "Detail");
		Filled<RCGCaseDetailName>(root, "CaseName", n => FirstScene.Set(n, "_randomCaseNameFormat", "Case {0:X}"));
		Overlay(root);
		List<CaseNode> nodes = new List<CaseNode>();
		// Task i takes task i-1 as parent and T0 none, chaining the six tasks in a row.
		for (int i = 0; i < 6; i++)
			nodes.Add(BoardNode<RCGMinigame>(root, "T" + i, i == 0 ? null : nodes[i - 1], n => n.gameObject.AddComponent<Image>()));
		// The close node has no parent here and is added last to nodesList.
		handler.CaseCloseNode = BoardNode<RCGCloseCase>(root, "Close", null, n => { });
		nodes.Add(handler.CaseCloseNode);
		handler.nodesList = nodes.ToArray();
		root.SetActive(true);
		return root;
	}

	/// <summary>The narrative scene at the bottom of the screen: text box, two portraits, no end animation.</summary>
	static GameObject BuildNarrative()
	{
		GameObject root = new GameObject("Narrative");
		root.SetActive(false);
		root.AddComponent<CanvasGroup>();
		Filled<NarrativesSystem.NarrativeSceneController>(root, "Controller", n =>
		{
			n.gameObject.AddComponent<CanvasGroup>();
			// Fill has already given _animator an Animator; setting it back to null leaves the
			// scene without an end animation.
			FirstScene.Set(n, "_animator", null);
			FirstScene.Set(n, "_charPortraits", Enumerable.Range(0, 2).Select(i => Filled<NarrativesSystem.NarrativePortrait>(n.gameObject, "Portrait" + i, p => p.gameObject.AddComponent<Image>())).ToArray());
		});
		root.SetActive(true);
		return root;
	}

	#endregion

	#region Scene objects

	/// <summary>A window scene: its controller hands the model to the handler T.</summary>
	static GameObject Window<T>(Action<T> setup) where T : Component
	{
		GameObject root = new GameObject(typeof(T).Name + "Scene");
		root.SetActive(false);
		WindowSceneController controller = root.AddComponent<WindowSceneController>();
		// The handler is built and set up under the inactive root, so the controller has
		// windowHandlerObject when it wakes.
		controller.windowHandlerObject = Filled<T>(root, typeof(T).Name, setup).gameObject;
		root.SetActive(true);
		return root;
	}

	/// <summary>The top bar and the particle manager a scene holds for the energy and currency flights.</summary>
	static void Overlay(GameObject root)
	{
		Filled<StatusBarManager>(root, "StatusBar", bar =>
		{
			Child(bar.gameObject, "Canvas").AddComponent<Canvas>();
			FirstScene.Set(bar, "_rankTierIcons", new Sprite[6]);
		});
		ParticleVFX.VFX flight = Child(root, "EnergyFlight").AddComponent<ParticleVFX.VFX>();
		Child(flight.gameObject, "Particles").AddComponent<ParticleSystem>();
		// The flight object stays inactive as a prefab; the VFX manager gets it with a pool of one
		// for the GlobalEnergyTarget effect.
		flight.gameObject.SetActive(false);
		Filled<ParticleVFX.VFXManager>(root, "VFX", vfx =>
		{
			Child(vfx.gameObject, "Camera").AddComponent<Camera>();
			// The entry is added to the list the manager already holds, read by reflection, rather
			// than replacing it.
			FirstScene.Get<List<ParticleVFX.VFXManager.VFXAsset>>(vfx, "_possibleVFXs").Add(new ParticleVFX.VFXManager.VFXAsset { VfxPrefab = flight, InitialPoolSize = 1, Type = ParticleVFX.VFX.VFXId.GlobalEnergyTarget });
		});
	}

	/// <summary>The staff tray the map and the board open for their slots, hidden under its root.</summary>
	static void Tray(GameObject root)
	{
		// Root is moved to first child, as CaseWindow does for window handlers.
		Filled<StaffTrayWindowHandler>(root, "StaffTray", t => Child(t.gameObject, "Root").transform.SetSiblingIndex(0));
	}

	/// <summary>The minigame briefing window, the minigame's scene (its controller and HUD) and the task tally screen.</summary>
	void BriefingAndTaskTallyScenes(SceneIndexEnum minigame)
	{
		OnLoad(SceneIndexEnum.MGBriefingWindow, () => CaseWindow<MGBriefingWindowHandler>(h =>
		{
			// Cleared after Fill ran, so no leaderboard prefab is left for the briefing.
			FirstScene.Set(h, "_leaderboardHandlerPrefab", null);
			FirstScene.Get<Text>(h, "UIRepMultiplier").transform.SetParent(Child(h.gameObject, "RepMultiplier").transform);
			FirstScene.Set(h, "m_UIStaffSlots", Enumerable.Range(0, 3).Select(i => Filled<StaffSlotHandler>(h.gameObject, "Slot" + i, slot => Child(slot.gameObject, "Remove").AddComponent<Button>())).ToArray());
		}));
		OnLoad(minigame, () =>
		{
			// The minigame scene is a bare SceneController plus a HUD whose timer object also gets
			// a Text.
			GameObject root = new GameObject("Minigame", typeof(SceneController));
			Filled<HUDManager>(root, "HUD", hud => FirstScene.Get<RectTransform>(hud, "_timer").gameObject.AddComponent<Text>());
			return root;
		});
		OnLoad(SceneIndexEnum.TaskTallyScreen, () => TallyScreen(TallyManager.TallyType.Task, Filled<TaskTallyHandler>(new GameObject("TallyHandlers"), "Task", t =>
		{
			t._fakeScoreBar = Filled<SimulatedScoreBar>(t.gameObject, "ScoreBar");
			t._fakeStatusBar = Filled<SimulatedStatusBar>(t.gameObject, "StatusBar");
		})));
	}

	/// <summary>From the open briefing: the briefing loads the minigame (the energy flight before it is J61's), whose
	/// controller adds its tally screen as MGController does.</summary>
	MinigameSceneModel PlayBriefedMinigame()
	{
		// The loading coroutine runs on the handler; the wait ends once the minigame's model is on
		// top and the load is done.
		MGBriefingWindowHandler.Instance.StartCoroutine(MGBriefingWindowHandler.Instance.LoadMinigameInstance());
		RunUntil(() => TopModel() is MinigameSceneModel && !SceneTransitionManager.Instance.IsLoading);
		MinigameSceneModel minigame = (MinigameSceneModel)TopModel();
		SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, new TallyManagerModel { sceneIndex = SceneIndexEnum.TaskTallyScreen, TallyModel = new TaskTallySceneModel(), TallyType = TallyManager.TallyType.Task });
		RunUntil(() => !SceneTransitionManager.Instance.IsLoading);
		return minigame;
	}

	void OpenBoard()
	{
		// The partner label is the one active label of its kind, as in J36.
		_map.GetComponentsInChildren<PartnerCaseLabel>(true).Single(l => l.gameObject.activeSelf).OnCaseLabelClick();
		RunUntil(() => _board != null && _board.IsInitialized && !SceneTransitionManager.Instance.IsLoading);
	}

	/// <summary>A case board window scene: its controller hands the model to the handler T (whose first child is its root).</summary>
	static GameObject CaseWindow<T>(Action<T> setup = null) where T : Component
	{
		GameObject root = new GameObject(typeof(T).Name + "Scene");
		root.SetActive(false);
		CaseWindowSceneController controller = root.AddComponent<CaseWindowSceneController>();
		controller.windowHandlerObject = Filled<T>(root, typeof(T).Name, h =>
		{
			// Root becomes child 0 before setup runs, so any children setup adds come after it.
			Child(h.gameObject, "Root").transform.SetSiblingIndex(0);
			if (setup != null)
				setup(h);
		}).gameObject;
		root.SetActive(true);
		return root;
	}

	/// <summary>The tally screen: its controller hands the model to the tally manager, which routes it to the handler of its type.</summary>
	static GameObject TallyScreen(TallyManager.TallyType type, Component handler)
	{
		// The handler's parent, the TallyHandlers object the callers make, becomes the scene root,
		// so the handler must already have a parent.
		GameObject root = handler.transform.parent.gameObject;
		root.SetActive(false);
		TallySceneController controller = root.AddComponent<TallySceneController>();
		TallyManager manager = Filled<TallyManager>(root, "TallyManager", m =>
		{
			Child(m.gameObject, "Canvas").AddComponent<Canvas>();
			// One element of the list's element type is made by reflection, non-public
			// constructors allowed, and tied to this tally type and handler; it is the list's only
			// entry.
			System.Collections.IList pointers = FirstScene.Get<System.Collections.IList>(m, "_talliesObjects");
			object pointer = Activator.CreateInstance(pointers.GetType().GetGenericArguments()[0], true);
			FirstScene.Set(pointer, "type", type);
			FirstScene.Set(pointer, "tallyHandler", handler.gameObject);
			pointers.Add(pointer);
		});
		controller.windowHandlerObject = manager.gameObject;
		Overlay(root);
		root.SetActive(true);
		return root;
	}

	/// <summary>A case board: a minigame, then an assignment, a partial conclusion with two suspects and the close-case node; a replayable hidden-object node on the side.</summary>
	GameObject BuildBoard(string caseCode)
	{
		GameObject root = new GameObject("Board");
		root.SetActive(false);
		root.AddComponent<CaseBoardSceneController>();
		_board = root.AddComponent<CaseBoardNodesHandler>();
		root.AddComponent<CaseBoardBranchesDrawer>();
		_board.caseCode = caseCode;
		// Every board built here uses the same name key, the prologue's included.
		_board.caseNameKey = "Case.P01";
		_board.lockedNodePrefab = Child(root, "LockedNode");
		_board.caseboardMargins = Child(root, "Margins").AddComponent<RectTransform>();
		Filled<CaseDetailCard>(root, "Detail");
		Cards(root);
		Tray(root);
		Overlay(root);
		CNMinigame m1 = BoardNode<CNMinigame>(root, "M1", null, n =>
		{
			n.windowTitleID = "Case.P01.Title";
			n.MGScene = SceneIndexEnum.J5S_Scan_bottle;
			FirstScene.Set(n, "_entryNarrativeID", "P01_M1_In");
		});
		CNAssignment a2 = BoardNode<CNAssignment>(root, "A2", m1, n =>
		{
			Child(FirstScene.Get<GameObject>(n, "_timerObject"), "Text").AddComponent<Text>();
			FirstScene.Set(n, "_assignmentTime", new TimeManagement.TimedTask { Seconds = 30 });
			n.AssignmentPrefab = Filled<AssignmentTimegateHelper>(n.gameObject, "Timegate").gameObject;
		});
		CNHOMinigame h3 = BoardNode<CNHOMinigame>(root, "H3", null, n =>
		{
			n.MGScene = SceneIndexEnum.J5S_HiddenObject;
			FirstScene.Set(n, "_entryNarrativeID", "P01_H3_In");
		});
		// The return step needs A2 and brings its own narrative; J37 relies on it being step 1.
		h3.Steps.Add(new CNHOMinigame.HOReturnStep { PrequesiteNode = a2, BeginNarrativeID = "P01_H3_Back" });
		CNConclusion c8 = BoardNode<CNConclusion>(root, "C8", m1, n => FirstScene.Set(n, "_entryKey", "P01.Motive"));
		CNFTUEConclusion f9 = BoardNode<CNFTUEConclusion>(root, "F9", c8, n => FirstScene.Set(n, "_entryKey", "P01.Tutorial"));
		CNPartialConclusion pc4 = BoardNode<CNPartialConclusion>(root, "PC4", a2, n => FirstScene.Set(n, "_entryKey", "P01.Partial"));
		CNProfile s5 = BoardNode<CNProfile>(root, "S5", pc4, n => Suspect(n, "Ann", true));
		CNProfile s6 = BoardNode<CNProfile>(root, "S6", pc4, n => Suspect(n, "Bob", false));
		CNCloseCase cc7 = BoardNode<CNCloseCase>(root, "CC7", pc4, n =>
		{
			Child(FirstScene.Get<GameObject>(n, "_timerObject"), "Text").AddComponent<Text>();
			FirstScene.Set(n, "_failLockTime", new TimeManagement.TimedTask { Minutes = 5 });
			n.SuccessNarrativeID = "P01_Solved";
			n.FailNarrativeID = "P01_WrongSuspect";
		});
		// S5 before S6 gives the suspect order Ann, Bob; Node looks nodes up by ID in this array.
		_board.nodesList = new CaseNode[] { m1, a2, h3, pc4, s5, s6, cc7, c8, f9 };
		root.SetActive(true);
		return root;
	}

	static T BoardNode<T>(GameObject board, string id, CaseNode parent, Action<T> setup) where T : CaseNode
	{
		// ID and parent are set before setup and, since Filled activates only afterwards, before
		// the node wakes.
		return Filled<T>(board, id, n =>
		{
			n.nodeID = id;
			n.Parent = parent;
			setup(n);
		});
	}

	static void Suspect(CNProfile profile, string name, bool guilty)
	{
		profile.Info.Name = name;
		profile.Info.IsGuilty = guilty;
		// Each suspect's single clue unlocks with PC4 and is incriminating only for the guilty
		// one.
		profile.Info.Entries.Add(new ProfileEntry { LocKey = name + ".Clue", UnlockingNodeID = J5S + "PC4", Type = guilty ? EEntryType.Incriminating : EEntryType.Exonerating });
	}

	void LoadMap(int sectors, int subSectors)
	{
		// Cleared first so the wait cannot pass on an earlier map; the root moved into the scene
		// is the handler's parent, the Map object.
		_map = null;
		OnLoad(SceneIndexEnum.D0_RiverDistrict, () => (_map = BuildMap(sectors, subSectors)).transform.parent.gameObject);
		SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, new DistrictSceneModel { sceneIndex = SceneIndexEnum.D0_RiverDistrict });
		RunUntil(() => _map != null && DistrictSceneController.s_sceneLoaded && FirstScene.Get<bool>(_map, "_started"));
	}

	static DistrictsHandler BuildMap(int sectors, int subSectors)
	{
		GameObject root = new GameObject("Map");
		root.SetActive(false);
		root.AddComponent<DistrictSceneController>();
		Child(root, "MapCamera").AddComponent<Camera>().gameObject.AddComponent<InputMapCamera>();
		DistrictsHandler handler = Child(root, "Districts").AddComponent<DistrictsHandler>();
		GameObject d = Child(handler.gameObject, "D0");
		DistrictPresenter district = d.AddComponent<DistrictPresenter>();
		district.UnlockOverlay = Child(d, "UnlockOverlay");
		DistrictMeshController meshes = Child(d, "Meshes").AddComponent<DistrictMeshController>();
		List<FigurineSlotController> slots = new List<FigurineSlotController>();
		// Sector s gets a mesh named Sector plus s with a slot renderer named from s+1 in two
		// digits (sector 0 gets 01_slot), and a presenter object S plus s holding figurine slot,
		// lock, progress and sub-sector labels.
		for (int s = 0; s < sectors; s++)
		{
			GameObject mesh = Child(meshes.gameObject, "Sector" + s);
			mesh.AddComponent<MeshRenderer>();
			Child(mesh, (s + 1).ToString("00") + "_slot").AddComponent<MeshRenderer>();
			mesh.AddComponent<SectorMeshController>();
			GameObject sector = Child(d, "S" + s);
			sector.AddComponent<SectorPresenter>();
			// The UI helper sits on the figurine slot's own object and is filled there.
			FigurineSlotController slot = Filled<FigurineSlotController>(sector, "Figurine", f => FirstScene.Set(f, "_uiHelper", Fill(f.gameObject.AddComponent<FigurineSlotUIHelper>())));
			slots.Add(slot);
			Filled<LockedSectorController>(sector, "Lock");
			Filled<SectorCasesUIHelper>(sector, "Progress");
			for (int ss = 0; ss < subSectors; ss++)
			{
				Child(mesh, "Ss" + ss).AddComponent<SubSectorMeshController>();
				GameObject labels = Child(Child(sector, "Ss" + ss), "Labels");
				labels.transform.parent.gameObject.AddComponent<SubSectorPresenter>();
				Filled<AssigmentCaseLabel>(labels, "Assignment");
				// Partner and consultant labels start hidden; tests find a spawned case's label as
				// the one that became active.
				Filled<PartnerCaseLabel>(labels, "Partner", l => l.gameObject.AddComponent<Animator>()).gameObject.SetActive(false);
				Filled<ConsultantCaseLabel>(labels, "Consultant", l => l.gameObject.AddComponent<Animator>()).gameObject.SetActive(false);
			}
		}
		PoliceStationHandler station = Filled<PoliceStationHandler>(d, "Station", p =>
		{
			// Fill already gave these four fields RectTransforms on their own children; each gets
			// a Label child with a Text.
			foreach (string field in new[] { "_buildButton", "_timer", "_upgradeButton", "_missionsCompletedNotif" })
				Child(FirstScene.Get<RectTransform>(p, field).gameObject, "Label").AddComponent<Text>();
			// Six building-state objects, Level0 to Level5.
			FirstScene.Set(p, "_buildingStates", Enumerable.Range(0, 6).Select(i => Child(p.gameObject, "Level" + i)).ToArray());
		});
		Cards(root);
		Tray(root);
		// The same list, in sector order, that Protect reaches through the hierarchy.
		Child(root, "Protection").AddComponent<SectorProtectionManager>().FigurineSlots = slots;
		root.SetActive(true);
		return handler;
	}

	/// <summary>The scene's card builder: colours and type icons, and the tray card prefab.</summary>
	static void Cards(GameObject root)
	{
		StaffCardBuilder cards = Child(root, "Cards").AddComponent<StaffCardBuilder>();
		FirstScene.Set(cards, "_rarityColors", new Color[5]);
		GameObject trayCard = Filled<StaffSystem.TrayMinimalStaffController>(cards.gameObject, "TrayCard").gameObject;
		trayCard.SetActive(false);
		FirstScene.Set(cards, "_trayCardMinimalPrefab", trayCard);
		System.Collections.IList icons = FirstScene.Get<System.Collections.IList>(cards, "_icons");
		foreach (StaffSystem.EStaffType type in Enum.GetValues(typeof(StaffSystem.EStaffType)))
		{
			// Elements are created through Activator with non-public constructors allowed, one per
			// EStaffType value, each tagged with its type.
			object icon = Activator.CreateInstance(icons.GetType().GetGenericArguments()[0], true);
			FirstScene.Set(icon, "type", type);
			icons.Add(icon);
		}
		// Called by hand, as Unity would after deserializing, once the lists above are in place.
		cards.OnAfterDeserialize();
	}

	/// <summary>A scene object holding T, its engine-typed serialized fields given objects of their own (as the scene file links them), then setup, then woken.</summary>
	static T Filled<T>(GameObject parent, string name, Action<T> setup = null) where T : Component
	{
		GameObject go = Child(parent, name);
		// Deactivated so the component's Awake and OnEnable wait until Fill and setup are done;
		// reactivating wakes it only if every parent is active too.
		go.SetActive(false);
		T component = Fill(go.AddComponent<T>());
		if (setup != null)
			setup(component);
		go.SetActive(true);
		return component;
	}

	static T Fill<T>(T component) where T : Component
	{
		// Walks from the concrete type up to MonoBehaviour, excluded, reading each level with
		// DeclaredOnly so private fields of base classes are reached too.
		for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips fields Unity would not serialize and fields already holding a live object,
				// so values set earlier stay.
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || (f.GetValue(component) as UnityEngine.Object) != null)
					continue;
				// A GameObject field gets a new child named after the field; an engine component
				// field gets that component on such a child, a plain Transform field a
				// RectTransform; game component types stay unset for setup. For example, a
				// RectTransform field _timer gets a child _timer with a RectTransform.
				if (f.FieldType == typeof(GameObject))
					f.SetValue(component, Child(component.gameObject, f.Name));
				else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(Component).Assembly)
					f.SetValue(component, Child(component.gameObject, f.Name).AddComponent(f.FieldType == typeof(Transform) ? typeof(RectTransform) : f.FieldType));
			}
		return component;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	/// <summary>The model of the scene on top of the transition stack (added scenes first).</summary>
	static SceneModel TopModel()
	{
		return FirstScene.Get<SceneModel>(TopScene(), "Model");
	}

	static object TopScene()
	{
		// With two added scenes it returns index 1, the one added last; with none it returns the
		// main scene.
		System.Collections.IList added = FirstScene.Get<System.Collections.IList>(SceneTransitionManager.Instance, "_additiveScenes");
		return added.Count > 0 ? added[added.Count - 1] : FirstScene.Get<object>(SceneTransitionManager.Instance, "_mainScene");
	}

	#endregion
}
