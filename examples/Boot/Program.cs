// The start: plays Unity's part for the first scene (see README).
using System;
using System.Collections.Generic;
using CasesSystem;
using NarrativesSystem;
using RandomCaseGeneration;
using TimeManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds the first scene, runs frames until the first scene is asked for or a popup waits for
/// the player, and prints the game's log. Lines starting with [Boot] are the host's own: what it
/// sees of the game's state at each step of the start, and a summary at the end.
/// </summary>
public static class Program
{
	/// <summary>Frames before the start gives up waiting (virtual time: 30 frames a second).</summary>
	public const int MaxFrames = 3000;
	/// <summary>Frames run after the first scene was loaded, so the saves queued in that frame are written.</summary>
	const int SettleFrames = 5;

	public static int Main(string[] args)
	{
		Debug.Log("[Boot] data path " + Application.persistentDataPath
			+ (PlayerPrefs.HasKey("PlayerProfile._firstRun") ? ": a saved profile is there" : ": no saved profile"));

		string firstScene = null;
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (firstScene == null)
			{
				firstScene = scene.name;
			}
		};

		FirstScene.Build();
		SplashSceneLoader.OnPostLoad += ReportPostLoad;

		List<Func<bool>> steps = Milestones();
		bool stopped = EngineLoop.RunUntil(() =>
		{
			steps.RemoveAll(step => step());
			return firstScene != null || FirstScene.ErrorPopup.gameObject.activeSelf;
		}, MaxFrames);

		if (firstScene != null)
		{
			EngineLoop.Frames(SettleFrames);
		}

		Debug.Log("[Boot] " + Summary(stopped, firstScene));
		return 0;
	}

	/// <summary>Checks run before each frame; each logs once, when what it waits for is there.</summary>
	static List<Func<bool>> Milestones()
	{
		return new List<Func<bool>>
		{
			() => Time.frameCount >= 1 && Once(string.Format("save loaded: first run {0}, FTUE step {1}, staff [{2}]",
				FirstScene.Get<bool>(Singleton<PlayerProfile>.Instance, "_firstRun"), Singleton<FTUEManager>.Instance.FtueStep,
				string.Join(",", Singleton<PlayerProfile>.Instance.StaffRoster.Keys))),
			() => Singleton<GameSparksManager>.Instance.IsInitialized && !string.IsNullOrEmpty(Singleton<GameSparksManager>.Instance.UserID)
				&& Once("logged in: " + (FirstScene.Get<bool>(Singleton<GameSparksManager>.Instance, "_isNewPlayer") ? "new" : "existing")
					+ " backend account, user " + Singleton<GameSparksManager>.Instance.UserID + ", country " + Singleton<GameSparksManager>.Instance.Country
					+ ", cash " + Singleton<PlayerProfile>.Instance.SoftC + ", gold " + Singleton<PlayerProfile>.Instance.HardC),
			() => Singleton<GlobalConfigManager>.Instance.IsReady && Once(string.Format("property bundle applied: gameVersion {0}, initialEnergy {1}, maxEnergy {2}",
				Singleton<GlobalConfigManager>.Instance.Player.GameVersion, Singleton<GlobalConfigManager>.Instance.Player.InitialEnergy,
				Singleton<GlobalConfigManager>.Instance.Player.MaxEnergy)),
			() => Singleton<TimeManager>.Instance.IsInitialized() && Once(string.Format("version check: Application.version {0}, required {1}: {2}",
				Application.version, Singleton<GlobalConfigManager>.Instance.Player.GameVersion,
				GameVersionComparer.Compare(Application.version, Singleton<GlobalConfigManager>.Instance.Player.GameVersion) >= 0 ? "passed" : "update needed")),
		};
	}

	static bool Once(string line)
	{
		Debug.Log("[Boot] " + line);
		return true;
	}

	static void ReportPostLoad()
	{
		Debug.Log(string.Format("[Boot] bundles and generated-case data loaded: RCG themes {0}, RCG packages {1}, special consultant cases {2}",
			RCGeneratorLogic.AllThemes.Count,
			RCGeneratorLogic.AllPackages == null ? 0 : RCGeneratorLogic.AllPackages.Length,
			SpecialConsultantCaseDatabase.SpecialConsultantCases == null ? 0 : SpecialConsultantCaseDatabase.SpecialConsultantCases.Length));
		PlayerProfile profile = Singleton<PlayerProfile>.Instance;
		Debug.Log(string.Format("[Boot] OnPostLoad run: version stamp {0}, staff [{1}], energy {2}/{3}, first run now {4}",
			FirstScene.Get<string>(profile, "_currentGameVersion"), string.Join(",", profile.StaffRoster.Keys),
			profile.CurrentEnergy, profile.MaxEnergy, FirstScene.Get<bool>(profile, "_firstRun")));
	}

	static string Summary(bool stopped, string firstScene)
	{
		string state = string.Format(" Narrative: {0}. FTUE step {1}, staff [{2}], energy {3}/{4}, {5} frames.",
			Singleton<NarrativesManager>.Instance.CurrentNarrativeID ?? "none", Singleton<FTUEManager>.Instance.FtueStep,
			string.Join(",", Singleton<PlayerProfile>.Instance.StaffRoster.Keys), Singleton<PlayerProfile>.Instance.CurrentEnergy,
			Singleton<PlayerProfile>.Instance.MaxEnergy, Time.frameCount);

		if (!stopped)
		{
			return "The start reached no scene and no popup within " + MaxFrames + " frames." + state;
		}
		if (firstScene == null)
		{
			return "A popup waits for the player." + state;
		}
		if (Singleton<PlayerProfile>.Instance.ShowGDPR)
		{
			return "The consent popup " + firstScene + " waits for the player." + state;
		}
		return "First scene asked for: " + firstScene + "." + state;
	}
}
