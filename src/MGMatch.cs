/*
 * Runs a two-phase clue matching minigame. Start can rebuild the fragment list, central clue and
 * database list from an RCG config, then gathers whatever fragments and entries sit under this
 * object. In the reconstruction phase the player picks a fragment and a section of the central
 * clue, and CompareFragmentSelection accepts the pair when their area indices match.
 * GoToMatchPhase slides the container over to the database list and unlocks it, and FinishGame
 * ends the block, optionally after a narrative. Four tutorial flags are shared across these
 * methods, and narratives pause the game and lock database input until they complete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AssetBundles;
using NarrativesSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using SceneManagement;

public class MGMatch : Singleton<MGMatch>
{
  /// <summary>
  /// Narrative duration passed by PlayDelayedNarrative when useTimer is true.
  /// </summary>
  private const float c_narrativeTime = 6.0f;

  [SerializeField] private RectTransform _cluesContainer;
  [SerializeField] [NarrativeField]
  private string _midNarrativeID;
  [SerializeField] [NarrativeField]
  private string _finalNarrativeID;

  [Header("Backgrounds")]
  [SerializeField] private Image _reconstructedClueBackgroundImage;

  [Header("Presentation Prefabs")]
  [SerializeField] private ClueFragment _clueFragmentPrefab;
  [SerializeField] private ClueEntry _databaseCluePrefab;

  [Header("Gameplay")]
  [SerializeField] private ScrollPageLabelUpdater _fragmentsScroll;
  [SerializeField] private ScrollPageLabelUpdater _databaseScroll;
  [Tooltip("Final position when moving to the second Match phase")]
  [SerializeField] private float _containerFinalPosition;

  public Camera MGCamera { get; private set; }

  /// <summary>
  /// Set only by GoToMatchPhase; it gates the database scroll and CanSelectEntryClue.
  /// </summary>
  private bool _finishedReconstruction;
  private ClueReconstructed _centralClue;
  private HintPresenter _hintPresenter;
  
  private List<ClueFragment> _fragmentsList;
  private List<ClueEntry> _databaseList;

  /// <summary>
  /// The two picks are compared only once both are set.
  /// </summary>
  private ClueFragment _selectedFragment;
  private ClueReconstructed _selectedSection;
  [SerializeField]
  private UI_InfiniteScroll _partialCluesInfiniteScroll;
  [SerializeField]
  private UI_InfiniteScroll _DBCluesInfiniteScroll;
  private PointerEventData _lastClickData;
  [System.NonSerialized]
  public bool[] PlayableFTUEStepsDone = new bool[4];
  /// <summary>
  /// True until GoToMatchPhase; decides what GetRandomHintPosition points at.
  /// </summary>
  private bool _inReconstructPhase = true;

  
  
  // Mono
  IEnumerator Start()
  {
    MGCamera = GetComponentInChildren<Camera>();
    _centralClue = GetComponentInChildren<ClueReconstructed>();
    
    _fragmentsScroll.SafeInit();
    _databaseScroll.SafeInit();
    MinigameSceneController sceneController = Singleton<SceneTransitionManager>.Instance.CurrentSceneController as MinigameSceneController;
    // isRcg is true whenever the current scene controller carries any minigame config.
    bool isRcg = sceneController != null && sceneController.MinigameModel != null && sceneController.MinigameModel.MinigameConfig != null;

    MGMatch.RCGMatchConfig matchConfig = isRcg ? sceneController.MinigameModel.MinigameConfig as MGMatch.RCGMatchConfig : null;
    // A config with a SceneIndex above None counts as an override: the authored scene content is
    // kept and nothing is injected.
    bool hasSceneOverride = matchConfig != null && matchConfig.SceneIndex > SceneIndexEnum.None;
    if (matchConfig != null && !hasSceneOverride)
    {
      Singleton<MGController>.Instance.GetCurrentMinigameBlock().StopBanner();
      Singleton<ScreenFadeController>.Instance.FadeOut(0.01f);

      // The authored fragments, central clue content and database entries are cleared before the
      // config's content is instantiated in their place.
      TransformHelpers.DestroyChilds(_fragmentsScroll.transform.GetChild(0));
      _centralClue.ResetContent();
      TransformHelpers.DestroyChilds(_databaseScroll.transform.GetChild(0));

      yield return InjectRCG(sceneController.MinigameModel.MinigameConfig);

      // The scrolls are reinitialised only after injection, so they see the new children.
      _fragmentsScroll.RCGInit();
      _databaseScroll.RCGInit();
      _partialCluesInfiniteScroll.Init();
      _DBCluesInfiniteScroll.Init();
    }
    
    // Collected after any injection, so the lists hold whatever children exist at this point,
    // authored or injected.
    _fragmentsList = new List<ClueFragment>(GetComponentsInChildren<ClueFragment>());

    _databaseList = new List<ClueEntry>(GetComponentsInChildren<ClueEntry>());

    _hintPresenter = GetComponentInChildren<HintPresenter>(true);
    _hintPresenter.Initialize(this);

    // The database list cannot scroll until the reconstruction phase ends.
    _databaseScroll.GetComponent<ScrollRect>().enabled = _finishedReconstruction;

    if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
    {
      foreach (ClueFragment frag in _fragmentsList)
      {
        // Each fragment whose area index is not -1 gets a scroll listener that completes tutorial
        // step 1 when it is scrolled to; listeners are added only while step 3 is undone.
        if (frag.AreaIndex != -1 && !PlayableFTUEStepsDone[3])
        {
          _fragmentsScroll.OnScrollUpdated += (x) =>
          {
            if (x == frag.transform && !PlayableFTUEStepsDone[1])
              FinishFragmentScrollStep();
          };
        }
      }
      // Because of the break, only the first right clue in the database gets a listener; scrolling
      // to it completes step 3.
      foreach (ClueEntry entry in _databaseList)
        if (entry.IsRightClue())
        {
          _databaseScroll.OnScrollUpdated += (x) =>
          {
            if (x == entry.transform && !PlayableFTUEStepsDone[3])
              FinishDatabaseScrollStep();
          };
          break;
        }

      // Fragment scrolling is locked after waiting two frames; tutorial steps turn it back on.
      yield return new WaitForEndOfFrame();
      yield return new WaitForEndOfFrame();
      _fragmentsScroll.ToggleInput(false);
    }
    
    if (isRcg)
    {
      // Pairs with the fade-out above: the screen fades back in, and the banner shows once the
      // 0.25 s fade has passed.
      yield return new WaitForSeconds(0.1f);
      Singleton<ScreenFadeController>.Instance.FadeIn(0.25f);
      yield return new WaitForSeconds(0.25f);
      Singleton<MGController>.Instance.GetCurrentMinigameBlock().ExecuteBanner();
    }
  }
  
  #region rcg

  /// <summary>
  /// Instantiates one fragment per partial clue and one entry per database clue under each scroll's
  /// first child, waiting for each Initialize in turn. SetAsFirstSibling puts every new item in
  /// front, so the on-screen order is the reverse of the config lists.
  /// </summary>
  IEnumerator InjectRCG(MinigameSceneModel.RCGMinigameConfig config)
  {
    RCGMatchConfig matchConfig = config as RCGMatchConfig;

    foreach (RCGMatchConfig.PartialClue partialClue in matchConfig.PartialCluesPaths)
    {
      ClueFragment partialClueInstance =
        Instantiate(_clueFragmentPrefab, _fragmentsScroll.transform.GetChild(0), false);
      partialClueInstance.transform.SetAsFirstSibling();
      yield return partialClueInstance.Initialize(partialClue);
    }

    // The central clue is initialised between the two lists, from the whole config.
    yield return _centralClue.Initialize(matchConfig);

    foreach (RCGMatchConfig.DatabaseClue databaseClue in matchConfig.DatabaseCluesPaths)
    {
      ClueEntry databaseClueInstance = Instantiate(_databaseCluePrefab, _databaseScroll.transform.GetChild(0), false);
      databaseClueInstance.transform.SetAsFirstSibling();
      yield return databaseClueInstance.Initialize(databaseClue);
    }
  }
  #endregion
  
  #region minigame logic
  
  /// <summary>
  /// Stores the picked fragment and compares it with any picked section, so the order in which the
  /// two are picked does not matter.
  /// </summary>
  public void SelectFragment(ClueFragment fragment, PointerEventData clickData)
  {
    if (Singleton<MGController>.Instance.isTimerStopped())
      return;      
    _selectedFragment = fragment;
    _lastClickData = clickData;

    CompareFragmentSelection();
  }

  public void SelectSection(ClueReconstructed section, PointerEventData clickData)
  {
    if (Singleton<MGController>.Instance.isTimerStopped())
      return;
    _selectedSection = section;
    _lastClickData = clickData;

    CompareFragmentSelection();
  }

  /// <summary>
  /// Acts only once both a fragment and a section are picked. A match means the fragment's
  /// AreaIndex equals the section's SelectedIndex; a mismatch reports a wrong action at the last
  /// press position. Both picks are cleared afterwards either way, so after a mismatch the player
  /// picks both again.
  /// </summary>
  private void CompareFragmentSelection()
  {
    if (Singleton<MGController>.Instance.isTimerStopped())
      return;

    if (_selectedSection == null || _selectedFragment == null)
      return;

    if (_selectedFragment.AreaIndex == _selectedSection.SelectedIndex)
    {
      if(Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
      {
        // During the tutorial the first correct match sets flag 0 and the second copies it into
        // flag 2: (false, false) becomes (true, false), then (true, true). Either way fragment
        // scrolling is unlocked and the narrative advances; once both are set, this block is
        // skipped.
        if (!PlayableFTUEStepsDone[0] || !PlayableFTUEStepsDone[2])
        {
          PlayableFTUEStepsDone[2] = PlayableFTUEStepsDone[0];
          PlayableFTUEStepsDone[0] = true;
          if (PlayableFTUEStepsDone[0] && !PlayableFTUEStepsDone[2])
            _fragmentsScroll.ToggleInput(true);
          if (PlayableFTUEStepsDone[2])
            _fragmentsScroll.ToggleInput(true);

          Singleton<NarrativesManager>.Instance.PlayNextStep();
        }
      }
      _centralClue.ValidateFragment(_selectedFragment, _lastClickData);
      _selectedFragment.DisableClue();
    }
    else
    {
      Singleton<HUDManager>.Instance.OnWrongAction(_lastClickData.pressPosition);
    }

    _selectedFragment = null;
    _selectedSection = null;
  }

  public bool CanSelectEntryClue()
  {
    return _finishedReconstruction;
  }

  public Vector3 GetRandomHintPosition()
  {
    if (_inReconstructPhase)
    {
      // Get random fragment to do the hint for. It has to be unfound, stay within the index limits (-1 is intruder)
      List<ClueFragment> fragments = _fragmentsList.FindAll((f) => f.AreaIndex >= 0 && !f.HasBeenFound());
      // Random.Range with ints excludes the upper bound, so any index of the filtered list can be
      // chosen.
      ClueFragment hintFragment = fragments[Random.Range(0, fragments.Count)];
  
      // Focus on that fragment
      _fragmentsScroll.ScrollToObject(hintFragment.transform);
      // Returns the scroll's position, not the fragment's, as the hint location.
      return _fragmentsScroll.transform.position;
    }
    else
    {
      // In the match phase the hint always targets the first entry marked as the right clue.
      ClueEntry hintEntry = _databaseList.Find((e) => e.IsRightClue());
      _databaseScroll.ScrollToObject(hintEntry.transform);
      return _databaseScroll.transform.position;
    }
  }

  /// <summary>
  /// Called from the scroll listener set up in Start; it marks step 1, advances the narrative and
  /// locks fragment scrolling again.
  /// </summary>
  public void FinishFragmentScrollStep()
  {
    PlayableFTUEStepsDone[1] = true;
    Singleton<NarrativesManager>.Instance.PlayNextStep();
    _fragmentsScroll.ToggleInput(false);
  }

  public void FinishDatabaseScrollStep()
  {
    PlayableFTUEStepsDone[3] = true;
    Singleton<NarrativesManager>.Instance.PlayNextStep();
    _databaseScroll.ToggleInput(false);
  }
  #region narrative methods
  /// <summary>
  /// Switches to the match phase: disables the ClueReconstructed component, slides the clues
  /// container left by _containerFinalPosition over the configured transition time and unlocks the
  /// database scroll. If a mid narrative is set, it plays after 0.5 s, and onCompleteStep resumes
  /// the game when it ends.
  /// </summary>
  public void GoToMatchPhase()
  {
    _inReconstructPhase = false;
    GetComponentInChildren<ClueReconstructed>().enabled = false;
    _cluesContainer.DOAnchorPosX(-_containerFinalPosition, (float)Singleton<GlobalConfigManager>.Instance.Minigame.MatchTransitionTime);
    _finishedReconstruction = true;
    _databaseScroll.GetComponent<ScrollRect>().enabled = _finishedReconstruction;
    
    if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
      Singleton< FTUEManager>.Instance.ExtraEnableEvent();

    if (!string.IsNullOrEmpty(_midNarrativeID))
    {
      // The OnComplete handler is added to the config returned by Clone, not to the one
      // GetNarrativeConfig returns.
      NarrativeConfig midNarrationConfig = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_midNarrativeID, this).Clone();
      midNarrationConfig.OnComplete += onCompleteStep; 
      StartCoroutine(PlayDelayedNarrative(midNarrationConfig, 0.5f, false));
    }
  }

  /// <summary>
  /// Pauses the game and ends the block, either 1 s later or, if a final narrative is set, when
  /// that narrative completes and calls the parameterless onCompleteMinigame.
  /// </summary>
  public void FinishGame()
  {
    Singleton<MGController>.Instance.RequestPauseGame();
    if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
      Singleton<NarrativesManager>.Instance.PlayNextStep();
 
    if (string.IsNullOrEmpty(_finalNarrativeID))
      StartCoroutine(onCompleteMinigame(1f));
    else
    {
      NarrativeConfig finalNarrationConfig = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_finalNarrativeID, this).Clone();
      finalNarrationConfig.OnComplete += onCompleteMinigame;
      StartCoroutine(PlayDelayedNarrative(finalNarrationConfig, 0.5f, false));
    }
  }
  #endregion
  #region callback
  /// <summary>
  /// Pauses the game and locks database input before the delay, so the list stays locked while
  /// waiting. useTimer chooses between the 6-second duration and -1; both callers here pass false.
  /// </summary>
  protected IEnumerator PlayDelayedNarrative(NarrativeConfig config, float delay, bool useTimer)
  {
    Singleton<MGController>.Instance.RequestPauseGame();
    _databaseScroll.ToggleInput(false);
    yield return new WaitForSeconds(delay);
    if (useTimer)
      Singleton<NarrativesManager>.Instance.StartNarrative(config, c_narrativeTime);
    else
      Singleton<NarrativesManager>.Instance.StartNarrative(config, -1f);
  }
  #endregion
  #region oncomplete
  /// <summary>
  /// Waits one frame, then resumes the game and unlocks the database scroll that
  /// PlayDelayedNarrative locked.
  /// </summary>
  IEnumerator onCompleteStep()
  {
    yield return null;
    Singleton<MGController>.Instance.RequestResumeGame();
    _databaseScroll.ToggleInput(true);
  }
  
  /// <summary>
  /// Delayed path used when there is no final narrative; after the wait it runs the parameterless
  /// version.
  /// </summary>
  IEnumerator onCompleteMinigame(float delay)
  {
    yield return new WaitForSeconds(delay);
    yield return onCompleteMinigame();
  }

  IEnumerator onCompleteMinigame()
  {
    yield return null;
    Singleton<MGController>.Instance.MinigameBlockCompleted();
  }
  
  #endregion
  #endregion
  
  /// <summary>
  /// RCG match content: partial clues with an area index each, database clues with a correctness
  /// flag, the central clue's background and area layout prefab paths, and an optional scene
  /// override.
  /// </summary>
  public class RCGMatchConfig : MinigameSceneModel.RCGMinigameConfig
  {
    [System.Serializable]
    public struct PartialClue
    {
      [AssetPath(false, true)]
      public string PartialClueBackgroundImagePath;
      [AssetPath(false, true)]
      public string PartialClueImagePath;
      public int AreaIndex;
    }
    
    [System.Serializable]
    public struct DatabaseClue
    {
      [AssetPath(false, true)]
      public string DatabaseClueBackgroundImagePath;
      [AssetPath(false, true)]
      public string DatabaseClueImagePath;
      public bool IsCorrectClue;
    }
    public List<PartialClue> PartialCluesPaths;
    public string ReconstructedClueBackgroundImagePath;
    public string ReconstructedClueAreaLayoutPrefabPath;
    public List<DatabaseClue> DatabaseCluesPaths;

    /// <summary>
    /// None means no override; Start injects content only in that case.
    /// </summary>
    public SceneIndexEnum SceneIndex  = SceneIndexEnum.None;

    public RCGMatchConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config)
    {
      
    }
    /// <summary>
    /// Gathers the bundle of every asset path in the config: the layout prefab, the reconstructed
    /// background, and both images of each partial and database clue. Distinct means a bundle
    /// shared by several assets is registered once.
    /// </summary>
    public override void RegisterAssetDownload()
    {
      List<string> registeredBundles =
        new List<string>(new string[]
          {
            AssetBundleManager.GetAssetBundleForAssetName(ReconstructedClueAreaLayoutPrefabPath),
            AssetBundleManager.GetAssetBundleForAssetName(ReconstructedClueBackgroundImagePath)
          }
        );
      
      foreach (PartialClue partialClue in PartialCluesPaths)
      {
        registeredBundles.Add(AssetBundleManager.GetAssetBundleForAssetName(partialClue.PartialClueBackgroundImagePath));
        registeredBundles.Add(AssetBundleManager.GetAssetBundleForAssetName(partialClue.PartialClueImagePath));
      }
      foreach (DatabaseClue databaseClue in DatabaseCluesPaths)
      {
        registeredBundles.Add(AssetBundleManager.GetAssetBundleForAssetName(databaseClue.DatabaseClueBackgroundImagePath));
        registeredBundles.Add(AssetBundleManager.GetAssetBundleForAssetName(databaseClue.DatabaseClueImagePath));
      }

      foreach (string bundle in registeredBundles.Distinct())
      {
        AssetBundleManager.RegisterAssetBundleDownload(bundle, false);
      }
    }

    /// <summary>
    /// Builds the same bundle list as RegisterAssetDownload, so the two must be changed together.
    /// It queues one load per distinct bundle, then yields to the base LoadAssets.
    /// </summary>
    public override IEnumerator LoadAssets()
    {
      List<string> bundles = 
        new List<string>(new string[]
        {
          AssetBundleManager.GetAssetBundleForAssetName(ReconstructedClueAreaLayoutPrefabPath),
          AssetBundleManager.GetAssetBundleForAssetName(ReconstructedClueBackgroundImagePath)
        }
      );
      
      foreach (PartialClue partialClue in PartialCluesPaths)
      {
        bundles.Add(AssetBundleManager.GetAssetBundleForAssetName(partialClue.PartialClueBackgroundImagePath));
        bundles.Add(AssetBundleManager.GetAssetBundleForAssetName(partialClue.PartialClueImagePath));
      }
      foreach (DatabaseClue databaseClue in DatabaseCluesPaths)
      {
        bundles.Add(AssetBundleManager.GetAssetBundleForAssetName(databaseClue.DatabaseClueBackgroundImagePath));
        bundles.Add(AssetBundleManager.GetAssetBundleForAssetName(databaseClue.DatabaseClueImagePath));
      }

      foreach (string bundle in bundles.Distinct())
      {
        _assetBundleOperations.Add(AssetBundleManager.LoadAllAssets<Object>(bundle, false));
      }
      yield return base.LoadAssets ();
    }
  }
}
