/*
 * Shows one store entry and runs its purchase. Init fills the labels, spawns the item's model from
 * Resources and wires the buy button in one of three ways: real-money items go through the
 * Purchaser, ad items buy at once and are gated by the AdManager wait timer, and other
 * in-game-currency items open a confirm popup first. In-game purchases go to GameSparksManager and
 * come back through OnPurchaseSucceeded, which charges the local wallet and then plays a reward
 * video or grants and opens a gacha. A coroutine started in OnEnable keeps the wait label ticking
 * while the button is locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

using GameSparks.Api.Responses;
using GameSparks.Core;

using ApplangaSDK.Unity;

public class StoreItem : MonoBehaviour
{
    /// <summary>
    /// Matches the signature of OnPurchaseSucceeded.
    /// </summary>
    public delegate void PurchaseAction(string itemID, ECurrencyTypes type, long currencyConsumed);

    [SerializeField]
    private Transform _assetContainer;

    [SerializeField]
    private Text _itemName;
    [SerializeField]
    private Text _itemDesc;

    [Header("Normal Purchase")]
    [SerializeField]
    private Button _purchaseButton;
    [SerializeField, Tooltip("In Game Currency Button Info")]
    private RectTransform _IGCButtonInfo;
    [SerializeField]
    private RectTransform _confirmPurchasePopup;
    [SerializeField]
    private Button _confirmPurchaseButton;
    [SerializeField]
    private Sprite[] _currencyIcons;

    [Header("IAP Purchase")]
    [SerializeField]
    private RectTransform _IAPButtonInfo;
    /// <summary>
    /// Not serialized: Init takes it from the child Text of whichever price panel, IAP or in-game,
    /// it turns on.
    /// </summary>
    private Text _costLabel;
    
    [SerializeField]
    private Text _longLabel;

    private string _itemShortCode;
    /// <summary>
    /// Read from the item's cost table in Init for non-IAP items; PurchaseItem sends
    /// _currencyRequired to the server and the cost label shows _value.
    /// </summary>
    private ECurrencyTypes _currencyRequired;
    private int _value;

    /// <summary>
    /// Localization key pattern: shortcode ABC gives STORE_ABC_desc. Currency-type IAP items fill
    /// it with the currency key instead of the shortcode.
    /// </summary>
    private static readonly string c_itemDescFormat = "STORE_{0}_desc";
    /// <summary>
    /// Prefix for Resources.Load, so the model prefab must sit at StoreAssets/ followed by the
    /// shortcode, e.g. StoreAssets/ABC.
    /// </summary>
    private static readonly string c_assetPathFormat = "StoreAssets/";

    private StoreSystem.Purchaser _purchaser;

    // Ads Parameters
    [Header("Ads Management")]
    [SerializeField] private GameObject _waitForAdsPanel;
    [SerializeField] private Text _waitForAdsLabel;
    /// <summary>
    /// Set on quit so OnDisable does not reach the AdManager singleton during shutdown.
    /// </summary>
    private bool isApplicationQuiting = false;

    public ListVirtualGoodsResponse._VirtualGood ItemInfo { get; private set; }

    public string ShortCode
    {
        get { return _itemShortCode; }
    }

    /// <summary>
    /// Both price panels start hidden; Init turns on exactly one of them.
    /// </summary>
    void Awake()
    {
        _IGCButtonInfo.gameObject.SetActive(false);
        _IAPButtonInfo.gameObject.SetActive(false);
    }

    void OnApplicationQuit()
    {
        isApplicationQuiting = true;
    }
    void OnEnable()
    {
        // Runs for every item, but it changes nothing unless the buy button is non-interactable,
        // which within this class only ShowWaitForAds sets.
        StartCoroutine(UpdateWaitForAds());
    }
    void OnDisable()
    {
        // Only ad items subscribe to OnAdsSeenReset in Init, so only they unsubscribe here.
        // ToLower on both sides makes the id match case-insensitive.
        if (!isApplicationQuiting)
        {
            if (ItemInfo != null)
            {
                if (ItemInfo.ShortCode.ToLower().Equals(AdManager.PremiumAdStoreItemID.ToLower()) || ItemInfo.ShortCode.ToLower().Equals(AdManager.RegularAdStoreItemID.ToLower()))
                {
                    Singleton<AdManager>.Instance.OnAdsSeenReset -= HideWaitForAds;
                    StopAllCoroutines();
                }
            }
        }
    }


    /// <summary>
    /// Binds this entry to one virtual good. purchaser may stay null for in-game-currency items,
    /// but the IAP branch dereferences it.
    /// </summary>
    public void Init(ListVirtualGoodsResponse._VirtualGood itemInfo, bool isIAP, StoreSystem.Purchaser purchaser = null)
    {
        ItemInfo = itemInfo;
        _purchaser = purchaser;
        _itemShortCode = itemInfo.ShortCode;
        // The item's name is passed both as the localization key and as the fallback text.
        _itemName.text = Applanga.GetString(itemInfo.Name, itemInfo.Name);

        string desc = string.Format(c_itemDescFormat, _itemShortCode);

        // Assigning parent keeps the model's world pose, so its local position, scale and rotation
        // are reset afterwards to place it at the container's origin at unit scale.
        GameObject prefab = Resources.Load<GameObject>(c_assetPathFormat + _itemShortCode);
        Transform model = Instantiate(prefab).transform;
        model.parent = _assetContainer;
        model.localPosition = Vector3.zero;
        model.localScale = Vector3.one;
        model.localRotation = Quaternion.identity;

        if (isIAP)
        {
            _costLabel = _IAPButtonInfo.GetComponentInChildren<Text>(true);
            // The price text comes from the store product's localized price string, so the
            // purchaser must already be initialized.
            Product item = _purchaser.GetProductInfo(itemInfo.ShortCode);
            var valueInfoDesc = 0;
            // Currency packs are described by the currency they grant: the key from CurrencyCosts
            // replaces the shortcode in the description key, and its amount is passed along to
            // GetString. With several cost entries only the last one enumerated is used.
            if (itemInfo.Type == "CURRENCY")
            {
                var currencyText = string.Empty;
                foreach (KeyValuePair<string, object> currency in itemInfo.CurrencyCosts.BaseData)
                {
                    currencyText = currency.Key;
                    valueInfoDesc = Convert.ToInt32(currency.Value);
                }
                desc = string.Format(c_itemDescFormat, currencyText);
            }

            _costLabel.text = item.metadata.localizedPriceString;
            _itemDesc.text = Applanga.GetString(desc, desc, valueInfoDesc);
            _IAPButtonInfo.gameObject.SetActive(true);
            _purchaseButton.onClick.AddListener(PurchaseIAPItem);
        }
        else
        {
            string currency = string.Empty;
            int value = 0;
            // Only the last cost entry survives the loop; an item priced at 250 of one currency
            // gives value 250. With no entries currency stays empty and value stays 0.
            foreach (KeyValuePair<string, object> currencyType in itemInfo.CurrencyCosts.BaseData)
            {
                currency = currencyType.Key;
                value = Convert.ToInt32(currencyType.Value);
            }

            _currencyRequired = GameSparksManager.GetCurrencyType(currency);
            _value = value;

            _IGCButtonInfo.gameObject.SetActive(true);
            _itemDesc.text = Applanga.GetString(desc, desc);

            
            _costLabel = _IGCButtonInfo.GetComponentInChildren<Text>(true);
            Image currencyIcon = _IGCButtonInfo.GetComponentInChildren<Image>(true);

            // Ad items show a watch-video label instead of a price and buy at once without the
            // confirm popup. CheckWaitAds then locks or unlocks the button, and the OnAdsSeenReset
            // event unlocks it later.
            if (itemInfo.ShortCode.ToLower().Equals(AdManager.PremiumAdStoreItemID.ToLower()) || itemInfo.ShortCode.ToLower().Equals(AdManager.RegularAdStoreItemID.ToLower()))
            {
                _costLabel.gameObject.SetActive(false);
                _longLabel.gameObject.SetActive(true);
                currencyIcon.gameObject.SetActive(false);
                _longLabel.text = Applanga.GetString(AdManager.Store_Watch_VideoAd_Key, AdManager.Store_Watch_VideoAd_Key);

                _purchaseButton.onClick.AddListener(PurchaseItem);
                CheckWaitAds();
                Singleton<AdManager>.Instance.OnAdsSeenReset += HideWaitForAds;
            }
            else
            {
                _costLabel.gameObject.SetActive(true);
                _longLabel.gameObject.SetActive(false);
                _costLabel.text = _value.ToString();
                // Icons are indexed by the enum's integer value, so _currencyIcons must be ordered
                // like ECurrencyTypes.
                currencyIcon.sprite = _currencyIcons[(int)_currencyRequired];
                // The buy button only opens the confirm popup; the popup's confirm button does the
                // purchase.
                _purchaseButton.onClick.AddListener(ShowConfirmScreen);
                _confirmPurchaseButton.onClick.AddListener(PurchaseItem);
            }
        }

        // Expects a GachaItemDesc somewhere under this object, and tells it whether the item is
        // tagged staff.
        gameObject.GetComponentInChildren<GachaItemDesc>().Init(ItemInfo.Tags.Contains("staff"), itemInfo.ShortCode);
    }



    /// <summary>
    /// Once a second, while the button is locked, copies AdManager's countdown text into the wait
    /// label.
    /// </summary>
    IEnumerator UpdateWaitForAds()
    {
        while (true)
        {
            if (!_purchaseButton.interactable)
            {
                _waitForAdsLabel.text = Singleton<AdManager>.Instance.TimerBeforeReset;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void ShowConfirmScreen()
    {
        _confirmPurchasePopup.gameObject.SetActive(true);
    }


    public void HideConfirmScreen()
    {
        _confirmPurchasePopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Locks or unlocks the ad button according to AdManager.CanWatchAds.
    /// </summary>
    void CheckWaitAds()
    {
        if (Singleton<AdManager>.Instance.CanWatchAds()) { HideWaitForAds(); }
        else { ShowWaitForAds(); }
    }
    void ShowWaitForAds()
    {
        _purchaseButton.interactable = false;
        _waitForAdsPanel.SetActive(true);
        _waitForAdsLabel.text = Singleton<AdManager>.Instance.TimerBeforeReset;
    }
    void HideWaitForAds()
    {
        _purchaseButton.interactable = true;
        _waitForAdsPanel.SetActive(false);
    }

    /// <summary>
    /// Hides the confirm popup and stops with an error popup when there is no network. Otherwise it
    /// shows the waiting screen and asks the server to buy _itemShortCode with _currencyRequired;
    /// OnPurchaseSucceeded receives the answer and hides the waiting screen.
    /// </summary>
    public void PurchaseItem()
    {
        HideConfirmScreen();

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(Constants.KEY_E_NoInternetAccess, Constants.KEY_E_NoInternetAccess));
            return;
        }

        Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();

        GameSparksManager.PurchaseVirtualGood(_itemShortCode, _currencyRequired, OnPurchaseSucceeded);
    }

    public void PurchaseIAPItem()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(Applanga.GetString(Constants.KEY_E_NoInternetAccess, Constants.KEY_E_NoInternetAccess));
            return;
        }

        // The starter gacha is not bought here; it opens the StarterPack scene instead. Other
        // items start a store purchase whose result arrives in the Purchaser's callbacks.
        if (ItemInfo.ShortCode == GameSparksManager.s_starterGacha)
        {
            StarterPackSceneModel starterPackSceneModel = new StarterPackSceneModel();
            starterPackSceneModel.sceneIndex = SceneManagement.SceneIndexEnum.StarterPack;
            Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(starterPackSceneModel.sceneIndex, starterPackSceneModel);
            return;
        }

        _purchaser.BuyProductByID(ItemInfo.ShortCode);                
    }

    /// <summary>
    /// Runs after the server confirms an in-game purchase.
    /// </summary>
    private void OnPurchaseSucceeded(string itemID, ECurrencyTypes type, long currencyConsumed)
    {
        Singleton<ScreenFadeController>.Instance.HideWaitingScreen();

        // The local wallet is charged by the amount the server reports, and zero skips the charge.
        // Soft and hard currency report different analytics product types; other currency types
        // change nothing.
        if (currencyConsumed > 0)
        {
            switch (type)
            {
                case ECurrencyTypes.eSoftCurrency:
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(type, -currencyConsumed, true, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.AnalyticsIDs.GetCashProductType(itemID), AnalyticsSystem.EGoldProductPurchasable.eNone);
                    break;
                case ECurrencyTypes.eHardCurrency:
                    Singleton<PlayerProfile>.Instance.ModifyCurrency(type, -currencyConsumed, true, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone, AnalyticsSystem.ECashProductPurchasable.eNone, AnalyticsSystem.AnalyticsIDs.GetGoldProductType(itemID));
                    break;
                default:
                    break;
            }
        }

        // Ad items play a reward video, the premium one when true, then re-check whether another
        // ad may be watched.
        if (itemID.ToLower().Equals(AdManager.PremiumAdStoreItemID.ToLower()))
        {
            Singleton<AdManager>.Instance.ShowRewardVideo(true);
            CheckWaitAds();
        }
        else if (itemID.ToLower().Equals(AdManager.RegularAdStoreItemID.ToLower()))
        {
            Singleton<AdManager>.Instance.ShowRewardVideo(false);
            CheckWaitAds();
        }
        else
        {
            // Other items add one unopened gacha: a missing entry becomes 1, and an entry of 2
            // becomes 3. The wallet-modified event fires before the gacha screen opens for this
            // item.
            int gachasAvailable = 0;

            if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable.TryGetValue(itemID, out gachasAvailable))
            {
                Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable[itemID] = gachasAvailable + 1;
            }
            else
            {
                Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable[itemID] = 1;
            }
            Singleton<PlayerProfile>.Instance.TriggerWalletModified();

            GachaWindowSceneModel gachaModel = new GachaWindowSceneModel { sceneIndex = SceneManagement.SceneIndexEnum.GachaScreen, OpenGachaId = itemID };
            Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.GachaScreen, gachaModel);

        }
    }
}
