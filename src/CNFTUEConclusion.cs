/*
 * A first-play conclusion that opens the partial conclusion window. When that window closes, it
 * records a solved crime and plays the configured narrative if one is set. It then logs case
 * completion, adds the case to the just-completed archive list and opens the player identification
 * scene.
 */
using AnalyticsSystem;
using HeadquartersSystem;
using NarrativesSystem;
using SceneManagement;
using System.Collections;
using UnityEngine;

public class CNFTUEConclusion : CNConclusion
{
    [Header("FTUE Conclusion Properties")]
    [SerializeField]
    private string _narrativeID;


    protected override void ClickNode()
    {
        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.PartialConclusionWindow);
        model.origin = this;
        model.onClose = OnConclusionClosed;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.PartialConclusionWindow, model, false, false, true);
    }

    private void OnConclusionClosed()
    {
        HeadquartersManager.Instance.OnNewCrimeSolved(false);

        // With no narrative id, the finishing step runs directly as a coroutine; otherwise it runs
        // as the narrative's completion callback.
        if (string.IsNullOrEmpty(_narrativeID))
        {
            StartCoroutine(narrativeFinish());
        }
        else
        {
            NarrativeConfig config;
            // OnComplete is added to the cloned config rather than to the one returned by the
            // manager.
            config = NarrativesManager.Instance.GetNarrativeConfig(this._narrativeID, this).Clone();
            config.OnComplete += narrativeFinish;
            NarrativesManager.Instance.StartNarrative(config, -1f, true, null, true);
        }
    }

    private IEnumerator narrativeFinish()
    {
        AnalyticsManager.Instance.PartnerCaseCompletedEvent(CaseBoardNodesHandler.Instance.caseCode);

        ArchiveSystem.ArchiveManager.Instance.CheckAndAddToJustCompletedCases(CaseBoardNodesHandler.Instance.caseCode, true);

        PlayerIdentificationSceneModel playerIdentificationSceneModel = new PlayerIdentificationSceneModel();

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.PlayerIdentification, playerIdentificationSceneModel, false, false, true);

        yield return null;
    }
}
