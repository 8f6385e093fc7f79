/*
 * Carries the data a minigame scene needs about its owning case: progress counts, node ID,
 * narratives, clues, replay state and analytics funnel steps. Generated minigames also get an
 * RCGMinigameConfig. Its nested IDRCGMinigameConfig names a variation by theme file, game type and
 * index, and resolves it lazily. RCGMinigameConfig keeps a list of asset-bundle operations that
 * LoadAssets waits on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using RandomCaseGeneration;
using SceneManagement;
using Analytics = AnalyticsSystem;
using UnityEngine;
using System.Collections;

public class MinigameSceneModel : SceneModel {
    /// <summary>
    /// Configuration for Random Case Generation minigames
    /// </summary>
    public RCGMinigameConfig MinigameConfig;
    public string         CaseNameKey;
    public SceneModel     OwnerCaseBoardModel;
    public float          CaseCompletedMinigames;
    public float          CaseTotalMinigames;
    public string         OwnerNodeID;

    public string ExitNarrativeID;
    public string[]       CluesList;
    public int CurrentStepIndex = -1;
    public bool     IsArchive;
    public bool     IsTriggeredFromMap;
    public StaffAndClueRequirement OwnerNodeRequirements;
    public bool             IsReplay;
    /// <summary>
    /// Clue type to be shown in the tally screen
    /// </summary>
    [Tooltip("Clue type to be shown in the tally screen")]
    public string           TallyCluePath;
    public string[]         AssignedStaff;
    public Analytics.EFTUEFunnelStep MinigameFunnelStep;
    public Analytics.EFTUEFunnelStep MinigameEndFunnelStep;

    /// <summary>
    /// IsArchive, TallyCluePath and AssignedStaff are not set by this constructor and keep their
    /// defaults.
    /// </summary>
    public MinigameSceneModel( string caseNameKey, SceneModel caseBoardModel, float completedGames, float totalGames,
                               string nodeID, string exitNarrativeID, string[] cluesList, bool  isReplay, int currentNodeIndex, RCGMinigameConfig config = null,
                               Analytics.EFTUEFunnelStep funnelStep = Analytics.EFTUEFunnelStep.eNone, Analytics.EFTUEFunnelStep endFunnelStep = Analytics.EFTUEFunnelStep.eNone,
                               StaffAndClueRequirement requirements = null, bool isTriggeredFromMap = false
    ) {
        CaseNameKey            = caseNameKey;
        OwnerCaseBoardModel    = caseBoardModel;
        CaseCompletedMinigames = completedGames;
        CaseTotalMinigames     = totalGames;
        OwnerNodeID            = nodeID;
        ExitNarrativeID        = exitNarrativeID;
        CluesList              = cluesList;
        OwnerNodeRequirements  = requirements;
        IsReplay               = isReplay;
        CurrentStepIndex       = currentNodeIndex;
        MinigameConfig         = config;
        MinigameFunnelStep      = funnelStep;
        MinigameEndFunnelStep   = endFunnelStep;

        // Each constructed model sends this funnel event once, unless the step is eNone.
        if(MinigameFunnelStep != Analytics.EFTUEFunnelStep.eNone)
            Analytics.AnalyticsManager.Instance.FTUEFunnelEvent(MinigameFunnelStep);

        IsTriggeredFromMap = isTriggeredFromMap;
    }

    public class IDRCGMinigameConfig {
        public string InNarrative;
        public string OutNarrative;
        public string ThemeFileName;
        public int    IndexInRawTheme;
        public string TallyCluePath;
        public RCGGameTypes MinigameType;
        /// <summary>
        /// The cached _variation is not copied, so a copy resolves its variation again on first
        /// use.
        /// </summary>
        public IDRCGMinigameConfig(IDRCGMinigameConfig config) {
            InNarrative       = config.InNarrative;
            OutNarrative      = config.OutNarrative;
            ThemeFileName     = config.ThemeFileName;
            IndexInRawTheme   = config.IndexInRawTheme;
            TallyCluePath     = config.TallyCluePath;
            MinigameType      = config.MinigameType;
        }

        public IDRCGMinigameConfig() { }

        private Variation _variation;
        /// <summary>
        /// The lookup finds the theme whose name equals ThemeFileName, picks that theme's list for
        /// MinigameType, and indexes it. For example, Match with IndexInRawTheme 2 yields
        /// matchVariations[2]. A non-null result is cached, so later changes to the fields are
        /// ignored. A type with no case here returns null, and the lookup runs again on the next
        /// call.
        /// </summary>
        public Variation getVariation() {
            if ( _variation != null ) {
                return _variation;
            }

            var selectedTheme = RCGeneratorLogic.AllThemes.FirstOrDefault(theme => theme.name == ThemeFileName);
            switch ( MinigameType ) {
                case RCGGameTypes.Scan:
                    _variation = selectedTheme.scanVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.Match:
                    _variation = selectedTheme.matchVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.Reveal:
                    _variation = selectedTheme.revealVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.TimeGate:
                    _variation = selectedTheme.timegateVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.Inspect:
                    _variation = selectedTheme.inspectVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.HiddenObject:
                    _variation = selectedTheme.hiddenObjectVariations[IndexInRawTheme];
                    break;
                case RCGGameTypes.Autopsy:
                    _variation = selectedTheme.autopsyVariations[IndexInRawTheme];
                    break;
            }
            return _variation;
        }
    }

    public class RCGMinigameConfig {
        public string InNarrative;
        public string OutNarrative;
        public RCGGameTypes MinigameType;
        public RCGThemeConfig RawTheme;
        public string TallyCluePath;

        public Variation                              GenericVariation;
        protected List<AssetBundleLoadAllAssetsOperation> _assetBundleOperations = new List<AssetBundleLoadAllAssetsOperation>();

        /// <summary>
        /// GenericVariation is shared by reference, and the copy starts with its own empty
        /// operation list.
        /// </summary>
        public RCGMinigameConfig(RCGMinigameConfig config) {
            InNarrative    = config.InNarrative;
            OutNarrative   = config.OutNarrative;
            MinigameType   = config.MinigameType;
            RawTheme       = config.RawTheme;
            GenericVariation  = config.GenericVariation;
            TallyCluePath = config.TallyCluePath;
        }

        public RCGMinigameConfig() { }

        public virtual void RegisterAssetDownload() { }

        public virtual IEnumerator LoadAssets() {
            // The method yields one frame at a time until every registered operation reports
            // IsDone; with an empty list it finishes without yielding.
            while ( _assetBundleOperations.Count(x => !x.IsDone()) > 0 ) {
                yield return null;
            }
        }
    }
}
