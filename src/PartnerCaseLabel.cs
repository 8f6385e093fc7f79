/*
 * Map label for one partner case. Display casts the case to PartnerCase, refreshes the label and
 * subscribes to the districts handler's forced update. The lock state comes only from an
 * FTUEBlocker that refuses clicks. It sets both the label text and the InitLocked or Unlock
 * animation, which plays only while the case is unseen. A click loads the case's scene and marks
 * it seen.
 */
using UnityEngine;
using UnityEngine.UI;
using CasesSystem;

public class PartnerCaseLabel : GameCaseLabel {

    [SerializeField]
    Text _caseIndex;

    [SerializeField]
    [Tooltip("Localization key of the Tooltip text of a locked Consultant Case")]
    string _lockedLocKey = "Error.Map.PartnerCaseLocked";

    bool _isLocked;

    protected PartnerCase _caseInfo;
    
    protected override void RefreshUIAppareance()
    {
        FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
        _isLocked = ftueBlocker != null && !ftueBlocker.CanClick();
        // Text shows the 1-based index when unlocked or already seen, e.g. CaseIndex 0 shows "1";
        // otherwise it shows a localized locked string.
        bool unlockedOrSeen = (!_isLocked || AssignmentCaseManager.Instance.HasSeenCase(_caseInfo.ID));
        if (DistrictSceneController.s_sceneLoaded)
        {
            PlayAnimations();
        }
        else
        {
            DistrictSceneController.OnSceneLoaded -= PlayAnimations;
            DistrictSceneController.OnSceneLoaded += PlayAnimations;
        }
        _caseIndex.text = unlockedOrSeen ? (_caseInfo.CaseIndex + 1).ToString() : ApplangaSDK.Unity.Applanga.GetString(Constants.KEY_C_Locked, Constants.KEY_C_Locked);
    }

    public void RefreshUIInstantly()
    {
        RefreshUIAppareance();
    }

    public override void Display(GameCase caseInfo)
    {
        base.Display(caseInfo);

        // Throws InvalidCastException if given any other GameCase subtype.
        _caseInfo = (PartnerCase)caseInfo;

        RefreshUIAppareance();

        // Removing first keeps one subscription across repeated Display calls.
        DistrictsHandler.Instance.ForceUpdateEvent -= RefreshUIInstantly;
        DistrictsHandler.Instance.ForceUpdateEvent += RefreshUIInstantly;
    }

    public override void OnCaseLabelClick()
    {
        // Clears consultant info left by an earlier consultant click, including when the click is
        // then blocked.
        AssignmentCaseManager.Instance.CurrentConsultantInfo = null;
        FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
        if (ftueBlocker != null && !ftueBlocker.CanClick())
        {
            FTUEManager.Instance.ShowBlockNarrative();
            return;
        }
        base.OnCaseLabelClick();
        SceneManagement.SceneModel model = new SceneManagement.SceneModel();
        model.sceneIndex = _caseInfo.SceneToLoad;
        SceneManagement.SceneTransitionManager.Instance.LoadScene(_caseInfo.SceneToLoad, model);
        AssignmentCaseManager.Instance.MarkCaseAsSeen(_caseInfo.ID);
    }

    private void OnDestroy()
    {
        DistrictSceneController.OnSceneLoaded -= PlayAnimations;
    }

    private void PlayAnimations()
    {
        Animator animator = GetComponent<Animator>();
        // Triggers fire only for unseen cases; once seen, the label keeps its current animator
        // state.
        if (_isLocked && !AssignmentCaseManager.Instance.HasSeenCase(_caseInfo.ID))
        {
            animator.SetTrigger("InitLocked");
        }
        else if (!_isLocked && !AssignmentCaseManager.Instance.HasSeenCase(_caseInfo.ID))
        {
            GetComponent<Animator>().SetTrigger("Unlock");
        }
    }
}
