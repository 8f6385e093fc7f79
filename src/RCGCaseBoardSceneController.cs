/*
 * Builds the generated-case board scene from the identifier data in its scene model. InitSequence
 * resolves each stored minigame reference into a full configuration by finding its theme and
 * variation. It registers every asset bundle download, flushes them in one batch, and then loads
 * time-gate assets one after another. The resulting RCGData becomes the current consultant case,
 * is handed to the board's node handler, and the case is marked as seen. The back action closes an
 * open additive scene or top window first, and only otherwise loads the district scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using CasesSystem;
using RandomCaseGeneration;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class RCGCaseBoardSceneController : SceneManagement.SceneController
{
    /// <summary>
    /// Refers to the same object as the base _sceneModel once InitSequence has run, typed so idData
    /// can be read; null before that.
    /// </summary>
    private RCGCaseBoardSceneModel _rcgModel;

    [SerializeField]
    private Image _originatorImage;

	public Camera uiCamera;

    /// <summary>
    /// The body runs only while _isInitialized is false. The flag is set only at the very end, so
    /// an early exit on missing data leaves the controller uninitialized and a later call runs the
    /// whole sequence again.
    /// </summary>
    public override IEnumerator InitSequence(SceneManagement.SceneModel model)
    {
        if (!_isInitialized)
        {
			// Publishes this scene's UI camera through a static field before any UI is built.
			UiCameraHelper.s_uiCamera = uiCamera;            

            // Uses an exact type match, so a subclass or any other model is replaced by a fresh
            // empty model. That model's idData is null, so the sequence stops at the next check.
            if (model.GetType() == typeof(RCGCaseBoardSceneModel))
            {
                _sceneModel = (RCGCaseBoardSceneModel)model;
            }
            else
            {
                _sceneModel = new RCGCaseBoardSceneModel();
            }

            _rcgModel = (RCGCaseBoardSceneModel)_sceneModel;

            _rcgModel.sceneIndex = SceneManagement.SceneIndexEnum.RCG_Caseboard;

            if (_rcgModel.idData == null)
            {
                yield break;
            }

            // Copies the identifier data field by field. MinigameConfigurations is left unset here
            // and is assigned only after every asset has finished loading.
            RCGData data = new RCGData(_rcgModel.idData.ConsultantID)
            {
	            Location = _rcgModel.idData.Location,
	            Originator = _rcgModel.idData.Originator,
	            CauseOfDeath = _rcgModel.idData.CauseOfDeath,
	            Weapon = _rcgModel.idData.Weapon,
	            StartNarrativeID = _rcgModel.idData.StartNarrativeID,
	            EndNarrativeID = _rcgModel.idData.EndNarrativeID,
	            Victim = _rcgModel.idData.Victim,
	            Suspect = _rcgModel.idData.Suspect,
	            CasePackages = _rcgModel.idData.CasePackages,
				IdMinigameConfigurations = _rcgModel.idData.IdMinigameConfigurations
			};
            
            if (_rcgModel.idData != null)
            {
                RCGeneratorLogic	randomGenerator = new RCGeneratorLogic(Singleton<AssignmentCaseManager>.Instance.AttributesDatabase,
                                                                Singleton<AssignmentCaseManager>.Instance.OriginatorNarrativeDatabase,
                                                                Singleton<AssignmentCaseManager>.Instance.NamesDatabase);

                List<MinigameSceneModel.RCGMinigameConfig> finalMinigameConfiguration =
                    new List<MinigameSceneModel.RCGMinigameConfig>();


                //  Multiple register AB download causes the registration of multiple operations
                //  and loads the AssetBundle more than one time, we don't need that
                foreach (MinigameSceneModel.IDRCGMinigameConfig idMinigameConfig in _rcgModel.idData.IdMinigameConfigurations)
                {
                    // Themes are matched by asset name against ThemeFileName. A stored config
                    // whose theme is not found is skipped, so the final list can be shorter than
                    // IdMinigameConfigurations: five stored configs with one unknown theme give
                    // four.
                    RCGThemeConfig theme = RCGeneratorLogic.AllThemes.FirstOrDefault(t => t.name == idMinigameConfig.ThemeFileName);

                    if(theme == null)
                    {
                        continue;
                    }

                    // This base config holds the fields shared by every minigame type. The switch
                    // passes it, together with the variation at IndexInRawTheme in the theme's
                    // list for that type, to the matching typed builder.
                    MinigameSceneModel.RCGMinigameConfig unityConfig = new MinigameSceneModel.RCGMinigameConfig()
                    {
                        InNarrative = idMinigameConfig.InNarrative,
                        OutNarrative = idMinigameConfig.OutNarrative, 
                        MinigameType = idMinigameConfig.MinigameType,
                        RawTheme = theme,
                        GenericVariation = idMinigameConfig.getVariation(),
                        TallyCluePath = idMinigameConfig.TallyCluePath
                    };

                    // A minigame type with no case here adds nothing to the final list.
                    switch (idMinigameConfig.MinigameType)
                    {
                        case RCGGameTypes.Scan:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGScanConfig(
                                       theme.scanVariations[idMinigameConfig.IndexInRawTheme], 
                                       unityConfig));
                            break;
                        case RCGGameTypes.Match:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGMatchConfig(
                                       theme.matchVariations[idMinigameConfig.IndexInRawTheme], 
                                       unityConfig));
                            break;
                        case RCGGameTypes.Reveal:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGRevealConfig(
                                       theme.revealVariations[idMinigameConfig.IndexInRawTheme], 
                                       unityConfig));
                            break;
                        case RCGGameTypes.TimeGate:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGTimeGateConfig(
                                       theme.timegateVariations[idMinigameConfig.IndexInRawTheme], 
                                       unityConfig));
                            break;
                        case RCGGameTypes.Inspect:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGInspectConfig(
                                       theme.inspectVariations[idMinigameConfig.IndexInRawTheme],
                                       unityConfig));
                            break;
                        case RCGGameTypes.HiddenObject:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGHOConfig(
                                       theme.hiddenObjectVariations[idMinigameConfig.IndexInRawTheme],
                                       unityConfig));
                            break;
                        case RCGGameTypes.Autopsy:
                            finalMinigameConfiguration.Add(RCGeneratorLogic.GetRCGAutopsyConfig(
                                       theme.autopsyVariations[idMinigameConfig.IndexInRawTheme],
                                       unityConfig));
                            break;
                    }
                }

                
                // Downloads are registered for every config first, so the single flush below
                // fetches all needed bundles in one batch. Time-gate configs are kept aside
                // because only they load their assets here, one after another, which fills the
                // prefab that their nodes hand out later.
                Queue<MinigameSceneModel.RCGMinigameConfig> configsTimegateIndex = new Queue<MinigameSceneModel.RCGMinigameConfig>();
                foreach (var config in finalMinigameConfiguration)
                {
                    // Stores the theme name as a crash-report key before each registration, so a
                    // failure during the download carries the last theme requested.
                    Fabric.Crashlytics.Crashlytics.SetKeyValue("last_theme_requested", config.RawTheme.name);
                    config.RegisterAssetDownload();
                    if (config.MinigameType == RCGGameTypes.TimeGate)
                    {
                        configsTimegateIndex.Enqueue(config);
                    }
                }

                yield return AssetBundleManager.FlushAssetBundleDownloadBuffer<Object>();

                while (configsTimegateIndex.Count > 0)
                {
                    yield return configsTimegateIndex.Dequeue().LoadAssets();
                }
                
                // The node handler pairs each configuration with the node at the same index in its
                // node list. The order of this list therefore decides which board node shows which
                // minigame; nodes past its length are disabled.
                data.MinigameConfigurations = finalMinigameConfiguration;
                IConsultantInfo gCase = new ConsultantCase()
                {
                    RCGData = data,
                    ID = data.ConsultantID
                };

                // Set before the board handler and detail card are initialized.
                Singleton<AssignmentCaseManager>.Instance.CurrentConsultantInfo = gCase;
            }
            else
            {
                yield break;
            }

            // Activates and lays out the board nodes, places the close-case node, draws the
            // branches and refreshes the lock and highlight states from saved progression.
            Singleton<CaseBoardNodesHandler>.Instance.Initialize(data);
            _originatorImage.sprite = Singleton<AssignmentCaseManager>.Instance.OriginatorNarrativeDatabase.NarrativeDB[data.Originator].originatorCaseSprite;
            GetComponentInChildren<CaseDetailCard>(true).Initialize();

            Singleton<AssignmentCaseManager>.Instance.MarkCaseAsSeen(data.ConsultantID);

            // Set only after every step above has succeeded.
            _isInitialized = true;
        }
		yield break;
    }

    /// <summary>
    /// Does nothing until initialization has finished or while a transition is unavailable.
    /// Otherwise the back action removes one layer: an open additive scene first, then the top case
    /// board window. Only when neither exists does it load the district scene.
    /// </summary>
    public override void OnBackTransition()
    {
        if (_isInitialized && Singleton<SceneTransitionManager>.Instance.IsAvailableForTransition())
        {
            // If there is an open window, close it
            if (Singleton<SceneTransitionManager>.Instance.IsAnyAdditiveSceneActive())
            {
                Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
            }
            else if(!CaseBoardSceneController.TryToCloseTopWindow())
            {
                SceneModel m = new SceneModel();
                m.sceneIndex = SceneIndexEnum.D0_RiverDistrict;
                Singleton<SceneTransitionManager>.Instance.LoadScene(m.sceneIndex, m);
            }
        }
    }

    public override SceneModel GetSceneModel()
    {
        // Null if InitSequence has not run yet.
        return _rcgModel;
    }
}
