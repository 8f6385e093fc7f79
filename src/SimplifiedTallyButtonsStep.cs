/*
 * Ends the assignment tally with either a gacha button or a continue button. PlayStep keeps
 * waiting until _continue is set by ContinueStep or by the gacha scene closing. The gacha path is
 * offered only when a gacha is available and the FTUE has passed the granted-gacha step.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SimplifiedTallyButtonsStep : MonoBehaviour, ITallyStep
{
    [SerializeField][Tooltip("If this variable is true, then when this step is shown the skip will be removed from the screen")]
                             private bool        _removeSkipOnShow;
    [SerializeField]         private Button      _showGachaButton;
    [SerializeField]         private Button      _continueButton;

    private                  SimplifiedTallyHandler  tallyHandler;
    /// <summary>
    /// Set by ContinueStep or the gacha scene's close callback, and cleared only in StopStep.
    /// PlayStep polls it every frame.
    /// </summary>
    private                  bool          _continue;

    public void HideStep()
    {
        // Stops playback on every child Animator before deactivating the object.
        GetComponentsInChildren<Animator>().ToList().ForEach(x => x.StopPlayback());
        gameObject.SetActive(false);
    }

    public IEnumerator PlayStep()
    {
        tallyHandler = Singleton<TallyManager>.Instance.GetTallyAs<SimplifiedTallyHandler>(TallyManager.TallyType.Assignment);

        if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() > 0 && Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_GrantedGacha)
        {
            _showGachaButton.interactable = true;
            // The listener is removed before it is added, so playing the step more than once does not stack up
            // OpenGacha handlers.
            _showGachaButton.onClick.RemoveListener(OpenGacha);
            _showGachaButton.onClick.AddListener(OpenGacha);
            _showGachaButton.gameObject.SetActive(true);
            _continueButton.gameObject.SetActive(false);
                        
        }
        else
        {
            _showGachaButton.gameObject.SetActive(false);
            _continueButton.gameObject.SetActive(true);
        }

        ShowStep();
        while (!_continue)
        {
            yield return null;
        }
    }

    public void ShowStep()
    {
        // When _removeSkipOnShow is set, showing the step also drops TallyManager's skip
        // listeners.
        if (_removeSkipOnShow)
            Singleton<TallyManager>.Instance.RemoveSkipListeners();
        
        gameObject.SetActive(true);
    }

    public void StopStep()
    {
        // Raises the speed of the child animators to 1000 so their animations finish almost at
        // once.
        GetComponentsInChildren<Animator>().ToList().ForEach(x => x.speed = 1000);
        _continue = false;
    }

    public void OpenGacha()
    {
        Singleton<TallyManager>.Instance.DisableAllAnimators();
        
        _showGachaButton.interactable = false;

        GachaWindowSceneModel model = new GachaWindowSceneModel()
                                      {
                                          sceneIndex = SceneManagement.SceneIndexEnum.GachaScreen
                                      };
        // On close, the gacha button gives way to the continue button and _continue is set, which
        // ends the wait in PlayStep.
        model.onClose                        += () => 
        {
            _showGachaButton.gameObject.SetActive(false);
            _continueButton.gameObject.SetActive(true);

            _continue = true;
        };

        Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.GachaScreen, model);
    }

    public void ContinueStep()
    {
        _continue = true;
    }

    public bool CanSkipRightNow()
    {
        return true;
    }
}
