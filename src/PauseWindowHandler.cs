/*
 * Runs the pause screen window. On Awake it sets the minigame description, mirrors the music and
 * SFX mute settings on the toggles, and enables Exit only from the prologue conclusion step.
 * Showing it calls HUDManager.CallPauseGame; hiding it resumes the minigame and then calls
 * CallResumeGame, which clears the HUD's pause flag. Exit loads the case board that owns the
 * current minigame.
 */
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

using SceneManagement;


public class PauseWindowHandler : MonoBehaviour, IWindowHandler
{
    #region Variables
    [SerializeField]
    private Text _mgDescription;
    [SerializeField]
    private Toggle _musicToggle;
    [SerializeField]
    private Toggle _sfxToggle;

    [SerializeField]
    private Button _exitBtn;

    [SerializeField]
    private GameObject _exitConfirmationPopup;

    private GameObject _root;

    private readonly string c_descKeyFormat = "Pause_";

    #endregion

    #region Window Handler
    private void Awake()
    {
        // Show and hide toggle this first child, not the handler's own object.
        _root = transform.GetChild(0).gameObject;

        // Init UI
        string descriptionText = c_descKeyFormat + HUDManager.Instance.TaskType;
        // The key is 'Pause_' plus the task type's enum name, e.g. Pause_eTutorial.
        _mgDescription.text = ApplangaSDK.Unity.Applanga.GetString(descriptionText, descriptionText);

        // A toggle is on when its sound isn't muted; the toggle callbacks invert it back.
        _musicToggle.isOn = !MAAudioManager.Instance.MuteMusic;
        _sfxToggle.isOn = !MAAudioManager.Instance.MuteSFX;

        // Before that step the button plays its Disabled animation.
        _exitBtn.interactable = FTUEManager.Instance.FtueStep >= Constants.FTUE_PrologueCaseConclusionStep;

        if (!_exitBtn.interactable)
        {
            _exitBtn.GetComponent<Animator>().Play("Disabled");
        }
	}

    public void ShowWindow(params object[] args)
    {
        _root.SetActive(true);
        HUDManager.Instance.CallPauseGame();
    }

    /// <summary>
    /// Clears the scene. Do not call this if scene loading is desired!
    /// </summary>
    public void HideWindow()
    {
        _root.SetActive(false);

        MGController.Instance.RequestResumeGame();
        HUDManager.Instance.CallResumeGame();
    }
    #endregion

    #region Callbacks
    public void ToggleMusic()
    {
        MAAudioManager.Instance.MuteMusic = !_musicToggle.isOn;
    }

    public void ToggleSFX()
    {
        MAAudioManager.Instance.MuteSFX = !_sfxToggle.isOn;
    }

    public void ShowExitConfirmation(bool show)
    {
        _exitConfirmationPopup.SetActive(show);
    }

    /// <summary>
    /// Goes back to the case board of the current minigame
    /// </summary>
    public void ExitGame()
    {
        // The current scene must be a minigame whose model holds its owning case board.
        MinigameSceneModel currentMinigameModel = SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel() as MinigameSceneModel;

        SceneManagement.SceneTransitionManager.Instance.LoadScene(currentMinigameModel.OwnerCaseBoardModel.sceneIndex, currentMinigameModel.OwnerCaseBoardModel);
    }
    #endregion
}
