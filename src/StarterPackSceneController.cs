/*
 * Drives the starter pack offer screen. InitSequence must run first, because it creates the
 * Purchaser that OnPostLoading and buyPack use. Once the scene has loaded, OnPostLoading shows a
 * waiting screen and polls each frame until the store is ready. It then fills in the localized
 * price and the pack contents from the global store config, and starts the intro animation.
 * Leaving the screen marks the time-limited offer as inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using SceneManagement;

/// <summary>
/// Holds no data; it exists only so that a typed model can be passed in through InitSequence.
/// </summary>
public class StarterPackSceneModel : SceneModel
{
    
}

public class StarterPackSceneController : SceneController
{
    public Text priceText;
    public Animator animator;

    [Header("Items Information")]
    public Text CashAmount;
    public Text GoldAmount;
    public Text TrainingCardsAmount;

    StarterPackSceneModel _starterPackSceneModel;
    StoreSystem.Purchaser _storePurchaser;

    private const string c_cashId = "soft_currency";
    private const string c_goldId = "hard_currency";
    private const string c_cardsId = "staff_cards";
    /// <summary>
    /// Rich-text prefix drawn before the card count, so a count of 5 shows as a smaller "x"
    /// followed by 5.
    /// </summary>
    private const string c_cardsPrefix = "<size=35>x</size>";

    public override void OnBackTransition()
    {
        Singleton<TimeOfferManager>.Instance.isActive = false;
        base.OnBackTransition();
    }

    // Set correct StarterPackSceneModel model in 'model', call this when doing TransitionTo
	public override IEnumerator InitSequence(SceneModel model) 
    {
        // Only the first call stores the model and creates the Purchaser. Later calls return at
        // once without replacing them.
        if (!_isInitialized)
        {
            _sceneModel = model;

            _starterPackSceneModel = model as StarterPackSceneModel;
            _storePurchaser = new StoreSystem.Purchaser();

            _isInitialized = true;
        }

        yield break;
	}

    // Called after scene is loaded
	public override IEnumerator OnPostLoading() 
    {
        Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();

        // Yields one frame per check, so the waiting screen stays up until the store reports that
        // it is initialized.
        while (!_storePurchaser.IsInitialized())
        {
            yield return null;
        }

        // The product is found through the short code that the GameSparks IAP table holds for the
        // starter gacha; buyPack uses the same lookup.
        Product p = _storePurchaser.GetProductInfo(Singleton<GameSparksManager>.Instance.StoreIAPItemsTable[GameSparksManager.s_starterGacha].ShortCode);
        priceText.text = p.metadata.localizedPriceString;
        var storeGlobalParameters = Singleton<GlobalConfigManager>.Instance.Store;
        // Each amount is written only if its key is present, so a missing key leaves that label's
        // prefab text in place.
        if (storeGlobalParameters.StarterPackInfo != null)
        {
            if (storeGlobalParameters.StarterPackInfo.ContainsKey(c_cashId))
            {
                CashAmount.text = storeGlobalParameters.StarterPackInfo[c_cashId].ToString();
            }
            if (storeGlobalParameters.StarterPackInfo.ContainsKey(c_goldId))
            {
                GoldAmount.text = storeGlobalParameters.StarterPackInfo[c_goldId].ToString();
            }
            if (storeGlobalParameters.StarterPackInfo.ContainsKey(c_cardsId))
            {
                TrainingCardsAmount.text = c_cardsPrefix + storeGlobalParameters.StarterPackInfo[c_cardsId].ToString();
            }
        }
        
        animator.SetTrigger ("Start");
        Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
	}

    public void buyPack()
    {
        // Buys the same product whose price OnPostLoading displayed.
        _storePurchaser.BuyProductByID(Singleton<GameSparksManager>.Instance.StoreIAPItemsTable[GameSparksManager.s_starterGacha].ShortCode);
    }
}
