/*
 * Briefing window for a special consultant case, reusing the fields of
 * ConsultantBriefingWindowHandler. ShowWindow expects, in order, a SpecialConsultantCase, an
 * RCGAttributesDatabase and an RCGOriginatorDatabase. It fills the victim, suspect, cause and
 * location labels, plus the originator's name, job and first dialog line from the case's start
 * narrative. LoadCase marks the case as seen, then either loads its scene at once or plays the
 * pre-caseboard narrative and loads the scene when that narrative completes.
 */
using ApplangaSDK.Unity;
using CasesSystem;
using NarrativesSystem;
using RandomCaseGeneration;
using SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpecialConsultantBriefingWindowHandler : ConsultantBriefingWindowHandler
{
    protected SpecialConsultantCase _coreData;

    public override void ShowWindow(params object[] args)
    {
        this._root.SetActive(true);
        // The casts must match the caller's argument order; a mismatch throws
        // InvalidCastException.
        this._coreData = (SpecialConsultantCase)args[0];
        this._database = (RCGAttributesDatabase)args[1];
        this._originatorNarrativeDB = (RCGOriginatorDatabase)args[2];

        this._victimPresenter.Surname.text      = this._coreData.Victim.Surname;
        this._victimPresenter.Lastname.text     = this._coreData.Victim.Lastname;
        this._victimPresenter.Age.text          = this._coreData.Victim.Age.ToString();
        this._victimPresenter.Gender.text       = Applanga.GetString(this._coreData.Victim.Gender);

        this._suspectPresenter.Surname.text     = this._coreData.Suspect.Surname;
        this._suspectPresenter.Lastname.text    = this._coreData.Suspect.Lastname;
        this._suspectPresenter.Age.text         = this._coreData.Suspect.Age.ToString();
        this._suspectPresenter.Gender.text      = Applanga.GetString(this._coreData.Suspect.Gender);

        this._causeOfDeath.text = Applanga.GetString(this._coreData.CauseOfDeath); 
        this._location.text = Applanga.GetString(this._coreData.Location);

        NarrativeConfig narrativeitem = NarrativesManager.Instance.GetNarrativeConfig(_coreData.StartNarrativeID, this);

        // Step 0 supplies both the emotion, which selects the portrait and description, and the
        // dialog text, so the start narrative needs at least one step.
        var charDef = new CharacterDef(_coreData.Originator, narrativeitem.Steps[0].Emotion);
        CharactersDatabase.DescriptionData description = NarrativesManager.Instance.MainDatabase.DescriptionDatabase[charDef];

        _briefingNarrative.OriginatorName.text = Applanga.GetString(description.NameKey);
        _briefingNarrative.OriginatorJobDesc.text = Applanga.GetString(description.JobDescKey);
        _briefingNarrative.NarrativeText.text = Applanga.GetString(narrativeitem.Steps[0].DialogKey);

        Sprite img = NarrativesManager.Instance.MainDatabase.ImagesDatabase[charDef];
        _briefingNarrative.OriginatorImage.sprite = img;

        DistrictSceneController.RegisterWindowHandler(this);
    }

    public override void LoadCase()
    {
        AssignmentCaseManager.Instance.MarkCaseAsSeen(_coreData.ID);

        // An empty or null pre-caseboard ID skips the narrative and loads the case scene at once.
        if (String.IsNullOrEmpty(_coreData.PreCaseboardNarrativeId))
        {
            var model = new SceneModel();
            model.sceneIndex = _coreData.SceneToLoad;
            SceneTransitionManager.Instance.LoadScene(_coreData.SceneToLoad, model);
            HideWindow();
        }
        else
        {
            var narrativeConfig = NarrativesManager.Instance.GetNarrativeConfig(_coreData.PreCaseboardNarrativeId, this).Clone();
            narrativeConfig.OnComplete += OnFinishIntroNarrative;

            NarrativesManager.Instance.StartNarrative(narrativeConfig, -1f, true);
        }
    }

    /// <summary>
    /// Completion handler for the intro narrative; it does the same load and hide as the
    /// no-narrative branch, then yields once.
    /// </summary>
    private IEnumerator OnFinishIntroNarrative()
    {
        var model = new SceneModel();
        model.sceneIndex = _coreData.SceneToLoad;
        SceneTransitionManager.Instance.LoadScene(_coreData.SceneToLoad, model);
        HideWindow();
        yield return null;
    }

    /// <summary>
    /// Hides the root and unregisters; both LoadCase paths call it right after starting the scene
    /// load.
    /// </summary>
    public void HideWindow()
    {
        this._root.SetActive(false);
        DistrictSceneController.UnregisterWindowHandler(this);
    }
}
