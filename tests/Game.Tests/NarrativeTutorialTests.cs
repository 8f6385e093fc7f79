using System.Collections.Generic;
using System.Linq;
using NarrativesSystem;
using RandomCaseGeneration;
using SceneManagement;
using UnityEngine;
using Xunit;

public class NarrativeTutorialTests : GameTest
{
	NarrativeSceneController _narrative;

	/// <summary>Puts a narrative screen into every Narrative* scene when it loads, as the scene file would.</summary>
	void NarrativeScreens()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (!scene.name.StartsWith("Narrative"))
				return;
			UnityEngine.SceneManagement.Scene active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
			GameObject root = new GameObject("Narrative", typeof(CanvasGroup));
			root.SetActive(false);
			_narrative = root.AddComponent<NarrativeSceneController>();
			NarrativePortrait[] portraits = new NarrativePortrait[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject portrait = new GameObject("Portrait" + i, typeof(UnityEngine.UI.Image));
				portrait.transform.SetParent(root.transform);
				portraits[i] = portrait.AddComponent<NarrativePortrait>();
			}
			FirstScene.Set(_narrative, "_charPortraits", portraits);
			GameObject plate = new GameObject("Plate");
			plate.transform.SetParent(root.transform);
			foreach (string label in new[] { "_nameLabel", "_jobLabel", "_textBox" })
			{
				GameObject text = new GameObject(label, typeof(UnityEngine.UI.Text));
				text.transform.SetParent(plate.transform);
				FirstScene.Set(_narrative, label, text.GetComponent<UnityEngine.UI.Text>());
			}
			FirstScene.Set(_narrative, "_dialogHelpers", new List<GameObject>());
			FirstScene.Set(_narrative, "_mainButton", new GameObject("Button", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
			root.SetActive(true);
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(active);
		};
	}

	string NarrativeText { get { return FirstScene.Get<UnityEngine.UI.Text>(_narrative, "_textBox").text; } }

	/// <summary>Clicks the narrative's button until its text is shown in full (the first click ends the typing).</summary>
	void ReadStep(string text)
	{
		RunUntil(() => _narrative != null && NarrativeText.Length > 0, 200);
		_narrative.OnButtonClick();
		EngineLoop.Frame();
		Assert.Equal(text, NarrativeText);
	}

	static RCGeneratorLogic Generator()
	{
		AssignmentCaseManager cases = Singleton<AssignmentCaseManager>.Instance;
		return new RCGeneratorLogic(cases.AttributesDatabase, cases.OriginatorNarrativeDatabase, cases.NamesDatabase);
	}

	[Fact]
	public void J64_GeneratedCaseOpensWithHiddenObjectAndMapsEachMinigame()
	{
		Boot();
		Assert.Equal(7, RCGeneratorLogic.AllThemes.Count);
		Assert.Equal(4, RCGeneratorLogic.AllPackages.Length);

		for (int seed = 1; seed <= 3; seed++)
		{
			UnityEngine.Random.Seed = seed;
			IDRCGData data = Generator().GenerateRandomCaseData("C" + seed);
			Assert.NotEqual(data.Victim.Surname, data.Suspect.Surname);
			Assert.Equal("RCGPackage_HO", data.CasePackages[0].name);
			// Safety rank 0 allows 2 tasks: the hidden-object package and one package of two minigames.
			Assert.Equal(2, data.CasePackages.Count);
			Assert.Equal(3, data.IdMinigameConfigurations.Count);
			Assert.Equal(RCGGameTypes.HiddenObject, data.IdMinigameConfigurations[0].MinigameType);
			Assert.Equal(3, data.IdMinigameConfigurations.Select(c => c.getVariation()).Distinct().Count());
		}

		MinigameSceneModel.IDRCGMinigameConfig scan = new MinigameSceneModel.IDRCGMinigameConfig { MinigameType = RCGGameTypes.Scan, ThemeFileName = "RCGTheme_Scan", IndexInRawTheme = 0 };
		MGScan.RCGScanConfig scanConfig = RCGeneratorLogic.GetRCGScanConfig(scan.getVariation(), new MinigameSceneModel.RCGMinigameConfig { InNarrative = "RCG_Minigame_In" });
		Assert.Equal("RCG_Minigame_In", scanConfig.InNarrative);
		Assert.Equal(SceneIndexEnum.RCG_Scan, scanConfig.SceneIndex);
		Assert.Equal(new[] { new Vector2(0.3f, 0.4f), new Vector2(0.7f, 0.6f), new Vector2(0.5f, 0.2f) }, scanConfig.ElementsToScan.Select(e => e.CluePosition));

		// A forced minigame is copied as the case's only one; forced package names match in any case.
		IDRCGData forced = Generator().GenerateRandomCaseData("C9", null, scan);
		Assert.Equal("RCGTheme_Scan", forced.IdMinigameConfigurations.Single().ThemeFileName);
		forced = Generator().GenerateRandomCaseData("C9", new List<string> { "rcgpackage_records" });
		Assert.Equal("RCGPackage_Records", forced.CasePackages.Single().name);
		Assert.Null(Generator().GenerateRandomCaseData("C9", new List<string> { "RCGPackage_Missing" }));
	}

	[Fact]
	public void J62_PrologueNarrativePlaysStepByStepAndCaseTokensAreFilled()
	{
		NarrativeScreens();
		Boot();

		ReadStep("Detective, glad you made it. A body was found by the river an hour ago.");
		_narrative.OnButtonClick();
		ReadStep("The scene is still fresh. Search it carefully and bring me anything that looks out of place.");
		_narrative.OnButtonClick();
		ReadStep("Every clue you find brings us closer to whoever did this. Let's get to work.");
		_narrative.OnButtonClick();
		RunUntil(() => !Singleton<NarrativesManager>.Instance.IsShowingNarrative(), 300);
		RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PR_HiddenObject", 100);

		IDRCGData data = Generator().GenerateRandomCaseData("C1");
		Singleton<AssignmentCaseManager>.Instance.CurrentConsultantInfo = new CasesSystem.ConsultantCase { RCGData = data };
		Singleton<NarrativesManager>.Instance.StartNarrative(Singleton<NarrativesManager>.Instance.GetNarrativeConfig("RCG_Originator_Start"));
		ReadStep("We have a new case: " + data.Victim.Surname + " " + data.Victim.Lastname + " was found at LOC.");
		_narrative.OnButtonClick();
		ReadStep("Cause of death: COD. Our main suspect is " + data.Suspect.Surname + " " + data.Suspect.Lastname + ".");

		// A name with no narrative file gives an empty config: no scene opens, its completion still runs.
		NarrativeConfig missing = Singleton<NarrativesManager>.Instance.GetNarrativeConfig("RCG_No_Such_Narrative").Clone();
		bool completed = false;
		missing.OnComplete = () => { completed = true; return Enumerable.Empty<object>().GetEnumerator(); };
		Singleton<NarrativesManager>.Instance.StartNarrative(missing);
		EngineLoop.Frame();
		Assert.True(completed);
	}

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
	public void J63_TriggerShowsItsObjectStepsTheTutorialOnTapAndUnblocksButtons()
	{
		Boot();
		FTUEManager ftue = Singleton<FTUEManager>.Instance;
		Assert.Equal(0, ftue.FtueStep);
		GameObject blocked = new GameObject("Blocked");
		FTUEBlocker blocker = new GameObject("Blocker").AddComponent<FTUEBlocker>();
		blocker.stepsToUnblock = new[] { 1 };
		blocker.hideObject = blocked;
		blocker.updateWithFtueStep = true;
		blocker.enabled = false;
		blocker.enabled = true;
		EngineLoop.Frame();
		Assert.False(blocked.activeSelf);

		GameObject hand = new GameObject("Hand", typeof(UnityEngine.UI.Button));
		hand.SetActive(false);
		Trigger("Tap", "", 0, 1, hand);
		Trigger("AfterTap", "Tap", 0, 5, new GameObject("Hand2"));
		EngineLoop.Frame();
		Assert.True(hand.activeSelf);
		Assert.False(ftue.SeenFTUEObjectCounter.ContainsKey("AfterTap"));

		hand.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(hand.activeSelf);
		Assert.Equal(1, ftue.FtueStep);
		Assert.Equal(1, ftue.SeenFTUEObjectCounter["Tap"]);
		Assert.True(blocked.activeSelf);
		Assert.True(blocker.CanClick());
		Assert.True(ftue.CanTrigger(Trigger("AfterTap", "Tap", 5, 0, null)));
		Assert.False(ftue.CanTrigger(Trigger("Tap", "", 5, 0, null)));

		// The main story narrative steps the tutorial and, once read, opens the first district.
		NarrativeScreens();
		Singleton<PlayerProfile>.Instance.SetPlayerInfo("Alex", 0, 30);
		ftue.ShowMainStoryNarrative(true);
		Assert.Equal(2, ftue.FtueStep);
		Assert.False(blocker.CanClick());
		ReadStep("Welcome to the precinct, Alex. The River District is yours now.");
		_narrative.SkipAllNarrative();
		RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "D0_RiverDistrict", 300);

		// Step and seen triggers are saved; a reset on load at step 2 clears "Tap" and rewinds to 1.
		ftue.FtueStep = 7;
		ftue.SeenFTUEObjectCounter = new Dictionary<string, int>();
		Singleton<SaveSystem.SaveDataManager>.Instance.PartialLoad(ftue);
		Assert.Equal(2, ftue.FtueStep);
		Assert.Equal(1, ftue.SeenFTUEObjectCounter["Tap"]);
		GameObject reset = new GameObject("Reset");
		reset.SetActive(false);
		FTUEResetTriggers resetTriggers = reset.AddComponent<FTUEResetTriggers>();
		resetTriggers.ResetFtueStep = 2;
		resetTriggers.ResetTriggerID = new[] { "Tap" };
		resetTriggers.ResetStepTo = 1;
		reset.SetActive(true);
		Assert.Equal(1, ftue.FtueStep);
		Assert.False(ftue.SeenFTUEObjectCounter.ContainsKey("Tap"));
	}
}
