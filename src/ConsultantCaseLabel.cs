/*
 * Map label for consultant and special consultant cases. Display stores an IConsultantInfo, and
 * RefreshUIAppareance shows either a minigame icon or the originator's portrait. For originators
 * in the register order it also schedules lock and unlock animations. A click shows a locked
 * tooltip, builds a minigame briefing, opens the narrative briefing window or loads the special
 * case scene. The label reads and writes AssignmentCaseManager state: the current consultant info
 * and the set of recently changed consultant IDs. Animations wait for DistrictSceneController's
 * load event if the district scene is not loaded yet, and OnDestroy removes that subscription.
 */
using NarrativesSystem;
using RandomCaseGeneration;
using SaveSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using CasesSystem;
using System.Collections.Generic;
using System.Linq;

public class ConsultantCaseLabel : GameCaseLabel
{
    #region Public Attributes
    // Thumbnails
    [SerializeField]
    Image _thumbnail;
    [SerializeField]
    Image _thumbnailBackground;

    // Starting Narrative Lock
    [SerializeField]
    [Tooltip("Localization key of the Tooltip text of a locked Consultant Case")]
    string _lockedLocKey = "Error.Map.ConsultantCase";
    #endregion

    #region Private Attributes
    /// <summary>
    /// Set by Display; refresh, animation and click paths all read it, so Display must run first.
    /// </summary>
    protected IConsultantInfo _caseInfo;

    /// <summary>
    /// Chooses between the locked tooltip and opening the case on click, and between the Lock and
    /// Unlock triggers.
    /// </summary>
    bool _isLocked;
    #endregion

    #region Public Methods
    public void Display(IConsultantInfo caseInfo)
    {
        base.Display(caseInfo as GameCase);

        _caseInfo = caseInfo;

        RefreshUIAppareance();
    }

    public void RefreshUIInstantly()
    {
        RefreshUIAppareance();
    }
    #endregion

    protected override void RefreshUIAppareance()
    {
        // Nothing is drawn or animated until Display has supplied case info.
        if (_caseInfo != null)
        {
            // Set briefing thumbnail sprite
            GameCase.CaseType caseType = _caseInfo.GetGameCase().CaseMapType;

            // Plain consultant cases show the icon for their first minigame's type; other kinds
            // show the originator's portrait.
            if (caseType == GameCase.CaseType.Consultant)
            {
                // Relies on Consultant-type info being a ConsultantCase; any other implementation
                // with that type would throw InvalidCastException.
                ConsultantCase cCase = (ConsultantCase)_caseInfo;
                
                // Set the new minigame icon
                RCGGameTypes minigameType = cCase.RCGData.IdMinigameConfigurations[0].MinigameType;
                _thumbnailBackground.sprite = AssignmentCaseManager.Instance.MinigameIconsByTypeForMap.DB[minigameType].MinigameIcon;

                // Deactivate thumbnail
                _thumbnail.gameObject.SetActive(false);
            }
            else
            {
                // The portrait's emotion comes from the first step of the start narrative, so that
                // narrative needs at least one step.
                NarrativeConfig initialDialogueConfig = NarrativesManager.Instance.GetNarrativeConfig(_caseInfo.GetStartNarrativeID(), this);
                var id = new CharacterDef(_caseInfo.GetOriginator(), initialDialogueConfig.Steps[0].Emotion);
                // Originator plus emotion form the CharacterDef key into the thumbnail path table,
                // and the sprite at that path is loaded from Resources.
                var thumbnailPath = NarrativesManager.Instance.MainDatabase.ThumbnailsPaths[id];

                var sprite = Resources.Load<Sprite>(thumbnailPath);

                _thumbnail.sprite = sprite;
            }
            // Originators not yet in the consultant register order keep their current lock state
            // and get no animation.
            if (!AssignmentCaseManager.Instance.ConsultantRegisterOrder.ContainsKey(_caseInfo.GetOriginator()))
            {
                return;
            }
            _isLocked = false;

            // Before the district scene has loaded, the animations wait for its load event.
            if (DistrictSceneController.s_sceneLoaded)
            {
                PlayAnimations();
            }
            else
            {
                // Removing before adding keeps a single subscription, however many times the label
                // refreshes before the scene loads.
                DistrictSceneController.OnSceneLoaded -= PlayAnimations;
                DistrictSceneController.OnSceneLoaded += PlayAnimations;
            }
        }
    }

    private void OnDestroy()
    {
        // The event is static, so a destroyed label would otherwise stay subscribed and be called
        // on the next scene load.
        DistrictSceneController.OnSceneLoaded -= PlayAnimations;
    }

    private void PlayAnimations()
    {
        string id = _caseInfo.GetID();

        Animator animator = GetComponent<Animator>();
        // A recently changed consultant plays its Lock or Unlock transition once. Its ID is then
        // removed and the list partially saved, so a later load does not replay the transition.
        if (AssignmentCaseManager.Instance.JustChangedConsultant.Contains(id))
        {
            animator.SetTrigger(_isLocked ? "Lock" : "Unlock");
            AssignmentCaseManager.Instance.JustChangedConsultant.Remove(id);
            SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance, "JustChangedConsultant");
        }
        else if (_isLocked)
        {
            // Without a recent change, a locked label goes straight to its locked state.
            animator.SetTrigger("InitLocked");
        }
        else if (!_isLocked)
        {
            // An unlocked label still showing either locked state on animator layer 0 is moved to
            // unlocked; labels already unlocked get no trigger.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("ConsultantCaseInitLocked") || animator.GetCurrentAnimatorStateInfo(0).IsName("ConsultantCaseLocked"))
            {
                GetComponent<Animator>().SetTrigger("Unlock");
            }
        }
    }

    public override void OnCaseLabelClick()
    {
        // A first-time-flow blocker can refuse clicks; the block narrative is shown instead of
        // opening anything.
        FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
        if (ftueBlocker != null && !ftueBlocker.CanClick())
        {
            FTUEManager.Instance.ShowBlockNarrative();
            return;
        }
        GameCase caseInfo = _caseInfo.GetGameCase();
        if (_isLocked)
        {
            // Locked cases only show a tooltip with the originator's job description, looked up
            // with the normal emotion; each GetString call receives the same key for both
            // arguments.
            CharacterDef character = new CharacterDef(_caseInfo.GetOriginator(), EEmotionsList.eNormal);
            CharactersDatabase.DescriptionData data = NarrativesManager.Instance.MainDatabase.DescriptionDatabase[character];
            
            string tooltipText = ApplangaSDK.Unity.Applanga.GetString(_lockedLocKey, _lockedLocKey);
            string jobDescription = ApplangaSDK.Unity.Applanga.GetString(data.JobDescKey, data.JobDescKey);

            TooltipController.Instance.ShowTooltip(string.Format(tooltipText, jobDescription));

            return;
        }

        // Stored before branching, so every scene opened below can read which consultant case is
        // active.
        AssignmentCaseManager.Instance.CurrentConsultantInfo = _caseInfo;

        // Plain consultant cases go straight to a minigame briefing; other kinds use the narrative
        // flow.
        if (caseInfo.CaseMapType == GameCase.CaseType.Consultant)
        {
            LoadRCGMinigame();
        }
        else
        {
            // If player has not seen the narrative window
            if (!AssignmentCaseManager.Instance.HasSeenCase(caseInfo.ID))
            {
                // First visit adds the briefing window scene with the case info and the attribute
                // and originator databases.
                RCGWindowSceneModel model = new RCGWindowSceneModel();
                model.coreData = _caseInfo;
                model.rcgAttributesDatabase = AssignmentCaseManager.Instance.AttributesDatabase;
                model.rcgOriginatorDatabase = AssignmentCaseManager.Instance.OriginatorNarrativeDatabase;

                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ConsultantCaseBriefingWindow, model);
            }
            else if (caseInfo.CaseMapType == GameCase.CaseType.SpecialConsultant)
            {
                // The cast holds because CaseMapType was checked; a seen special case loads its
                // core scene directly, while seen cases of other kinds take no action.
                SpecialConsultantCase specialConsultantCase = (SpecialConsultantCase)caseInfo;

                SceneModel model = new SceneModel();
                model.sceneIndex = specialConsultantCase.SceneToLoad;

                SceneTransitionManager.Instance.LoadScene(specialConsultantCase.SceneToLoad, model);
            }
        }
    }

    private void LoadRCGMinigame()
    {
        // Uses only the first minigame configuration. The theme is matched by asset name to
        // ThemeFileName and must exist, because FirstOrDefault returns null otherwise and
        // theme.gameType is read next.
        ConsultantCase caseInfo = (ConsultantCase)_caseInfo;
        MinigameSceneModel.IDRCGMinigameConfig minigame = caseInfo.RCGData.IdMinigameConfigurations[0];

        RCGThemeConfig theme = RCGeneratorLogic.AllThemes.FirstOrDefault(themeConfig => themeConfig.name == minigame.ThemeFileName);
        SceneIndexEnum scene = SceneIndexEnum.None;

        // Created a dummy MinigameConfig (cannot instantiate an empty one as we don't know its type)
        MinigameSceneModel.RCGMinigameConfig config = new MinigameSceneModel.RCGMinigameConfig
        {
            MinigameType = theme.gameType,
            RawTheme = theme,

            InNarrative = minigame.InNarrative,
            OutNarrative = minigame.OutNarrative,
            TallyCluePath = minigame.TallyCluePath,

            GenericVariation = minigame.getVariation()
        };

        // Default energy cost, no slot requirements and the task staff amount; only HiddenObject
        // overrides the energy cost below.
        StaffAndClueRequirement staffReq = new StaffAndClueRequirement();
        staffReq.EnergyRequirement = GlobalConfigManager.Instance.Minigame.DefaultMinigameEnergyCost;
        staffReq.SlotsRequirements = new List<StaffRequirement>();
        staffReq.StaffAmountRequirement = GlobalConfigManager.Instance.Task.GetStaffAmountForTask;

        // Each branch replaces the base config with a type-specific one built from the theme
        // variation at IndexInRawTheme. Scan, Match and Reveal start from a default scene and
        // switch to the variation's SceneIndex only when it is above None; for example, a Scan
        // variation with SceneIndex None opens RCG_Scan. Inspect, Autopsy and HiddenObject always
        // take the variation's scene. An unlisted type leaves scene at None and the base config.
        switch (theme.gameType)
        {
            case RCGGameTypes.Scan:
                scene = SceneIndexEnum.RCG_Scan;
                config = RCGeneratorLogic.GetRCGScanConfig(theme.scanVariations[minigame.IndexInRawTheme], config);
                SceneIndexEnum sceneIndex = ((MGScan.RCGScanConfig)config).SceneIndex;
                if (sceneIndex > SceneIndexEnum.None)
                {
                    scene = sceneIndex;
                }
                break;
            case RCGGameTypes.Match:
                scene = theme.BaseScene;
                config = RCGeneratorLogic.GetRCGMatchConfig(theme.matchVariations[minigame.IndexInRawTheme], config);
                SceneIndexEnum matchSceneIndex = ((MGMatch.RCGMatchConfig)config).SceneIndex;
                if (matchSceneIndex > SceneIndexEnum.None)
                {
                    scene = matchSceneIndex;
                }
                break;
            case RCGGameTypes.Reveal:
                scene = SceneIndexEnum.RCGReveal;
                config = RCGeneratorLogic.GetRCGRevealConfig(theme.revealVariations[minigame.IndexInRawTheme], config);
                SceneIndexEnum revealSceneIndex = ((MGReveal.RCGRevealConfig)config).SceneIndex;
                if (revealSceneIndex > SceneIndexEnum.None)
                {
                    scene = revealSceneIndex;
                }
                break;
            case RCGGameTypes.Inspect:
                config = RCGeneratorLogic.GetRCGInspectConfig(theme.inspectVariations[minigame.IndexInRawTheme], config);
                scene = ((MGInteractivePuzzle.RCGInspectConfig)config).sceneIndex;
                break;
            case RCGGameTypes.Autopsy:
                config = RCGeneratorLogic.GetRCGAutopsyConfig(theme.autopsyVariations[minigame.IndexInRawTheme], config);
                scene = ((AutopsyController.RCGAutopsyConfig)config).sceneIndex;
                break;
            case RCGGameTypes.HiddenObject:
                staffReq.EnergyRequirement = GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eHidden];
                config = RCGeneratorLogic.GetRCGHOConfig(theme.hiddenObjectVariations[minigame.IndexInRawTheme], config);
                scene = ((MGHiddenObject.RCGHiddenObjectConfig)config).sceneIndex;
                break;
        }

        // Adds a CNMinigame component to this label as the node that started the minigame; both
        // node IDs are the case ID.
        CNMinigame nCMinigame = gameObject.AddComponent<CNMinigame>();
        nCMinigame.nodeID = _caseInfo.GetID();
        nCMinigame.FullNodeID = _caseInfo.GetID();
        nCMinigame.MGScene = scene;
        nCMinigame.TriggerFromDistrictMap = true;
        nCMinigame.windowTitleID = config.RawTheme.titleKey;
        nCMinigame.windowDescriptionID = config.RawTheme.description;
        nCMinigame.Requirements = staffReq;

        // The analytics funnel step is set only when the first-time flow step matches one of these
        // ranges; otherwise the component keeps its own value.
        if (FTUEManager.Instance.FtueStep == Constants.FTUE_OpenTaskOnDistrict)
        {
            nCMinigame.funnelStep = AnalyticsSystem.EFTUEFunnelStep.eStep22;
        }
        else if (FTUEManager.Instance.FtueStep > Constants.FTUE_CompletedTaskOnDistrict && FTUEManager.Instance.FtueStep < Constants.FTUE_OpenConsultantStep)
        {
            nCMinigame.funnelStep = AnalyticsSystem.EFTUEFunnelStep.eStep27;
        }

        // The briefing model carries step index -1 and empty narrative IDs; title, description and
        // config come from the minigame built above.
        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.MGBriefingWindow);
        model.origin = nCMinigame;
        model.currentNodeStepIndex = -1;
        model.narrativeID = string.Empty;
        model.endNarrativeID = string.Empty;
        model.windowTitleID = nCMinigame.windowTitleID;
        model.windowDescriptionID = nCMinigame.windowDescriptionID;
        model.config = config;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.MGBriefingWindow, model);
    }
}
