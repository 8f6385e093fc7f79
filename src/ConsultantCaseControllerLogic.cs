using CasesSystem;
using RandomCaseGeneration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spawns consultant cases on the district's sub-sectors: the next special consultant case when
/// the sector's case flow asks for one and one is available, otherwise a randomly generated case
/// whose minigame comes from the sector's theme configuration.
/// </summary>
public class ConsultantCaseControllerLogic : CaseControllerLogic
{
    /// <summary>
    /// Set when Init frees the sub-sector of a consultant case that was completed meanwhile.
    /// </summary>
    private bool _completedCase = false;
    private RCGeneratorLogic _generator;

    public ConsultantCaseControllerLogic(DistrictPresenter district) : base(district)
    {
        var manager = Singleton<AssignmentCaseManager>.Instance;
        _generator = new RCGeneratorLogic(manager.AttributesDatabase, manager.OriginatorNarrativeDatabase, manager.NamesDatabase);
    }

    public bool CompletedCase => _completedCase;

    public override IEnumerator Init()
    {
        yield return base.Init();
        yield return _generator.Init();

        var currentSubsectors = _districtPresenter.GetAllSubsectorsInDistrict();
        var manager = Singleton<AssignmentCaseManager>.Instance;

        // Copied before iterating because UnregisterAssignedCase changes the manager's collections.
        foreach (var item in new Dictionary<string, ConsultantCase>(manager.CurrentConsultantCases))
        {
            RestoreCase(item.Key, item.Value, currentSubsectors);
        }

        foreach (var item in new Dictionary<string, SpecialConsultantCase>(manager.CurrentSpecialConsultantCases))
        {
            RestoreCase(item.Key, item.Value, currentSubsectors);
        }
    }

    private void RestoreCase(string subSectorID, IConsultantInfo consultant, List<SubSectorPresenter> currentSubsectors)
    {
        SubSectorPresenter subSector = currentSubsectors.FirstOrDefault(x => x.FullID == subSectorID);
        if (subSector == null)
        {
            return;
        }

        if (Singleton<CaseBoardProgressionManager>.Instance.isCaseCompleted(consultant.GetID()))
        {
            Singleton<AssignmentCaseManager>.Instance.UnregisterAssignedCase(subSectorID);
            _completedCase = true;
        }
        else
        {
            subSector.AssignCase(consultant, false);
        }
    }

    public void GenerateInitialCase()
    {
        int safetyRank = _districtPresenter.GetDistrictData().SafetyRank;
        _initialCases = Singleton<GlobalConfigManager>.Instance.Map.GetConsultingAmountPerSafetyRank(safetyRank);

        int alreadyAssignedCases = _districtPresenter.GetAllCasesInThisDistrictOfType(GameCase.CaseType.Consultant).Count +
                                   _districtPresenter.GetAllCasesInThisDistrictOfType(GameCase.CaseType.SpecialConsultant).Count;
        GenerateUpToInitialCases(alreadyAssignedCases, GenerateCaseTargetSubsector);
    }

    /// <summary>
    /// False when the sub-sector is not in this district, already holds a case, or no case could
    /// be generated.
    /// </summary>
    public bool GenerateCaseTargetSubsector(string subsectorID)
    {
        SubSectorPresenter subSector = GetAvailableSubSector(subsectorID);
        if (subSector == null)
        {
            return false;
        }

        int sectorID = subSector.ParentSectorPresenter.SectorID;
        DistrictInfo.SectorCaseFlowConfiguration caseConfig = _districtPresenter.GetNextCaseForSectorConfiguration(sectorID);

        // A special case that is not available yet is replaced by a generated one, so the sector's
        // case flow keeps moving.
        IConsultantInfo newCase = null;
        if (caseConfig != null && caseConfig.CaseType == GameCase.CaseType.SpecialConsultant && SpecialConsultantCaseDatabase.SpecialConsultantCases != null)
        {
            newCase = Singleton<AssignmentCaseManager>.Instance.GetNextSpecialConsultantCase();
        }

        if (newCase == null)
        {
            newCase = GenerateConsultantCase(GetThemeConfiguration(sectorID, caseConfig));
        }

        if (newCase == null)
        {
            return false;
        }

        subSector.AssignCase(newCase, false);
        RegisterGeneratedCase(subSector, newCase.GetGameCase());
        return true;
    }

    /// <summary>
    /// The flow entry's own theme for a consultant entry, otherwise a random one from the sector's
    /// pool; null when neither is configured.
    /// </summary>
    private DistrictInfo.SectorRCGThemeConfiguration GetThemeConfiguration(int sectorID, DistrictInfo.SectorCaseFlowConfiguration caseConfig)
    {
        if (caseConfig != null && caseConfig.CaseType == GameCase.CaseType.Consultant &&
            caseConfig.MGThemeToGenerate != null && !string.IsNullOrEmpty(caseConfig.MGThemeToGenerate.ThemesNames))
        {
            return caseConfig.MGThemeToGenerate;
        }

        DistrictInfo.SectorRCGThemeConfiguration[] pool = _districtPresenter.DistrictInfo.SectorsConfiguration[sectorID].RandomMGThemePool;
        if (pool == null || pool.Length == 0)
        {
            return null;
        }

        return pool[Random.Range(0, pool.Length)];
    }

    /// <summary>
    /// Each case gets a new unique ID, so it never matches a completed case. Without a theme the
    /// generator picks the case's packages itself.
    /// </summary>
    private ConsultantCase GenerateConsultantCase(DistrictInfo.SectorRCGThemeConfiguration themeConfig)
    {
        var manager = Singleton<AssignmentCaseManager>.Instance;
        string caseID = "RCG_" + System.Guid.NewGuid().ToString("N");

        MinigameSceneModel.IDRCGMinigameConfig forcedMinigame = GetThemeMinigame(themeConfig);
        IDRCGData caseData = _generator.GenerateRandomCaseData(caseID, null, forcedMinigame);
        if (caseData == null || caseData.IdMinigameConfigurations == null || caseData.IdMinigameConfigurations.Count == 0)
        {
            return null;
        }

        if (forcedMinigame != null)
        {
            // The originator is only chosen by the generator, so the minigame's narratives are
            // looked up afterwards.
            MinigameSceneModel.IDRCGMinigameConfig minigame = caseData.IdMinigameConfigurations[0];
            manager.NarrativesDatabase.GetNarratives(minigame.MinigameType, caseData.Originator, minigame.getVariation().tags.ToArray(),
                out minigame.InNarrative, out minigame.OutNarrative);
        }

        return new ConsultantCase
        {
            ID = caseID,
            RCGData = caseData
        };
    }

    /// <summary>
    /// An index of -1 (or out of range) picks a random variation of the named theme.
    /// </summary>
    private MinigameSceneModel.IDRCGMinigameConfig GetThemeMinigame(DistrictInfo.SectorRCGThemeConfiguration themeConfig)
    {
        if (themeConfig == null || string.IsNullOrEmpty(themeConfig.ThemesNames))
        {
            return null;
        }

        RCGThemeConfig theme = RCGeneratorLogic.AllThemes.FirstOrDefault(t => t.name == themeConfig.ThemesNames);
        if (theme == null || theme.variations == null || theme.variations.Length == 0)
        {
            Debug.LogWarning("[ConsultantCaseControllerLogic] No variations for theme " + themeConfig.ThemesNames);
            return null;
        }

        int index = themeConfig.ThemeIndexToUse;
        if (index < 0 || index >= theme.variations.Length)
        {
            index = Random.Range(0, theme.variations.Length);
        }

        return new MinigameSceneModel.IDRCGMinigameConfig
        {
            MinigameType = theme.gameType,
            ThemeFileName = theme.name,
            TallyCluePath = theme.TallyCluePath,
            IndexInRawTheme = index
        };
    }
}
