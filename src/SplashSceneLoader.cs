/*
 * Boots the game from the splash scene before any gameplay scene loads. Start initializes
 * analytics, loads save data and shows the loading screen, then waits on a connectivity check and
 * on WaitForSetUp, which checks the game version and loads the assets. A failed version check
 * stops Start, and the app quits when it next resumes. After setup, OnPostLoad subscribers run, a
 * pending consent popup is awaited, and the player's FTUE step picks the first narrative or scene;
 * social login starts only when the else branch for later players is not taken.
 */
using UnityEngine;
using ApplangaSDK.Unity;
using System.Collections;
using SceneManagement;
using SaveSystem;
using CasesSystem;
using NarrativesSystem;
using TimeManagement;
using RandomCaseGeneration;

public class SplashSceneLoader : MonoBehaviour
{
	public delegate void onPostLoad();

	/// <summary>
	/// Static, so other objects can subscribe without a reference to this loader; it is raised from
	/// Start only after setup succeeds and before the consent popup.
	/// </summary>
	public static event onPostLoad OnPostLoad;
	
	bool _connectionError = false;
	bool _wrongVersion = false;

	[SerializeField]
	[EnumSearch(typeof(SceneIndexEnum))]
	SceneIndexEnum _firstScene = SceneIndexEnum.D0_RiverDistrict;
	[SerializeField]
	[EnumSearch(typeof(SceneIndexEnum))]
	SceneIndexEnum _ftueScene = SceneIndexEnum.D0_RiverDistrict;

	IEnumerator Start() 
	{
		Application.targetFrameRate = 60;
		Singleton<AnalyticsSystem.AnalyticsManager>.Instance.Initialize();
		Singleton<SaveDataManager>.Instance.Load();
		Singleton<SceneTransitionManager>.Instance.ShowLoadingCallback();

		yield return ConnectionTest();

		if (_connectionError)
			yield break;

		yield return WaitForSetUp();

		if (_wrongVersion)
			yield break;

		if (OnPostLoad != null)
			OnPostLoad();
		
		if (Singleton<PlayerProfile>.Instance.ShowGDPR)
		{
			GenericConfirmationPopupModel GDPRconfirmationPopupModel = new GenericConfirmationPopupModel();

			GDPRconfirmationPopupModel.sceneIndex = SceneIndexEnum.GDPROldPlayersPopup;
			// Closing the popup clears ShowGDPR, which is what releases the half-second polling
			// loop below; until then Start keeps waiting.
			GDPRconfirmationPopupModel.onClose = () =>
			{       
				Singleton<PlayerProfile>.Instance.ShowGDPR = false;
			};
			Singleton<SceneTransitionManager>.Instance.AddScene(GDPRconfirmationPopupModel.sceneIndex, 
				GDPRconfirmationPopupModel, false, false, true);
		}

		while (Singleton<PlayerProfile>.Instance.ShowGDPR)
			yield return new WaitForSeconds(.5f);

		bool initSocial = true;
		// The two exact-step checks run before the less-than range check, so either step is
		// handled by its own branch even if it also falls in that range.
		if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_HiddenObjectTally)
		{
			NarrativeConfig config = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(
				Singleton<FTUEManager>.Instance.startNarrative, this).Clone();

			config.OnComplete += narrativeFinish;

			Singleton<NarrativesManager>.Instance.StartNarrative(
				config);

			Singleton<AnalyticsSystem.AnalyticsManager>.Instance.FTUEFunnelEvent(
				AnalyticsSystem.EFTUEFunnelStep.eStep2);
		}
		else if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_EndPlayerIdentification)
		{
			Singleton<FTUEManager>.Instance.ShowMainStoryNarrative(true);
		}
		else if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_PrologueCaseConclusionStep)
		{
			SceneModel sceneModel = new SceneModel();
			sceneModel.sceneIndex = _ftueScene;

			Singleton<SceneTransitionManager>.Instance.LoadScene(_ftueScene, sceneModel);
		}
		else
		{
			// Players outside every tutorial branch go straight to the first scene and skip social
			// init and login.
			initSocial = false;

			SceneModel sceneModel = new SceneModel();
			sceneModel.sceneIndex = _firstScene;

			Singleton<SceneTransitionManager>.Instance.LoadScene(_firstScene, sceneModel);
		}

		if(initSocial)
		{
			Singleton<SocialManager>.Instance.Init();
			Singleton<SocialManager>.Instance.login();
		}
	}

	/// <summary>
	/// Runs when the cloned narrative completes and resets the modifiers to neutral values
	/// (multipliers 1, no hints) before loading the prologue hidden-object minigame.
	/// </summary>
	IEnumerator narrativeFinish()
	{
		Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier = 1;
		Singleton<PlayerProfile>.Instance.Modifiers.ScoreMultiplier = 1;
		Singleton<PlayerProfile>.Instance.Modifiers.HintsGranted = 0;

		SceneModel boardModel = new SceneModel();
		boardModel.sceneIndex = SceneIndexEnum.FTUE_Prologue_000;

		MinigameSceneModel minigameModel = new MinigameSceneModel("Caseboard.CaseTitle.Prologue", boardModel
			, 0, 10, "F00_00_01", string.Empty, null, false, 0, null,
			AnalyticsSystem.EFTUEFunnelStep.eStep3, AnalyticsSystem.EFTUEFunnelStep.eStep5, null, false);

		minigameModel.TallyCluePath = "TallyClues/HiddenObject";
		minigameModel.sceneIndex = SceneIndexEnum.PR_HiddenObject;

		Singleton<SceneTransitionManager>.Instance.LoadScene(minigameModel.sceneIndex, minigameModel);

		yield break;
	}

	IEnumerator WaitForSetUp()
	{
		// Loading settings required before loading the game
		while (!Applanga.Initialized)
			yield return null;

		while (!Singleton<GlobalConfigManager>.Instance.IsReady)
			yield return null;

		// Server time and config are both awaited before the version check, which reads the
		// required game version from config.
		yield return Singleton<TimeManager>.Instance.ManualServerTimeUpdate();

		if (!IsValidVersion())
		{
			_wrongVersion = true;

			// The popup's button opens the store page for this app's identifier; setting
			// _wrongVersion first makes Start stop after this coroutine returns.
			Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(Constants.KEY_E_NonMinimalVersion, Constants.KEY_E_NonMinimalVersion), () =>
			{
				Application.OpenURL(string.Format("market://details?id={0}", Application.identifier));
			},
			null, Applanga.GetString(Constants.KEY_C_ForceUpdate, Constants.KEY_C_ForceUpdate));

			yield break;
		}
		var op = AssetBundles.AssetBundleManager.Initialize();
		// A null operation is treated as nothing to wait for.
		while (op != null && !op.IsDone())
			yield return null;

		yield return AssetBundles.AssetBundleManager.LoadLookupTable();

		yield return RCGeneratorLogic.LoadThemesAndPackages();

		yield return SpecialConsultantCaseDatabase.LoadCasesData();

		yield return null;
	}
	
		
	void OnApplicationPause(bool pause)
	{
		// After a failed version check, returning from background (for example, from the store)
		// closes the app instead of resuming the stalled loader.
		if (!pause && _wrongVersion)
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Loops until the device reports reachability: when it is unreachable, it shows a retry popup,
	/// waits for its callback to clear showPopup, then checks again on a later frame.
	/// </summary>
	public IEnumerator ConnectionTest()
	{
		bool showPopup = false;
		bool retry = true;

		while (retry)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(Constants.KEY_E_NoInternetAccess, Constants.KEY_E_NoInternetAccess),
					() =>
					{
						showPopup = false;
					},
					null, Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry));
				_connectionError = true;
				showPopup = true;
				while (showPopup)
					yield return null;
			}
			else
			{
				retry = false;
				_connectionError = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Static variant for use outside the splash scene; it turns input back on and hides the
	/// waiting screen first so the popup can be tapped, and it never touches the instance flags.
	/// </summary>
	public static IEnumerator BlockerConnectionTest()
	{
		bool showPopup = false;
		bool retry = true;

		while (retry)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Singleton<InputSystem.InputManager>.Instance.ActivateInput();
				Singleton<ScreenFadeController>.Instance.HideWaitingScreen();

				Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(Constants.KEY_E_NoInternetAccess, Constants.KEY_E_NoInternetAccess),
					() =>
					{
						showPopup = false;
					},
					null, Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry));
				showPopup = true;
				while (showPopup)
					yield return null;
			}
			else
			{
				retry = false;
			}
			yield return null;
		}
	}

	bool IsValidVersion()
	{
		// A result of zero or more passes, so an installed version equal to or newer than the
		// configured one is accepted.
		return GameVersionComparer.Compare(Application.version, Singleton<GlobalConfigManager>.Instance.Player.GameVersion) >= 0;
	}
}
