/*
 * Runs the accusation step of a case. ShowWindow fills the suspect toggles with pictures from the
 * case board's suspect list, shows the first suspect's exonerating and incriminating entries, and
 * marks step 0 of the close-case node complete. SelectSuspect stores _currentSuspectIndex, and
 * Accuse reads it to choose between the success and fail narratives. On success the node is
 * completed and the tally scene is added when the cloned narrative finishes. On failure the node
 * is locked after the fail narrative. Both branches close the additive scene captured in
 * _windowModel when ShowWindow ran.
 */
using SceneManagement;
using NarrativesSystem;
using ParticleVFX;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloseCaseWindowHandler : Singleton<CloseCaseWindowHandler>, ICaseBoardWindowHandler
{
    /// <summary>
    /// One toggle per suspect slot; only toggles with a matching suspect are shown, and index 0
    /// must exist because ShowWindow presses it unconditionally.
    /// </summary>
    [SerializeField]
    private Toggle[] _suspectToggles;
    [SerializeField]
    private Text _name;
    [SerializeField]
    private UnityEngine.UI.Extensions.TextPic _entriesTextfield;
    [SerializeField]
    private Transform _entriesContainer;
    [SerializeField]
    private GameObject _entryPrefab;

    /// <summary>
    /// Null until the first ShowWindow, so SelectSuspect, Accuse and GoToCaseTally depend on
    /// ShowWindow having run.
    /// </summary>
    private List<ProfileInfo> _suspectList = null;

    /// <summary>
    /// Index into _suspectList of the suspect on display; Accuse and GoToCaseTally both read it.
    /// </summary>
    private int _currentSuspectIndex;

    private CNCloseCase _closeCaseNode = null;

    private GameObject _root;

    /// <summary>
    /// Model of the scene on screen when the window opened; the narrative callbacks in Accuse close
    /// that additive scene through this model.
    /// </summary>
    private SceneModel _windowModel = null;

    protected override void onAwake()
    {
        // The first child holds the visible window, so showing and hiding toggle that child while
        // this component stays active.
        _root = transform.GetChild(0).gameObject;
        HideWindow();
    }

    //called when the case board window is opened
    public void ShowWindow(CaseNode origin, params object[] args)
    {
        // Captured first so that Accuse can later close the scene that was in front when the
        // window opened.
        _windowModel = SceneTransitionManager.Instance.GetLastSceneControllerOnScreen().GetSceneModel();
        _root.SetActive(true);
        _closeCaseNode = (CNCloseCase)origin;
        _suspectList = CaseBoardNodesHandler.Instance.SuspectsInfoList;//aggregate list of profile infos
        // Example: with 5 toggles and 3 suspects, toggles 0 to 2 get suspect pictures and toggles
        // 3 and 4 are hidden.
        for (int i = 0; i < _suspectToggles.Length; ++i)
        {
            if (i < _suspectList.Count)
            {
                _suspectToggles[i].GetComponent<Image>().sprite = _suspectList[i].Picture;
                _suspectToggles[i].gameObject.SetActive(true);
            }
            else
            {
                _suspectToggles[i].gameObject.SetActive(false);
            }
        }
        // Assumes at least one suspect, since SelectSuspect(0) reads _suspectList[0].
        _suspectToggles[0].GetComponent<Animator>().SetTrigger("Pressed");
        SelectSuspect(0);
        // Step 0 of the close-case node counts as done as soon as the window opens, before any
        // accusation is made.
        CaseBoardProgressionManager.Instance.CompleteNodeStep(_closeCaseNode.FullNodeID, 0);
        CaseBoardSceneController.OnOpenWindowCount();
    }

    public void ShowWindow(IAssigment orginNode, params object[] args)
    {

    }

    public void HideWindow()
    {
        _root.SetActive(false);
        CaseBoardSceneController.OnCloseWindowCount();
    }

    /// <summary>
    /// Rebuilds the entry rows. Children are collected first and destroyed afterwards, so the
    /// container is not changed while it is being enumerated. Only exonerating and incriminating
    /// entries get a row, and each row is configured without highlight.
    /// </summary>
    private void FillEntries(List<ProfileEntry> entries)
    {
        //clear previous entries
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in _entriesContainer)
        {
            children.Add(child.gameObject);
        }
        children.ForEach(child => Destroy(child));
        for (int i = 0; i < entries.Count; ++i)
        {
            if(entries[i].Type == EEntryType.Exonerating || entries[i].Type == EEntryType.Incriminating)
            {
                GameObject currentEntry = Instantiate(_entryPrefab);
                currentEntry.transform.SetParent(_entriesContainer);
                // Reset after reparenting, so the new row sits at the container's origin at unit
                // scale.
                currentEntry.transform.localScale = Vector3.one;
                currentEntry.transform.localPosition = Vector3.zero;
                currentEntry.GetComponent<ProfileEntryHandler>().ConfigEntry(entries[i], false);
            }
        }
    }

    /// <summary>
    /// Called with a toggle index. Updates the name and entries, then triggers Normal on every
    /// other toggle's animator and leaves the chosen toggle's state alone.
    /// </summary>
    public void SelectSuspect(int index)
    {
        _currentSuspectIndex = index;
        _name.text = _suspectList[index].Name;
        FillEntries(_suspectList[index].Entries);
        for (int i = 0; i < _suspectToggles.Length; ++i)
        {
            Toggle toggle = _suspectToggles[i];
            if (i != index)
            {
                toggle.GetComponent<Animator>().SetTrigger("Normal");
            }
        }
    }

    public void Accuse()
    {
        // The IsGuilty flag of the selected suspect picks the branch.
        if (_suspectList[_currentSuspectIndex].IsGuilty)
        {
            CaseBoardProgressionManager.Instance.CompleteNode(_closeCaseNode.FullNodeID, false);
            // The config is cloned before OnComplete is subscribed, so the stored narrative config
            // gains no handler.
            NarrativeConfig closeCaseNarrative = NarrativesManager.Instance.GetNarrativeConfig(_closeCaseNode.SuccessNarrativeID, this).Clone();
            closeCaseNarrative.OnComplete += GoToCaseTally;
            // Both branches pass the same end callback, which closes the additive scene captured
            // in ShowWindow.
            NarrativesManager.Instance.StartNarrative(closeCaseNarrative, -1,true, () => { SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_windowModel); });
        }
        else
        {
            NarrativeConfig failConfig = NarrativesManager.Instance.GetNarrativeConfig(_closeCaseNode.FailNarrativeID, this).Clone();
            failConfig.OnComplete += FailLock;
            NarrativesManager.Instance.StartNarrative(failConfig, -1, true, () => { SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_windowModel); });
            // Only a wrong accusation adds one to the Ach_Rookie progress.
            Singleton<AchievementsManager>.Instance.AddProgress(EAchievements.Ach_Rookie, 1);
        }
    }

    /// <summary>
    /// Runs when the success narrative completes. Builds a case-tally model holding the accused
    /// suspect's picture and guilt, wraps it in a tally-manager model for the task tally scene, and
    /// waits while that scene is added.
    /// </summary>
    private IEnumerator GoToCaseTally()
    {
        CaseTallySceneModel _model = new CaseTallySceneModel() { sceneIndex = SceneIndexEnum.CaseTallyScreen, BackImage = _suspectList[_currentSuspectIndex].Picture, IsGuilty = _suspectList[_currentSuspectIndex].IsGuilty };
        TallyManagerModel tModel = new TallyManagerModel() {sceneIndex = SceneIndexEnum.TaskTallyScreen, TallyModel = _model, TallyType = TallyManager.TallyType.CaseResolved };
        yield return SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, tModel);
    }

    private IEnumerator FailLock()
    {
        // Locks the node one frame after the fail narrative completes.
        yield return null;
        _closeCaseNode.LockNode();
    }
}
