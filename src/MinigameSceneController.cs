/*
 * Controller for minigame scenes. It caches the minigame model and controller once, tags crash
 * reports with the minigame being played, initializes the controller after loading, and pauses
 * through the HUD when the app is paused or loses focus while the minigame timer runs.
 */
using System.Collections;
using SceneManagement;

public class MinigameSceneController : SceneController {
    public MinigameSceneModel MinigameModel { get; private set; }

    private MGController _mgController;

    public override IEnumerator InitSequence(SceneModel model) {
        if ( !_isInitialized ) {
            _sceneModel                 = model;
            // The model must be a MinigameSceneModel, since MinigameModel is dereferenced a few
            // lines below.
            MinigameModel               = _sceneModel as MinigameSceneModel;
            HUDManager.Instance.CurrentModel = MinigameModel;
            _mgController               = GetComponentInChildren<MGController>();

            // Crash reports get the scene index when there is no generated config, and the theme
            // name otherwise.
            if ( MinigameModel.MinigameConfig == null ) {
                Fabric.Crashlytics.Crashlytics.SetKeyValue("last_played_MG", MinigameModel.sceneIndex.ToString());
            } else {
                Fabric.Crashlytics.Crashlytics.SetKeyValue("last_played_MG", MinigameModel.MinigameConfig.RawTheme.name);
            }

            _isInitialized              = true;
        }
        yield break;
    }

    public override void OnBackTransition() {
        HUDManager.Instance.PauseGame();
    }

    public override IEnumerator OnPostLoading() {
        // The minigame controller is initialized before the base post-loading sequence runs.
        _mgController.Initialize();
        return base.OnPostLoading();
    }

    void OnApplicationPause(bool pause) {
        if (!MGController.Instance.isTimerStopped()) {
            // A pause of true counts as losing focus, so it is inverted to match
            // OnApplicationFocus.
            HandleLoseFocus(!pause);
        }
    }

    void OnApplicationFocus(bool focus) {
        if (!MGController.Instance.isTimerStopped()) {
            HandleLoseFocus(focus);
        }
    }

    private void HandleLoseFocus(bool focus) {
        if (!focus) {
            OnBackTransition();
        }
    }
}
