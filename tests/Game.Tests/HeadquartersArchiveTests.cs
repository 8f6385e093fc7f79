/*
 * Tests that drive whole game flows (consultant briefings, the archive minigame and its tally,
 * assignments and sector upgrades on the district map, teasers, protection slots, the police
 * station and headquarters rooms, the archive screen) against scenes that are built in code rather
 * than loaded from scene files. Each test boots the game, then registers an OnSceneLoad builder
 * for a scene before it triggers the call that loads that scene, because a builder only runs on a
 * load that comes after it is registered. The builders assemble objects through Make, Add and
 * Wire, and keep the pieces the assertions need in instance fields such as _district, _sectors,
 * _rooms and _rewards. Frames are then advanced with RunUntil or EngineLoop until the state under
 * test appears.
 */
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
	static T Make<T>(GameObject parent = null, Action<T> setup = null, bool window = false) where T : Component
	{
		GameObject go = Inactive(typeof(T).Name, parent);
		// The window flag makes a Canvas object before anything else, so it is child 0. The tests
		// read transform.GetChild(0).activeSelf to tell whether a window is showing.
		if (window)
			Make<Canvas>(go);
		// Wire runs before setup, so setup finds every serialized engine reference already present
		// and only has to fill in the game-specific fields.
		T component = Add<T>(go);
		setup?.Invoke(component);
		(component as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		go.SetActive(true);
		return component;
	}

	static T Add<T>(GameObject go) where T : Component
	{
		// Unlike Make, this never touches activation. It is used on objects whose waking the
		// caller controls, such as children of a root that is still inactive.
		T component = go.AddComponent<T>();
		Wire(component, go);
		return component;
	}

#pragma warning disable SYSLIB0050 // Unity's serializer still reads these flags
	/// <summary>
	/// Walks the class chain from the component's own type upward and stops at the first engine
	/// type, so only game-declared fields are filled. It recurses into nested serializable objects
	/// with the same owner, so every child it creates hangs off that owner's transform.
	/// </summary>
	static void Wire(object target, GameObject owner)
	{
		for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type type = f.FieldType;
				object value = f.GetValue(target);
				// Skips any field a serializer would ignore: fields marked NonSerialized, and
				// non-public fields without SerializeField.
				if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
					continue;
				// Only engine-assembly components and GameObjects are created. Null fields typed
				// as game components stay null, and the builders set those themselves.
				if (value == null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly))
				{
					GameObject child = new GameObject(f.Name);
					child.transform.SetParent(owner.transform);
					// The child is named after the field. A Transform field, for example, gets the
					// new child's own transform through GetComponent, because a new GameObject
					// already has one, so nothing is added.
					f.SetValue(target, type == typeof(GameObject) ? (object)child : child.GetComponent(type) ?? child.AddComponent(type));
				}
				else if (value == null && type.IsArray)
					f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
				else if (value == null && type == typeof(string))
					f.SetValue(target, "");
				else if (type.IsClass && (type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					// The value is written back before recursing, so a freshly created instance is
					// the one that gets wired. Instances already set by field initialisers are
					// recursed into as well.
					f.SetValue(target, value = value ?? Activator.CreateInstance(type));
					Wire(value, owner);
				}
			}
	}
#pragma warning restore SYSLIB0050

	/// <summary>
	/// Adds the difference from the current balance so the balance ends exactly at cash. For
	/// example, a balance of 250 with SetCash(600) adds 350. The cast truncates any fraction of the
	/// current balance.
	/// </summary>
	static void SetCash(int cash)
	{
		PlayerProfile.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, cash - (int)PlayerProfile.Instance.SoftC, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.EGoldProductPurchasable.eNone);
	}

	static void TutorialDone()
	{
		// One past FTUE_EndForcedStep, so the flows below run with the forced tutorial steps
		// behind them.
		FTUEManager.Instance.FtueStep = Constants.FTUE_EndForcedStep + 1;
	}

	/// <summary>The card builder the screens share: a card prefab for every size, a colour per rarity and an icon per staff type.</summary>
	static void StaffCards()
	{
		// Made with no parent, once per scene build, so the screens that build cards can reach it
		// through StaffCardBuilder.Instance.
		Make<StaffCardBuilder>(null, builder =>
		{
			// A single prefab serves all five card sizes. Its TrayMinimalStaffController is wired
			// so that cards built from it carry their serialized children.
			GameObject card = GameObject.CreatePrefab("Card", typeof(Image));
			Wire(card.AddComponent<StaffSystem.TrayMinimalStaffController>(), card);
			foreach (string prefab in new[] { "_cardBigPrefab", "_cardMediumPrefab", "_cardMinimalPrefab", "_trayCardMinimalPrefab", "_collectionCardPrefab" })
				FirstScene.Set(builder, prefab, card);
			// Eight default colours, one array slot per rarity index.
			FirstScene.Set(builder, "_rarityColors", new Color[8]);
			IList icons = FirstScene.Get<IList>(builder, "_icons");
			// One TypeIconHash per EStaffType value, with only its type set. The nested type is
			// not public, so it is created and filled by reflection.
			foreach (StaffSystem.EStaffType type in Enum.GetValues(typeof(StaffSystem.EStaffType)))
			{
				object icon = Activator.CreateInstance(typeof(StaffCardBuilder).GetNestedType("TypeIconHash", BindingFlags.NonPublic));
				FirstScene.Set(icon, "type", type);
				icons.Add(icon);
			}
		});
	}

	static StaffSystem.StaffCardController Card(string staffID)
	{
		// The medium card's controller is the argument that SelectStaffMember and SelectStaff
		// take, so a staff member is chosen the way a tap on a card would choose them.
		return StaffCardBuilder.Instance.BuildMediumCard(PlayerProfile.Instance.GetStaff(staffID)).GetComponent<StaffSystem.StaffCardController>();
	}

	// J44-J48: the district map as its scene holds it: DistrictsHandler over the D0 presenter with its
	// meshes, police station and sectors (figurine slot, lock, case counter, sub-sectors with the three
	// case labels), the SectorProtectionManager holding the slots, and the effects camera.
	DistrictPresenter _district;
	/// <summary>
	/// Filled by DistrictMap's scene builder, in creation order, so _sectors[s] is sector s.
	/// </summary>
	PoliceStationHandler _station;
	List<SectorPresenter> _sectors = new List<SectorPresenter>();

	/// <summary>
	/// Registers the builder for the D0 district scene, loads it, and waits until DistrictsHandler
	/// reports it has started. The sectors and subSectors counts set how many of each the map gets.
	/// </summary>
	void DistrictMap(int sectors = 2, int subSectors = 2)
	{
		// The builder runs with the loaded scene made active, so every object created here belongs
		// to the district scene.
		OnSceneLoad(SceneIndexEnum.D0_RiverDistrict.ToString(), () =>
		{
			// The effects manager and the map input camera each get a Camera child.
			Make<ParticleVFX.VFXManager>(null, vfx => Make<Camera>(vfx.gameObject));
			Make<InputMapCamera>(null, camera => Add<Camera>(camera.gameObject));
			Make<StaffTrayWindowHandler>();
			StaffCards();
			// The status bar is built as a window with eight empty rank-tier icons.
			Make<StatusBarManager>(null, bar => FirstScene.Set(bar, "_rankTierIcons", new Sprite[8]), true);
			GameObject root = Inactive("Districts");
			Add<DistrictSceneController>(root);
			Add<DistrictsHandler>(root);
			_district = Make<DistrictPresenter>(root);
			GameObject d = _district.gameObject, mesh = Make<DistrictMeshController>(d).gameObject;
			d.SetActive(false);
			_station = Make<PoliceStationHandler>(d, station =>
			{
				// Adds a Text to each of these three wired RectTransforms so the station has
				// labels to write into.
				foreach (string field in new[] { "_timer", "_upgradeButton", "_missionsCompletedNotif" })
					FirstScene.Get<RectTransform>(station, field).gameObject.AddComponent<Text>();
				// Eight building-state objects, Level0 to Level7.
				FirstScene.Set(station, "_buildingStates", Enumerable.Range(0, 8).Select(i => new GameObject("Level" + i)).ToArray());
			});
			List<SectorProtectionSystem.FigurineSlotController> slots = new List<SectorProtectionSystem.FigurineSlotController>();
			for (int s = 0; s < sectors; s++)
			{
				// Each sector gets its own mesh controller with a MeshRenderer, under the district
				// mesh.
				GameObject sectorMesh = Make<SectorMeshController>(mesh, m => Add<MeshRenderer>(m.gameObject)).gameObject;
				// The slot object is named from the one-based sector number padded to two digits.
				// For example, s = 0 gives "01_slot".
				Add<MeshRenderer>(Inactive((s + 1).ToString("00") + "_slot", sectorMesh));
				Make<UpgradeAlternativeObjectLoader>(sectorMesh);
				SectorPresenter sector = Make<SectorPresenter>(d);
				_sectors.Add(sector);
				// The UI helper sits on the slot's own object, which is why the tests find it with
				// GetComponent on the slot.
				slots.Add(Make<SectorProtectionSystem.FigurineSlotController>(sector.gameObject, slot => FirstScene.Set(slot, "_uiHelper", Add<SectorProtectionSystem.FigurineSlotUIHelper>(slot.gameObject))));
				Make<LockedSectorController>(sector.gameObject);
				Make<SectorCasesUIHelper>(sector.gameObject);
				// A sub-sector mesh and a presenter are made in pairs, so index ss lines up in
				// both lists. Each sub-sector gets the three case labels.
				for (int ss = 0; ss < subSectors; ss++)
				{
					Make<SubSectorMeshController>(sectorMesh);
					GameObject subSector = Make<SubSectorPresenter>(sector.gameObject).gameObject;
					Make<AssigmentCaseLabel>(subSector);
					Make<PartnerCaseLabel>(subSector);
					Make<ConsultantCaseLabel>(subSector);
				}
			}
			d.SetActive(true);
			// Created once the sectors are active, holding the slots in sector order.
			Make<SectorProtectionSystem.SectorProtectionManager>(root, protection => protection.FigurineSlots = slots);
			Make<MapManagementWindowHandler>(root, map =>
			{
				map.gameObject.AddComponent<Canvas>();
				FirstScene.Set(map, "ContentAlternativePrefab", OptionPrefab());
			});
			root.SetActive(true);
		});
		// Loading through SceneTransitionManager runs the same path the game uses, which fires the
		// builder registered above.
		SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, new SceneModel { sceneIndex = SceneIndexEnum.D0_RiverDistrict });
		// The _district check makes sure the builder has run before the private _started flag is
		// read.
		RunUntil(() => _district != null && FirstScene.Get<bool>(DistrictsHandler.Instance, "_started"));
	}

	/// <summary>The saved progress of a district whose first two sectors had all their cases solved and were upgraded.</summary>
	static void CompleteTwoSectors()
	{
		// Each of sectors "0" and "1" gets three generated and three completed cases plus a
		// recorded upgrade path. Only "D0S1" is switched to Completed directly.
		DistrictData district = PlayerProfile.Instance.GetDistrictData("D0");
		foreach (string sector in new[] { "0", "1" })
		{
			for (int i = 0; i < 3; i++)
			{
				district.AddSectorCasesGenerated(sector);
				district.AddSectorCasesCompleted(sector);
			}
			district.SetSectorCompletedUpgradeData(sector, "Districts/D0/S" + sector + "/Upgrade_0");
		}
		district.ChangeSectorState("D0S1", SectorPresenter.SectorState.Completed);
	}

	// J48/J49: the headquarters scene: its police station handler, the room management window and a
	// room object per room (upgrade loader, HUD prefab with the timer label), each started by Init with
	// its saved room data as the building does when it places the room prefabs.
	List<HeadquartersSystem.RoomObjectController> _rooms = new List<HeadquartersSystem.RoomObjectController>();
	/// <summary>
	/// Set by the headquarters builder. Other tests wait for it to be non-null as the sign that the
	/// headquarters scene has loaded.
	/// </summary>
	PoliceStationHeadquartersHandler _hqStation;

	/// <summary>
	/// Only registers the builder; the caller triggers the headquarters load afterwards. With no
	/// room IDs, the scene gets just the station and the room window.
	/// </summary>
	void OnHeadquarters(params string[] roomIDs)
	{
		OnSceneLoad(SceneIndexEnum.HeadquartersMain.ToString(), () =>
		{
			// Gives the station's wired notification transform a Text to write into.
			_hqStation = Make<PoliceStationHeadquartersHandler>(null, station => FirstScene.Get<RectTransform>(station, "_missionsCompletedNotif").gameObject.AddComponent<Text>());
			Make<HeadquartersSystem.RoomManagementWindowHandler>(null, window =>
			{
				window.gameObject.AddComponent<Canvas>();
				FirstScene.Set(window, "ContentAlternativePrefab", OptionPrefab());
			});
			// All rooms share this one HUD prefab, with its timer label on a child.
			GameObject hud = GameObject.CreatePrefab("RoomHUD");
			HeadquartersSystem.RoomHUDController hudController = Add<HeadquartersSystem.RoomHUDController>(hud);
			GameObject timer = new GameObject("Timer");
			timer.transform.SetParent(hud.transform);
			FirstScene.Set(hudController, "_timerHandler", Add<HeadquartersSystem.RoomUpgradeProcessLabel>(timer));
			foreach (string id in roomIDs)
			{
				HeadquartersSystem.RoomObjectController room = Make<HeadquartersSystem.RoomObjectController>(null, r =>
				{
					Make<UpgradeAlternativeObjectLoader>(r.gameObject);
					FirstScene.Set(r, "RoomHUD", hudController);
				});
				// Init receives the room's saved data from the manager, as the building does when
				// placing rooms; the position callback does nothing.
				room.Init(HeadquartersSystem.HeadquartersManager.Instance.RoomData[id], position => { });
				_rooms.Add(room);
			}
		});
	}

	/// <summary>The upgrade option card the map and headquarters windows list.</summary>
	static GameObject OptionPrefab()
	{
		// The upgrade option card. Its handler is wired on the prefab, so every copy the windows
		// instantiate has its serialized children.
		GameObject option = GameObject.CreatePrefab("Option");
		Wire(option.AddComponent<UpgradeAlternativeHUDHandler>(), option);
		return option;
	}

	/// <summary>
	/// Deactivated before being parented, so it never wakes on its own; whoever made it decides
	/// when it activates.
	/// </summary>
	static GameObject Inactive(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent.transform);
		return go;
	}

	/// <summary>
	/// A press then a release at the origin, followed by three frames so the input handlers see
	/// both.
	/// </summary>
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
	/// <summary>
	/// These three fields are set by the tally scene's builder when MGController adds that scene.
	/// </summary>
	TallySceneController _tallyScene;
	ArchiveRewardsStep _rewards;
	LeaderboardStep _leaderboard;

	/// <summary>
	/// Registers builders for the hidden-object scene and the tally scene, sets the archive ID the
	/// tally reads, and loads the minigame. It returns once the tally scene exists and transitions
	/// are free. The returned handler is the one TallyManager maps to the Archive type.
	/// </summary>
	TaskTallyHandler PlayArchiveMinigame(string archiveID)
	{
		OnSceneLoad(SceneIndexEnum.RCG_HiddenObject_Drugs_Lair.ToString(), () =>
		{
			GameObject root = Inactive("Minigame");
			GameObject controller = Make<MinigameSceneController>(root).gameObject;
			Make<HUDManager>(root, hud => FirstScene.Get<RectTransform>(hud, "_timer").gameObject.AddComponent<Text>());
			Make<ParticleVFX.VFXManager>(root, vfx => Make<Camera>(vfx.gameObject));
			// A single block with its HUD turned off, so one MinigameBlockCompleted call finishes
			// the minigame.
			_minigame = Make<MGController>(controller, mg => FirstScene.Set(mg, "_minigameBlocks", new List<MinigameBlock> { Make<MinigameBlock>(mg.gameObject, b => b.HasHUDActive = false) }));
			root.SetActive(true);
		});
		OnSceneLoad(SceneIndexEnum.TaskTallyScreen.ToString(), () =>
		{
			GameObject root = Inactive("Tally");
			GameObject manager = Inactive("TallyManager", root);
			GameObject handler = Make<Canvas>(manager).gameObject;
			TaskTallyHandler tally = Make<TaskTallyHandler>(handler, h =>
			{
				// Public fields, so they are set directly rather than through FirstScene.
				h._fakeScoreBar = Make<SimulatedScoreBar>(h.gameObject);
				h._fakeStatusBar = Make<SimulatedStatusBar>(h.gameObject);
				_leaderboard = Make<LeaderboardStep>(h.gameObject, l =>
				{
					// The leaderboard prefab gets a row prefab with three Text cells. Its handler
					// is wired before the row is assigned, so Wire does not replace _entryPrefab
					// with a made-up child.
					GameObject board = GameObject.CreatePrefab("Leaderboard", typeof(LeaderboardHandler));
					GameObject row = GameObject.CreatePrefab("Row");
					for (int i = 0; i < 3; i++)
						new GameObject("Cell").AddComponent<Text>().transform.SetParent(row.transform);
					Wire(board.GetComponent<LeaderboardHandler>(), board);
					FirstScene.Set(board.GetComponent<LeaderboardHandler>(), "_entryPrefab", row);
					FirstScene.Set(l, "_leaderboardHandlerPrefab", board);
				});
				// Hidden until the leaderboard assertions turn it on, so the tally's own steps run
				// without it.
				_leaderboard.gameObject.SetActive(false);
				_rewards = Make<ArchiveRewardsStep>(h.gameObject, r =>
				{
					r.gameObject.AddComponent<Animator>();
					FirstScene.Set(r, "_leaderBoardStep", _leaderboard.gameObject);
				});
				// The tally's step list holds only the rewards animator.
				FirstScene.Set(h, "_tallySteps", new[] { _rewards.GetComponent<Animator>() });
			});
			TallyManager tallies = manager.AddComponent<TallyManager>();
			Wire(tallies, manager);
			// The pointer type is private and nested, so it is built by reflection. It maps
			// TallyType.Archive to the tally handler's object.
			Type pointerType = typeof(TallyManager).GetNestedType("TallyPointer", BindingFlags.NonPublic);
			object pointer = Activator.CreateInstance(pointerType);
			FirstScene.Set(pointer, "type", TallyManager.TallyType.Archive);
			FirstScene.Set(pointer, "tallyHandler", tally.gameObject);
			FirstScene.Get<IList>(tallies, "_talliesObjects").Add(pointer);
			// The scene controller treats the manager object as its window.
			_tallyScene = Make<TallySceneController>(root, c => c.windowHandlerObject = manager);
			manager.SetActive(true);
			root.SetActive(true);
		});

		ArchiveManager.Instance.CurrentArchiveSceneID = archiveID;
		// The back scene is ArchiveScreen, which is where the tally's back transition is expected
		// to land. IsArchive marks the run as an archive one.
		MinigameSceneModel model = new MinigameSceneModel("caseName", new SceneModel { sceneIndex = SceneIndexEnum.ArchiveScreen }, 0f, 0f, "", "", null, false, -1)
		{
			sceneIndex = SceneIndexEnum.RCG_HiddenObject_Drugs_Lair,
			IsArchive = true
		};
		SceneTransitionManager.Instance.LoadScene(model.sceneIndex, model);
		// Waiting for transitions to be free as well as the tally scene means both additive loads
		// have finished.
		RunUntil(() => _tallyScene != null && SceneTransitionManager.Instance.IsAvailableForTransition());
		return TallyManager.Instance.GetTallyAs<TaskTallyHandler>(TallyManager.TallyType.Archive);
	}

	[Fact]
	public void J42_SpecialConsultantBriefingShowsTheBundledCaseAndLoadsItsBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		Assert.Equal("SCC_Townsend_00", scc.ID);

		// Built as a window, so child 0 is the Canvas whose active state means the briefing is
		// showing.
		ConsultantBriefingWindowHandler window = Make<ConsultantBriefingWindowHandler>(null, null, true);
		window.ShowWindow(scc, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		// The briefing's narrative presenter, read from the window's private field.
		ConsultantBriefingWindowHandler.NarrativePresenter narrative = FirstScene.Get<ConsultantBriefingWindowHandler.NarrativePresenter>(window, "_briefingNarrative");
		Assert.Equal("Character.HomicideDet.Name", narrative.OriginatorName.text);
		Assert.Contains("Walter Hale was shot", narrative.NarrativeText.text);
		Assert.Contains("Irene Moss was the last", narrative.NarrativeText.text);
		Assert.True(window.transform.GetChild(0).gameObject.activeSelf);

		window.LoadCase();
		// After LoadCase, no district window is open and the briefing's Canvas is hidden.
		Assert.False(DistrictSceneController.IsAnyWindowOpen() || window.transform.GetChild(0).gameObject.activeSelf);
		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}

	[Fact]
	public void J42_AnUnknownPreCaseboardNarrativeStillLoadsTheSpecialBoard()
	{
		Boot();
		SpecialConsultantCase scc = AssignmentCaseManager.Instance.GetNextSpecialConsultantCase();
		// A second case with victim and suspect swapped and a pre-caseboard narrative ID that does
		// not exist. The board must still load.
		SpecialConsultantCase other = new SpecialConsultantCase
		{
			ID = "SCC_Townsend_01", CaseMapType = GameCase.CaseType.SpecialConsultant, SceneToLoad = SceneIndexEnum.SCC_Townsend_01_Caseboard_00,
			Victim = scc.Suspect, Suspect = scc.Victim, Originator = scc.Originator, StartNarrativeID = scc.StartNarrativeID, PreCaseboardNarrativeId = "SCC_NoSuchNarrative"
		};

		SpecialConsultantBriefingWindowHandler window = Make<SpecialConsultantBriefingWindowHandler>(null, null, true);
		window.ShowWindow(other, AssignmentCaseManager.Instance.AttributesDatabase, AssignmentCaseManager.Instance.OriginatorNarrativeDatabase);
		// The victim presenter shows the swapped-in person, which was the first case's suspect.
		Assert.Equal("Irene", FirstScene.Get<ConsultantBriefingWindowHandler.PersonPresenter>(window, "_victimPresenter").Surname.text);
		window.LoadCase();

		RunUntil(() => SceneManager.GetActiveScene().name == "SCC_Townsend_01_Caseboard_00");
		Assert.True(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_01"));
		// Only the case that was loaded is marked as seen, not the bundled one it was copied from.
		Assert.False(AssignmentCaseManager.Instance.HasSeenCase("SCC_Townsend_00"));
	}

	[Fact]
	public void J43_TheTallyShowsOverTheMinigameSkipsOnATapAndClosesBackToItsScreen()
	{
		Boot();
		// Reputation before the run, so the gain can be checked once the tally appears.
		double reputation = PlayerProfile.Instance.Reputation;
		TaskTallyHandler tally = PlayArchiveMinigame("RCG_HiddenObject_Drugs_Lair");
		Assert.Equal(TallyManager.TallyType.Archive, TallyManager.Instance.GetCurrentType);
		Assert.True(tally.MGModel.IsArchive);
		// The tally canvas stays hidden until the minigame's block is completed.
		Assert.False(TallyManager.Instance.Canvas.gameObject.activeSelf);

		_minigame.MinigameBlockCompleted();
		EngineLoop.Frame();
		Assert.True(TallyManager.Instance.Canvas.gameObject.activeSelf);
		Assert.True(tally.TotalScore > 0);
		Assert.True(PlayerProfile.Instance.Reputation > reputation);

		// A tap before the intro animation finishes must not skip.
		Tap();
		Assert.False(tally.Skipped);
		// Finishing the intro shows the skip button. The next tap skips and hides it.
		TallyManager.Instance.OnIntroAnimFinished();
		Assert.True(TallyManager.Instance.skipTally.gameObject.activeSelf);
		Tap();
		Assert.True(tally.Skipped);
		Assert.False(TallyManager.Instance.skipTally.gameObject.activeSelf);
		// After the skip, the score label must show the final total within 100 frames.
		RunUntil(() => FirstScene.Get<Text>(_rewards, "_scoreLabel").text == tally.TotalScore.ToString(), 100);

		_tallyScene.OnBackTransition();
		RunUntil(() => SceneManager.GetActiveScene().name == "ArchiveScreen");
	}

	[Fact]
	public void J44_AnAssignmentOnTheMapRunsWithStaffIsRushedAndPaysOnClaim()
	{
		Boot();
		TutorialDone();
		// Only STAFF_101 to STAFF_104 are added; STAFF_100 is expected to be in the roster
		// already.
		string[] staff = { "STAFF_100", "STAFF_101", "STAFF_102", "STAFF_103", "STAFF_104" };
		foreach (string id in staff.Skip(1))
			PlayerProfile.Instance.AddStaffToRoster(id);
		DistrictMap();
		_district.GenerateAssigmentCaseInSubSector("D0S0Ss0");
		_district.GenerateAssigmentCaseInSubSector("D0S0Ss1");
		AssigmentCaseLabel label = _sectors[0].SubSectors[0].GetComponentInChildren<AssigmentCaseLabel>();
		Assert.Equal(AssignmentCaseState.NotStarted, label.caseState);
		CasesSystem.AssignmentCase assignment = (CasesSystem.AssignmentCase)_sectors[0].SubSectors[0].CurrentCase;
		// The two sub-sectors must draw different cases.
		Assert.NotEqual(assignment.ID, _sectors[0].SubSectors[1].CurrentCase.ID);

		TimedProcessWindowHandler window = null;
		// The timed-process window gets two selectable staff slots, each with a Button. It also
		// gets two slot groups, "Waiting" and "Claim", each with two slots holding an inactive
		// StaffImage.
		OnSceneLoad(SceneIndexEnum.TimedProcess.ToString(), () =>
		{
			window = Make<TimedProcessWindowHandler>(null, w =>
			{
				GameObject windowRoot = w.transform.GetChild(0).gameObject;
				FirstScene.Set(w, "_uIStaffSlots", Enumerable.Range(0, 2).Select(i => Make<StaffSlotHandler>(windowRoot, slot => Make<Button>(slot.gameObject))).ToArray());
				FirstScene.Set(w, "_assignedStaffSlots", new[] { "Waiting", "Claim" }.Select(mode =>
				{
					GameObject slots = Inactive(mode, windowRoot);
					for (int i = 0; i < 2; i++)
						Inactive("StaffImage", Inactive("Slot", slots)).AddComponent<Image>();
					return slots.transform;
				}).ToArray());
			}, true);
			Make<WindowSceneController>(null, c => c.windowHandlerObject = window.gameObject);
		});
		label.OnCaseLabelClick();
		RunUntil(() => window != null && window.transform.GetChild(0).gameObject.activeSelf);

		List<string> team = new List<string>();
		// For each requirement, takes the first listed staff member not yet in the team whose type
		// matches. A requirement of type None accepts anyone.
		foreach (var requirement in assignment.StaffRequirement)
		{
			team.Add(staff.First(id => !team.Contains(id) && (requirement.TypeRequirement == StaffSystem.EStaffType.None || PlayerProfile.Instance.GetStaff(id).Type == requirement.TypeRequirement)));
			window.SelectStaffMember(Card(team.Last()));
		}
		// Selecting the same card again deselects it, so the slots are no longer all filled. A
		// third selection fills them again.
		window.SelectStaffMember(Card(team[0]));
		Assert.False(window.AreAllSlotsSelected());
		window.SelectStaffMember(Card(team[0]));
		Assert.True(window.AreAllSlotsSelected());
		int energy = PlayerProfile.Instance.CurrentEnergy;
		window.StartTask();
		RunUntil(() => label.caseState == AssignmentCaseState.InProgress);
		// Starting the task costs exactly the case's energy requirement.
		Assert.Equal(energy - assignment.EnergyRequirement, PlayerProfile.Instance.CurrentEnergy);
		Assert.All(team, id => Assert.Equal(StaffSystem.EStaffStatus.Busy, PlayerProfile.Instance.StaffRoster[id].State));

		HardCurrencyConfirmationPopupWindowHandler popup = null;
		OnSceneLoad(SceneIndexEnum.HardCurrencyConfirmPopUp.ToString(), () =>
		{
			popup = Make<HardCurrencyConfirmationPopupWindowHandler>(null, p => FirstScene.Set(p, "_popup", Make<StaffDetailConfirmHardCurrencyPopUp>(p.gameObject)), true);
			Make<WindowSceneController>(null, c => c.windowHandlerObject = popup.gameObject);
		});
		int gold = PlayerProfile.Instance.HardC;
		window.Rush();
		// Rush loads the hard-currency popup; the wait is for its Canvas to show.
		RunUntil(() => popup != null && popup.transform.GetChild(0).gameObject.activeSelf);
		FirstScene.Get<Button>(FirstScene.Get<PopupHandler>(popup, "_popup"), "_confirmButton").onClick.Invoke();
		EngineLoop.Frames(10);
		// UnityEngine.Object's == treats a destroyed object as null, so this checks that the popup
		// was destroyed after confirming. Assert.Null would not see that.
		Assert.True(popup == null);
		Assert.Equal(AssignmentCaseState.Finished, label.caseState);
		Assert.True(PlayerProfile.Instance.HardC < gold);
		Assert.True(window != null && FirstScene.Get<GameObject>(window, "_claimArea").activeInHierarchy);

		double cash = PlayerProfile.Instance.SoftC;
		int safety = PlayerProfile.Instance.GetDistrictData("D0").SafetyPoints;
		// Claiming pays cash and safety points, clears only the claimed sub-sector and leaves the
		// team resting.
		window.Claim();
		Assert.Equal(cash + assignment.SoftCurrencyReward, PlayerProfile.Instance.SoftC);
		Assert.Equal(safety + assignment.SafetyPointsReward, PlayerProfile.Instance.GetDistrictData("D0").SafetyPoints);
		Assert.Null(_sectors[0].SubSectors[0].CurrentCase);
		Assert.NotNull(_sectors[0].SubSectors[1].CurrentCase);
		Assert.All(team, id => Assert.Equal(StaffSystem.EStaffStatus.Resting, PlayerProfile.Instance.StaffRoster[id].State));
	}

	[Fact]
	public void J45_ACompletedSectorIsUpgradedWithTheChosenAlternativeAndUnlocksTheNext()
	{
		Boot();
		TutorialDone();
		DistrictMap();
		Assert.Equal(SectorPresenter.SectorState.Locked, _sectors[1].State);
		DistrictData district = PlayerProfile.Instance.GetDistrictData("D0");
		// Three cases generated and two completed. The OnNewCaseSolved call below is what
		// completes the sector.
		for (int i = 0; i < 3; i++)
			district.AddSectorCasesGenerated("0");
		district.AddSectorCasesCompleted("0");
		district.AddSectorCasesCompleted("0");
		SectorCompletedPopUp popup = null;
		OnSceneLoad(SceneIndexEnum.SectorCompletedPopUp.ToString(), () =>
		{
			popup = Make<SectorCompletedPopUp>();
			Make<WindowSceneController>(null, c => c.windowHandlerObject = popup.gameObject);
		});

		DistrictsHandler.Instance.OnNewCaseSolved();
		Assert.Equal(SectorPresenter.SectorState.Completed, _sectors[0].State);
		// The sector-completed popup must open as a district window.
		RunUntil(() => popup != null && DistrictSceneController.IsAnyWindowOpen());
		popup.HideWindow();
		MapManagementWindowHandler.Instance.OnRepairSelected();
		UpgradeAlternativeHUDHandler[] options = FirstScene.Get<Transform>(MapManagementWindowHandler.Instance, "ContentAlternativesAnchor").GetComponentsInChildren<UpgradeAlternativeHUDHandler>();
		Assert.Equal(3, options.Length);

		// With 600 cash, option 1 goes unbought: after 40 frames the sector can still be upgraded.
		// Option 0 is then bought and leaves 100, so it cost 500.
		SetCash(600);
		options[1].OnSelected();
		options[1].OnConfirmSelection();
		EngineLoop.Frames(40);
		Assert.True(_sectors[0].CanUpgrade());
		options[0].OnSelected();
		options[0].OnConfirmSelection();
		// Waits for the next sector to become available and for the unlock sequence to end.
		RunUntil(() => _sectors[1].State == SectorPresenter.SectorState.Available && !DistrictPresenter.UnlockingSector);

		Assert.Equal(100, PlayerProfile.Instance.SoftC);
		Assert.Equal("Districts/D0/S0/Upgrade_0", district.GetSectorCompletedUpgradeData("0"));
		Assert.False(_sectors[0].CanUpgrade());
	}

	[Fact]
	public void J46_ALockedSectorShowsItsTeaserAndTheNextDistrictTeaserOpensAndCloses()
	{
		Boot();
		TutorialDone();
		DistrictMap(3);
		SectorLockedInformationPopUp teaser = null;
		OnSceneLoad(SceneIndexEnum.NextSectorTeaserPopUp.ToString(), () =>
		{
			SectorLockedInformationPopUpWindowHandler handler = Make<SectorLockedInformationPopUpWindowHandler>(null, h => FirstScene.Set(h, "_popup", teaser = Make<SectorLockedInformationPopUp>(h.gameObject)));
			Make<WindowSceneController>(null, c => c.windowHandlerObject = handler.gameObject);
		});

		// Selecting locked sector 0 opens no teaser; selecting sector 2 opens it with the S03
		// description.
		_sectors[0].lockedSectorController.OnLockedSectorSelected();
		EngineLoop.Frames(3);
		Assert.Null(teaser);
		_sectors[2].lockedSectorController.OnLockedSectorSelected();
		RunUntil(() => teaser != null && teaser.gameObject.activeSelf);
		Assert.Equal("UI.NextSectorTeaser.Desc.S03", FirstScene.Get<Text>(teaser, "_descriptionText").text);
		teaser.Close();
		// Closing the teaser unloads its additive scene.
		RunUntil(() => !SceneManager.GetSceneByName("NextSectorTeaserPopUp").isLoaded);

		NextDistrictTeaserWindowHandler district = null;
		OnSceneLoad(SceneIndexEnum.NextDistrictTeaserPopUp.ToString(), () =>
		{
			district = Make<NextDistrictTeaserWindowHandler>(null, null, true);
			Make<WindowSceneController>(null, c => c.windowHandlerObject = district.gameObject);
		});
		// Loads the next-district teaser the way a LoadSceneOnClick button does, as an additive
		// window.
		Make<LoadSceneOnClick>(null, click =>
		{
			FirstScene.Set(click, "_loadMode", LoadSceneMode.Additive);
			FirstScene.Set(click, "_isWindow", true);
			FirstScene.Set(click, "_sceneToLoad", SceneIndexEnum.NextDistrictTeaserPopUp);
		}).LoadScene();
		RunUntil(() => district != null && district.transform.GetChild(0).gameObject.activeSelf && SceneTransitionManager.Instance.IsAvailableForTransition());
		district.HideWindow();
		RunUntil(() => !SceneManager.GetSceneByName("NextDistrictTeaserPopUp").isLoaded);
	}

	[Fact]
	public void J47_StaffOnTwoSectorSlotsProtectEarnCashToCollectAndLeave()
	{
		Boot();
		TutorialDone();
		PlayerProfile.Instance.AddStaffToRoster("STAFF_101");
		CompleteTwoSectors();
		DistrictMap();
		SectorProtectionSystem.FigurineSlotController[] slots = _sectors.Select(sector => sector.figurineSlot).ToArray();
		SectorProtectionSystem.FigurineSlotUIHelper[] helpers = slots.Select(slot => slot.GetComponent<SectorProtectionSystem.FigurineSlotUIHelper>()).ToArray();

		// Each AddStaff opens the tray, and SelectStaff then puts the chosen card's staff member
		// on that slot.
		helpers[0].AddStaff();
		StaffTrayWindowHandler.Instance.SelectStaff(Card("STAFF_100"));
		helpers[1].AddStaff();
		StaffTrayWindowHandler.Instance.SelectStaff(Card("STAFF_101"));
		Assert.True(slots[0].IsStaffAssigned && slots[1].IsStaffAssigned);
		Assert.Equal(StaffSystem.EStaffBusyLevel.Protecting, PlayerProfile.Instance.StaffRoster["STAFF_100"].BusyLevel);
		// The second slot belongs to sector "D0S1".
		Assert.Equal("STAFF_101", SectorProtectionSystem.SectorProtectionManager.Instance.StaffSectorAssignment["D0S1"].StaffUID);

		double cash = PlayerProfile.Instance.SoftC;
		helpers[0].Collect();
		Assert.True(StaffTrayWindowHandler.Instance.IsOpen);
		// Moves the last cycle two hours back. The wait ends once the slot has run its cycles and
		// the time since the last cycle is below one cycle again.
		slots[0].SSData.LastCycleDate = slots[0].SSData.LastCycleDate.AddHours(-2);
		RunUntil(() => (TimeManagement.TimeManager.Instance.GetCurrentTime() - slots[0].SSData.LastCycleDate).TotalMinutes < slots[0].MinutesToCycle);
		float earned = slots[0].SSData.CurrentCashGenerated;
		// Expected earnings are 60 times the staff member's rate, capped by the slot's capacity.
		// For example, a rate of 1.5 with a cap of 500 expects 90.
		Assert.Equal(Mathf.Min(60 * PlayerProfile.Instance.GetStaff("STAFF_100").CashGenerationRate, slots[0].MaxStaffCapacity), earned, 3);
		helpers[0].Collect();
		RunUntil(() => PlayerProfile.Instance.SoftC > cash);
		Assert.Equal(cash + earned, PlayerProfile.Instance.SoftC, 3);
		// Collecting moves the generated cash into the balance and resets the slot to zero.
		Assert.Equal(0f, slots[0].SSData.CurrentCashGenerated);

		helpers[1].RemoveStaff();
		Assert.False(slots[1].IsStaffAssigned);
		Assert.False(SectorProtectionSystem.SectorProtectionManager.Instance.StaffSectorAssignment.ContainsKey("D0S1"));
		// Removing staff clears the assignment entry and leaves the staff member inactive.
		Assert.Equal(StaffSystem.EStaffStatus.Inactive, PlayerProfile.Instance.StaffRoster["STAFF_101"].State);
	}

	[Fact]
	public void J47_TheFullSlotPushIsDueWhenTheSlotReachesItsCap()
	{
		Boot();
		TutorialDone();
		CompleteTwoSectors();
		DistrictMap();
		SectorProtectionSystem.FigurineSlotController slot = _sectors[0].figurineSlot;
		slot.GetComponent<SectorProtectionSystem.FigurineSlotUIHelper>().AddStaff();
		StaffTrayWindowHandler.Instance.SelectStaff(Card("STAFF_100"));
		// The most recent push with frequency "ProtectionSlotMaxCash", scheduled when the staff
		// member was placed.
		PushNotifications.PushNotificationHandler.ScheduledNotification push = PushNotifications.PushNotificationHandler.RequestedNotifications.Last(n => n.FrequencyName == "ProtectionSlotMaxCash");

		// Moves the last cycle back by the push's delay in whole seconds, so the slot should just
		// reach its cap.
		slot.SSData.LastCycleDate = slot.SSData.LastCycleDate.AddSeconds(-Math.Round((push.ExpectedDeliveryTime - push.TimePushed).TotalSeconds));
		RunUntil(() => (TimeManagement.TimeManager.Instance.GetCurrentTime() - slot.SSData.LastCycleDate).TotalMinutes < slot.MinutesToCycle);
		Assert.Equal(slot.MaxStaffCapacity, slot.SSData.CurrentCashGenerated, 3);
	}

	[Fact]
	public void J48_ThePoliceStationIsUpgradedFromItsHeadquartersWindowAndRushedToTheNextLevel()
	{
		Boot();
		TutorialDone();
		CompleteTwoSectors();
		DistrictMap();
		Assert.Equal(1, _station.Data.Level);
		Assert.Equal(3, _station.Data.CurrentMissions.Count);

		OnHeadquarters();
		_station.OpenStationScreen();
		RunUntil(() => _hqStation != null && _hqStation.Data != null);
		PoliceStationWindowHandler window = null;
		// Each call registers a fresh builder, because a builder removes itself after one load. It
		// also resets window, so the wait sees the newly built window rather than an old one.
		Action openStation = () =>
		{
			window = null;
			OnSceneLoad(SceneIndexEnum.PoliceStationPopUp.ToString(), () =>
			{
				// The station window is built with five empty level images.
				window = Make<PoliceStationWindowHandler>(null, w => FirstScene.Set(w, "_buildingLvlImages", new Sprite[5]), true);
				Make<WindowSceneController>(null, c => c.windowHandlerObject = window.gameObject);
			});
			_hqStation.OpenStationScreen();
			RunUntil(() => window != null && window.transform.GetChild(0).gameObject.activeSelf);
		};
		openStation();
		Assert.True(FirstScene.Get<GameObject>(window, "_upgradeContainer").activeSelf);

		// 1000 cash is not enough to upgrade, but 2000 is and leaves 500, so the upgrade costs
		// 1500.
		SetCash(1000);
		window.LvlUpStation();
		Assert.False(_hqStation.IsUpgrading());
		SetCash(2000);
		window.LvlUpStation();
		Assert.True(_hqStation.IsUpgrading());
		Assert.Equal(500, PlayerProfile.Instance.SoftC);

		// Waits for the popup's transitions to settle before opening the window again.
		RunUntil(() => SceneTransitionManager.Instance.IsAvailableForTransition());
		openStation();
		Assert.True(FirstScene.Get<GameObject>(window, "_rushContainer").activeSelf);
		SceneController popup = null;
		// The confirmation popup is a plain SceneController; it is confirmed through the onConfirm
		// of its scene model.
		OnSceneLoad(SceneIndexEnum.HardCurrencyConfirmPopUp.ToString(), () => popup = Make<SceneController>());
		int gold = PlayerProfile.Instance.HardC;
		window.RushLvlUp();
		RunUntil(() => popup != null && popup.GetSceneModel() != null);
		((GenericConfirmationPopupModel)popup.GetSceneModel()).onConfirm();
		RunUntil(() => _hqStation.Data.Level == 2);
		Assert.False(FirstScene.Get<GameObject>(window, "_rushContainer").activeSelf);
		Assert.True(PlayerProfile.Instance.HardC < gold);
		Assert.Equal(2, PoliceStationManager.Instance.GetStationData("D0").Level);
		// After the rush the station is at level 2 in the manager's data, with three missions
		// again.
		Assert.Equal(3, PoliceStationManager.Instance.GetStationData("D0").CurrentMissions.Count);
	}

	[Fact]
	public void J49_SolvedCasesUnlockARoomUpgradeThatIsBoughtRushedAndAnnounced()
	{
		Boot();
		TutorialDone();
		HeadquartersSystem.RoomUpgradedUnlockedPopUp unlocked = null;
		// Registered before any case is solved, because solving cases is what loads the popup.
		OnSceneLoad(SceneIndexEnum.CongratulationsPopUp.ToString(), () =>
		{
			HeadquartersSystem.RoomUpgradeUnlockedPopUpWindowHandler handler = Make<HeadquartersSystem.RoomUpgradeUnlockedPopUpWindowHandler>(null, h => FirstScene.Set(h, "_popup", unlocked = Make<HeadquartersSystem.RoomUpgradedUnlockedPopUp>(h.gameObject)));
			Make<WindowSceneController>(null, c => c.windowHandlerObject = handler.gameObject);
		});
		HeadquartersSystem.HeadquartersManager hq = HeadquartersSystem.HeadquartersManager.Instance;
		// Three solved cases make an upgrade available for ROOM_100 but not for ROOM_101.
		for (int i = 0; i < 3; i++)
			hq.OnNewCrimeSolved(true);
		Assert.True(hq.HasRoomUpgradeAvailable("ROOM_100"));
		Assert.False(hq.HasRoomUpgradeAvailable("ROOM_101"));
		RunUntil(() => unlocked != null && unlocked.gameObject.activeSelf);
		Assert.Equal("HQ.Room.Forensics", FirstScene.Get<Text>(unlocked, "_roomTitle").text);

		// The headquarters builder must exist before Confirm, which loads the headquarters scene.
		OnHeadquarters("ROOM_100", "ROOM_101");
		unlocked.Confirm();
		RunUntil(() => _rooms.Count == 2);
		HeadquartersSystem.RoomManagementWindowHandler window = HeadquartersSystem.RoomManagementWindowHandler.Instance;
		_rooms[0].OnRoomSelected();
		Assert.True(FirstScene.Get<GameObject>(window, "UpgradeMenuContainer").activeSelf);
		window.OnRepairSelected();
		UpgradeAlternativeHUDHandler[] options = FirstScene.Get<Transform>(window, "ContentAlternativesAnchor").GetComponentsInChildren<UpgradeAlternativeHUDHandler>();
		// With 600 cash, option 1 leaves the room idle. Option 0 starts the upgrade and leaves
		// 100, so it cost 500.
		SetCash(600);
		options[1].OnSelected();
		options[1].OnConfirmSelection();
		EngineLoop.Frames(40);
		Assert.Equal(HeadquartersSystem.ERoomState.Idle, _rooms[0].GetRoomState());
		options[0].OnSelected();
		options[0].OnConfirmSelection();
		RunUntil(() => _rooms[0].GetRoomState() == HeadquartersSystem.ERoomState.Upgrading);
		Assert.Equal(100, PlayerProfile.Instance.SoftC);

		HeadquartersSystem.RoomUpgradeReadySceneController ready = null;
		OnSceneLoad(SceneIndexEnum.HQRoomUpgradeReady.ToString(), () => ready = Make<HeadquartersSystem.RoomUpgradeReadySceneController>(null, r => FirstScene.Set(r, "_contentAlternativePrefab", OptionPrefab())));
		int gold = PlayerProfile.Instance.HardC;
		_rooms[0].OnRoomSelected();
		Assert.True(FirstScene.Get<GameObject>(window, "RushMenuContainer").activeSelf);
		window.OnRushSelected();
		RunUntil(() => ready != null && SceneTransitionManager.Instance.IsAvailableForTransition());
		Assert.Equal(1, _rooms[0].GetRoomLevel());
		// The rush costs 20 gold and leaves the room at level 1. The ready screen then lists three
		// options for the next level.
		Assert.Equal(gold - 20, PlayerProfile.Instance.HardC);
		Assert.Equal("HQ.Room.Forensics", FirstScene.Get<Text>(ready, "_roomNameLabel").text);
		Assert.Equal(3, FirstScene.Get<Transform>(ready, "_contentAlternativesAnchor").childCount);
		Assert.Equal(0, _rooms[1].GetRoomLevel());
	}

	[Fact]
	public void J49_ARoomUpgradeWhoseTimeRanOutWhileOnTheMapCountsAsFinished()
	{
		HeadquartersSystem.HeadquartersManager hq = HeadquartersAfter(3, "ROOM_100");
		_rooms[0].OnRoomSelected();
		BuyFirstRepair(600);
		RunUntil(() => _rooms[0].GetRoomState() == HeadquartersSystem.ERoomState.Upgrading);
		Assert.False(hq.HasAnyRoomUpgradeFinished());

		DistrictMap();
		TimeManagement.TimedTask upgrade = TimeManagement.TimeManager.Instance.GetTaskWithId("ROOM_100");
		// The room upgrade's timed task is set to have ended one second ago while the map is
		// loaded. The manager must then report a finished upgrade.
		upgrade.FinishTime = TimeManagement.TimeManager.Instance.GetCurrentTime().AddSeconds(-1);
		Assert.True(hq.HasAnyRoomUpgradeFinished());
	}

	[Fact]
	public void J49_ARoomChosenWhileAnotherRoomsWindowIsOpenIsTheOnlyOneUpgraded()
	{
		HeadquartersAfter(5, "ROOM_100", "ROOM_101");
		_rooms[0].OnRoomSelected();
		// Room 1 is selected while room 0's window is still open. The purchase must go to room 1
		// only; with 1000 cash set and 0 left, that option cost 1000.
		_rooms[1].OnRoomSelected();
		BuyFirstRepair(1000);
		RunUntil(() => _rooms[1].GetRoomState() == HeadquartersSystem.ERoomState.Upgrading);
		Assert.Equal(HeadquartersSystem.ERoomState.Idle, _rooms[0].GetRoomState());
		Assert.Equal(0, PlayerProfile.Instance.SoftC);
	}

	/// <summary>J49: the headquarters scene with these rooms, loaded after this many solved cases.</summary>
	HeadquartersSystem.HeadquartersManager HeadquartersAfter(int solvedCases, params string[] roomIDs)
	{
		// Solved cases are reported before the scene loads, so rooms start with the upgrades that
		// count unlocks.
		Boot();
		TutorialDone();
		HeadquartersSystem.HeadquartersManager hq = HeadquartersSystem.HeadquartersManager.Instance;
		for (int i = 0; i < solvedCases; i++)
			hq.OnNewCrimeSolved(false);
		OnHeadquarters(roomIDs);
		hq.LoadHeadquartersScene();
		RunUntil(() => _rooms.Count == roomIDs.Length);
		return hq;
	}

	/// <summary>J49: picks the open room window's repair and buys its first option with this much cash.</summary>
	void BuyFirstRepair(int cash)
	{
		HeadquartersSystem.RoomManagementWindowHandler window = HeadquartersSystem.RoomManagementWindowHandler.Instance;
		window.OnRepairSelected();
		// GetComponentInChildren returns the first option card under the anchor.
		UpgradeAlternativeHUDHandler option = FirstScene.Get<Transform>(window, "ContentAlternativesAnchor").GetComponentInChildren<UpgradeAlternativeHUDHandler>();
		SetCash(cash);
		option.OnSelected();
		option.OnConfirmSelection();
	}

	// J50: the archive screen's handler with its thumbnail prefab, entries and two FTUE triggers.
	ArchiveHandler ArchiveScreen(params string[] caseIDs)
	{
		GameObject thumb = GameObject.CreatePrefab("Thumbnail", typeof(Image), typeof(Button), typeof(ArchiveButton));
		thumb.GetComponent<Button>().image = thumb.GetComponent<Image>();
		// Wiring creates the ArchiveButton's child objects, so the loop that follows can give each
		// of them an Animator.
		Wire(thumb.GetComponent<ArchiveButton>(), thumb);
		foreach (Transform state in thumb.transform)
			state.gameObject.AddComponent<Animator>();
		return Make<ArchiveHandler>(null, archive =>
		{
			FirstScene.Set(archive, "ThumbnailPrefab", thumb.GetComponent<ArchiveButton>());
			// HOScene is parsed from the case ID, so every ID passed in must be a SceneIndexEnum
			// name; Enum.Parse throws otherwise.
			FirstScene.Set(archive, "EntriesList", caseIDs.Select(id => new ArchiveHandler.ArchiveEntry { CaseID = id, CaseNameLocKey = id, HOScene = (SceneIndexEnum)Enum.Parse(typeof(SceneIndexEnum), id) }).ToList());
			GameObject triggers = Inactive("FTUE", archive.gameObject);
			FirstScene.Set(archive, "_ftueTriggers", new[] { triggers.AddComponent<FTUETrigger>(), triggers.AddComponent<FTUETrigger>() });
			foreach (FTUETrigger trigger in FirstScene.Get<FTUETrigger[]>(archive, "_ftueTriggers"))
			{
				// Each trigger gets an ID made unique by its hash code. Both start disabled, so
				// the assertions can see whether the handler enables them.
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
		// The first call adds the case and returns true; a duplicate returns false.
		Assert.True(archive.CheckAndAddToJustCompletedCases(drugs));
		Assert.False(archive.CheckAndAddToJustCompletedCases(drugs));
		// The drugs case at 4990 shows as "99%", and the alley case at 5000 shows as completed.
		archive.LevelsScoreProgress[drugs] = 4990;
		archive.LevelsScoreProgress[alley] = 5000;

		ArchiveHandler screen = ArchiveScreen(drugs, hitman, alley);
		EngineLoop.Frame();
		Transform container = FirstScene.Get<Transform>(screen, "ThumbnailsContainer");
		Assert.Equal(8, container.childCount);
		// Building the screen empties the just-completed list.
		Assert.Empty(archive.JustCompletedCases);
		ArchiveButton[] buttons = container.GetComponentsInChildren<ArchiveButton>().Take(3).ToArray();
		Assert.Equal("99%", FirstScene.Get<Text>(buttons[0], "_scoreLabel").text);
		Assert.True(FirstScene.Get<GameObject>(buttons[1], "_blockedObj").activeSelf);
		Assert.True(FirstScene.Get<GameObject>(buttons[2], "_completedObj").activeSelf);

		// A click before the unlock animation is ready picks no case; after OnUnlockAnimationReady
		// it selects the drugs case.
		buttons[0].GetComponent<Button>().onClick.Invoke();
		Assert.Null(archive.CurrentArchiveSceneID);
		buttons[0].OnUnlockAnimationReady();
		buttons[0].GetComponent<Button>().onClick.Invoke();
		Assert.Equal(drugs, archive.CurrentArchiveSceneID);
		RunUntil(() => SceneManager.GetSceneByName("ArchiveMGBriefingWindow").isLoaded);

		TaskTallyHandler tally = PlayArchiveMinigame(drugs);
		_minigame.MinigameBlockCompleted();
		LevelUpSceneController levelUp = null;
		OnSceneLoad(SceneIndexEnum.ReputationLevelUp.ToString(), () => levelUp = Make<LevelUpSceneController>());
		TallyManager.Instance.OnIntroAnimFinished();
		// Waits for the level-up scene and for the point where rewards cannot be skipped, then
		// closes the level-up.
		RunUntil(() => levelUp != null && !_rewards.CanSkipRightNow());
		levelUp.OnButtonClick();
		RunUntil(() => _rewards.GetComponent<Animator>().parameters.Any(p => p.name == "ShowButtons"), 900);
		// The drugs progress goes from 4990 to 5000, and that earns one archive gacha.
		Assert.Equal(5000, archive.LevelsScoreProgress[drugs]);
		Assert.Equal("5000/5000", FirstScene.Get<Text>(_rewards, "_gachaPointText").text);
		Assert.Equal(1, PlayerProfile.Instance.Wallet.GachasAvailable[GameSparksManager.s_archiveGacha]);

		// Turning the leaderboard step on builds its rows; the cells must hold the run's score and
		// the player name.
		_leaderboard.gameObject.SetActive(true);
		RunUntil(() => _leaderboard.GetComponentsInChildren<Text>().Length > 0);
		string[] cells = _leaderboard.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
		Assert.Contains(tally.TotalScore.ToString(), cells);
		Assert.Contains("Det. Harper", cells);
	}

	[Fact]
	public void J50_ABonusAfterALevelUpKeepsCountingUpFromTheBaseGain()
	{
		Boot();
		// Brings reputation to one below the next level's threshold. For example, 40 now with a
		// threshold of 100 adds 59, giving 99. The doubled multiplier then crosses the threshold
		// during the tally.
		PlayerProfile.Instance.AddReputation(BalanceFunctionDefinitions.ReputationFunction(PlayerProfile.Instance.ReputationLevel + 1) - 1 - PlayerProfile.Instance.Reputation, false);
		PlayerProfile.Instance.Modifiers.ReputationMultiplier = 2;
		PlayArchiveMinigame("RCG_HiddenObject_Drugs_Lair");
		_minigame.MinigameBlockCompleted();
		LevelUpSceneController levelUp = null;
		OnSceneLoad(SceneIndexEnum.ReputationLevelUp.ToString(), () => levelUp = Make<LevelUpSceneController>());
		TallyManager.Instance.OnIntroAnimFinished();
		Text label = FirstScene.Get<Text>(_rewards, "_reputationLabel");
		var shown = new List<int>();
		// Records the reputation label each frame, without its leading '+', until the level-up
		// scene is built.
		RunUntil(() =>
		{
			shown.Add(int.Parse(label.text.TrimStart('+')));
			return levelUp != null;
		});
		// OrderBy is stable, so equality with the sorted copy means the shown values never went
		// down.
		Assert.Equal(shown.OrderBy(v => v), shown);
	}

	[Fact]
	public void J50_ACompletedArchiveStillOpensItsBriefingAndLetsTheTutorialGoOn()
	{
		Boot();
		ArchiveManager.Instance.LevelsScoreProgress["RCG_HiddenObject_Followers_Alley"] = 5000;
		ArchiveHandler screen = ArchiveScreen("RCG_HiddenObject_Followers_Alley");
		EngineLoop.Frame();

		// With the only case already completed, the first FTUE trigger is enabled so the tutorial
		// can continue.
		Assert.True(FirstScene.Get<FTUETrigger[]>(screen, "_ftueTriggers")[0].enabled);
		FirstScene.Get<Transform>(screen, "ThumbnailsContainer").GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal("RCG_HiddenObject_Followers_Alley", ArchiveManager.Instance.CurrentArchiveSceneID);
	}
}
