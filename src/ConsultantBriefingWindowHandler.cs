/*
 * Shows a briefing panel for one consultant case and, when asked, leaves it for that case's scene.
 * ShowWindow takes three positional arguments (consultant info, attribute database, originator
 * database). It fills the victim, suspect, cause of death, location and the first step of the
 * case's start narrative into the serialized UI fields, then registers with
 * DistrictSceneController. HideWindow deactivates the root and unregisters. LoadCase depends on
 * the consultant info stored by ShowWindow: a consultant case goes to the case board scene, while
 * a special consultant case loads its own scene, optionally after an intro narrative whose
 * completion callback does the load.
 */
using ApplangaSDK.Unity;
using NarrativesSystem;
using SceneManagement;
using RandomCaseGeneration;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using CasesSystem;

public class ConsultantBriefingWindowHandler : Singleton<ConsultantBriefingWindowHandler>, IWindowHandler
{
    [Serializable]
    public class PersonPresenter
    {
        public Text Surname;
        public Text Lastname;
        public Text Age;
        public Text Gender;
    }

    [Serializable]
    public class NarrativePresenter
    {
        public Image OriginatorImage;
        public Text OriginatorName;
        public Text OriginatorJobDesc;
        public Text NarrativeText;
    }

    //Prefab Populables
    [SerializeField] protected PersonPresenter _victimPresenter;
    [SerializeField] protected PersonPresenter _suspectPresenter;
    [SerializeField] protected Text _causeOfDeath;
    [SerializeField] protected Text _location;
    [SerializeField] protected NarrativePresenter _briefingNarrative;

    //Data
    private IConsultantInfo _coreData;
    protected RandomCaseGeneration.RCGAttributesDatabase _database;
    protected RandomCaseGeneration.RCGOriginatorDatabase _originatorNarrativeDB;

    //Reference variables
    protected GameObject _root;
    protected GameObject _parent;

    /// <summary>
    /// The first child is cached as the root so that showing and hiding only toggle that child;
    /// hiding at once also unregisters, so the handler starts out unregistered.
    /// </summary>
    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject; // root is the child of panel
        HideWindow();
    }
    
    public virtual void ShowWindow(params object[] args)
    {
        _root.SetActive(true);
        // The arguments are cast by position with no checks, so fewer than three elements or a
        // different order throws after the root has already been activated.
        _coreData = (IConsultantInfo)args[0];
        _database = (RandomCaseGeneration.RCGAttributesDatabase)args[1];
        _originatorNarrativeDB = (RandomCaseGeneration.RCGOriginatorDatabase)args[2];

        #region Poppulate scene with data
        RandomCaseGeneration.IDRCGData.RCGPerson victim = _coreData.GetVictim();

        _victimPresenter.Surname.text = victim.Surname;
        _victimPresenter.Lastname.text = victim.Lastname;
        _victimPresenter.Age.text = victim.Age.ToString();
        _victimPresenter.Gender.text = Applanga.GetString(victim.Gender, victim.Gender);

        RandomCaseGeneration.IDRCGData.RCGPerson suspect = _coreData.GetSuspect();

        _suspectPresenter.Surname.text = suspect.Surname;
        _suspectPresenter.Lastname.text = suspect.Lastname;
        _suspectPresenter.Age.text = suspect.Age.ToString();
        _suspectPresenter.Gender.text = Applanga.GetString(suspect.Gender, suspect.Gender);

        _causeOfDeath.text = Applanga.GetString(_coreData.GetCauseOfDeath().TagTextKey, _coreData.GetCauseOfDeath().TagTextKey);
        _location.text = Applanga.GetString(_coreData.GetLocation().TagTextKey, _coreData.GetLocation().TagTextKey);

        // Only the first step of the start narrative is used: its emotion selects the originator's
        // description and portrait, and its dialog key supplies the briefing text, so a config
        // with no steps throws here.
        NarrativeConfig narrativeConfig = NarrativesManager.Instance.GetNarrativeConfig(_coreData.GetStartNarrativeID(), this);
        // The originator and emotion pair is the key into both the description database and the
        // images database below, so both need an entry for that exact pair.
        CharacterDef originator = new CharacterDef(_coreData.GetOriginator(), narrativeConfig.Steps[0].Emotion);
        CharactersDatabase.DescriptionData descData = NarrativesManager.Instance.MainDatabase.DescriptionDatabase[originator];
        _briefingNarrative.OriginatorName.text = Applanga.GetString(descData.NameKey, descData.NameKey);
        _briefingNarrative.OriginatorJobDesc.text = Applanga.GetString(descData.JobDescKey, descData.JobDescKey);

        string text = Applanga.GetString(narrativeConfig.Steps[0].DialogKey, narrativeConfig.Steps[0].DialogKey);
        // The localized dialog still holds consultant placeholders, which are filled from the
        // player name and the stored case data before display.
        text = NarrativeTextPrinter.InsertConsultantInfo(text, PlayerProfile.Instance.PlayerName, _coreData);
        _briefingNarrative.NarrativeText.text = text; 

        Sprite sprite = NarrativesManager.Instance.MainDatabase.ImagesDatabase[originator];
        _briefingNarrative.OriginatorImage.sprite = sprite;
        #endregion

        DistrictSceneController.RegisterWindowHandler(this);
    }

    /// <summary>
    /// Dispatches on the stored case's map type; any type other than Consultant or
    /// SpecialConsultant only hides the window.
    /// </summary>
    public virtual void LoadCase()
    {
        GameCase gameCase = _coreData.GetGameCase();
        if (gameCase.CaseMapType == GameCase.CaseType.Consultant)
        {
            // Case type Consultant is treated as a ConsultantCase, and its random case data
            // travels to the case board scene inside the model.
            RCGCaseBoardSceneModel model = new RCGCaseBoardSceneModel()
            {
                sceneIndex = SceneIndexEnum.RCG_Caseboard,
                idData = ((ConsultantCase)gameCase).RCGData
            };
            SceneTransitionManager.Instance.LoadScene(model.sceneIndex, model);
        }
        else if(gameCase.CaseMapType == GameCase.CaseType.SpecialConsultant) //special cases just load it s scene. Not HOS
        {
            SpecialConsultantCase specialCase = (SpecialConsultantCase)gameCase;
            // The case is marked as seen before either branch, so it counts as seen even when an
            // intro narrative plays first.
            AssignmentCaseManager.Instance.MarkCaseAsSeen(specialCase.ID);
            if (string.IsNullOrEmpty(specialCase.PreCaseboardNarrativeId))
            {
                SceneModel model = new SceneModel()
                {
                    sceneIndex = specialCase.SceneToLoad
                };
                SceneTransitionManager.Instance.LoadScene(specialCase.SceneToLoad, model);
                HideWindow();
            }
            else
            {
                //play narrative then load scene
                NarrativeConfig config = NarrativesManager.Instance.GetNarrativeConfig(specialCase.PreCaseboardNarrativeId, this).Clone();
                config.OnComplete += OnFinishIntroNarrative;
                // The window is hidden after this branch while the narrative plays; the scene load
                // happens only in OnFinishIntroNarrative.
                NarrativesManager.Instance.StartNarrative(config, -1f, true);
            }            
        }
        HideWindow();
    }

    /// <summary>
    /// Completion callback for the intro narrative: it re-reads the case from _coreData, so the
    /// stored consultant info must still belong to the same special case when the narrative ends.
    /// It loads that case's scene, hides and unregisters the window, then yields once.
    /// </summary>
    IEnumerator OnFinishIntroNarrative()
    {
        // Casts the GameCase held by the stored IConsultantInfo.
        SpecialConsultantCase specialCaseInfo = (SpecialConsultantCase)_coreData.GetGameCase();
        SceneModel model = new SceneModel()
        {
            sceneIndex = specialCaseInfo.SceneToLoad
        };
        SceneTransitionManager.Instance.LoadScene(specialCaseInfo.SceneToLoad, model);
        HideWindow();
        yield return null;
    }

    public void HideWindow()
    {
        _root.SetActive(false);
        DistrictSceneController.UnregisterWindowHandler(this);
    }
}
