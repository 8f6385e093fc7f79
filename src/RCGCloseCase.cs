/*
 * Closing node for generated cases. When the board holds generated case data, clicking plays its
 * end narrative and shows the tally after it completes. Without that data, the tally shows at
 * once.
 */
using RandomCaseGeneration;
using HeadquartersSystem;
using SceneManagement;
using RateUsSystem;
using System.Collections;
using NarrativesSystem;

public class RCGCloseCase : CaseNode
{
    protected override void ClickNode()
    {
        if (CaseBoardNodesHandler.Instance.DataModel != null)
        {
            RCGData data = CaseBoardNodesHandler.Instance.DataModel;

            NarrativeConfig config = NarrativesManager.Instance.GetNarrativeConfig(data.EndNarrativeID, this).Clone();
            config.OnComplete += OnRCGFinished;
            NarrativesManager.Instance.StartNarrative(config, -1f, true, null, false);
        }
        else
        {
            ShowRCGTally();
        }
    }

    protected IEnumerator OnRCGFinished()
    {
        yield return ShowRCGTally();
    }

    private UnityEngine.Coroutine ShowRCGTally()
    {
        // Each call adds another handler to the district scene's load event, and that handler asks
        // for the rate-us popup.
        DistrictSceneController.OnSceneLoaded += () => RateUsManager.Instance.TryToShowRateUsPopup(ERateUsSources.ePostFTUE);

        RCGCaseTallySceneModel model = new RCGCaseTallySceneModel()
        {
            sceneIndex = SceneIndexEnum.RCGCaseTally,
        };

        TallyManagerModel tallyManagerModel = new TallyManagerModel()
        {
            sceneIndex = SceneIndexEnum.TaskTallyScreen,
            TallyModel = model,
            TallyType = TallyManager.TallyType.RCGStat
        };

        // The tally screen scene wraps the generated-case tally model with the RCGStat type. The
        // returned coroutine lets OnRCGFinished wait for it.
        return SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, tallyManagerModel, false, false, true);
    }
}
