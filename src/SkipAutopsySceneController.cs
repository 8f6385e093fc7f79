/*
 * A narrative scene that asks the player whether to play, test or skip autopsy scenes.
 * InitSequence shows only the test option on first initialization, and ShowStep swaps the
 * narrative button for the option buttons on the last step. Each option records the choice in
 * SettingsManager and starts a confirmation narrative. Play and test chain the current narrative's
 * completion callback. Skip may first advance the tutorial and send analytics, then runs the
 * minigame's exit narrative, if there is one, and returns to the owning case board.
 */
using System.Collections;
using AnalyticsSystem;
using HeadquartersSystem;
using NarrativesSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

//------------------------------------------------------------------------------------

public class SkipAutopsySceneController : NarrativeSceneController
{
    [Header("Skip Autopsy Elements")]

    [SerializeField, NarrativeField]
    private string _rememberSettingsNarrative;
    [SerializeField, NarrativeField]
    private string _normalOutNarrative;

    [Header("Buttons")]
    [SerializeField]
    private Button _narrativeButton;
    [SerializeField]
    private GameObject _optionsButtonsRoot;
    [SerializeField]
    private GameObject _playAutopsyObject;
    [SerializeField]
    private GameObject _testAutopsyObject;
    [SerializeField]
    private GameObject _skipAutopsyObject;

    [SerializeField]
    private string _confirmAltKey;
    [SerializeField]
    private string _declineAltKey;

    public override IEnumerator InitSequence(SceneModel model)
    {
        if (!_isInitialized)
        {
            _testAutopsyObject.SetActive(true);
            _playAutopsyObject.SetActive(false);
            _optionsButtonsRoot.SetActive(false);
        }
        return base.InitSequence(model);
    }

    public override void ShowStep(NarrativeStep step, bool isLast)
    {
        // This checks with NarrativesManager rather than using the isLast argument.
        if (NarrativesManager.Instance.IsLastStep(step))
        {
            _narrativeButton.gameObject.SetActive(false);
            _optionsButtonsRoot.SetActive(true);
        }

        base.ShowStep(step, isLast);
    }

    private IEnumerator CheckForEndNarrative()
    {
        MinigameSceneModel mmgModel = SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel() as MinigameSceneModel;
        // Replays, and minigames with no exit narrative, go straight to the case board. Otherwise
        // the exit narrative runs first, with LoadCaseboard added to its cloned config's
        // OnComplete.
        if (mmgModel.IsReplay || string.IsNullOrEmpty(mmgModel.ExitNarrativeID))
        {
            yield return LoadCaseboard();
        }
        else
        {
            NarrativeConfig config = NarrativesManager.Instance.GetNarrativeConfig(mmgModel.ExitNarrativeID, this).Clone();
            config.OnComplete += LoadCaseboard;
            NarrativesManager.Instance.StartNarrative(config, -1, true, null, true);
        }
    }

    private IEnumerator LoadCaseboard()
    {
        MinigameSceneModel mmgModel = SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel() as MinigameSceneModel;
        // Marks the owning case-board node complete before loading that board's scene with its
        // model.
        CaseBoardProgressionManager.Instance.CompleteNode(mmgModel.OwnerNodeID, true);
        SceneModel model = mmgModel.OwnerCaseBoardModel;
        SceneTransitionManager.Instance.LoadScene(model.sceneIndex, model);
        yield return null;
    }

    public void SkipAutopsies()
    {
        // The first answer uses the remember-settings narrative; once AskedOptOut is set, the
        // normal one is used.
        string skipAutopsyNarrative = SettingsManager.Instance.AskedOptOut ? _normalOutNarrative : _rememberSettingsNarrative;

        MinigameSceneModel mmgModel = SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel() as MinigameSceneModel;
        // Tutorial bookkeeping happens only before the consultant-conclusion step. The tutorial
        // advances only if the owning node is not already complete. The funnel event sent is the
        // minigame's end step, or else the enum value one after its start step.
        if (FTUEManager.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep)
        {
            if(!CaseBoardProgressionManager.Instance.IsNodeCompleted(mmgModel.OwnerNodeID))
            {
                FTUEManager.Instance.StepFtue();
            }

            if(mmgModel.MinigameEndFunnelStep != EFTUEFunnelStep.eNone)
            {
                AnalyticsManager.Instance.FTUEFunnelEvent(mmgModel.MinigameEndFunnelStep);
            }
            else if(mmgModel.MinigameFunnelStep != EFTUEFunnelStep.eNone)
            {
                AnalyticsManager.Instance.FTUEFunnelEvent(mmgModel.MinigameFunnelStep + 1 );
            }
        }

        SettingsManager.Instance.AskedOptOut = true;
        SettingsManager.Instance.SkipAutopsies = true;
        // Skipping resets the counter that PlayAutopsies increments.
        SettingsManager.Instance.AcceptanceTimes = 0;

        // Minigames triggered from the map also complete the whole case and report a solved crime.
        if(mmgModel.IsTriggeredFromMap)
        {
            CaseBoardProgressionManager.Instance.CompleteCase(mmgModel.OwnerNodeID);
            HeadquartersManager.Instance.OnNewCrimeSolved(false);
        }

        AnalyticsManager.Instance.CensorshipSelected(ECensorshipLevel.eSkipped);

        NarrativeConfig confirmConfig = NarrativesManager.Instance.GetNarrativeConfig(skipAutopsyNarrative, this).Clone();
        // The confirmation ends by checking for an exit narrative, not by resuming the current
        // narrative.
        confirmConfig.OnComplete += CheckForEndNarrative;
        NarrativesManager.Instance.StartNarrative(confirmConfig, -1, true, null, true);
    }

    public void PlayAutopsies()
    {
        string playAutopsyNarrative = SettingsManager.Instance.AskedOptOut ? _normalOutNarrative : _rememberSettingsNarrative;

        SettingsManager.Instance.AskedOptOut = true;
        SettingsManager.Instance.SkipAutopsies = false;
        SettingsManager.Instance.AcceptanceTimes++;
        AnalyticsManager.Instance.CensorshipSelected(ECensorshipLevel.eNormal);

        NarrativeConfig confirmConfig = NarrativesManager.Instance.GetNarrativeConfig(playAutopsyNarrative, this).Clone();
        // Chaining the current narrative's OnComplete makes its completion handling run after the
        // confirmation.
        confirmConfig.OnComplete += _narrativeModel.Config.OnComplete;
        NarrativesManager.Instance.StartNarrative(confirmConfig, -1, true, null, true);
    }

    public void TestAutopsy()
    {
        // Testing marks the question as asked but leaves SkipAutopsies and AcceptanceTimes
        // unchanged, and it always uses the remember-settings narrative.
        SettingsManager.Instance.AskedOptOut = true;

        NarrativeConfig confirmConfig = NarrativesManager.Instance.GetNarrativeConfig(_rememberSettingsNarrative, this).Clone();
        confirmConfig.OnComplete += _narrativeModel.Config.OnComplete;
        NarrativesManager.Instance.StartNarrative(confirmConfig, -1, true, null, false);
    }
}
