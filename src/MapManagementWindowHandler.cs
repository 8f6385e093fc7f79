/*
 * Runs the window where a map sector is upgraded: ShowWindow takes the triggering sector, its
 * price and asset configurations and two callbacks, fills in the title and opens on the upgrade
 * menu. Choosing repair swaps that menu for a list of alternatives built from the configurations;
 * selecting one reports its index through the first callback, and confirming checks and deducts
 * its price from the player profile, then passes the index to the second callback and closes.
 * HideWindow resets both menus, the selection and both callbacks, and clears the
 * DistrictSceneController.ForceBlockMap flag that ShowWindow set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using ApplangaSDK.Unity;
using SaveSystem;

public class MapManagementWindowHandler : Singleton<MapManagementWindowHandler>, IWindowHandler
{
    [Header("Window management")]
    [SerializeField]
    Animator _windowAnimator;

    [SerializeField]
    GameObject _closeButtonOverlay;

    [SerializeField]
    Text SectorNameTitle;

    [ApplangaKey]
    [SerializeField]
    string SectorNamePrefixKey;

    // Upgrade menu

    [Header("Configuration for map menu UI elements")]
    [Header("Upgrade")]
    [SerializeField]
    GameObject UpgradeMenuContainer;

    // Content selection

    [Header("Content Improvement Selection")]
    [SerializeField]
    GameObject ContentAlternativesMenuContainer;

    [SerializeField]
    Animator ContentAlternativeAnimator;

    [SerializeField]
    Transform ContentAlternativesAnchor;

    [SerializeField]
    GameObject ContentAlternativePrefab;

    // Internal workings
    List<ECurrencyTypes> _actionCurrencyType = new List<ECurrencyTypes>();
    List<int> _actionCost = new List<int>();

    Canvas _root;
    /// <summary>
    /// _isOpen is the logical state, and _root.enabled follows it; WaitFor re-applies it after a
    /// close.
    /// </summary>
    bool _isOpen = false;

    List<UpgradeAlternativeHUDHandler> _registeredUpgradeOptions = new List<UpgradeAlternativeHUDHandler>();
    /// <summary>
    /// Index of the option last reported through OnUpgradeOptionSelected; -1 means none, and
    /// HideWindow resets it to that.
    /// </summary>
    int _lastSelectedUpgradeOptionIdx = -1;

    /// <summary>
    /// Each ShowWindow call adds to these delegates with +=, and only HideWindow empties them.
    /// </summary>
    public Action<int> OnStateAlternativeTriggeredAction;
    public Action<int> OnStateChangeTriggeredAction;
    SectorPresenter _triggeringContext;

    SectorUpgradeConfigDefinition.SectorUpgradeConfiguration _upgradeBalanceConfiguration;
    SectorUpgradeInfo.SectorUpgradeConfiguration _upgradeAssetsConfiguration;

    protected void Awake()
    {
        _root = GetComponent<Canvas>();
        _root.enabled = false;

        HideWindow();
    }

    public void HideWindow()
    {
        // Returns at once unless the window is open and its canvas shown.
        if (_isOpen == false)
            return;

        if (!_root.enabled)
            return;

        _isOpen = false;
        _root.enabled = _isOpen;

        ToggleUpgradeMenu(false);
        ToggleContentAlternativesMenu(false);
        _lastSelectedUpgradeOptionIdx = -1;

        OnStateAlternativeTriggeredAction = null;
        OnStateChangeTriggeredAction = null;

        _windowAnimator.SetBool("isOpen", _isOpen);
        _closeButtonOverlay.SetActive(false);
        // The canvas is already off here; after half a second WaitFor sets it to whatever _isOpen
        // is then, so a reopen within that time keeps it enabled.
        StartCoroutine(WaitFor(.5f));
        DistrictSceneController.ForceBlockMap = false;
    }

    IEnumerator WaitFor(float time)
    {
        yield return new WaitForSeconds(time);
        _root.enabled = _isOpen;
    }

    public void ShowWindow(params object[] args)
    {
        // The context is replaced and the title refreshed on every call, even while open; the
        // opening steps below run only when the window was closed.
        SetContextData(args);
        RefreshSectorInformation();

        if (_isOpen == false)
        {
            DistrictSceneController.ForceBlockMap = true;

            // HideWindow closed both menus, so each opening starts again at the upgrade menu.
            ToggleUpgradeMenu(true);

            _isOpen = true;
            _root.enabled = _isOpen;
            _windowAnimator.SetBool("isOpen", _isOpen);

            _closeButtonOverlay.SetActive(true);
        }
    }

    void SetContextData(params object[] args)
    {
        // args must hold, in order, the SectorPresenter, the balance configuration, the assets
        // configuration and the two Action<int> callbacks. A wrong type throws
        // InvalidCastException, and fewer than five entries throws IndexOutOfRangeException.
        _triggeringContext = (SectorPresenter)args[0];

        _upgradeBalanceConfiguration = (SectorUpgradeConfigDefinition.SectorUpgradeConfiguration)args[1];
        _upgradeAssetsConfiguration = (SectorUpgradeInfo.SectorUpgradeConfiguration)args[2];

        OnStateAlternativeTriggeredAction += (Action<int>)args[3];
        OnStateChangeTriggeredAction += (Action<int>)args[4];
    }

    public void RefreshSectorInformation()
    {
        if (_triggeringContext == null)
            return;

        // Sectors are shown counting from one: SectorID 2 gives "3", which goes into the localized
        // prefix string, with the key itself as fallback text.
        string translatedSectorNumber =  (_triggeringContext.SectorID + 1).ToString();
        SectorNameTitle.text = string.Format(Applanga.GetString(SectorNamePrefixKey, SectorNamePrefixKey), translatedSectorNumber);
    }

    void ToggleUpgradeMenu(bool enable)
    {
        UpgradeMenuContainer.SetActive(enable);
    }

    void ToggleContentAlternativesMenu(bool enable)
    {
        if (enable)
        {
            if (ContentAlternativePrefab != null)
            {
                // The number of alternatives comes from the thumbnails, and indices past the
                // price-type list are skipped: with 4 thumbnails and 3 price types, only indices 0
                // to 2 are shown.
                int totalAlternatives = _upgradeAssetsConfiguration.UpgradeAlternativesThumbnail.Count;

                for (int upgradeAltIdx = 0; upgradeAltIdx < totalAlternatives; upgradeAltIdx++)
                {
                    if (upgradeAltIdx >= _upgradeBalanceConfiguration.UpgradeAlternativePriceType.Count)
                        continue;

                    UpgradeAlternativeHUDHandler upgradeAlt = null;

                    // New options are created only for indices not yet registered; existing
                    // ones are re-initialised by index.
                    if (upgradeAltIdx >= _registeredUpgradeOptions.Count)
                    {
                        upgradeAlt = Instantiate(ContentAlternativePrefab).GetComponent<UpgradeAlternativeHUDHandler>();
                        upgradeAlt.transform.SetParent(ContentAlternativesAnchor, false);
                    }
                    else
                    {
                        upgradeAlt = _registeredUpgradeOptions[upgradeAltIdx];
                    }

                    int costForAlt = _upgradeBalanceConfiguration.UpgradeAlternativePrice[upgradeAltIdx];
                    ECurrencyTypes costCurrencyType = _upgradeBalanceConfiguration.UpgradeAlternativePriceType[upgradeAltIdx];

                    // Reused options are re-initialised from the current configurations, so
                    // opening the window for another sector updates their price and thumbnail.
                    upgradeAlt.Init(upgradeAltIdx, costForAlt, costCurrencyType, _upgradeAssetsConfiguration.UpgradeAlternativesThumbnail[upgradeAltIdx], OnUpgradeOptionSelected, OnUpgradeSelectionConfirmed);
                    // Only newly created options are added to the list.
                    if (upgradeAltIdx >= _registeredUpgradeOptions.Count)
                        _registeredUpgradeOptions.Add(upgradeAlt);
                }
            }
        }
        else
        {
            // Closing only deselects the options; they stay parented and registered for reuse.
            int totalAlternatives = _registeredUpgradeOptions.Count;

            for (int upgradeAltIdx = 0; upgradeAltIdx < totalAlternatives; upgradeAltIdx++)
            {
                _registeredUpgradeOptions[upgradeAltIdx].OnDeselected();
            }
        }

        ContentAlternativesMenuContainer.SetActive(enable);

        if (ContentAlternativeAnimator != null)
        {
            ContentAlternativeAnimator.SetBool("isOpen", enable);
        }
    }

    /// <summary>
    /// Swaps the upgrade menu for the alternatives list, creating or refreshing the options.
    /// </summary>
    public void OnRepairSelected()
    {
        ToggleUpgradeMenu(false);
        ToggleContentAlternativesMenu(true);
    }

    public void OnUpgradeOptionSelected(int optionSelected)
    {
        // Only a different earlier option is deselected; picking the same index again leaves it as
        // it is, and the callback still fires.
        if (_lastSelectedUpgradeOptionIdx >= 0 && _lastSelectedUpgradeOptionIdx != optionSelected)
        {
            _registeredUpgradeOptions[_lastSelectedUpgradeOptionIdx].OnDeselected();
        }

        _lastSelectedUpgradeOptionIdx = optionSelected;

        if (OnStateAlternativeTriggeredAction != null)
        {
            OnStateAlternativeTriggeredAction(optionSelected);
        }
    }

    public void OnUpgradeSelectionConfirmed(int optionSelected)
    {
        // Price and currency come from the last selected option rather than from optionSelected,
        // so OnUpgradeOptionSelected has to run first.
        ECurrencyTypes costCurrency = _upgradeBalanceConfiguration.UpgradeAlternativePriceType[_lastSelectedUpgradeOptionIdx];
        int totalCost = _upgradeBalanceConfiguration.UpgradeAlternativePrice[_lastSelectedUpgradeOptionIdx];

        // A shortfall in the option's currency shows the matching store pop-up and stops before
        // any deduction or callback: a price of 50 hard currency with 30 held opens the
        // hard-currency pop-up.
        if (costCurrency == ECurrencyTypes.eHardCurrency && Singleton<PlayerProfile>.Instance.HardC < totalCost)
        {
            DisplayCurrencyNeededPopUp(ECurrencyTypes.eHardCurrency);
            return;
        }
        else if (costCurrency == ECurrencyTypes.eSoftCurrency && Singleton<PlayerProfile>.Instance.SoftC < totalCost)
        {
            DisplayCurrencyNeededPopUp(ECurrencyTypes.eSoftCurrency);
            return;
        }

        // Only the analytics product for the currency being paid is set; the other stays INVALID.
        AnalyticsSystem.ECashProductPurchasable softProduct = (costCurrency == ECurrencyTypes.eSoftCurrency) ? AnalyticsSystem.ECashProductPurchasable.USE_CASH_370 : AnalyticsSystem.ECashProductPurchasable.INVALID;
        AnalyticsSystem.EGoldProductPurchasable hardProduct = (costCurrency == ECurrencyTypes.eHardCurrency) ? AnalyticsSystem.EGoldProductPurchasable.USE_GOLD_380 : AnalyticsSystem.EGoldProductPurchasable.INVALID;

        // Free options skip the currency change but still fire the callback and close the window.
        if (totalCost > 0)
        { 
            Singleton<PlayerProfile>.Instance.ModifyCurrency(costCurrency, -totalCost, /*setEmptyToFill*/false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone, softProduct, hardProduct);
        }
        if (OnStateChangeTriggeredAction != null)
            OnStateChangeTriggeredAction(optionSelected);

        HideWindow();
    }

    void DisplayCurrencyNeededPopUp(ECurrencyTypes currencyType)
    {
        // Other currency types show nothing.
        switch (currencyType)
        {
            case ECurrencyTypes.eHardCurrency:
                StoreSceneController.DisplayNotEnoughHCPopUp();
                break;
            case ECurrencyTypes.eSoftCurrency:
                StoreSceneController.DisplayNotEnoughSCPopUp(false);
                break;
        }
    }
}
