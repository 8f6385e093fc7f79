/*
 * Represents one generated minigame on the case board. Initialize takes a config, builds the
 * node's full ID, narrative and window keys, energy and staff requirements, and the scene to load
 * for that minigame type. Time-gate nodes also own a TimedTask, which TimeManager stores under the
 * full node ID; a task already running there is resumed on Initialize and on click. StartTask,
 * OnTaskComplete and Claim drive that task from start, through completion, to the return of staff.
 * Clicking opens the timed-process scene for time gates and the briefing window for every other
 * type, and the getters expose the values the assignment interface needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using CasesSystem;
using RandomCaseGeneration;
using SaveSystem;
using StaffSystem;
using TimeManagement;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class RCGMinigame : CNMinigame, IAssigment
{
    
    /// <summary>
    /// Time-gate config that adds duration, rush cost and the path of the steps prefab.
    /// TimeGatePrefab stays null until LoadAssets has finished; the board controller calls it after
    /// the batch download flush.
    /// </summary>
    public class RCGTimeGateConfig : MinigameSceneModel.RCGMinigameConfig
    {
        public int    MinutesToComplete;
        public int    RushCost;
        public string TimeGateStepsPrefabPath;
        private GameObject _timeGamePrefab;

        public RCGTimeGateConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config)
        {
        }

        public GameObject TimeGatePrefab
        {
            get { return _timeGamePrefab; }
        }

        /// <summary>
        /// Registers the bundle that contains the steps prefab, so the shared flush downloads it
        /// along with the other bundles.
        /// </summary>
        public override void RegisterAssetDownload()
        {
            List<string> bundles = new List<string>()
            {
                AssetBundleManager.GetAssetBundleForAssetName(TimeGateStepsPrefabPath),
            };
            foreach (string bundleName in bundles.Distinct())
            {
                AssetBundleManager.RegisterAssetBundleDownload(bundleName, false);
            }
        }

        /// <summary>
        /// Queues a load of every asset in that bundle and waits on the base load. It then takes
        /// the first GameObject from the first recorded operation as the prefab.
        /// </summary>
        public override IEnumerator LoadAssets()
        {
            List<string> bundles = new List<string>()
            {
                AssetBundleManager.GetAssetBundleForAssetName(TimeGateStepsPrefabPath),
            };
            foreach (string bundleName in bundles.Distinct())
            {
                _assetBundleOperations.Add(AssetBundleManager.LoadAllAssets<Object>(bundleName, true));
            }

            yield return base.LoadAssets();
            
            _timeGamePrefab = _assetBundleOperations[0].GetAssets<GameObject>()[0];
        }
    }
    
    public bool IsRunning { get; protected set; }
    [Header("Dynamic Presentation")]
    private Image _corePresenter;

    private bool isTimeGate = false;
    [SerializeField]
    private GameObject _timerObject;
    private Text _timer;
    protected TimedTask _assignmentTime;
    private RCGTimeGateConfig _timeConfig;

    /// <summary>
    /// Set to 0 when a task starts and to 1 when it completes or is claimed.
    /// </summary>
    private int _currentStep;

    /// <summary>
    /// Picks the reward for the current district's safety rank. A rank past the end of the list
    /// uses the last entry: with three entries, rank 5 reads index 2.
    /// </summary>
    public int RewardReputation
    {
        get
        {
            var reputationPerRank = Singleton<GlobalConfigManager>.Instance.Task.ReputationPerRank;

            int districtRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;

            if(districtRank >= reputationPerRank.Count)
            {
                districtRank = reputationPerRank.Count-1;
            }

            return reputationPerRank[districtRank];
        }
    }
    
    protected MinigameSceneModel.RCGMinigameConfig _config;

    /// <summary>
    /// Overrides the base Awake without calling it, so the base Awake body does not run; setup
    /// happens in Initialize.
    /// </summary>
    protected override void Awake()
    {
        
    }

    public void Initialize(string consultantID, MinigameSceneModel.RCGMinigameConfig config, Sprite presentationSprite)
    {
        _config = config;
        _corePresenter = GetComponent<Image>();
        
        // Plain concatenation: consultant ID "A" and node ID "B" give "AB". This ID keys both
        // board progression and the TimeManager task, so the same node in different cases stays
        // separate.
        FullNodeID = consultantID + nodeID;

        _entryNarrativeID = config.InNarrative;
        exitNarrativeID = config.OutNarrative;
        windowTitleID = config.RawTheme.titleKey;
        windowDescriptionID = config.GenericVariation.description;

        // Defaults are the global minigame energy cost, no staff slot requirements and the task
        // staff amount. The hidden-object and time-gate branches below replace the energy cost.
        Requirements = new StaffAndClueRequirement();
        Requirements.EnergyRequirement = Singleton<GlobalConfigManager>.Instance.Minigame.DefaultMinigameEnergyCost;
        Requirements.SlotsRequirements = new List<StaffRequirement>();
        Requirements.StaffAmountRequirement = Singleton<GlobalConfigManager>.Instance.Task.GetStaffAmountForTask;

        RCGGameTypes gameType = config.MinigameType;

        // Scan, Match and Reveal start from a default scene (a fixed scene, or the theme's base
        // scene for Match) and switch to the config's SceneIndex only when it is greater than
        // None. Inspect, HiddenObject and Autopsy take their scene directly from the typed config.
        // Each explicit cast requires the config to be of that subclass.
        switch (gameType)
        {
            case RCGGameTypes.Scan:
                MGScene = SceneManagement.SceneIndexEnum.RCG_Scan;

                MGScan.RCGScanConfig scanConfig = (MGScan.RCGScanConfig)config;
                if (scanConfig != null && scanConfig.SceneIndex > SceneManagement.SceneIndexEnum.None)
                {
                    MGScene = scanConfig.SceneIndex;
                }
                break;
            case RCGGameTypes.Match:
                MGScene = config.RawTheme.BaseScene;

                MGMatch.RCGMatchConfig matchConfig = (MGMatch.RCGMatchConfig)config;
                if (matchConfig != null && matchConfig.SceneIndex > SceneManagement.SceneIndexEnum.None)
                {
                    MGScene = matchConfig.SceneIndex;
                }
                break;
            case RCGGameTypes.Reveal:
                MGScene = SceneManagement.SceneIndexEnum.RCGReveal;

                MGReveal.RCGRevealConfig revealConfig = (MGReveal.RCGRevealConfig)config;
                if (revealConfig != null && revealConfig.SceneIndex > SceneManagement.SceneIndexEnum.None)
                {
                    MGScene = revealConfig.SceneIndex;
                }
                break;
            
            case RCGGameTypes.Inspect:
                MGInteractivePuzzle.RCGInspectConfig inspectConfig = (MGInteractivePuzzle.RCGInspectConfig)config;
                MGScene = inspectConfig.sceneIndex;
                break;

            case RCGGameTypes.HiddenObject:
                Requirements.EnergyRequirement = Singleton<GlobalConfigManager>.Instance.Minigame.MinigameEnergyCost[ETaskType.eHidden];
                MGHiddenObject.RCGHiddenObjectConfig hidoConfig = (MGHiddenObject.RCGHiddenObjectConfig)config;
                MGScene = hidoConfig.sceneIndex;
                break;

            case RCGGameTypes.Autopsy:
                AutopsyController.RCGAutopsyConfig autopsyConfig = (AutopsyController.RCGAutopsyConfig)config;
                MGScene = autopsyConfig.sceneIndex;
                break;

            // A new task gets the configured minutes, but a task already registered under
            // FullNodeID replaces it and resumes with OnTaskComplete. A timer that was running
            // therefore continues after the board is rebuilt.
            case RCGGameTypes.TimeGate:
                Requirements.EnergyRequirement = Singleton<GlobalConfigManager>.Instance.Minigame.MinigameEnergyCost[ETaskType.eAssignment];

                _timeConfig = (RCGTimeGateConfig)config;
                _assignmentTime = new TimedTask() {Minutes = _timeConfig.MinutesToComplete};
                isTimeGate = true;
                _timer = _timerObject.GetComponentInChildren<Text>(true);

                var taskInProgress = Singleton<TimeManager>.Instance.GetTaskWithId(FullNodeID);
                if(taskInProgress != null)
                {
                    _assignmentTime = taskInProgress;
                    IsRunning = true;
                    _timerObject.SetActive(true);
                    StartCoroutine(_assignmentTime.ResumeTask(OnTaskComplete));
                }
                else
                {
                    _timerObject.SetActive(false);
                }
                break;
        }
        
        _corePresenter.sprite = presentationSprite;
    }

    protected override void ClickNode()
    {
        // Repeats the same lookup as Initialize, so a task registered since then is picked up
        // before the timed-process scene opens.
        if (isTimeGate)
        {
            var taskInProgress = Singleton<TimeManager>.Instance.GetTaskWithId(FullNodeID);
            if(taskInProgress != null)
            {
                _assignmentTime = taskInProgress;
                IsRunning = true;
                _timerObject.SetActive(true);
                StartCoroutine(_assignmentTime.ResumeTask(OnTaskComplete));
            }
            else
            {
                _timerObject.SetActive(false);
            }
            
            TimedProcessModel timedProcessModel = new TimedProcessModel
            {
                sceneIndex = SceneManagement.SceneIndexEnum.TimedProcess,
                TaskProcess = _assignmentTime,
                TaskProcessId = FullNodeID,
                StartNarrative = _entryNarrativeID,
                EndNarrative = exitNarrativeID,
                Type = TimedProcessType.Timegate,
                Requirements = Requirements,
                WindowTitleID = windowTitleID,
                WindowDescriptionID = windowDescriptionID,
                TimegateCase = this,
                RCGConfig = _config
            };
            
            Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(
                SceneManagement.SceneIndexEnum.TimedProcess, timedProcessModel, false, false, true);
        }
        else
        {
            // Every type other than the time gate opens the briefing window with step index -1 and
            // the raw config.
            CaseWindowSceneModel csm = new CaseWindowSceneModel(SceneManagement.SceneIndexEnum.MGBriefingWindow); 
            csm.origin = this;
            csm.currentNodeStepIndex = -1;
            csm.narrativeID = _entryNarrativeID;
            csm.endNarrativeID = exitNarrativeID;
            csm.windowTitleID = windowTitleID;
            csm.windowDescriptionID = windowDescriptionID;
            csm.config = _config;
            Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.MGBriefingWindow,
                csm, false, false, true);
        }
    }
    
    /// <summary>
    /// Depends on _assignmentTime and _timer, which only the TimeGate branch of Initialize sets.
    /// The timer text is filled before the timer is shown, and the task is registered under
    /// FullNodeID so later Initialize and click calls can find it.
    /// </summary>
    public void StartTask()
    {
        IsRunning = true;
        _currentStep = 0;
        UpdateTimer();
        _timerObject.SetActive(true);
        StartCoroutine(_assignmentTime.StartTask(OnTaskComplete));
        Singleton<TimeManager>.Instance.AddTask(FullNodeID, _assignmentTime);
    }

    public GameObject GetAssignmentPrefab()
    {
        return _timeConfig.TimeGatePrefab;
    }

    /// <summary>
    /// Stops the node, hides the timer and sets each assigned staff member to resting. It then
    /// resets the task, solves the case for those staff and removes the task from TimeManager.
    /// </summary>
    public void Claim()
    {
        IsRunning = false;
        _currentStep = 1;

        _timerObject.SetActive(false);

        foreach (var staffId in _assignmentTime.AssignedStaffs)
        {
            Singleton<PlayerProfile>.Instance.SetStaffState(staffId, EStaffStatus.Resting, EStaffBusyLevel.None);
        }

        _assignmentTime.Reset();

        Singleton<PlayerProfile>.Instance.SolveCase(_assignmentTime.AssignedStaffs.ToArray(), GameCase.StaffCaseType.Task);
        Singleton<TimeManager>.Instance.RemoveTask(FullNodeID);
    }

    /// <summary>
    /// Coroutine callback when the time runs out. It stops the running state and writes the final
    /// timer text; staff are released only by Claim.
    /// </summary>
    protected void OnTaskComplete()
    {
        IsRunning = false;
        _currentStep = 1;
        UpdateTimer();
    }
    
    /// <summary>
    /// True until Initialize has supplied a config.
    /// </summary>
    public override bool IsDisabled()
    {
        return _config == null;
    }
    
    /// <summary>
    /// Rewrites the label only for running time gates, and only when the task reports that its
    /// seconds have changed, so the text changes at most once per second.
    /// </summary>
    protected void Update()
    {
        if (!isTimeGate)
            return;

        if (!IsRunning)
            return;
        
        if (!_assignmentTime.HaveSecondsChanged()) 
            return;
        
        UpdateTimer();
    }

    protected void UpdateTimer()
    {
        _timer.text = _assignmentTime.GetTimeLeftText();
    }

    public string GetFullID()
    {
        return FullNodeID;
    }

    /// <summary>
    /// Reads _timeConfig, which is set only for time-gate nodes.
    /// </summary>
    public int GetRushCost()
    {
        return _timeConfig.RushCost;
    }

    public int GetRewardReputation()
    {
        return RewardReputation;
    }

    public StaffAndClueRequirement GetRequirements()
    {
        return Requirements;
    }

    public bool GetIsRunning()
    {
        return IsRunning;
    }

    public TimedTask GetTimedTask()
    {
        return _assignmentTime;
    }
}
