using System;
using System.Collections.Generic;
using System.Linq;
using CasesSystem;
using SceneManagement;
using SectorProtectionSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DistrictCaseTests : GameTest
{
	DistrictsHandler _map;

	#region J34 District map

	[Fact]
	public void J34_MapStartsSectorsStationAndProtectionThenChainsTheStartupPopups()
	{
		Boot();
		FTUEManager.Instance.FtueStep = Constants.FTUE_FirstEntryToPartner;
		LoadMap(3, 2);

		DistrictPresenter district = _map.GetComponentInChildren<DistrictPresenter>();
		Assert.Equal("D0", PlayerProfile.Instance.LatestActiveDistrict);
		Assert.Equal(new[] { SectorPresenter.SectorState.Available, SectorPresenter.SectorState.Locked, SectorPresenter.SectorState.Locked },
			_map.GetComponentsInChildren<SectorPresenter>(true).Select(s => s.State));
		Assert.Equal("D0S1Ss1", _map.GetComponentsInChildren<SubSectorPresenter>(true)[3].FullID);
		Assert.Equal(1, PoliceStationManager.Instance.GetStationData("D0").Level);
		Assert.Equal(1, _map.GetSectorsAvailableForProtectionInDistrict());
		Assert.True(DistrictSceneController.s_sceneLoaded);
		// the first popup of the chain that can show is opened: the daily reward
		Assert.Equal(SceneIndexEnum.DailyRewardScreen, TopModel().sceneIndex);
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

		Protect(0);
		GameCase assignment = Assert.Single(cases.AllCurrentAssignedCases).Value;
		Assert.Equal(GameCase.CaseType.Assignment, assignment.CaseMapType);
		DistrictPresenter district = _map.GetComponentInChildren<DistrictPresenter>();
		district.RemoveAssigmentCaseFromDistrict((AssignmentCase)assignment);
		district.OnNewCaseSolved();
		ConsultantCase consultant = Assert.Single(cases.CurrentConsultantCases).Value;
		Assert.Equal("RCGTheme_HiddenObject", consultant.RCGData.IdMinigameConfigurations[0].ThemeFileName);
		Assert.Equal(2, PlayerProfile.Instance.GetDistrictData("D0").GetSectorCasesGenerated("0"));

		EngineLoop.Frame();
		EngineLoop.Reset();
		FirstSceneLoaded = null;
		Boot();
		LoadMap(2, 2);
		ConsultantCaseLabel label = _map.GetComponentsInChildren<ConsultantCaseLabel>(true).Single(l => l.gameObject.activeSelf);
		Assert.Equal(consultant.ID, FirstScene.Get<IConsultantInfo>(label, "_caseInfo").GetID());
	}

	/// <summary>Puts the profile's staff card on the sector's figurine slot, as the slot's tray does.</summary>
	void Protect(int sector)
	{
		_map.GetComponentsInChildren<FigurineSlotController>(true)[sector].AssignStaff(PlayerProfile.Instance.GetStaff("STAFF_100"));
	}

	#endregion

	#region Scene objects

	/// <summary>Loads the district scene; its objects are made when it loads, as the scene file holds them.</summary>
	void LoadMap(int sectors, int subSectors)
	{
		_map = null;
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> build = null;
		build = (scene, mode) =>
		{
			SceneManager.sceneLoaded -= build;
			_map = BuildMap(sectors, subSectors);
		};
		SceneManager.sceneLoaded += build;
		SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, new DistrictSceneModel { sceneIndex = SceneIndexEnum.D0_RiverDistrict });
		RunUntil(() => _map != null && DistrictSceneController.s_sceneLoaded && FirstScene.Get<bool>(_map, "_started"));
	}

	static DistrictsHandler BuildMap(int sectors, int subSectors)
	{
		GameObject root = new GameObject("Map");
		root.SetActive(false);
		root.AddComponent<DistrictSceneController>();
		GameObject camera = Child(root, "MapCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<InputMapCamera>();
		DistrictsHandler handler = Child(root, "Districts").AddComponent<DistrictsHandler>();
		GameObject d = Child(handler.gameObject, "D0");
		DistrictPresenter district = d.AddComponent<DistrictPresenter>();
		district.UnlockOverlay = Child(d, "UnlockOverlay");
		DistrictMeshController meshes = Child(d, "Meshes").AddComponent<DistrictMeshController>();
		List<FigurineSlotController> slots = new List<FigurineSlotController>();
		for (int s = 0; s < sectors; s++)
		{
			GameObject mesh = Child(meshes.gameObject, "Sector" + s);
			mesh.AddComponent<MeshRenderer>();
			Child(mesh, (s + 1).ToString("00") + "_slot").AddComponent<MeshRenderer>();
			mesh.AddComponent<SectorMeshController>();
			GameObject sector = Child(d, "S" + s);
			sector.AddComponent<SectorPresenter>();
			slots.Add(Slot(sector));
			LockedSectorController locked = Child(sector, "Lock").AddComponent<LockedSectorController>();
			locked.lockedObject = Child(locked.gameObject, "Locked");
			locked.unlockingObject = Child(locked.gameObject, "Unlocking");
			SectorCasesUIHelper progress = Child(sector, "Progress").AddComponent<SectorCasesUIHelper>();
			FirstScene.Set(progress, "_canvas", progress.gameObject.AddComponent<Canvas>());
			FirstScene.Set(progress, "_sectorCasesText", Child(progress.gameObject, "Text").AddComponent<Text>());
			for (int ss = 0; ss < subSectors; ss++)
			{
				Child(mesh, "Ss" + ss).AddComponent<SubSectorMeshController>();
				GameObject sub = Child(sector, "Ss" + ss);
				sub.AddComponent<SubSectorPresenter>();
				GameObject labels = Child(sub, "Labels");
				AssigmentCaseLabel assignment = Child(labels, "Assignment").AddComponent<AssigmentCaseLabel>();
				foreach (string field in new[] { "Highlight", "AnimatedTimer", "DoneIcon", "WarningIcon", "LockedIcon" })
					FirstScene.Set(assignment, field, Child(assignment.gameObject, field));
				FirstScene.Set(assignment, "Thumbnail", Child(assignment.gameObject, "Thumbnail").AddComponent<Image>());
				FirstScene.Set(assignment, "TimerText", Child(assignment.gameObject, "Timer").AddComponent<Text>());
				PartnerCaseLabel partner = Child(labels, "Partner").AddComponent<PartnerCaseLabel>();
				partner.gameObject.AddComponent<Animator>();
				FirstScene.Set(partner, "_caseIndex", Child(partner.gameObject, "Index").AddComponent<Text>());
				ConsultantCaseLabel consultant = Child(labels, "Consultant").AddComponent<ConsultantCaseLabel>();
				consultant.gameObject.AddComponent<Animator>();
				FirstScene.Set(consultant, "_thumbnail", Child(consultant.gameObject, "Thumbnail").AddComponent<Image>());
				FirstScene.Set(consultant, "_thumbnailBackground", Child(consultant.gameObject, "Background").AddComponent<Image>());
				partner.gameObject.SetActive(false);
				consultant.gameObject.SetActive(false);
			}
		}
		PoliceStationHandler station = Child(d, "Station").AddComponent<PoliceStationHandler>();
		foreach (string field in new[] { "_buildButton", "_timer", "_upgradeButton" })
		{
			RectTransform rect = Child(station.gameObject, field).AddComponent<RectTransform>();
			Child(rect.gameObject, "Label").AddComponent<Text>();
			FirstScene.Set(station, field, rect);
		}
		FirstScene.Set(station, "_buildingStates", Enumerable.Range(0, 6).Select(i => Child(station.gameObject, "Level" + i)).ToArray());
		FirstScene.Set(station, "_inConstructionState", Child(station.gameObject, "Building"));
		StaffCardBuilder cards = Child(root, "Cards").AddComponent<StaffCardBuilder>();
		FirstScene.Set(cards, "_rarityColors", new Color[5]);
		System.Collections.IList icons = FirstScene.Get<System.Collections.IList>(cards, "_icons");
		foreach (StaffSystem.EStaffType type in Enum.GetValues(typeof(StaffSystem.EStaffType)))
		{
			object icon = Activator.CreateInstance(icons.GetType().GetGenericArguments()[0], true);
			FirstScene.Set(icon, "type", type);
			icons.Add(icon);
		}
		cards.OnAfterDeserialize();
		SectorProtectionManager protection = Child(root, "Protection").AddComponent<SectorProtectionManager>();
		protection.FigurineSlots = slots;
		root.SetActive(true);
		return handler;
	}

	static FigurineSlotController Slot(GameObject sector)
	{
		GameObject go = Child(sector, "Figurine");
		go.SetActive(false);
		FigurineSlotController slot = go.AddComponent<FigurineSlotController>();
		FigurineSlotUIHelper ui = go.AddComponent<FigurineSlotUIHelper>();
		FirstScene.Set(slot, "_uiHelper", ui);
		foreach (string field in new[] { "_blockedObject", "_emptyObject", "_staffObject", "_collectBtn", "_addBtn", "_rechargeBtn", "_energyBar", "_focusZone" })
			FirstScene.Set(ui, field, Child(go, field));
		foreach (string field in new[] { "_energyLbl", "_characterLevelText" })
			FirstScene.Set(ui, field, Child(go, field).AddComponent<Text>());
		foreach (string field in new[] { "_backgroundRarity", "_characterImage", "_characterTypeImage" })
			FirstScene.Set(ui, field, Child(go, field).AddComponent<Image>());
		foreach (string field in new[] { "_figurineAnimator", "_coinAnimator", "_energyBarAnimator" })
			FirstScene.Set(ui, field, Child(go, field).AddComponent<Animator>());
		FirstScene.Set(ui, "_staffParentModel", Child(go, "Model").transform);
		FirstScene.Set(ui, "_energyBarSlider", Child(go, "Slider").AddComponent<Slider>());
		go.SetActive(true);
		return slot;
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
		System.Collections.IList added = FirstScene.Get<System.Collections.IList>(SceneTransitionManager.Instance, "_additiveScenes");
		object top = added.Count > 0 ? added[added.Count - 1] : FirstScene.Get<object>(SceneTransitionManager.Instance, "_mainScene");
		return FirstScene.Get<SceneModel>(top, "Model");
	}

	#endregion
}
