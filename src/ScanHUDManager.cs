using UnityEngine;
using UnityEngine.UI;

public class ScanHUDManager : Singleton<ScanHUDManager>
{
	#region ScanHUDManager Buttons Outlets

	[Header("UI Elements")]

    [SerializeField]
	private GameObject _containerFalseLeads = null;
	[SerializeField]
	private Text _currentClues = null;
    [SerializeField]
    private Text _currentFalseLeads = null;

	[SerializeField]
	private GameObject _allCluesCollectedFeedback = null;
	[SerializeField]
	private GameObject _allFalseLeadsCollectedFeedback = null;
    [SerializeField]
    private GameObject _cameraBtnHighlight = null;

	#endregion

	private MGScan _coreMinigame = null;

	public void Init(MGScan minigame)
	{
		_coreMinigame = minigame;

        // Cases with no false leads hide their counter entirely instead of showing 0/0.
        if(_coreMinigame.GetMaxFalseLeads() == 0)
        {
            _containerFalseLeads.SetActive(false);
        }

		UpdateGoodCounters();
		UpdateFalseCounters();

        HintPresenter hintPresenter = GetComponentInChildren<HintPresenter>(true);
        hintPresenter.Initialize(_coreMinigame);
	}

	/*
	 * When the player presses a button, it notifies to the manager
	 */
	public void ChangeTool(int toolIndex)
	{
		_coreMinigame.ChangeMinigameTool((MGScan.ScanTool)toolIndex);
	}

    /*
	 * Event fired when the core minigame changes tool. Here we need to determine if we show the
	 * camera button highlight or not.
	 */
	public void OnToolChanged(MGScan.ScanTool toolSelected)
	{
		// We only show the highlight when the players find all the clues
		if(_coreMinigame.HasFoundAllClues())
		{
			// Once all clues are found, the highlight shows only while the camera tool is
			// selected.
			bool highlightState = (toolSelected == MGScan.ScanTool.Photo) ? true : false;
			_cameraBtnHighlight.SetActive(highlightState);
		}
	}

	public void UpdateGoodCounters()
	{
		// The counter reads found over total, for example "3/5".
		_currentClues.text = _coreMinigame.GetCurrentClues() + "/" + _coreMinigame.GetMaxClues();

		if(_coreMinigame.HasFoundAllClues())
		{
			_allCluesCollectedFeedback.SetActive(true);
            // The highlight is turned on here no matter which tool is selected. OnToolChanged
            // corrects it on the next tool change.
            _cameraBtnHighlight.SetActive(true);
		}
	}

	public void UpdateFalseCounters()
	{
		_currentFalseLeads.text = _coreMinigame.GetCurrentFalseLeads()  + "/" + _coreMinigame.GetMaxFalseLeads();

		if(_coreMinigame.HasFoundAllFalseLeads())
		{
			_allFalseLeadsCollectedFeedback.SetActive(true);
		}
	}

}
