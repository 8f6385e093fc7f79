/*
 * Runs a list of minigame blocks in order and keeps a whole-second play timer. Initialize opens
 * the tally scene over the current one, initializes and hides every block, then shows the current
 * one. A completed block plays its exit, waits its animation length (at least one second) and
 * shows the next; after the last, the game ends with success. A failure ends it at once. Pauses
 * are counted, so nested pauses keep the timer stopped until each is resumed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MGController : Singleton<MGController> {

    [SerializeField] private List<MinigameBlock> _minigameBlocks = new List<MinigameBlock>();

    /// <summary>
    /// Index into _minigameBlocks; can reach Count after the last block, which
    /// GetCurrentMinigameBlock answers with null.
    /// </summary>
    private int _currentMinigameBlock;

    private float _currentTime;
    private bool _canPlay;
    private bool _minigameFinished;

    /// <summary>
    /// Number of outstanding pauses; the timer runs only at zero.
    /// </summary>
    private int _timerStoppedCounter = 0;

    public int CurrentIndex {
        get { return _currentMinigameBlock; }
    }


	// Use this for initialization
	public void Awake () {
		// Hides every block on load; Initialize shows the current one later.
		foreach (MinigameBlock block in _minigameBlocks)
		{
			block.gameObject.SetActive (false);
		}
	}

	public void Initialize(){

        var tallyModel = new TaskTallySceneModel();

        bool isArchived = Singleton<HUDManager>.Instance.CurrentModel.IsArchive;

        var tallyModel2 = new TallyManagerModel
        {
            sceneIndex = SceneManagement.SceneIndexEnum.TaskTallyScreen,
            TallyModel = tallyModel,
            TallyType = isArchived ? TallyManager.TallyType.Archive : TallyManager.TallyType.Task
        };


        Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(tallyModel2.sceneIndex, tallyModel2, shouldAnimateIn: true, shouldTransitionInstantly: false, onTopOfCurrent: true);

        _canPlay = true;

        foreach (MinigameBlock block in _minigameBlocks)
        {
            block.Initialize();
            block.DisableMinigame(animation: false);
        }

        _minigameBlocks[_currentMinigameBlock].EnableMinigame(true);
    }


    public MinigameBlock GetCurrentMinigameBlock()
    {
        if(_currentMinigameBlock < _minigameBlocks.Count)
        {
            return _minigameBlocks[_currentMinigameBlock];
        }
        else
        {
            return null;
        }

    }
	// Update is called once per frame
	void Update () {
        // Time advances only when the game is not finished, not paused and not between blocks.
        if (_minigameFinished || _timerStoppedCounter > 0 || !_canPlay)
        {
            return;
        }

        float prevTime = _currentTime;
        _currentTime += Time.deltaTime;

        // Updates the HUD only when the whole-second count changes, e.g. going from 4.98 to 5.01
        // sends 5.
        if ((int) prevTime != (int) _currentTime) {
            Singleton<HUDManager>.Instance.UpdateTimer((int) _currentTime, false);
        }
    }

    public event Action PauseListener;
    public event Action ResumeListener;

    public void RequestPauseGame() {
        StopTimer();

        StopMultiplier();

        if (PauseListener != null) {
            PauseListener();
        }
    }

    public void RequestResumeGame() {
        ResumeTimer();
        ResumeMultiplier();
        
        if (ResumeListener != null) {
            ResumeListener();
        }
    }

    private void StopTimer() {
        _timerStoppedCounter++;
    }

    private void ResumeTimer() {
        _timerStoppedCounter--;
    }

    private void StopMultiplier() {
        Singleton<HUDManager>.Instance.PauseHUD(false);
    }

    private void ResumeMultiplier() {
        Singleton<HUDManager>.Instance.ResumeHUD();
    }

    /// <summary>
    /// Ignored while a transition runs, so completing a block twice in a row advances only once.
    /// </summary>
    public void MinigameBlockCompleted()
    {
        if (!_canPlay)
        {
            return;
        }
        StartCoroutine(FinishMinigameBlock());
    }

    public void MinigameBlockFailed()
    {
        EndMinigame(false);
    }

    /// <summary>
    /// DisableMinigame receives true only when more blocks follow. _canPlay stays false during the
    /// wait, which both stops the timer and blocks further completions.
    /// </summary>
    IEnumerator FinishMinigameBlock()
    {
        bool lastMG = _currentMinigameBlock == _minigameBlocks.Count - 1;
        if (lastMG)
        {
            _minigameFinished = true;
            if (Singleton<HUDManager>.Instance != null && Singleton<HUDManager>.Instance.PauseScreenActive)
            {
                Singleton<HUDManager>.Instance.ForcePauseScreenClose();
            }

            Singleton<TallyManager>.Instance.DisplayTally();
        }

        _minigameBlocks[_currentMinigameBlock].DisableMinigame(!lastMG);
        _canPlay = false;
        float time = Mathf.Max(_minigameBlocks[_currentMinigameBlock].AnimLenght, 1f);

        yield return new WaitForSeconds(time);

        _canPlay = true;
        DisplayNextMinigame();
    }

    void DisplayNextMinigame()
    {
        _currentMinigameBlock++;

        if (_currentMinigameBlock < _minigameBlocks.Count)
        {
            _minigameBlocks[_currentMinigameBlock].EnableMinigame(true);
        }
        else
        {
            EndMinigame(true);
        }
    }

    /// <summary>
    /// Marks the game finished, starts a half-second fade and notifies the HUD; on success every
    /// block is also hidden without animation.
    /// </summary>
    void EndMinigame(bool succeeded)
    {
        _minigameFinished = true;
        Singleton<ScreenFadeController>.Instance.FadeIn(0.5f);
        if (succeeded)
        {
            foreach (MinigameBlock block in _minigameBlocks)
            {
                block.DisableMinigame(animation: false);
            }
        }
        Singleton<HUDManager>.Instance.OnGameFinished();
    }


    public bool isTimerStopped() {
        return _timerStoppedCounter > 0;
    }

    /// <summary>
    /// Needs at least one block in the list.
    /// </summary>
    public bool FirstMinigameHasBanner()
    {
        return _minigameBlocks[0].HasBanner();
    }

    public bool isMinigameFinished()
    {
        return _minigameFinished;
    }
}
