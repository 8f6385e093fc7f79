/*
 * Controls the rank-up scene. On first initialization it stores the model, sets the animator's
 * "NoPriceTrigger" and shows the rank one-based. Going back refreshes DistrictsHandler, when one
 * exists, before the base back transition.
 */
using System.Collections;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class RankUpSceneController : SceneController
{
    public Text rankText;
    [SerializeField] private Animator _mainAnimator;
    private RankUpSceneModel _rankUpSceneModel;

    private bool _hasPrice;
    [SerializeField] private FTUETrigger _rankTrigger;
    [SerializeField] private int _rankForFTUE = -1;
    public override IEnumerator InitSequence (SceneModel model)
    {
        if ( _isInitialized == false )
        {
            _sceneModel = model;
            _rankUpSceneModel = model as RankUpSceneModel;

            _hasPrice = false;
            
            int numSafetyPointsNeeded = Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankNeededForPartnerUnlock.Count;
            int partherCaseIndex = Singleton<AssignmentCaseManager>.Instance.CurrentPartnerCaseIndex;
            // The index is clamped to the first and last entries. With 3 entries and index 5, entry 2
            // is used; before the first partner case (-1), entry 0.
            int targetSafetyPoints = Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankNeededForPartnerUnlock[Mathf.Clamp(partherCaseIndex, 0, numSafetyPointsNeeded - 1)];
            
            // This trigger is always set; _hasPrice was reset to false above.
            _mainAnimator.SetTrigger("NoPriceTrigger");
            // Rank 0 shows as "1".
            rankText.text = (_rankUpSceneModel.rank + 1).ToString();
            _isInitialized = true;
        }
        
        yield break;
    }

    public override void OnBackTransition()
    {
        if (DistrictsHandler.Instance != null)
        {
            // The refresh is skipped when there is no DistrictsHandler instance.
            DistrictsHandler.Instance.RefreshCallback();
        }
        base.OnBackTransition();
    }
}
