/*
 * Runs the end-of-minigame tally window. Init gathers the ITallyStep children and subscribes to
 * the tally manager's forced value updates. ShowTally caches the current MinigameSceneModel, which
 * DisplayTally and CloseTally then depend on. DisplayTally records the profile values before
 * granting reputation, loads the clue picture, fills the fake score and status bars, and records
 * either case progress or an archive score depending on the model; it also sets up the case info.
 * Once the intro animation ends, the steps play one after another. CloseTally unsubscribes, sends
 * the funnel event, and either loads the case board or starts an exit narrative that loads it on
 * completion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AnalyticsSystem;
using ArchiveSystem;
using CasesSystem;
using GameSparks.Api.Responses;
using HeadquartersSystem;
using UnityEngine;
using UnityEngine.UI;

public class TaskTallyHandler : MonoBehaviour, ITallyWindowHandler
{
    [SerializeField]
    private CaseInfoStep _caseInfo;

    [SerializeField]
    private Image _clueImage;

    [SerializeField, AssetPath, Tooltip("Default clue image in case of missing asset from config")]
    private string _defaultClueImagePath;

    /// <summary>
    /// TotalScore and the Prev values are set in DisplayTally; the Prev values hold the profile as
    /// it was before this tally's reward.
    /// </summary>
    public int TotalScore { get; set; }

    public double PrevRep { get; set; }

    public int PrevRepLvl { get; set; }

    public int PrevGachaPoint { get; set; }

    public ITallyStep[] TallySteps { get; private set; }
    public MinigameSceneModel MGModel { get; private set; }
    public string EntrySFX;
    public SimulatedScoreBar _fakeScoreBar;
    public SimulatedStatusBar _fakeStatusBar;

    [SerializeField]
    private Animator[] _tallySteps;

    /// <summary>
    /// The field: target puts HideInInspector on the auto-property's backing field.
    /// </summary>
    [field: HideInInspector] public bool Skipped { get; set; }

    public Animator[] TallyAnimators
    {
        get { return _tallySteps; }
    }

    #region ITallyWindowHandler methods

    public void Init()
    {
        TallySteps = GetComponentsInChildren<ITallyStep>(true);
        // The clue image stays hidden until DisplayTally assigns its sprite.
        _clueImage.enabled = false;

        // Paired with the removal in CloseTally.
        Singleton<TallyManager>.Instance.OnForceValuesUpdate += ForceSimulationValues;
    }

    public void ShowTally(params object[] args)
    {
        // DisplayTally and CloseTally read MGModel, so this must run before them.
        MGModel = Singleton<SceneManagement.SceneTransitionManager>.Instance.CurrentSceneController.GetSceneModel() as MinigameSceneModel;
    }

    public void DisplayTally()
    {
        // funnel event completed in closed tally window
        Singleton<MAAudioManager>.Instance.PlaySound(EntrySFX);

        // These values are read before AddReputation below, so the Prev values and the fake bars
        // show the state before the reward.
        TotalScore = Singleton<HUDManager>.Instance.GetTotalScore();
        PrevRep = Singleton<PlayerProfile>.Instance.Reputation;
        PrevRepLvl = Singleton<PlayerProfile>.Instance.ReputationLevel;
        PrevGachaPoint = Singleton<PlayerProfile>.Instance.Wallet.CommonGachaPoints;

        // Example: a score of 1000 with a factor of 0.5 gives 500; a multiplier of 1.2 then makes
        // 600, which is truncated to int when added.
        double earnedRep = TotalScore * (Singleton<TallyManager>.Instance.GetCurrentType == TallyManager.TallyType.Archive ? Singleton<GlobalConfigManager>.Instance.Archive.ScoreToReputationFactor : Singleton<GlobalConfigManager>.Instance.PartnerCase.ScoreToReputationFactor);
        double earnedRepWithBoosts = earnedRep * Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier;
        int repLevel = Singleton<PlayerProfile>.Instance.ReputationLevel;

        DistrictData districtData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
        int districtLevel = districtData.GetSafetyRankForUI();

        // The safety rank thresholds for this level and the next bound the bar; InverseLerp maps
        // the current points into 0..1, so 150 between 100 and 200 gives 0.5.
        int minSafetyRpForCurrentDistrict = BalanceFunctionDefinitions.SafetyRankFunction(districtLevel);
        int maxSafetyRpForCurrentDistrict = BalanceFunctionDefinitions.SafetyRankFunction(districtLevel + 1);

        _fakeScoreBar.Init(Singleton<HUDManager>.Instance.GetFormattedCurrentTime(), Singleton<HUDManager>.Instance.GetFormattedScore(), Singleton<HUDManager>.Instance.CurrentHints.ToString());
        _fakeStatusBar.Init(repLevel, districtLevel, (int)Singleton<PlayerProfile>.Instance.SoftC, Singleton<PlayerProfile>.Instance.HardC, BalanceFunctionDefinitions.NormalizedReputation(repLevel, Singleton<PlayerProfile>.Instance.Reputation), Mathf.InverseLerp(minSafetyRpForCurrentDistrict, maxSafetyRpForCurrentDistrict, Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints));
        Singleton<PlayerProfile>.Instance.AddReputation((int)earnedRepWithBoosts, false);

        float caseCompletedMinigames = 0f;

        string path;

        // The config's path wins whenever a config exists; if that path is empty, the default path
        // is used instead.
        if (MGModel.MinigameConfig != null)
        {
            path = MGModel.MinigameConfig.TallyCluePath;
        }
        else
        {
            path = MGModel.TallyCluePath;
        }

        if (string.IsNullOrEmpty(path))
        {
            path = _defaultClueImagePath;
        }

        _clueImage.sprite = Resources.Load<Sprite>(path);

        _clueImage.enabled = true;

        if (!MGModel.IsArchive)
        {
            Singleton<PlayerProfile>.Instance.AddGachaPoints(TotalScore);
            if (MGModel.IsReplay)
            {
                // A replay counts as a new completion only if this step is past the last completed
                // step of the node.
                if (MGModel.CurrentStepIndex > Singleton<CaseBoardProgressionManager>.Instance.GetLastCompletedNodeStepIndex(MGModel.OwnerNodeID))
                {
                    caseCompletedMinigames = MGModel.CaseCompletedMinigames + 1.0f;
                    // The FTUE advances one step per counted completion, until it reaches the
                    // consultant conclusion step.
                    if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep)
                    {
                        Singleton<FTUEManager>.Instance.StepFtue();
                    }
                }
                else
                {
                    caseCompletedMinigames = MGModel.CaseCompletedMinigames;
                }
            }
            else
            {
                caseCompletedMinigames = MGModel.CaseCompletedMinigames + 1.0f;

                if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep)
                {
                    Singleton<FTUEManager>.Instance.StepFtue();
                }

                // Only first-time, non-replay completions reach the archive unlock check.
                CheckForArchiveUnlock(MGModel.MinigameConfig);
            }

            // Map-triggered minigames complete the whole case; otherwise only the node is
            // completed, plus its step when the step index is non-negative.
            if (MGModel.IsTriggeredFromMap)
            {
                Singleton<CaseBoardProgressionManager>.Instance.CompleteCase(MGModel.OwnerNodeID);
                Singleton<HeadquartersManager>.Instance.OnNewCrimeSolved(false);
            }
            else
            {
                Singleton<CaseBoardProgressionManager>.Instance.CompleteNode(MGModel.OwnerNodeID, true);

                int nodeStepIndex = MGModel.CurrentStepIndex;
                if (nodeStepIndex >= 0)
                {
                    Singleton<CaseBoardProgressionManager>.Instance.CompleteNodeStep(MGModel.OwnerNodeID, nodeStepIndex);
                }
            }
        }
        else
        {
            // Archive runs add gacha points to the archive and submit the score with a callback
            // that does nothing.
            Singleton<ArchiveManager>.Instance.AddGachaPoints(TotalScore);
            Singleton<GameSparksManager>.Instance.SetScore(TotalScore, Singleton<ArchiveManager>.Instance.CurrentArchiveSceneID, (LogEventResponse response) => { });
        }

        if (MGModel.AssignedStaff != null)
        {
            Singleton<PlayerProfile>.Instance.SolveCase(MGModel.AssignedStaff.ToArray(), GameCase.StaffCaseType.Task);
        }

        if (_caseInfo != null)
        {
            // Passes both the stored completed count and the newly computed one.
            _caseInfo.SetUpCaseInfoValues(MGModel.CaseNameKey, MGModel.CaseCompletedMinigames, caseCompletedMinigames, MGModel.CaseTotalMinigames, MGModel.CluesList);
        }

        if (Singleton<StatusBarManager>.Instance != null)
        {
            Singleton<StatusBarManager>.Instance.Activate();
        }
    }

    public void OnIntroAnimFinished()
    {
        StartCoroutine(StepsCoroutine());
    }

    #endregion ITallyWindowHandler methods

    public IEnumerator StepsCoroutine()
    {
        // Each step's PlayStep is yielded, so the steps run strictly one after another.
        for (int i = 0; i < TallySteps.Length; i++)
        {
            yield return TallySteps[i].PlayStep();
        }
    }

    private void ForceSimulationValues()
    {
        _fakeStatusBar.UpdateSoftCurrency((int)Singleton<PlayerProfile>.Instance.SoftC);
        _fakeStatusBar.UpdateHardCurrency(Singleton<PlayerProfile>.Instance.HardC);
    }

    public void CloseTally()
    {
        Singleton<TallyManager>.Instance.OnForceValuesUpdate -= ForceSimulationValues;

        // The end funnel step takes priority; otherwise the start step + 1 is sent, and 0 means no
        // step is set.
        if (MGModel.MinigameEndFunnelStep != 0)
        {
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(MGModel.MinigameEndFunnelStep);
        }
        else if (MGModel.MinigameFunnelStep != 0)
        {
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(MGModel.MinigameFunnelStep + 1);
        }

        if (string.IsNullOrEmpty(MGModel.ExitNarrativeID))
        {
            StartCoroutine(OnReadyToClose());
        }
        else
        {
            // Cloning keeps the shared config's OnComplete untouched when OnReadyToClose is added
            // to the copy.
            NarrativesSystem.NarrativeConfig config = Singleton<NarrativesSystem.NarrativesManager>.Instance.GetNarrativeConfig(MGModel.ExitNarrativeID, this).Clone();
            config.OnComplete += OnReadyToClose;
            Singleton<NarrativesSystem.NarrativesManager>.Instance.StartNarrative(config);
        }
    }

    private IEnumerator OnReadyToClose()
    {
        // Missions fake progress update out of current gameplay loop
        Singleton<PoliceStationManager>.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eMinigames, 1f, Singleton<HUDManager>.Instance.TaskType);

        // Loading this scene returns the player to the owning case board.
        Singleton<SceneManagement.SceneTransitionManager>.Instance.LoadScene(MGModel.OwnerCaseBoardModel.sceneIndex, MGModel.OwnerCaseBoardModel);
        yield return null;
    }

    private void CheckForArchiveUnlock(MinigameSceneModel.RCGMinigameConfig minigameConfig)
    {
        // Only hidden-object configs that have a version id go on to the archive check.
        if (minigameConfig == null)
            return;

        if (minigameConfig.MinigameType != RandomCaseGeneration.RCGGameTypes.HiddenObject)
            return;

        var hiddenObjectConfig = (MGHiddenObject.RCGHiddenObjectConfig)MGModel.MinigameConfig;
        var versionId = hiddenObjectConfig.archiveVersionId;

        if (hiddenObjectConfig != null && string.IsNullOrEmpty(versionId))
            return;

        // only add cases with the same archiveVersionID as this minigame, in case of de cloned cases.
        if (Singleton<ArchiveManager>.Instance.CheckAndAddToJustCompletedCases(versionId)) {
            // Analytics fire only when ArchiveManager reports that the version was added.
            Singleton<AnalyticsManager>.Instance.RCGHiddenObjectCompleted(versionId);
        }
    }
}
