/*
 * Integration tests that drive the booted game through its narrative screens, random case
 * generation, tutorial (FTUE) triggers, caseboard task nodes, the minigame briefing, establishing
 * shots, the autopsy, the cut and extract meshes, and a few small UI helpers. OnLoad hooks
 * SceneManager.sceneLoaded so that each matching scene gets objects built inside it when it loads.
 * Build, NarrativeScreen, Briefing, Minigame and Autopsy assemble those objects and wire their
 * private fields by reflection or through FirstScene.Set. A test usually calls NarrativeScreens
 * before Boot, then advances frames with EngineLoop and RunUntil and reads private state back with
 * FirstScene.Get. _narrative is the shared handle to whichever narrative screen was built most
 * recently.
 */
using System.Collections.Generic;
using System.Linq;
using NarrativesSystem;
using RandomCaseGeneration;
using SceneManagement;
using UnityEngine;
using Xunit;

/// <summary>
/// Boot, RunUntil, OnSceneLoad and the base Dispose come from GameTest. xUnit makes a fresh
/// instance for each test and disposes it afterwards, so _onLoad and _narrative start empty in
/// every test.
/// </summary>
public class NarrativeTutorialTests : GameTest, System.IDisposable
{
	/// <summary>
	/// Holds each delegate that OnLoad added to the static sceneLoaded event, so Dispose can remove
	/// those same instances. A newly written lambda would not be equal to them and could not be
	/// unsubscribed.
	/// </summary>
	readonly List<UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode>> _onLoad = new List<UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode>>();

	/// <summary>The scene builders of this test go with it, as its scenes do.</summary>
	public new void Dispose()
	{
		// sceneLoaded is static, so any handler left attached would go on building objects into
		// scenes that later tests load.
		foreach (var handler in _onLoad)
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= handler;
		base.Dispose();
	}

	/// <summary>
	/// The narrative screen built last by NarrativeScreen. Some tests set it to null so that
	/// ReadStep waits for the next screen instead of reading the current one.
	/// </summary>
	NarrativeSceneController _narrative;

	/// <summary>
	/// Field types that Build fills with new children. A field whose type, or whose array element
	/// type, is not in this list is never touched.
	/// </summary>
	static readonly System.Type[] Wireable = { typeof(GameObject), typeof(UnityEngine.UI.Text), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Slider), typeof(Animator), typeof(RectTransform), typeof(Transform), typeof(Canvas), typeof(UnityEngine.UI.RawImage), typeof(CanvasGroup), typeof(ParticleSystem) };

	/// <summary>
	/// Adds T to a new inactive object, gives each unset UI field of it (Text, Image, Button, Slider,
	/// Animator, RectTransform, GameObject; three for an array) a child of its own, as its prefab
	/// would, then wakes it.
	/// </summary>
	static T Build<T>(string name, Transform parent = null, System.Action<T> setup = null, bool prefab = false, params string[] skip) where T : Component
	{
		// The root always carries a RectTransform, so UI children parented under it sit in a rect
		// hierarchy.
		GameObject go = prefab ? GameObject.CreatePrefab(name, typeof(RectTransform)) : new GameObject(name, typeof(RectTransform));
		// A plain object is built inactive and switched on only after wiring, so it wakes with its
		// fields already set. A prefab object takes SetActive(true) here and is never toggled
		// again below.
		go.SetActive(prefab);
		go.transform.SetParent(parent);
		T component = go.AddComponent<T>();
		// setup runs before the reflection pass, so any field it assigns counts as set and is left
		// as it is.
		if (setup != null)
			setup(component);
		// Walks T and each of its base classes up to, but not including, MonoBehaviour.
		// DeclaredOnly makes sure each field is visited at exactly one level of the hierarchy.
		for (System.Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
			{
				// Arrays are judged by their element type, so a Text[] field is filled the same
				// way as a Text field.
				System.Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				// The field is skipped if its type is not wireable, if its name is in skip, if it
				// already holds a non-empty array or any non-null value, or if it is neither
				// public nor marked [SerializeField]. An empty array counts as unset and gets
				// replaced.
				if (!Wireable.Contains(type) || skip.Contains(f.Name) || (f.GetValue(component) is System.Array a ? a.Length > 0 : f.GetValue(component) != null) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					continue;
				// Makes the i-th child for field f under go, named after the field plus the index.
				// For example, a field _label gets a child _label0.
				System.Func<int, object> child = i =>
				{
					// GameObject and Transform fields get a bare object. A RectTransform field
					// gets an object carrying an Image. Any other type is added as the child's own
					// component.
					GameObject c = type == typeof(GameObject) || type == typeof(Transform) ? new GameObject(f.Name + i) : new GameObject(f.Name + i, type == typeof(RectTransform) ? typeof(UnityEngine.UI.Image) : type);
					c.transform.SetParent(go.transform);
					// Returns the object, its transform, or the component of the field's type. For
					// a RectTransform field this is the Image object's RectTransform.
					return type == typeof(GameObject) ? (object)c : type == typeof(Transform) ? c.transform : c.GetComponent(type);
				};
				if (f.FieldType.IsArray)
				{
					// Always three elements: a Button[] field named _opts, for example, gets the
					// children _opts0, _opts1 and _opts2.
					System.Array items = System.Array.CreateInstance(type, 3);
					for (int i = 0; i < 3; i++)
						items.SetValue(child(i), i);
					f.SetValue(component, items);
				}
				else
					f.SetValue(component, child(0));
			}
		if (!prefab)
			go.SetActive(true);
		return component;
	}

	/// <summary>Puts a narrative screen into every Narrative* scene, and the autopsy prompt into SkipAutopsy, when it loads, as the scene file would.</summary>
	void NarrativeScreens()
	{
		// The prefix match means every scene whose name begins with "Narrative" gets a fresh plain
		// screen on each load, and that screen replaces _narrative.
		OnLoad("Narrative", () => NarrativeScreen<NarrativeSceneController>(null));
		// The skip-autopsy prompt is a NarrativeSceneController subclass that also needs its
		// option objects, a Next button and the names of the two narratives it can chain to. All
		// of these are set inside setup, before the root is activated.
		OnLoad("SkipAutopsy", () => NarrativeScreen<SkipAutopsySceneController>(prompt =>
		{
			foreach (string field in new[] { "_optionsButtonsRoot", "_playAutopsyObject", "_testAutopsyObject", "_skipAutopsyObject" })
				FirstScene.Set(prompt, field, new GameObject(field));
			FirstScene.Set(prompt, "_narrativeButton", new GameObject("Next", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
			// AutopsyPromptLetsTheAutopsyPlayOrSkipsItToTheBoard expects the first choice to show
			// the RCG_Minigame_In line and a skip made after the player was already asked to show
			// the RCG_Minigame_Out line.
			FirstScene.Set(prompt, "_rememberSettingsNarrative", "RCG_Minigame_In");
			FirstScene.Set(prompt, "_normalOutNarrative", "RCG_Minigame_Out");
		}));
	}

	/// <summary>
	/// Builds a narrative screen in the active scene. It is an inactive CanvasGroup root with two
	/// portraits, a plate holding the name, job and text labels, an empty helper list and a main
	/// button; setup then adds any subclass fields.
	/// </summary>
	void NarrativeScreen<T>(System.Action<T> setup) where T : NarrativeSceneController
	{
		GameObject root = new GameObject("Narrative", typeof(CanvasGroup));
		root.SetActive(false);
		T screen = root.AddComponent<T>();
		// Exactly two portrait slots, each on an object that carries an Image.
		NarrativePortrait[] portraits = new NarrativePortrait[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject portrait = new GameObject("Portrait" + i, typeof(UnityEngine.UI.Image));
			portrait.transform.SetParent(root.transform);
			portraits[i] = portrait.AddComponent<NarrativePortrait>();
		}
		FirstScene.Set(screen, "_charPortraits", portraits);
		GameObject plate = new GameObject("Plate");
		plate.transform.SetParent(root.transform);
		// The three labels share the plate as their parent. NarrativeText and the tests read
		// _textBox and _nameLabel.
		foreach (string label in new[] { "_nameLabel", "_jobLabel", "_textBox" })
		{
			GameObject text = new GameObject(label, typeof(UnityEngine.UI.Text));
			text.transform.SetParent(plate.transform);
			FirstScene.Set(screen, label, text.GetComponent<UnityEngine.UI.Text>());
		}
		// Set to an empty list rather than left null, so the screen has no dialog helpers.
		FirstScene.Set(screen, "_dialogHelpers", new List<GameObject>());
		FirstScene.Set(screen, "_mainButton", new GameObject("Button", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
		if (setup != null)
			setup(screen);
		// The root is activated last, so the screen wakes only once every field, including those
		// from setup, is in place.
		root.SetActive(true);
		// Replaces any earlier screen. A test that needs the next screen clears this field first.
		_narrative = screen;
	}

	/// <summary>
	/// The full current text of the screen's _textBox. This throws if _narrative is null, which is
	/// why the waits check for null before reading it.
	/// </summary>
	string NarrativeText { get { return FirstScene.Get<UnityEngine.UI.Text>(_narrative, "_textBox").text; } }

	/// <summary>Clicks the narrative's button until its text is shown in full (the first click ends the typing).</summary>
	void ReadStep(string text)
	{
		// Waits, with a bound of 200, until a screen exists and has started to show text.
		RunUntil(() => _narrative != null && NarrativeText.Length > 0, 200);
		// One click followed by one frame. The assertion then needs the whole line, not a partly
		// typed prefix, so the click must finish the typing at once.
		_narrative.OnButtonClick();
		EngineLoop.Frame();
		Assert.Equal(text, NarrativeText);
	}

	/// <summary>
	/// Builds a new generator over the three databases held by the booted AssignmentCaseManager, so
	/// Boot must run before this is called.
	/// </summary>
	static RCGeneratorLogic Generator()
	{
		AssignmentCaseManager cases = Singleton<AssignmentCaseManager>.Instance;
		return new RCGeneratorLogic(cases.AttributesDatabase, cases.OriginatorNarrativeDatabase, cases.NamesDatabase);
	}

	/// <summary>
	/// Checks generated case structure across three seeds, the Scan config derived from a
	/// variation, and the forced-minigame and forced-package paths.
	/// </summary>
	[Fact]
	public void J64_GeneratedCaseOpensWithHiddenObjectAndMapsEachMinigame()
	{
		Boot();
		// Fixed counts of themes and packages that the generation assertions below rely on.
		Assert.Equal(7, RCGeneratorLogic.AllThemes.Count);
		Assert.Equal(4, RCGeneratorLogic.AllPackages.Length);

		// Each seed makes Random reproducible. Every seed must give a victim and suspect with
		// different surnames, two packages starting with hidden object, three minigames starting
		// with hidden object, and three distinct variations.
		for (int seed = 1; seed <= 3; seed++)
		{
			UnityEngine.Random.InitState(seed);
			IDRCGData data = Generator().GenerateRandomCaseData("C" + seed);
			Assert.NotEqual(data.Victim.Surname, data.Suspect.Surname);
			Assert.Equal("RCGPackage_HO", data.CasePackages[0].name);
			// Safety rank 0 allows 2 tasks: the hidden-object package and one package of two minigames.
			Assert.Equal(2, data.CasePackages.Count);
			// Three configurations: one from the hidden-object package and two from the second
			// package.
			Assert.Equal(3, data.IdMinigameConfigurations.Count);
			Assert.Equal(RCGGameTypes.HiddenObject, data.IdMinigameConfigurations[0].MinigameType);
			// Counted by the value getVariation returns, so no two minigames in a case share a
			// variation.
			Assert.Equal(3, data.IdMinigameConfigurations.Select(c => c.getVariation()).Distinct().Count());
		}

		MinigameSceneModel.IDRCGMinigameConfig scan = new MinigameSceneModel.IDRCGMinigameConfig { MinigameType = RCGGameTypes.Scan, ThemeFileName = "RCGTheme_Scan", IndexInRawTheme = 0 };
		// Only InNarrative is given in the base config. The test expects it carried over, the
		// scene set to RCG_Scan, and three clue positions taken from the variation in this order.
		MGScan.RCGScanConfig scanConfig = RCGeneratorLogic.GetRCGScanConfig(scan.getVariation(), new MinigameSceneModel.RCGMinigameConfig { InNarrative = "RCG_Minigame_In" });
		Assert.Equal("RCG_Minigame_In", scanConfig.InNarrative);
		Assert.Equal(SceneIndexEnum.RCG_Scan, scanConfig.SceneIndex);
		Assert.Equal(new[] { new Vector2(0.3f, 0.4f), new Vector2(0.7f, 0.6f), new Vector2(0.5f, 0.2f) }, scanConfig.ElementsToScan.Select(e => e.CluePosition));

		// A forced minigame is copied as the case's only one; forced package names match in any case.
		IDRCGData forced = Generator().GenerateRandomCaseData("C9", null, scan);
		// The forced Scan config's theme must come through unchanged as the case's single
		// minigame.
		Assert.Equal("RCGTheme_Scan", forced.IdMinigameConfigurations.Single().ThemeFileName);
		// A lowercase name still selects RCGPackage_Records, so package matching ignores case.
		forced = Generator().GenerateRandomCaseData("C9", new List<string> { "rcgpackage_records" });
		Assert.Equal("RCGPackage_Records", forced.CasePackages.Single().name);
		// A forced package name that matches nothing makes generation return null instead of a
		// case.
		Assert.Null(Generator().GenerateRandomCaseData("C9", new List<string> { "RCGPackage_Missing" }));
	}

	/// <summary>
	/// Plays the prologue line by line, then fills the originator narrative from a generated case
	/// and checks that a narrative with no file still completes.
	/// </summary>
	[Fact]
	public void J62_PrologueNarrativePlaysStepByStepAndCaseTokensAreFilled()
	{
		// Registered before Boot, because the prologue's narrative scene opens during or straight
		// after boot and needs a screen when it loads.
		NarrativeScreens();
		Boot();

		PlayPrologue();
		// After the prologue closes, the game moves on to the PR_HiddenObject scene.
		RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PR_HiddenObject", 100);

		IDRCGData data = Generator().GenerateRandomCaseData("C1");
		// The originator narrative takes victim and suspect names from the current consultant
		// case, so that case is set before the narrative starts.
		Singleton<AssignmentCaseManager>.Instance.CurrentConsultantInfo = new CasesSystem.ConsultantCase { RCGData = data };
		Singleton<NarrativesManager>.Instance.StartNarrative(Singleton<NarrativesManager>.Instance.GetNarrativeConfig("RCG_Originator_Start"));
		// Victim and suspect names are substituted into the line, while the test expects LOC and
		// COD to stay exactly as written.
		ReadStep("We have a new case: " + data.Victim.Surname + " " + data.Victim.Lastname + " was found at LOC.");
		// Once a line is shown in full, a click moves to the next line. ReadStep then clicks once
		// more to finish typing that line.
		_narrative.OnButtonClick();
		ReadStep("Cause of death: COD. Our main suspect is " + data.Suspect.Surname + " " + data.Suspect.Lastname + ".");

		// A name with no narrative file gives an empty config: no scene opens, its completion still runs.
		NarrativeConfig missing = Singleton<NarrativesManager>.Instance.GetNarrativeConfig("RCG_No_Such_Narrative").Clone();
		bool completed = false;
		// OnComplete must return an enumerator. An empty one ends at once, so the only effect is
		// setting the flag.
		missing.OnComplete = () => { completed = true; return Enumerable.Empty<object>().GetEnumerator(); };
		Singleton<NarrativesManager>.Instance.StartNarrative(missing);
		// A single frame is enough for the completion of a narrative that has no steps to run.
		EngineLoop.Frame();
		Assert.True(completed);
	}

	[Fact]
	public void J62_AClickDuringALinesWaitShowsOnlyTheNextLine()
	{
		NarrativeScreens();
		Boot();

		// The first line is clicked past while it still waits to appear; only the second line is typed.
		RunUntil(() => _narrative != null && FirstScene.Get<UnityEngine.UI.Text>(_narrative, "_nameLabel").text.Length > 0, 200);
		// The wait keys on the name label, which is filled before the first line's text appears,
		// so this click lands during that wait.
		_narrative.OnButtonClick();
		ReadStep("The scene is still fresh. Search it carefully and bring me anything that looks out of place.");
		// Sixty more frames must neither bring back the skipped first line nor change the shown
		// text.
		EngineLoop.Frames(60);
		Assert.Equal("The scene is still fresh. Search it carefully and bring me anything that looks out of place.", NarrativeText);
	}

	/// <summary>Reads the prologue's three lines, clicking on after each, until the narrative ends.</summary>
	void PlayPrologue()
	{
		// Each line is finished with ReadStep and then clicked past. The third click ends the
		// narrative.
		ReadStep("Detective, glad you made it. A body was found by the river an hour ago.");
		_narrative.OnButtonClick();
		ReadStep("The scene is still fresh. Search it carefully and bring me anything that looks out of place.");
		_narrative.OnButtonClick();
		ReadStep("Every clue you find brings us closer to whoever did this. Let's get to work.");
		_narrative.OnButtonClick();
		// The narrative must be fully closed before the caller starts another one.
		RunUntil(() => !Singleton<NarrativesManager>.Instance.IsShowingNarrative(), 300);
	}

	/// <summary>
	/// Builds an FTUE trigger inactive, sets its ids, step range and object, then activates it so
	/// it wakes with everything set. Each trigger built here steps the tutorial when it shows and
	/// finishes when its object is tapped.
	/// </summary>
	static FTUETrigger Trigger(string id, string pre, int min, int max, GameObject ftueObject)
	{
		GameObject go = new GameObject("Trigger " + id);
		go.SetActive(false);
		FTUETrigger trigger = go.AddComponent<FTUETrigger>();
		trigger.TriggerID = id;
		trigger.PreTriggerID = pre;
		trigger.minFtueStep = min;
		trigger.maxFtueStep = max;
		trigger.stepFtueOnShow = true;
		FirstScene.Set(trigger, "_ftueObject", ftueObject);
		FirstScene.Set(trigger, "_finishTriggerOnObjectTap", true);
		go.SetActive(true);
		return trigger;
	}

	[Fact]
	public void J62_AClickOnATimedNarrativeGivesTheNextStepItsFullTime()
	{
		NarrativeScreens();
		Boot();
		PlayPrologue();

		// Each step of a narrative with a 5 s timer moves on by itself after 5 s; at 2.5 s the player ends the typing and clicks on.
		Singleton<NarrativesManager>.Instance.StartNarrative(Singleton<NarrativesManager>.Instance.GetNarrativeConfig("MainStory_Intro"), 5f);
		// StartNarrative's second argument is the 5-second auto-advance timer for each step.
		RunUntil(() => Singleton<NarrativesManager>.Instance.IsShowingNarrative(), 100);
		// The comment above puts these 75 frames at 2.5 s, which makes 5 s equal to 150 frames.
		EngineLoop.Frames(75);
		_narrative.OnButtonClick();
		// The first click ends the typing and the second moves on to the next step, which should
		// now have a fresh 5 s.
		_narrative.OnButtonClick();
		// 75 + 90 = 165 frames is past the first step's 150, but 90 frames alone is under a fresh
		// 150. If the timer had not been reset, the narrative would already have advanced on its
		// own.
		EngineLoop.Frames(90);
		_narrative.OnButtonClick();
		EngineLoop.Frame();
		// Only the step that follows the first click can be showing here, with its text finished
		// by the last click.
		Assert.Equal("Crime has been rising on every street. Take cases, train your staff and make the district safe again.", NarrativeText);
	}

	[Fact]
	public void J63_TriggerShowsItsObjectStepsTheTutorialOnTapAndUnblocksButtons()
	{
		Boot();
		FTUEManager ftue = Singleton<FTUEManager>.Instance;
		Assert.Equal(0, ftue.FtueStep);
		GameObject blocked = new GameObject("Blocked");
		FTUEBlocker blocker = new GameObject("Blocker").AddComponent<FTUEBlocker>();
		// The blocker hides its object unless the FTUE step is in stepsToUnblock. Here only step 1
		// unblocks.
		blocker.stepsToUnblock = new[] { 1 };
		blocker.hideObject = blocked;
		blocker.updateWithFtueStep = true;
		// Disabling and re-enabling runs the blocker's enable path again now that its fields are
		// set.
		blocker.enabled = false;
		blocker.enabled = true;
		EngineLoop.Frame();
		// At step 0, which is not in {1}, the object is hidden.
		Assert.False(blocked.activeSelf);

		GameObject hand = new GameObject("Hand", typeof(UnityEngine.UI.Button));
		hand.SetActive(false);
		// Tap has no prerequisite and allows steps 0 to 1. AfterTap requires Tap to have been
		// seen, so it must not show yet.
		Trigger("Tap", "", 0, 1, hand);
		Trigger("AfterTap", "Tap", 0, 5, new GameObject("Hand2"));
		EngineLoop.Frame();
		Assert.True(hand.activeSelf);
		Assert.False(ftue.SeenFTUEObjectCounter.ContainsKey("AfterTap"));

		// The tap hides the object, moves the tutorial to step 1 and counts Tap as seen once. Step
		// 1 is in stepsToUnblock, so the blocker lets the hidden object show and allows clicks.
		hand.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(hand.activeSelf);
		Assert.Equal(1, ftue.FtueStep);
		Assert.Equal(1, ftue.SeenFTUEObjectCounter["Tap"]);
		Assert.True(blocked.activeSelf);
		Assert.True(blocker.CanClick());
		// Both triggers use the same 5..0 range and differ only in id and prerequisite. AfterTap
		// is allowed because Tap has been seen, and Tap is refused because it has already been
		// seen.
		Assert.True(ftue.CanTrigger(Trigger("AfterTap", "Tap", 5, 0, null)));
		Assert.False(ftue.CanTrigger(Trigger("Tap", "", 5, 0, null)));

		// The main story narrative steps the tutorial and, once read, opens the first district.
		NarrativeScreens();
		// The player name set here appears in the welcome line read below.
		Singleton<PlayerProfile>.Instance.SetPlayerInfo("Alex", 0, 30);
		ftue.ShowMainStoryNarrative(true);
		// Showing the main story moves the tutorial to step 2. Step 2 is not in stepsToUnblock, so
		// the blocker locks again.
		Assert.Equal(2, ftue.FtueStep);
		Assert.False(blocker.CanClick());
		ReadStep("Welcome to the precinct, Alex. The River District is yours now.");
		// Skipping the rest of the narrative still leads on to the first district scene.
		_narrative.SkipAllNarrative();
		RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "D0_RiverDistrict", 300);

		// Step and seen triggers are saved; a reset on load at step 2 clears "Tap" and rewinds to 1.
		ftue.FtueStep = 7;
		// The in-memory step and counts are overwritten first, so the values PartialLoad restores
		// (step 2, Tap seen once) can only come from saved data.
		ftue.SeenFTUEObjectCounter = new Dictionary<string, int>();
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialLoad(ftue);
		Assert.Equal(2, ftue.FtueStep);
		Assert.Equal(1, ftue.SeenFTUEObjectCounter["Tap"]);
		GameObject reset = new GameObject("Reset");
		reset.SetActive(false);
		// The reset component is configured while inactive. On activation at step 2 it must remove
		// Tap from the seen counts and rewind the step to 1.
		FTUEResetTriggers resetTriggers = reset.AddComponent<FTUEResetTriggers>();
		resetTriggers.ResetFtueStep = 2;
		resetTriggers.ResetTriggerID = new[] { "Tap" };
		resetTriggers.ResetStepTo = 1;
		reset.SetActive(true);
		Assert.Equal(1, ftue.FtueStep);
		Assert.False(ftue.SeenFTUEObjectCounter.ContainsKey("Tap"));
	}

	/// <summary>Runs build inside each scene whose name starts with prefix, once it has loaded, as the scene file would.</summary>
	void OnLoad(string prefix, System.Action build)
	{
		// Reacts only to scenes whose name starts with prefix. The loaded scene is made active so
		// that objects created by build are placed in it, and the previous active scene is
		// restored afterwards.
		UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> handler = (scene, mode) =>
		{
			if (!scene.name.StartsWith(prefix))
				return;
			UnityEngine.SceneManagement.Scene active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
			build();
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(active);
		};
		// Kept so Dispose can remove exactly this delegate.
		_onLoad.Add(handler);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += handler;
	}

	/// <summary>
	/// Builds what the briefing window relies on: a status bar, a VFX manager with a camera, the
	/// staff tray, a card builder with medium and tray card prefabs, and the window itself with
	/// three staff slots and a reputation text.
	/// </summary>
	MGBriefingWindowHandler Briefing()
	{
		Build<StatusBarManager>("StatusBar", null, bar =>
		{
			bar.gameObject.AddComponent<Canvas>();
			// Five rank-tier sprite slots, all null.
			FirstScene.Set(bar, "_rankTierIcons", new Sprite[5]);
		});
		GameObject vfx = new GameObject("VFX");
		vfx.SetActive(false);
		new GameObject("VFXCamera", typeof(Camera)).transform.SetParent(vfx.transform);
		vfx.AddComponent<ParticleVFX.VFXManager>();
		vfx.SetActive(true);
		Build<StaffTrayWindowHandler>("Tray");
		StaffCardBuilder builder = Build<StaffCardBuilder>("CardBuilder");
		// The card prefabs are built with prefab true, so they are not activated by Build.
		FirstScene.Set(builder, "_cardMediumPrefab", Build<StaffSystem.MediumStaffController>("Medium", null, null, true).gameObject);
		FirstScene.Set(builder, "_trayCardMinimalPrefab", Build<StaffSystem.TrayMinimalStaffController>("TrayCard", null, null, true).gameObject);
		FirstScene.Set(builder, "_rarityColors", new Color[5]);
		// One null sprite for every EStaffType value, so the dictionary has a key for every staff
		// type.
		FirstScene.Set(builder, "_iconDictionary", System.Enum.GetValues(typeof(StaffSystem.EStaffType)).Cast<StaffSystem.EStaffType>().ToDictionary(t => t, t => (Sprite)null));

		return Build<MGBriefingWindowHandler>("Briefing", null, window =>
		{
			GameObject root = new GameObject("Root", typeof(Canvas));
			root.transform.SetParent(window.transform);
			StaffSlotHandler[] slots = new StaffSlotHandler[3];
			for (int i = 0; i < 3; i++)
				slots[i] = Build<StaffSlotHandler>("Slot" + i, root.transform, slot => new GameObject("Remove", typeof(UnityEngine.UI.Button)).transform.SetParent(slot.transform));
			FirstScene.Set(window, "m_UIStaffSlots", slots);
			GameObject rep = new GameObject("Rep");
			rep.transform.SetParent(root.transform);
			// The reputation text is created loose and is only moved under Rep on the next line.
			FirstScene.Set(window, "UIRepMultiplier", new GameObject("RepText", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
			FirstScene.Get<UnityEngine.UI.Text>(window, "UIRepMultiplier").transform.SetParent(rep.transform);
		}, false, "_leaderboardHandlerPrefab");
	}

	/// <summary>
	/// Builds a caseboard task node with a timer label child, activates it, and then initializes it
	/// for case C1. Its full id joins case and node ids: C1 and N1 give C1N1.
	/// </summary>
	static RCGMinigame TaskNode(string id, MinigameSceneModel.RCGMinigameConfig config)
	{
		GameObject go = new GameObject(id, typeof(UnityEngine.UI.Image));
		go.SetActive(false);
		RCGMinigame node = go.AddComponent<RCGMinigame>();
		node.nodeID = id;
		GameObject timer = new GameObject("Timer");
		timer.transform.SetParent(go.transform);
		new GameObject("Label", typeof(UnityEngine.UI.Text)).transform.SetParent(timer.transform);
		FirstScene.Set(node, "_timerObject", timer);
		go.SetActive(true);
		node.Initialize("C1", config, null);
		return node;
	}

	static MinigameSceneModel.RCGMinigameConfig ThemeConfig(string theme, int index)
	{
		// First throws if no theme has this name. The minigame type comes from the theme, and the
		// variation is the one at index.
		MinigameSceneModel.IDRCGMinigameConfig id = new MinigameSceneModel.IDRCGMinigameConfig { MinigameType = RCGeneratorLogic.AllThemes.First(t => t.name == theme).gameType, ThemeFileName = theme, IndexInRawTheme = index };
		return new MinigameSceneModel.RCGMinigameConfig { InNarrative = "RCG_Minigame_In", OutNarrative = "RCG_Minigame_Out", MinigameType = id.MinigameType, RawTheme = RCGeneratorLogic.AllThemes.First(t => t.name == theme), GenericVariation = id.getVariation() };
	}

	[Fact]
	public void J65_TaskNodeOpensTheBriefingWithItsThemeOrRunsAndClaimsItsTimegate()
	{
		Boot();
		// The caseboard scene gets a plain SceneController so that the transition manager has a
		// current controller.
		OnLoad("RCG_Caseboard", () => new GameObject("Board").AddComponent<SceneController>());
		Singleton<SceneTransitionManager>.Instance.LoadScene(SceneIndexEnum.RCG_Caseboard, new SceneModel { sceneIndex = SceneIndexEnum.RCG_Caseboard });
		RunUntil(() => Singleton<SceneTransitionManager>.Instance.CurrentSceneController != null, 100);
		MGBriefingWindowHandler briefing = Briefing();
		// The briefing window scene gets a controller pointing at the briefing handler that is
		// already built.
		OnLoad("MGBriefingWindow", () => new GameObject("Window").AddComponent<CaseWindowSceneController>().windowHandlerObject = briefing.gameObject);

		MinigameSceneModel.RCGMinigameConfig theme = ThemeConfig("RCGTheme_Scan", 1);
		MGScan.RCGScanConfig scan = RCGeneratorLogic.GetRCGScanConfig(theme.GenericVariation, theme);
		RCGMinigame scanNode = TaskNode("N1", scan);
		Assert.Equal("C1N1", scanNode.FullNodeID);
		Assert.Equal(SceneIndexEnum.RCG_Scan, scanNode.MGScene);
		scanNode.OnClick();
		// Waits until the briefing holds the config that was passed to the node.
		RunUntil(() => FirstScene.Get<MinigameSceneModel.RCGMinigameConfig>(briefing, "m_MinigameConfig") == scan, 100);
		// The title shows the theme's localisation key as it stands.
		Assert.Equal("RCG.Theme.Scan.Title", FirstScene.Get<UnityEngine.UI.Text>(briefing, "WindowTitle").text);
		Assert.Equal(theme.GenericVariation.description, FirstScene.Get<UnityEngine.UI.Text>(briefing, "WindowDescription").text);
		// The energy cost shown is the global default minigame energy cost.
		Assert.Equal(Singleton<GlobalConfigManager>.Instance.Minigame.DefaultMinigameEnergyCost.ToString(), FirstScene.Get<UnityEngine.UI.Text>(briefing, "UICaseEnergy").text);

		// A timegate runs as a timed staff task on the node, then is claimed.
		theme = ThemeConfig("RCGTheme_TimeGate", 1);
		// A timegate node built from the TimeGate theme at index 1. The test expects its rush cost
		// to be 5.
		RCGMinigame labNode = TaskNode("N2", RCGeneratorLogic.GetRCGTimeGateConfig(theme.GenericVariation, theme));
		Assert.Equal(5, labNode.GetRushCost());
		labNode.GetTimedTask().AssignedStaffs.Add("STAFF_100");
		labNode.StartTask();
		// Starting the task registers it with the TimeManager under the node's full id, C1N2.
		Assert.Same(labNode.GetTimedTask(), Singleton<TimeManagement.TimeManager>.Instance.GetTaskWithId("C1N2"));
		// The timer label shows the task's full length before any time has passed.
		Assert.Equal("10m 00s", labNode.GetComponentInChildren<UnityEngine.UI.Text>().text);
		// The board rebuilt: a node for the same task takes over its running countdown.
		Object.Destroy(labNode.gameObject);
		// A new node with the same id finds the running task by C1N2 and takes over its state and
		// assigned staff.
		labNode = TaskNode("N2", RCGeneratorLogic.GetRCGTimeGateConfig(theme.GenericVariation, theme));
		Assert.True(labNode.IsRunning);
		Assert.Equal(new[] { "STAFF_100" }, labNode.GetTimedTask().AssignedStaffs);
		labNode.GetTimedTask().FinishTask();
		// Finishing the task stops the node from counting as running within a bounded wait.
		RunUntil(() => !labNode.IsRunning, 30);
		// Claiming removes the task from the TimeManager, puts the staff member to rest and adds
		// one solved Task case to that staff member.
		labNode.Claim();
		Assert.Null(Singleton<TimeManagement.TimeManager>.Instance.GetTaskWithId("C1N2"));
		Assert.Equal(StaffSystem.EStaffStatus.Resting, Singleton<PlayerProfile>.Instance.StaffRoster["STAFF_100"].State);
		Assert.Equal(1, Singleton<PlayerProfile>.Instance.StaffRoster["STAFF_100"].SolvedCases[CasesSystem.GameCase.StaffCaseType.Task]);
	}

	[Fact]
	public void J61_BriefingSumsStaffBonusesSpendsEnergyAndLaunchesTheMinigame()
	{
		NarrativeScreens();
		Boot();
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		profile.AddStaffToRoster("STAFF_108");
		profile.AddStaffToRoster("STAFF_110");
		OnLoad("RCG_Caseboard", () => new GameObject("Board").AddComponent<SceneController>());
		Singleton<SceneTransitionManager>.Instance.LoadScene(SceneIndexEnum.RCG_Caseboard, new SceneModel { sceneIndex = SceneIndexEnum.RCG_Caseboard });
		RunUntil(() => Singleton<SceneTransitionManager>.Instance.CurrentSceneController != null, 100);
		MGBriefingWindowHandler briefing = Briefing();
		CNMinigame node = new GameObject("Node").AddComponent<CNMinigame>();
		node.FullNodeID = "RCG_N1";
		node.MGScene = SceneIndexEnum.RCG_Scan;
		// Costs 10 energy and needs two staff members, with no slot-specific requirements.
		node.Requirements = new StaffAndClueRequirement { EnergyRequirement = 10, StaffAmountRequirement = 2, SlotsRequirements = new List<StaffRequirement>() };

		briefing.ShowWindow(node, 0, "RCG_Minigame_In", "", "Scan.Title", "Help me, <player>.");
		StaffSlotHandler[] slots = FirstScene.Get<StaffSlotHandler[]>(briefing, "m_UIStaffSlots");
		// Two required staff open the first two of the three slots.
		Assert.Equal(new[] { true, true, false }, slots.Select(s => s.gameObject.activeSelf));
		Assert.Equal("10", FirstScene.Get<UnityEngine.UI.Text>(briefing, "UICaseEnergy").text);
		StaffTrayWindowHandler tray = Singleton<StaffTrayWindowHandler>.Instance;
		Assert.True(tray.IsOpen);
		List<StaffSystem.TrayMinimalStaffController> cards = FirstScene.Get<List<StaffSystem.TrayMinimalStaffController>>(tray, "_cards");
		System.Func<string, StaffSystem.StaffCardController> card = id => cards.First(c => c.Staff.UID == id);

		briefing.SelectStaffMember(card("STAFF_100"));
		briefing.SelectStaffMember(card("STAFF_100"));
		// Selecting the same card a second time undoes the first selection, so slot 0 is empty
		// again.
		Assert.True(slots[0].IsEmpty);
		briefing.SelectStaffMember(card("STAFF_108"));
		briefing.SelectStaffMember(card("STAFF_110"));
		// Once both open slots are filled, the tray closes.
		Assert.False(tray.IsOpen);
		// Epic and legendary staff: 1 + 2 hints, score multipliers 1 + 1.
		Assert.Equal("+3", FirstScene.Get<UnityEngine.UI.Text>(briefing, "UICaseHints").text);
		// The staff bonuses add up to +3 hints and a x2 score multiplier, per the comment above.
		Assert.Equal("x2", FirstScene.Get<UnityEngine.UI.Text>(briefing, "UIScoreMultiplier").text);

		// Too little energy: the start button does nothing.
		profile.ModifyEnergy(25 - profile.CurrentEnergy);
		// The previous call set energy to exactly 25. Spending 20 leaves 5, below the cost of 10.
		profile.ModifyEnergy(-20);
		briefing.LoadMinigame();
		EngineLoop.Frames(60);
		// With 5 energy the start button does nothing: energy stays at 5 and no narrative opens.
		Assert.Equal(5, profile.CurrentEnergy);
		Assert.False(Singleton<NarrativesManager>.Instance.IsShowingNarrative());

		profile.ModifyEnergy(20);
		OnLoad("RCG_Scan", () => new GameObject("Minigame").AddComponent<SceneController>());
		briefing.LoadMinigame();
		// 5 + 20 = 25, minus the cost of 10, leaves 15.
		Assert.Equal(15, profile.CurrentEnergy);
		// The in-narrative plays before the minigame scene loads.
		ReadStep("Look closely, Detective. The evidence is here somewhere.");
		_narrative.OnButtonClick();
		RunUntil(() => Singleton<SceneTransitionManager>.Instance.CurrentSceneController?.GetSceneModel() is MinigameSceneModel, 200);
		MinigameSceneModel model = (MinigameSceneModel)Singleton<SceneTransitionManager>.Instance.CurrentSceneController.GetSceneModel();
		// The loaded model records the owner node and both selected staff members in selection
		// order.
		Assert.Equal("RCG_N1", model.OwnerNodeID);
		Assert.Equal(new[] { "STAFF_108", "STAFF_110" }, model.AssignedStaff);
		Assert.Equal(StaffSystem.EStaffStatus.Resting, profile.StaffRoster["STAFF_110"].State);
		Assert.Equal(3, profile.Modifiers.HintsGranted);
		Assert.Equal(2, profile.Modifiers.ScoreMultiplier);
		// The bonuses from the briefing are applied to the profile's modifiers.
		Assert.Equal(1.25f, profile.Modifiers.ReputationMultiplier);
	}

	/// <summary>
	/// Loads scene as a minigame: when it loads it holds a HUD, the MinigameSceneController and an
	/// MGController over one block per filler, as the scene file would.
	/// </summary>
	MGController Minigame(SceneIndexEnum scene, MinigameSceneModel model, params System.Action<GameObject>[] blocks)
	{
		// Captured by the load-time builder and set only when the scene loads, which is why the
		// wait below checks it for null.
		MGController controller = null;
		OnSceneLoad(scene.ToString(), () =>
		{
			Build<HUDManager>("HUD", null, hud =>
			{
				hud.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
				new GameObject("HUDCamera", typeof(Camera)).transform.SetParent(hud.transform);
				FirstScene.Set(hud, "_rightActionPrefab", Build<ScoreFeedbackHandler>("Right", null, right => right.gameObject.AddComponent<DarkTonic.MasterAudio.EventSounds>(), true).gameObject);
				FirstScene.Set(hud, "_wrongActionPrefab", GameObject.CreatePrefab("Wrong", typeof(RectTransform)));
				FirstScene.Set(hud, "_timer", new GameObject("Timer", typeof(UnityEngine.UI.Text)).transform);
				// Five multiplier bars under the HUD, each given an Animator.
				FirstScene.Set(hud, "_multiplierBars", Enumerable.Range(0, 5).Select(i => Build<MultiplierSectionHandler>("Bar" + i, hud.transform, bar => bar.gameObject.AddComponent<Animator>())).ToArray());
			});
			GameObject root = new GameObject("Minigame");
			root.SetActive(false);
			// The root stays inactive until the blocks and controller exist, so both controllers
			// wake with the block list set.
			root.AddComponent<MinigameSceneController>();
			GameObject mg = new GameObject("MGController");
			mg.transform.SetParent(root.transform);
			List<MinigameBlock> list = new List<MinigameBlock>();
			foreach (System.Action<GameObject> fill in blocks)
			{
				// Blocks are named Block0, Block1 and so on in filler order. Each filler gets the
				// block's object to build on.
				MinigameBlock block = new GameObject("Block" + list.Count).AddComponent<MinigameBlock>();
				block.transform.SetParent(mg.transform);
				fill(block.gameObject);
				list.Add(block);
			}
			controller = mg.AddComponent<MGController>();
			FirstScene.Set(controller, "_minigameBlocks", list);
			root.SetActive(true);
		});
		// Overwrites the model's sceneIndex with the scene being loaded.
		model.sceneIndex = scene;
		Singleton<SceneTransitionManager>.Instance.LoadScene(scene, model);
		// Waits until the controller exists and the transition manager is neither loading nor
		// busy.
		RunUntil(() => controller != null && Singleton<SceneTransitionManager>.Instance.IsAvailableForTransition() && !Singleton<SceneTransitionManager>.Instance.IsLoading, 100);
		return controller;
	}

	/// <summary>
	/// Only replay and step vary; every other constructor argument is fixed.
	/// </summary>
	static MinigameSceneModel MinigameModel(bool replay, int step)
	{
		return new MinigameSceneModel("Case", new SceneModel(), 0, 3, "N1", "", new string[0], replay, step);
	}

	/// <summary>
	/// A block whose shot object is built inactive, with an Animator child set as
	/// _establishingShot, and then activated.
	/// </summary>
	static void EstablishingShot(GameObject block)
	{
		GameObject shot = new GameObject("Shot");
		shot.transform.SetParent(block.transform);
		shot.SetActive(false);
		GameObject animation = new GameObject("Animation", typeof(Animator));
		animation.transform.SetParent(shot.transform);
		FirstScene.Set(shot.AddComponent<MGEstablishingShot>(), "_establishingShot", animation.GetComponent<Animator>());
		shot.SetActive(true);
	}

	[Fact]
	public void J60_EstablishingShotPausesPlaysItsAnimationThenStartsTheNextBlock()
	{
		Boot();
		// Two blocks: the shot, then an empty block that the controller moves to once the shot
		// ends.
		MGController controller = Minigame(SceneIndexEnum.RCG_Scan, MinigameModel(false, 0), EstablishingShot, block => { });
		Animator animator = controller.GetComponentInChildren<Animator>();
		Assert.Equal(0, controller.CurrentIndex);
		// While the shot plays, the minigame timer is stopped and the animator has only the
		// "default" parameter.
		Assert.True(controller.isTimerStopped());
		Assert.Equal(new[] { "default" }, animator.parameters.Select(p => p.name));

		// The state machine behaviour calls back when the shot's state has played to its end.
		ScriptableObject.CreateInstance<EstablishingShotAnimation>().OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		// The EstablishingShotAnimation callback above, called by hand with the current state,
		// must bring the controller to block 1 within the bound.
		RunUntil(() => controller.CurrentIndex == 1, 120);
		Assert.False(controller.isTimerStopped());

		// A replay plays a return intro (shot1 or shot2) and sets a return outro (shot4 or shot5); a skip jumps to the end.
		controller = Minigame(SceneIndexEnum.RCG_Match_Office, MinigameModel(true, 0), EstablishingShot, block => { });
		// The replay case uses the RCG_Match_Office scene.
		animator = controller.GetComponentInChildren<Animator>();
		string[] names = animator.parameters.Select(p => p.name).ToArray();
		Assert.Contains(names[0], new[] { "shot1", "shot2" });
		Assert.Contains(names[1], new[] { "shot4", "shot5" });
		// The outro parameter is set true straight away. The skip adds a "skip" parameter.
		Assert.True(animator.GetBool(names[1]));
		controller.GetComponentInChildren<MGEstablishingShot>().SkipEstablishingShotIntro();
		Assert.Contains("skip", animator.parameters.Select(p => p.name));

		// Past the case's first step the shot is not shown again: its block completes at once.
		controller = Minigame(SceneIndexEnum.PR_HiddenObject, MinigameModel(false, 1), EstablishingShot, block => { });
		// At step 1 the animator never gets a parameter, and the block completes on its own.
		Assert.Empty(controller.GetComponentInChildren<Animator>(true).parameters);
		RunUntil(() => controller.CurrentIndex == 1, 60);
	}

	[Fact]
	public void EstablishingStripGlitchStaysOnTheStripsLastFrames()
	{
		// The sprite strip steps one frame of 43 at 32 fps, then holds frame 40 with rare glitches to 41 and 42.
		UnityEngine.Random.InitState(1);
		// Random.InitState(1) makes the glitch sequence the same on every run.
		MeshRenderer strip = new GameObject("Strip", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		strip.gameObject.AddComponent<EstablishingAnimationPlayer>();
		EngineLoop.Frames(16);
		// After 16 frames the offset is row 16 of 43, so the strip advances one row per frame
		// here. The scale shows one row (1/43) at full width.
		Assert.Equal(new Vector2(0, 16 / 43f), strip.material.GetTextureOffset("_MainTex"));
		Assert.Equal(new Vector2(1, 1 / 43f), strip.material.GetTextureScale("_MainTex"));
		List<int> frames = new List<int>();
		for (int i = 0; i < 300; i++)
		{
			EngineLoop.Frame();
			// Converts the y offset back to a row index. For example, an offset of 40/43 gives 40.
			frames.Add(Mathf.RoundToInt(strip.material.GetTextureOffset("_MainTex").y * 43));
		}
		// From the 41st sample on, the only rows seen are 40, 41 and 42, and each of them appears
		// at least once.
		Assert.Equal(new[] { 40, 41, 42 }, frames.Skip(40).Distinct().OrderBy(f => f));
	}

	static Texture2D Texture(int size, Color color)
	{
		// A square texture of size by size filled with one colour. Apply uploads the pixels.
		Texture2D texture = new Texture2D(size, size);
		texture.SetPixels(Enumerable.Repeat(color, size * size).ToArray());
		texture.Apply();
		return texture;
	}

	/// <summary>A unit quad facing the camera at a place, its UVs matching its corners, hit through its mesh collider.</summary>
	static MeshFilter Quad(string name, Transform parent, float lift = 0f, Vector3 place = default(Vector3))
	{
		MeshFilter filter = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider)).GetComponent<MeshFilter>();
		filter.transform.SetParent(parent);
		filter.transform.position = place;
		// Vertices 0 and 3, the bottom-left and top-right corners, are raised to lift. J59 later
		// expects the skin's vertex 3 at (1, 1, 0.2), the raised corner of the retract quad.
		filter.mesh.vertices = new[] { new Vector3(0, 0, lift), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, lift) };
		filter.mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		// Two triangles, 0-2-1 and 2-3-1, cover the unit square.
		filter.mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		filter.GetComponent<MeshRenderer>().material.SetTexture("_mainTexture", Texture(32, Color.white));
		return filter;
	}

	static T Part<T>(GameObject body, MeshFilter mesh) where T : AutopsyPaintBase
	{
		// Adds the paint part to the body object and points it at the quad's renderer, with a 2 by
		// 2 white brush.
		T part = body.AddComponent<T>();
		part.meshRenderer = mesh.GetComponent<MeshRenderer>();
		part.brushTexture = Texture(2, Color.white);
		return part;
	}

	/// <summary>
	/// The autopsy of a minigame block: the tool bar, the wound helpers and a controller over cut and retract (skin,
	/// 0..1 on both axes), clean (chest, just below), photo and pick parts (a piece on the chest, to drop on the tray
	/// below it). The camera sees x -0.625..1.625 and y -2..2.
	/// </summary>
	static void Autopsy(GameObject block)
	{
		// The tool bar gets a GraphicRaycaster so its buttons can be hit.
		AutopsyToolsLogic tools = new GameObject("Tools", typeof(UnityEngine.UI.GraphicRaycaster)).AddComponent<AutopsyToolsLogic>();
		// One button per tool, each with an Animator child and a Button child. Pick later finds
		// these buttons by ToolType.
		foreach (AutopsyTools tool in new[] { AutopsyTools.Scarpel, AutopsyTools.Retractor, AutopsyTools.Cleaner, AutopsyTools.Camera, AutopsyTools.Pincer })
			Build<AutopsyToolButton>(tool.ToString(), tools.transform, button =>
			{
				button.ToolType = tool;
				new GameObject("Anim", typeof(Animator)).transform.SetParent(button.transform);
				new GameObject("Button", typeof(UnityEngine.UI.Button)).transform.SetParent(button.transform);
			});
		Build<AutopsyHintPresenter>("Hint", tools.transform);
		Build<WoundsHelperLogic>("Helpers", null, helpers => ((RectTransform)helpers.transform).sizeDelta = new Vector2(405, 720));

		GameObject body = new GameObject("Body");
		// The body is built inactive and only activated once every part is wired.
		body.SetActive(false);
		body.transform.SetParent(block.transform);
		AutopsyController autopsy = body.AddComponent<AutopsyController>();
		autopsy.mainCamera = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
		autopsy.mainCamera.orthographic = true;
		// Size 2 gives a view 4 units tall, y from -2 to 2, centred on x 0.5, the middle of the
		// unit skin.
		autopsy.mainCamera.orthographicSize = 2f;
		autopsy.mainCamera.transform.position = new Vector3(0.5f, 0f, -10f);
		autopsy.animator = body.AddComponent<Animator>();
		autopsy.startAnimation = "Intro";

		MeshFilter skin = Quad("Skin", body.transform);
		AutopsyCutRetract cut = Part<AutopsyCutRetract>(body, skin);
		cut.myMeshFilter = skin;
		cut.cutMeshFilter = Quad("Cut", body.transform, 0.1f);
		cut.retractMeshFilter = Quad("Retract", body.transform, 0.2f);
		// The cut and retract quads start hidden, raised 0.1 and 0.2 over the skin.
		cut.cutMeshFilter.gameObject.SetActive(false);
		cut.retractMeshFilter.gameObject.SetActive(false);
		// The chest is placed one unit below the skin, so it covers x 0 to 1 and y -1 to 0.
		MeshFilter chest = Quad("Chest", body.transform, 0f, new Vector3(0f, -1f, 0f));
		AutopsyReveal clean = Part<AutopsyReveal>(body, chest);
		clean.myMeshFilter = chest;
		clean.targetAreaSizeWidth = 4;
		clean.targetTexture = Texture(16, Color.white);
		// A white 16 by 16 target with a red 2 by 2 spot at (2, 2) and a blue one at (12, 12). J59
		// presses their centres, (2.5, 2.5)/16 and (12.5, 12.5)/16, in chest space.
		clean.targetTexture.SetPixels(2, 2, 2, 2, Enumerable.Repeat(Color.red, 4).ToArray());
		clean.targetTexture.SetPixels(12, 12, 2, 2, Enumerable.Repeat(Color.blue, 4).ToArray());
		AutopsyPhoto photo = body.AddComponent<AutopsyPhoto>();
		photo.photoObjects = new GameObject[0];
		photo._polaroidFeedback = Build<PolaroidFeedback>("Polaroid", null, null, true);
		photo._polaroidCanvas = new GameObject("PolaroidCanvas", typeof(Canvas), typeof(RectTransform)).GetComponent<Canvas>();
		photo._polaroidParent = (RectTransform)photo._polaroidCanvas.transform;
		AutopsyPickObjects pick = body.AddComponent<AutopsyPickObjects>();
		pick.myMeshCollider = chest.GetComponent<MeshCollider>();
		MeshFilter piece = Quad("Piece", body.transform, 0f, new Vector3(0.4f, -0.6f, -0.05f));
		// At scale 0.2 the piece covers x 0.4 to 0.6 and y -0.6 to -0.4 on the chest. The drag
		// starts at its centre, (0.5, -0.5).
		piece.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
		pick.pickObjectsColliders = new[] { piece.GetComponent<MeshCollider>() };
		TrayController tray = autopsy.trayController = new GameObject("Tray", typeof(Animator)).AddComponent<TrayController>();
		tray.trayCamera = autopsy.mainCamera;
		tray.trayAnimator = tray.GetComponent<Animator>();
		// The tray object sits on layer 8, centred at (0.5, -1.5) and scaled to 1 by 0.6. The
		// successful drop targets that centre.
		tray.trayObject = new GameObject("TrayObject", typeof(Collider)) { layer = 8 };
		tray.trayObject.transform.SetParent(tray.transform);
		tray.trayObject.transform.position = new Vector3(0.5f, -1.5f, 0f);
		tray.trayObject.transform.localScale = new Vector3(1f, 0.6f, 1f);
		// The parts run in this order: cut and retract, clean, photo, pick. Each one ends with the
		// End animation.
		autopsy.autopsiesConfig = new AutopsyActionBase[] { cut, clean, photo, pick }.Select(p => new AutopsyController.AutopsyPartConfig { autopsyConfig = p, endAnimation = "End" }).ToArray();
		body.SetActive(true);
	}

	/// <summary>A finger presses the body where the world point shows, and lifts.</summary>
	static void Press(AutopsyController autopsy, Vector3 point)
	{
		// Down and up are simulated back to back at the same screen point, and two frames then let
		// the press take effect.
		Vector2 screen = autopsy.mainCamera.WorldToScreenPoint(point);
		Input.SimulatePointer(screen, true);
		Input.SimulatePointer(screen, false);
		EngineLoop.Frames(2);
	}

	static void Pick(AutopsyTools tool)
	{
		// Searches every loaded AutopsyToolButton for the one with this tool. First throws if none
		// matches.
		Object.FindObjectsOfType<AutopsyToolButton>().First(b => b.ToolType == tool).RequestTool();
	}

	[Fact]
	public void J59_AutopsyCutsRetractsCleansPhotographsAndPicksThenCompletesTheBlock()
	{
		Boot();
		MGController controller = Minigame(SceneIndexEnum.Autopsy, MinigameModel(false, 0), Autopsy, block => { });
		AutopsyController autopsy = controller.GetComponentInChildren<AutopsyController>();
		// Waits for the first part to become current. That part requires the scalpel.
		RunUntil(() => autopsy.CurrentAutopsyPartConfig != null, 30);
		Assert.Equal(AutopsyTools.Scarpel, autopsy.CorrectTool);
		HUDManager hud = Singleton<HUDManager>.Instance;

		// A cut with the cleaner is a mistake; the scalpel on both wound vertices opens the cut, and spreading two
		// fingers with the retractor pulls it open.
		Pick(AutopsyTools.Cleaner);
		// Using the cleaner while the scalpel is the correct tool counts one mistake.
		Press(autopsy, new Vector3(0.5f, 0.5f, 0f));
		Assert.Equal(1, FirstScene.Get<int>(hud, "_mistakesMade"));
		Pick(AutopsyTools.Scarpel);
		AutopsyCutRetract cut = (AutopsyCutRetract)autopsy.CurrentAutopsyPartConfig;
		Press(autopsy, new Vector3(0.003f, 0.003f, 0f));
		// These points are just inside (0, 0) and (1, 1), the skin's two raised corners.
		Press(autopsy, new Vector3(0.997f, 0.997f, 0f));
		RunUntil(() => autopsy.CorrectTool == AutopsyTools.Retractor, 120);
		Pick(AutopsyTools.Retractor);
		MinigameTests.Pinch(new Vector2(540f, 960f), 100f, 800f);
		RunUntil(() => autopsy.CorrectTool == AutopsyTools.Cleaner, 120);
		// Retracting leaves the skin's vertex 3 at the retract quad's raised corner.
		Assert.Equal(new Vector3(1, 1, 0.2f), cut.myMeshFilter.mesh.vertices[3]);

		// Cleaning the red and the blue spot of the target texture ends the clean part.
		Pick(AutopsyTools.Cleaner);
		Transform chest = ((AutopsyReveal)autopsy.CurrentAutopsyPartConfig).myMeshFilter.transform;
		// The centre of the red spot, converted from texture space to world space through the
		// chest transform.
		Press(autopsy, chest.TransformPoint(new Vector3(2.5f, 2.5f, 0f) / 16));
		EngineLoop.Frames(20);
		Press(autopsy, chest.TransformPoint(new Vector3(12.5f, 12.5f, 0f) / 16));
		RunUntil(() => autopsy.CorrectTool == AutopsyTools.Camera, 120);
		// One photo position for each cleaned spot. The mask is black at the cleaned blue spot
		// (12, 12) and white at (7, 7), which was not cleaned.
		Assert.Equal(2, autopsy.PartPhotoPositions.Count);
		Assert.Equal(Color.black, autopsy.PartMaskTexture.GetPixel(12, 12));
		Assert.Equal(Color.white, autopsy.PartMaskTexture.GetPixel(7, 7));
		int score = hud.CurrentScore;
		// Cleaning already adds to the HUD score. That score is kept so the photo step can be
		// shown to raise it further.
		Assert.True(score > 0);

		// Each spot is photographed once, where it shows on screen; a shot beside them is a mistake.
		Pick(AutopsyTools.Camera);
		// (-0.5, 1.9) is in the top-left of the view, away from both spots, so it is mistake two.
		Press(autopsy, new Vector3(-0.5f, 1.9f, 0f));
		Assert.Equal(2, FirstScene.Get<int>(hud, "_mistakesMade"));
		// Loops over a copy of the positions and presses each one once.
		foreach (Vector3 spot in autopsy.PartPhotoPositions.ToList())
			Press(autopsy, spot);
		Assert.True(hud.CurrentScore > score);

		// The piece dropped beside the tray is a mistake and goes back; dropped on the tray, it ends the autopsy.
		RunUntil(() => autopsy.CorrectTool == AutopsyTools.Pincer, 120);
		Pick(AutopsyTools.Pincer);
		// The first drop, at (0.5, 0.5), lands on the skin, which is mistake three, and the piece
		// goes back. The second drop lands on the tray's centre.
		foreach (Vector3 drop in new[] { new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -1.5f, 0f) })
			MinigameTests.Drag(autopsy.mainCamera.WorldToScreenPoint(new Vector3(0.5f, -0.5f, 0f)), autopsy.mainCamera.WorldToScreenPoint(drop));
		Assert.Equal(3, FirstScene.Get<int>(hud, "_mistakesMade"));
		RunUntil(() => controller.CurrentIndex == 1, 200);
	}

	[Fact]
	public void J59_APartWithoutACutMeshStartsAtTheRetract()
	{
		Boot();
		MGController controller = Minigame(SceneIndexEnum.Autopsy, MinigameModel(false, 0), block =>
		{
			Autopsy(block);
			// Cleared after Autopsy has run but before the block's objects wake, because the
			// builder runs while the scene loads.
			block.GetComponentInChildren<AutopsyCutRetract>(true).cutMeshFilter = null;
		}, block => { });
		AutopsyController autopsy = controller.GetComponentInChildren<AutopsyController>();
		RunUntil(() => autopsy.CurrentAutopsyPartConfig != null, 30);
		Assert.Equal(AutopsyTools.Retractor, autopsy.CorrectTool);
		Pick(AutopsyTools.Retractor);
		MinigameTests.Pinch(new Vector2(540f, 960f), 100f, 800f);
		RunUntil(() => autopsy.CorrectTool == AutopsyTools.Cleaner, 120);
		Assert.Equal(new Vector3(1, 1, 0.2f), ((AutopsyCutRetract)autopsy.autopsiesConfig[0].autopsyConfig).myMeshFilter.mesh.vertices[3]);
	}

	/// <summary>
	/// A block whose LaunchNarrativeBlock starts Autopsy_Skip_Prompt. The screen built for the
	/// SkipAutopsy scene is the prompt that the test casts _narrative to.
	/// </summary>
	static void AutopsyPrompt(GameObject block)
	{
		GameObject prompt = new GameObject("Prompt");
		prompt.SetActive(false);
		prompt.transform.SetParent(block.transform);
		FirstScene.Set(prompt.AddComponent<LaunchNarrativeBlock>(), "_narrativeToLaunch", "Autopsy_Skip_Prompt");
		prompt.SetActive(true);
	}

	[Fact]
	public void AutopsyPromptLetsTheAutopsyPlayOrSkipsItToTheBoard()
	{
		NarrativeScreens();
		Boot();
		SettingsManager settings = Singleton<SettingsManager>.Instance;
		OnLoad("RCG_Caseboard", () => new GameObject("Board").AddComponent<SceneController>());

		// Play: the confirmation chains to the prompt's end, and the block completes.
		MGController controller = Minigame(SceneIndexEnum.Autopsy, MinigameModel(false, 0), AutopsyPrompt, block => { });
		ReadStep("The next part is an autopsy, Detective. It can be hard to watch.");
		_narrative.OnButtonClick();
		ReadStep("Do you want to do it yourself, or leave it to the coroner?");
		// After the second line, the prompt's option buttons are shown.
		Assert.True(FirstScene.Get<GameObject>(_narrative, "_optionsButtonsRoot").activeSelf);
		SkipAutopsySceneController prompt = (SkipAutopsySceneController)_narrative;
		// Cleared so that ReadStep waits for the confirmation screen instead of reading the prompt
		// again.
		_narrative = null;
		prompt.PlayAutopsies();
		ReadStep("Look closely, Detective. The evidence is here somewhere.");
		_narrative.OnButtonClick();
		RunUntil(() => controller.CurrentIndex == 1, 120);
		// Accepting once is counted, and the player is marked as asked.
		Assert.Equal(1, settings.AcceptanceTimes);
		Assert.True(settings.AskedOptOut);

		// Skip: the tutorial steps, the node completes and the board opens.
		MinigameSceneModel model = MinigameModel(false, 0);
		// The owner node and caseboard model give the skip a node to complete and a board to
		// return to.
		model.OwnerNodeID = "RCG_N7";
		model.OwnerCaseBoardModel = new SceneModel { sceneIndex = SceneIndexEnum.RCG_Caseboard };
		Minigame(SceneIndexEnum.Autopsy, model, AutopsyPrompt, block => { });
		ReadStep("The next part is an autopsy, Detective. It can be hard to watch.");
		prompt = (SkipAutopsySceneController)_narrative;
		_narrative = null;
		prompt.SkipAutopsies();
		// Asked once already: the normal confirmation, not the remember-settings one.
		ReadStep("That's what we needed. Let's move on.");
		_narrative.OnButtonClick();
		RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "RCG_Caseboard", 200);
		// Skipping completes RCG_N7, moves the tutorial to step 1, stores the skip setting and
		// resets the acceptance count to 0.
		Assert.True(Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted("RCG_N7"));
		Assert.Equal(1, Singleton<FTUEManager>.Instance.FtueStep);
		Assert.True(settings.SkipAutopsies);
		Assert.Equal(0, settings.AcceptanceTimes);
	}

	/// <summary>
	/// Each int[] becomes submesh i. The UVs are the vertex xy with 0.5 added to v, so y from -0.5
	/// to 0.5 maps to v from 0 to 1.
	/// </summary>
	static MeshFilter MeshObject(string name, Transform parent, Vector3[] vertices, Color[] colors, params int[][] submeshes)
	{
		GameObject go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
		go.transform.SetParent(parent);
		MeshFilter filter = go.GetComponent<MeshFilter>();
		filter.mesh.vertices = vertices;
		filter.mesh.colors = colors;
		filter.mesh.uv = vertices.Select(v => new Vector2(v.x, v.y + 0.5f)).ToArray();
		for (int i = 0; i < submeshes.Length; i++)
			filter.mesh.SetTriangles(submeshes[i], i);
		go.GetComponent<MeshRenderer>().material.mainTexture = Texture(16, Color.white);
		return filter;
	}

	static void HitMesh(InteractiveMeshBase mesh, MeshFilter filter, float x, float y)
	{
		// Builds a RaycastHit with the same point-to-UV mapping that MeshObject uses and passes it
		// straight to checkHit, then runs one frame.
		mesh.checkHit(filter, new RaycastHit { point = new Vector3(x, y, 0), textureCoord = new Vector2(x, y + 0.5f) });
		EngineLoop.Frame();
	}

	[Fact]
	public void J66_CutOpensAlongTheWoundToTheOtherEndAndTheTumorIsRepelledThenPulledFree()
	{
		Boot();
		IMCut cut = null;
		MGController controller = Minigame(SceneIndexEnum.RCG_Scan, MinigameModel(false, 0), block =>
		{
			// Start (yellow) and end (red) of the wound on the x axis, right wall (green) below it, left wall (blue) above.
			Color yellow = new Color(1, 1, 0);
			// Vertex 0 at (0, 0) is the start and vertex 1 at (1, 0) is the end. Vertices 2 to 4
			// form the right wall at y -0.05 and vertices 5 to 7 the left wall at y 0.05, at x
			// 0.25, 0.5 and 0.75.
			MeshFilter skin = MeshObject("Wound", block.transform,
				new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0.25f, -0.05f, 0), new Vector3(0.5f, -0.05f, 0), new Vector3(0.75f, -0.05f, 0), new Vector3(0.25f, 0.05f, 0), new Vector3(0.5f, 0.05f, 0), new Vector3(0.75f, 0.05f, 0) },
				new[] { yellow, Color.red, Color.green, Color.green, Color.green, Color.blue, Color.blue, Color.blue },
				new[] { 0, 5, 2, 2, 5, 3, 3, 6, 4, 4, 7, 1 });
			skin.gameObject.SetActive(false);
			cut = skin.gameObject.AddComponent<IMCut>();
			FirstScene.Set(cut, "myMeshFilter", skin);
			FirstScene.Set(cut, "_meshRenderer", skin.GetComponent<MeshRenderer>());
			FirstScene.Set(cut, "cutWoundTexture", Texture(16, Color.red));
			FirstScene.Set(cut, "cutBrushTexture", Texture(2, Color.white));
			skin.gameObject.SetActive(true);
		}, block => { });
		MeshFilter wound = cut.GetComponent<MeshFilter>();
		EngineLoop.Frame();

		// A first press away from both ends does not start the cut.
		HitMesh(cut, wound, 0.5f, 0);
		// A press at x 0.5 is away from both ends, so vertex 4 does not move.
		Assert.Equal(-0.05f, wound.mesh.vertices[4].y);
		// From the end backwards: the walls behind the blade open, then the cut reaches the start.
		for (float x = 1f; x >= 0.49f; x -= 0.05f)
			HitMesh(cut, wound, x, 0);
		// The loop above presses from x 1 down to about 0.5 in steps of 0.05, starting from the
		// end vertex.
		EngineLoop.Frames(30);
		Assert.True(wound.mesh.vertices[4].y < -0.2f);
		Assert.True(wound.mesh.vertices[7].y > 0.2f);
		// Vertices 4 and 7, at x 0.75, were passed and opened past ±0.2. Vertex 2, at x 0.25, was
		// not reached and stays at -0.05.
		Assert.Equal(-0.05f, wound.mesh.vertices[2].y);
		Texture2D painted = (Texture2D)wound.GetComponent<MeshRenderer>().material.mainTexture;
		// Pixel (12, 8) of 16 is u 0.75 and v 0.5, which is the point (0.75, 0) on the cut line,
		// painted red.
		Assert.Equal(Color.red, painted.GetPixel(12, 8));
		for (float x = 0.45f; x > -0.01f; x -= 0.05f)
			HitMesh(cut, wound, Mathf.Max(x, 0f), 0);
		// The remaining presses, clamped at x 0, reach the start vertex, and the cut block
		// completes.
		RunUntil(() => controller.CurrentIndex == 1, 90);

		// Extract: the body (green corners) and the skin under the tumor, and the tumor on top.
		Vector3[] square = { new Vector3(0.4f, 0.4f, 0), new Vector3(0.6f, 0.4f, 0), new Vector3(0.4f, 0.6f, 0), new Vector3(0.6f, 0.6f, 0) };
		// Submesh 0 is the whole unit quad with green corners. Submesh 1 is the white square from
		// 0.4 to 0.6 under the tumor.
		MeshFilter body = MeshObject("Body", null, new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(1, 1, 0) }.Concat(square).ToArray(),
			Enumerable.Repeat(Color.green, 4).Concat(Enumerable.Repeat(Color.white, 4)).ToArray(), new[] { 0, 2, 1, 1, 2, 3 }, new[] { 4, 6, 5, 5, 6, 7 });
		MeshFilter tumor = MeshObject("Tumor", null, square, Enumerable.Repeat(Color.white, 4).ToArray(), new[] { 0, 2, 1, 1, 2, 3 });
		body.gameObject.SetActive(false);
		IMExtract extract = body.gameObject.AddComponent<IMExtract>();
		FirstScene.Set(extract, "myMeshFilter", body);
		FirstScene.Set(extract, "_mainCamera", new GameObject("Camera", typeof(Camera)).GetComponent<Camera>());
		extract.tumorMeshFilter = tumor;
		extract.baseCollider = body.GetComponent<MeshCollider>();
		extract.tumorCollider = tumor.GetComponent<MeshCollider>();
		body.gameObject.SetActive(true);
		EngineLoop.Frame();

		// Pulling the tumor before its borders are cut does nothing; a press at its centre cuts all four.
		HitMesh(extract, tumor, 0.9f, 0.5f);
		// Two presses on the tumor before its borders are cut leave it at the origin.
		HitMesh(extract, tumor, 0.9f, 0.5f);
		Assert.Equal(Vector3.zero, tumor.transform.position);
		HitMesh(extract, body, 0.5f, 0.5f);
		// After the centre press, the tumor's collider turns on and the base collider turns off.
		RunUntil(() => extract.tumorCollider.enabled, 60);
		Assert.False(extract.baseCollider.enabled);
		// The tumor's rim draws in and the skin under it opens away from it; the far body corners stay.
		Assert.True(tumor.mesh.vertices[0].x > 0.41f);
		// The tumor's corner moves in from 0.4 and the skin's inner corner moves out from 0.4,
		// while the body corner at the origin stays where it is.
		Assert.True(body.mesh.vertices[4].x < 0.33f);
		Assert.Equal(Vector3.zero, body.mesh.vertices[0]);
		for (float x = 0.5f; x <= 0.8f; x += 0.05f)
			HitMesh(extract, tumor, x, 0.5f);
		EngineLoop.Frames(30);
		// Pressing the tumor from x 0.5 to about 0.8 pulls it right, past 0.25, within 30 frames.
		Assert.True(tumor.transform.position.x > 0.25f);
	}

	[Fact]
	public void J67_TooltipsToggledObjectsForwardedTouchesAndMovingTexturesWork()
	{
		Boot();
		TooltipController tooltips = Build<TooltipController>("Tooltips", null, t =>
		{
			// The prefab's DestroyAfterTime root holds a Label, which the tooltip fills with its
			// localisation key.
			GameObject tip = GameObject.CreatePrefab("Tip", typeof(DestroyAfterTime));
			new GameObject("Label", typeof(UnityEngine.UI.Text)).transform.SetParent(tip.transform);
			FirstScene.Set(t, "_tooltipPrefab", tip);
		});
		Transform container = FirstScene.Get<Transform>(tooltips, "_tooltipsContainer");
		UnityEngine.UI.Button info = new GameObject("Info", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
		FirstScene.Set(info.gameObject.AddComponent<ShowTooltipOnClick>(), "_msgLocKey", "Tooltip.Energy");
		EngineLoop.Frame();

		// A second tap within half a second shows nothing; a later one shows a second tooltip; a scene change clears them.
		info.onClick.Invoke();
		// The immediate second tap adds nothing, so there is exactly one label and it shows the
		// key.
		info.onClick.Invoke();
		Assert.Equal(new[] { "Tooltip.Energy" }, container.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
		EngineLoop.Frames(16);
		info.onClick.Invoke();
		// Sixteen frames later the guard has passed, and a second tooltip joins the first.
		Assert.Equal(2, container.childCount);
		Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.PauseScreen, new SceneModel());
		EngineLoop.Frame();
		// Adding the pause screen scene clears every tooltip from the container.
		Assert.Equal(0, container.childCount);

		// A button that hides a list of objects.
		GameObject[] panels = { new GameObject("PanelA"), new GameObject("PanelB") };
		UnityEngine.UI.Button close = new GameObject("Close", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
		OnClickActivation hide = close.gameObject.AddComponent<OnClickActivation>();
		FirstScene.Set(hide, "_objectsList", panels);
		// _activate false makes the click deactivate every object in the list.
		FirstScene.Set(hide, "_activate", false);
		EngineLoop.Frame();
		close.onClick.Invoke();
		Assert.All(panels, p => Assert.False(p.activeSelf));

		// Touches reach the callback until the forwarder is switched off, which also turns off its collider.
		GameObject target = new GameObject("Target", typeof(Collider2D));
		TouchEventForwarder touch = target.AddComponent<TouchEventForwarder>();
		int touches = 0;
		// The callback counts touches. Only the click made before SetActive(false) gets through,
		// and switching off also disables the Collider2D.
		touch.Initialize(() => touches++);
		touch.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
		touch.SetActive(false);
		touch.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
		Assert.Equal(1, touches);
		Assert.False(target.GetComponent<Collider2D>().enabled);

		// The shifted texture moves on its own copy of the material; the arrow loops to its end in 1.5 s.
		UnityEngine.UI.Image stripes = new GameObject("Stripes", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
		// The material the image starts with. It must stay unshifted after the script takes its
		// own copy.
		Material shared = stripes.material;
		shared.SetTexture("_MainTex", Texture(4, Color.white));
		TextureUVShifting shifting = Build<TextureUVShifting>("Shift", null, s => FirstScene.Set(s, "_targetImage", stripes));
		RectTransform end = new GameObject("End", typeof(RectTransform)).GetComponent<RectTransform>();
		end.position = new Vector3(300, 0, 0);
		GameObject arrow = new GameObject("Arrow", typeof(RectTransform));
		arrow.SetActive(false);
		arrow.AddComponent<ArrowAnimation>().endTransform = end;
		arrow.SetActive(true);
		float start = Time.time;
		EngineLoop.Frames(23);
		Assert.NotSame(shared, stripes.material);
		Assert.Equal(Vector2.zero, shared.GetTextureOffset("_MainTex"));
		// The x offset equals Time.time times 0.1 to three decimals, which is 0.1 UV per second of
		// game time.
		Assert.Equal(Time.time * 0.1f, stripes.material.GetTextureOffset("_MainTex").x, 3);
		// End is at x 300, so 120 to 180 is 40 to 60 percent of the path after 23 frames.
		Assert.InRange(arrow.transform.position.x, 120f, 180f);
		EngineLoop.Frames(23);
		// After 23 more frames the arrow is back near its start, between 0 and 30, having looped.
		Assert.InRange(arrow.transform.position.x, 0f, 30f);

		// A drop on a slot's child reaches the slot; a drag that is no staff card is ignored there.
		SectorProtectionSystem.FigurineSlotUIHelper slot = Build<SectorProtectionSystem.FigurineSlotUIHelper>("Slot", null, helper => helper.gameObject.AddComponent<SectorProtectionSystem.FigurineSlotController>());
		GameObject child = new GameObject("Badge", typeof(DropPropagator));
		child.transform.SetParent(slot.transform);
		// The drop is sent to the slot's child with a plain dragged object, not a staff card.
		child.GetComponent<DropPropagator>().OnDrop(new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = new GameObject("Dragged") });
	}
}
