using System.Collections.Generic;
using SaveSystem;
using SceneManagement;
using TimeManagement;
using UnityEngine;

/// <summary>
/// Time-limited offers. The starter pack is offered once on each show event while it is not bought,
/// and stays on offer, with its button and countdown, for as long as its timed task runs.
/// </summary>
public class TimeOfferManager : Singleton<TimeOfferManager>
{
    public enum StaterPackShowEvents
    {
        EndTutorial,
        AfterSecondPartner,
        PoliStationLevel3
    }

    private const string c_starterPackTaskId = "StarterPackTimer";

    [SerializeField, Tooltip("Hours the starter pack stays on offer")]
    private int _starterPackHours = 24;

    /// <summary>
    /// True while the starter pack screen opened by an event is showing, so other popups wait; the
    /// screen clears it when it closes.
    /// </summary>
    [System.NonSerialized]
    public bool isActive;

    [SaveData]
    private bool _starterPackBought = false;
    [SaveData]
    private int _partnerCasesCompleted = 0;
    [SaveData]
    private List<StaterPackShowEvents> _shownEvents = new List<StaterPackShowEvents>();

    private TimedTask _starterPackTask;
    private GameObject _starterPackButton;

    public bool StarterPackBought => _starterPackBought;
    public int PartnerCasesCompleted => _partnerCasesCompleted;

    protected override void onAwake()
    {
        SplashSceneLoader.OnPostLoad += OnPostLoad;
    }

    /// <summary>
    /// Resumes an offer started in an earlier session; the time manager keeps its task.
    /// </summary>
    private void OnPostLoad()
    {
        _starterPackTask = TimeManager.Instance.GetTaskWithId(c_starterPackTaskId);
        if (_starterPackTask != null)
        {
            StartCoroutine(_starterPackTask.ResumeTask(OnStarterPackTaskFinished));
        }

        RefreshStarterPackButton();
    }

    /// <summary>
    /// The button is shown only while the offer runs; null releases the previous button.
    /// </summary>
    public void SetStarterPackButton(GameObject button)
    {
        _starterPackButton = button;
        RefreshStarterPackButton();
    }

    /// <summary>
    /// The running offer's task, or null when no offer runs.
    /// </summary>
    public TimedTask GetStarterPackTask()
    {
        return _starterPackTask;
    }

    /// <summary>
    /// An event shows the pack once, and never after it is bought or when the store does not sell
    /// it. The tutorial event also waits for the end of the forced tutorial.
    /// </summary>
    public bool CanShowStarterPackInEvent(StaterPackShowEvents showEvent)
    {
        if (_starterPackBought || _shownEvents.Contains(showEvent))
        {
            return false;
        }

        var iapItems = Singleton<GameSparksManager>.Instance.StoreIAPItemsTable;
        if (iapItems == null || !iapItems.ContainsKey(GameSparksManager.s_starterGacha))
        {
            return false;
        }

        if (showEvent == StaterPackShowEvents.EndTutorial)
        {
            return Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_EndForcedStep;
        }

        return true;
    }

    /// <summary>
    /// Records the event, starts the offer unless one already runs, and opens the starter pack
    /// screen.
    /// </summary>
    public void ShowStarterPack(StaterPackShowEvents showEvent)
    {
        if (!_shownEvents.Contains(showEvent))
        {
            _shownEvents.Add(showEvent);
        }
        SaveDataManager.Instance.PartialSave(this);

        if (_starterPackTask == null)
        {
            _starterPackTask = new TimedTask { Hours = _starterPackHours };
            StartCoroutine(_starterPackTask.StartTask(OnStarterPackTaskFinished));
            TimeManager.Instance.AddTask(c_starterPackTaskId, _starterPackTask);
        }
        RefreshStarterPackButton();

        isActive = true;
        StarterPackSceneModel model = new StarterPackSceneModel { sceneIndex = SceneIndexEnum.StarterPack };
        Singleton<SceneTransitionManager>.Instance.AddScene(model.sceneIndex, model);
    }

    /// <summary>
    /// Called once the server has validated the purchase; the offer ends for good.
    /// </summary>
    public void OnBuyStarterPack()
    {
        _starterPackBought = true;
        SaveDataManager.Instance.PartialSave(this);

        if (_starterPackTask != null)
        {
            _starterPackTask.StopTask();
            TimeManager.Instance.RemoveTask(c_starterPackTaskId);
            _starterPackTask = null;
        }
        RefreshStarterPackButton();
    }

    public void AddPartnerCaseCompleted()
    {
        _partnerCasesCompleted++;
        SaveDataManager.Instance.PartialSave(this);
    }

    private void OnStarterPackTaskFinished()
    {
        TimeManager.Instance.RemoveTask(c_starterPackTaskId);
        _starterPackTask = null;
        RefreshStarterPackButton();
    }

    private void RefreshStarterPackButton()
    {
        if (_starterPackButton != null)
        {
            _starterPackButton.SetActive(!_starterPackBought && _starterPackTask != null);
        }
    }
}
