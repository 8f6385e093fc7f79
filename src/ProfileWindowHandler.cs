/*
 * Shows the case board's profile window for a suspect or victim node. It fills the portrait, name,
 * age, localized gender and captions, then rebuilds the entry list from those entries whose
 * unlocking node is completed, reporting how many were shown to the progression manager. Opening
 * the window completes the node and notifies the scene controller. Hiding it refreshes the board
 * nodes and pans the camera. Visibility is toggled on the first child found in onAwake, so onAwake
 * must run before either ShowWindow or HideWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

public class ProfileWindowHandler : Singleton<ProfileWindowHandler>, ICaseBoardWindowHandler {
    [SerializeField] [Tooltip("Text under the profile Picture")] private Text _pictureCaption;
    [SerializeField] [Tooltip("Text on top of the window")] private Text _windowTitle;

    [SerializeField] private Image _portrait;
    [SerializeField] private Text _name;
    [SerializeField] private Text _age;
    [SerializeField] private Text _gender;

    [SerializeField] private Transform _entriesContainer;
    [SerializeField] private GameObject _entryPrefab;

    private const string c_suspectKey = "Common.Suspect";
    private const string c_victimKey = "Common.Victim";

    private GameObject _root;
    //-------------------------------------------------------------
    // Initialization
    //-------------------------------------------------------------

    protected override void onAwake() {
        // The first child holds the visible window while this object stays active, which is why
        // hiding only deactivates this child.
        _root = transform.GetChild(0).gameObject;
        DeactivateWindow();
    }

    //-------------------------------------------------------------
    // Publics
    //-------------------------------------------------------------

    public void ShowWindow(CaseNode origin, params object[] args) {
        _root.SetActive(true);

        // Direct cast, so a CaseNode that is not a CNProfile throws InvalidCastException here.
        CNProfile node = (CNProfile)origin;

        //config look and title
        _portrait.sprite = node.Info.Picture;
        _name.text = node.Info.Name;
        _age.text = node.Info.Age;
        // The gender value is both the localization key and the fallback, so an untranslated key
        // shows the raw value.
        _gender.text = Applanga.GetString(node.Info.Gender, node.Info.Gender);

        // Any node not reported as a suspect gets the victim caption and title.
        if(node.IsSuspect()) {
            _pictureCaption.text = Applanga.GetString(c_suspectKey, c_suspectKey);
            _windowTitle.text = Applanga.GetString(c_suspectKey, c_suspectKey);
        } else {
            _pictureCaption.text = Applanga.GetString(c_victimKey, c_victimKey);
            _windowTitle.text = Applanga.GetString(c_victimKey, c_victimKey);
        }

        FillEntries(node.FullNodeID, node.Info.Entries);

        // Opening the window counts as completing the profile node.
        Singleton<CaseBoardProgressionManager>.Instance.CompleteNode(node.FullNodeID, false);

        CaseBoardSceneController.OnOpenWindowCount();
    }

    public void ShowWindow(IAssigment orginNode, params object[] args) {
        //not available
    }

    public void HideWindow() {
        DeactivateWindow();

        Singleton<CaseBoardNodesHandler>.Instance.Refresh();
        Singleton<CaseBoardNodesHandler>.Instance.DoCameraPan(true);

        CaseBoardSceneController.OnCloseWindowCount();
    }

    //-------------------------------------------------------------
    // Privates
    //-------------------------------------------------------------

    private void DeactivateWindow() {
        _root.SetActive(false);
    }

    private void FillEntries(string nodeID, List<ProfileEntry> entries) {
        var containerChildren = new List<GameObject>();
        // Old rows are removed first so reopening the window does not stack duplicate entries;
        // Destroy takes effect at the end of the frame.
        foreach(Transform child in _entriesContainer) {
            containerChildren.Add(child.gameObject);
        }
        containerChildren.ForEach(child => Destroy(child));

        int entryCompleteID = 0;
        foreach(var entry in entries) {

            // Entries whose unlocking node is not completed are skipped entirely and not counted.
            if(Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(entry.UnlockingNodeID)) {
                var instancedEntry = Instantiate(_entryPrefab).GetComponent<ProfileEntryHandler>();

                instancedEntry.transform.SetParent(_entriesContainer);
                // SetParent keeps the world transform by default, so local scale is reset to one
                // afterwards.
                instancedEntry.transform.localScale = Vector3.one;

                // An entry is marked newly unlocked only if its unlocking node is both the last
                // completed minigame and just completed.
                bool entryWasUnlocked = Singleton<CaseBoardProgressionManager>.Instance.lastCompletedMinigame == entry.UnlockingNodeID && Singleton<CaseBoardProgressionManager>.Instance.IsNodeJustCompleted(entry.UnlockingNodeID);
                instancedEntry.ConfigEntry(entry, entryWasUnlocked);

                entryCompleteID++;
            }
        }

        // The number of shown entries becomes the node's step, e.g. four entries with two unlocked
        // reports 2.
        Singleton<CaseBoardProgressionManager>.Instance.CompleteNodeStep(nodeID, entryCompleteID);
    }
}
