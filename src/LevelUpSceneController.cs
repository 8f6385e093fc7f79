/*
 * Controls the reputation level-up scene. On first initialization it reads the per-rank rewards
 * for the player's reputation level, shows them, grants cash, gold and gachas, and refills energy
 * when the config allows. The button click closes the scene and runs the model's OnClose. It then
 * either opens the gacha screen, whose close clears FTUEManager.blockExtraTrigger, or clears that
 * flag at once. The flag was set when the LevelUpSceneModel was built. When GrantGacha calls its
 * second callback, a popup appears whose close button runs GiveGacha again.
 */
using System.Collections;
using ApplangaSDK.Unity;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpSceneController : SceneController
{
    [SerializeField] private Text _rankLabel;
    [SerializeField] private Text _cashLabel;
    [SerializeField] private Text _goldLabel;
    [SerializeField] private Text _gachaLabel;
    [SerializeField] private Button _continueButton;
    [SerializeField] private Button _openGachaButton;
    [SerializeField] private GameObject _energyRefillParent;
    
    private LevelUpSceneModel _levelUpSceneModel;

    /// <summary>
    /// Reward amounts are cached in InitSequence and read again by GiveGacha on each retry.
    /// </summary>
    private int _cashAmount;
    private int _goldAmount;
    private int _gachaAmount;

    public override IEnumerator InitSequence (SceneModel model)
    {
        // This guard grants the rewards only once, even if the sequence runs again.
        if ( _isInitialized == false )
        {
            _sceneModel = model;
            _levelUpSceneModel = model as LevelUpSceneModel;

            #region initializing UI labels

            int rep = Singleton<PlayerProfile>.Instance.ReputationLevel;
            _cashAmount = Singleton<GlobalConfigManager>.Instance.Player.GetCashPerRank(rep);
            _goldAmount = Singleton<GlobalConfigManager>.Instance.Player.GetGoldPerRank(rep);
            _gachaAmount = Singleton<GlobalConfigManager>.Instance.Player.GetGachasPerRank(rep);
        
            GameObject cashParentGO = _cashLabel.transform.parent.gameObject;
            GameObject goldParentGO = _goldLabel.transform.parent.gameObject; 
            GameObject gachaParentGO = _gachaLabel.transform.parent.gameObject;
            
            // A reward row with a zero amount is hidden by deactivating its label's parent.
            cashParentGO.SetActive(_cashAmount > 0);
            goldParentGO.SetActive(_goldAmount > 0);
            gachaParentGO.SetActive(_gachaAmount > 0);
            
            // The rank shown is one-based: a ReputationLevel of 4 shows as "5".
            _rankLabel.text = (rep + 1).ToString();
            _cashLabel.text = _cashAmount.ToString();
            _goldLabel.text = _goldAmount.ToString();
            _gachaLabel.text = _gachaAmount.ToString();

            #endregion
            
            // Both buttons are re-enabled here because OnButtonClick disables them.
            _continueButton.interactable = true;
            _openGachaButton.interactable = true;
            
            bool openGacha = _levelUpSceneModel.openGacha;
            // Only one button is visible: open gacha when the model asks for it, continue
            // otherwise.
            _continueButton.gameObject.SetActive(!openGacha);
            _openGachaButton.gameObject.SetActive(openGacha);
            
            // Cash is added as soft currency and gold, below, as hard currency.
            Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, 
                _cashAmount, 
                false, 
                AnalyticsSystem.EGoldSources.eNone, 
                AnalyticsSystem.ECashSources.eNone, 
                AnalyticsSystem.ECashProductPurchasable.eNone, 
                AnalyticsSystem.EGoldProductPurchasable.eNone);

            Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency, 
                _goldAmount, 
                false, 
                AnalyticsSystem.EGoldSources.eNone, 
                AnalyticsSystem.ECashSources.eNone, 
                AnalyticsSystem.ECashProductPurchasable.eNone, 
                AnalyticsSystem.EGoldProductPurchasable.eNone);
            
            GiveGacha();
            
            // For example, max 30 and current 12 gives 18, which fills energy to max. At full
            // energy this is 0, so nothing is given and the refill row is hidden.
            int energyAmountToFull = Singleton<PlayerProfile>.Instance.MaxEnergy - Singleton<PlayerProfile>.Instance.CurrentEnergy;
            // The refill also needs the global LevelUpRechargeEnergy setting to be on.
            bool hasEnergyToGive = energyAmountToFull > 0 && Singleton<GlobalConfigManager>.Instance.Player.LevelUpRechargeEnergy;
            _energyRefillParent.SetActive(hasEnergyToGive);
            if (hasEnergyToGive)
            {
                Singleton<PlayerProfile>.Instance.ModifyEnergy(energyAmountToFull, true, "Reputation level up");
            }

            // TallyManager may have no instance here, so the status bar refresh is skipped in that
            // case.
            if (Singleton<TallyManager>.Instance != null)
            {
                Singleton<TallyManager>.Instance.UpdateStatusBarValues();
            }
            
            _isInitialized = true;
        }
        
        yield break;
    }

    public void OnButtonClick ()
    {
        // The buttons are disabled first so that extra clicks during the close do not repeat the
        // flow.
        _continueButton.interactable = false;
        _openGachaButton.interactable = false;
        
        // The scene closes before OnClose runs and before any gacha screen is added.
        CloseScene();
        
        if ( _levelUpSceneModel.OnClose != null )
        {
            _levelUpSceneModel.OnClose();
        }
        
        if (_levelUpSceneModel.openGacha)
        {
            GachaWindowSceneModel model = new GachaWindowSceneModel();
            model.sceneIndex = SceneIndexEnum.GachaScreen;
            // On the gacha path, extra FTUE triggers stay blocked until the gacha screen closes.
            model.onClose = delegate {Singleton<FTUEManager>.Instance.blockExtraTrigger = false;};
            SceneManagement.SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, model, false, false, true);
        }
        else
        {
            // Without gacha, the block set by the LevelUpSceneModel constructor is lifted right
            // away.
            Singleton<FTUEManager>.Instance.blockExtraTrigger = false;
        }
    }

    public void GiveGacha()
    {
        // Grants _gachaAmount common gachas. Null is passed as the first callback; the second
        // builds the retry popup.
        GameSparksManager.GrantGacha(GameSparksManager.s_commonGacha, _gachaAmount,
            null,
            delegate
            {
                GenericConfirmationPopupModel windowModel = new GenericConfirmationPopupModel();
                windowModel.msgKey = Applanga.GetString(Constants.KEY_E_GachaOpening, Constants.KEY_E_GachaOpening);
                windowModel.sceneIndex = SceneIndexEnum.GenericConfirmationPopUp;
                windowModel.onClose = delegate
                {
                    // The last queued item is dropped before GiveGacha runs again.
                    Singleton<GameSparksManager>.Instance.RemoveLastQueuedItem();
                    GiveGacha();
                };
                // Only a close label is set, and the model has no onConfirm, so the popup shows
                // one button and closing it means retry.
                windowModel.closeButtonKey = Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry);
                
                SceneManagement.SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, windowModel, false, false, true);
            });
    }

    public void CloseScene()
    {
        SceneManagement.SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }

    /// <summary>
    /// Back navigation does nothing here, so the scene closes only through OnButtonClick.
    /// </summary>
    public override void OnBackTransition()
    {
    }
}
