/*
 * Drives the single room management window. A room controller calls ShowWindow with its data and
 * three callbacks, SetContextData stores them and works out the max-level flags, and
 * RefreshRoomInformation shows the upgrade, blocked or rush sub-menu from the room's state. The
 * button handlers then carry the flow forward. Repair or upgrade opens the alternatives list, and
 * picking an alternative previews it through the room's callback. Confirming or rushing checks the
 * player's currency, charges it, fires the room's callback and closes. HideWindow deselects the
 * room, hides every sub-menu and drops all callbacks, so each ShowWindow must supply them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;
using SceneManagement;

namespace HeadquartersSystem
{
    /// <summary>
    /// Holds logic for interactions with the information window handling the management of an specific HQ room 
    /// Initializes and populates all UI elements to repair the room or do an upgrade depending on the level of the
    /// room and its current state.
    /// </summary>
    public class RoomManagementWindowHandler : Singleton<RoomManagementWindowHandler>, IWindowHandler
    {
        [Header("Window management")]
        [SerializeField]
        private Animator _windowAnimator = null;
        [SerializeField]
        private GameObject _closeButtonOverlay = null;
        [SerializeField]
        private Text RoomNameTitle = null;

        [Header("Configuration for room UI elements")]

        //UPGRADE ALTERNATIVES
        [Header("Repair and Upgrade")]
        [SerializeField]
        private GameObject UpgradeMenuContainer = null;
        [SerializeField]
        private Text UpgradeButtonText = null;

        /// <summary>
        /// ToggleUpgradeMenu uses the repair key at level 0 and the upgrade key at any other level.
        /// Each key is also passed as its own fallback text.
        /// </summary>
        [ApplangaKey, Tooltip("Localization key for the upgrade blocked message")]
        public string RepairButtonTextKey;
        [ApplangaKey, Tooltip("Localization key for the upgrade blocked message")]
        public string UpgradeButtonTextKey;

        //RUSH OPTION
        [Header("Rush")]
        [SerializeField]
        private GameObject RushMenuContainer = null;
        [SerializeField]
        private Text RushMenuCostText = null;
        [SerializeField]
        private GameObject RushMenuCostIconHardCurrency = null;
        [SerializeField]
        private GameObject RushMenuCostIconSoftCurrency = null;

        //ALTERNATIVES TO CONTENT
        [Header("Content Improvement Selection")]
        [SerializeField]
        private GameObject ContentAlternativesMenuContainer = null;
        [SerializeField]
        private Animator ContentAlternativeAnimator = null;
        [SerializeField]
        private Transform ContentAlternativesAnchor = null;
        [SerializeField]
        private GameObject ContentAlternativePrefab = null;

        [Header("Upgrade Blocked")]
        [SerializeField]
        private GameObject UpgradeBlockedMenuContainer = null;
        [SerializeField]
        private Text UpgradeBlockedMenuText = null;
        [SerializeField]
        private GameObject UpgradeBlockedMenuButton;

        /// <summary>
        /// ToggleUpgradeBlockedMenu reads these keys. UpgradeBlockedDescriptionText is used as a
        /// format string whose first placeholder receives the number of remaining cases.
        /// </summary>
        [SerializeField]
        [ApplangaKey, Tooltip("Localization key for the upgrade blocked message")]
        public string UpgradeBlockedDescriptionText;
        [ApplangaKey, Tooltip("Localization key for the upgrade blocked by max level message")]
        public string UpgradeBlockedByMaxLevelText;
        [ApplangaKey, Tooltip("Localization key for the upgrade blocked by no upgrade available")]
        public string UpgradeUnavailableText;

        /// <summary>
        /// Root canvas of the window. Disabling it hides the window and stops its elements from
        /// taking input, separately from the open/close animation.
        /// </summary>
        private Canvas _root = null;

        /// <summary>
        /// True from ShowWindow until HideWindow. It keeps both from running twice, and the delayed
        /// WaitFor reads it again.
        /// </summary>
        private bool _isOpen = false;

        /// <summary>
        /// When this blocker is enabled and refuses clicks, HideWindow does nothing.
        /// </summary>
        private FTUEBlocker _blocker;

        /// <summary>
        /// Room whose window is showing. It is told to deselect when the window closes or when
        /// another room replaces it.
        /// </summary>
        private RoomObjectController _triggeringContext;

        private List<ECurrencyTypes> _actionCurrencyType = new List<ECurrencyTypes>();
        private List<int> _actionCost = new List<int>();
        /// <summary>
        /// Alternative handlers instantiated so far, indexed by option. They are kept across
        /// openings and reused by index instead of being created again.
        /// </summary>
        private List<UpgradeAlternativeHUDHandler> _registeredUpgradeOptions = new List<UpgradeAlternativeHUDHandler>();

        public System.Action OnRepairButtonSelectedAction = null;
        public System.Action<int> OnStateAlternativeTriggeredAction = null;
        public System.Action<int> OnStateChangeTriggeredAction = null;
        public System.Action OnStateRushTriggeredAction = null;

        private RoomProfileData _roomProfileData = null;
        private RoomConfigurationData.RoomBaseConfiguration _roomConfigurationData;
        /// <summary>
        /// Set in SetContextData. _reachedMaxLevel means the room level equals the last index of
        /// its upgrade list, and _upgradeUnavailable means that list holds only one entry.
        /// </summary>
        private bool _upgradeUnavailable = false;
        private bool _reachedMaxLevel = false;
        /// <summary>
        /// Rush price and currency of the upgrade in progress. RefreshRoomInformation fills them in
        /// the Upgrading state, and ToggleRushMenu and OnRushSelected read them.
        /// </summary>
        private int _rushActionCost = 0;
        private ECurrencyTypes _rushActionCurrencyType;
        /// <summary>
        /// Stays -1 until an alternative is picked. OnUpgradeSelectionConfirmed prices the upgrade
        /// from this index, not from its own argument.
        /// </summary>
        private int _lastSelectedUpgradeOptionIdx = -1;

        protected void Awake()
        {
            _root = GetComponent<Canvas>();
            _root.enabled = false;
            _blocker = GetComponent<FTUEBlocker>();
            // _isOpen is still false here, so HideWindow returns at its first check, and the
            // canvas stays disabled by the line above.
            HideWindow();
        }

        void OnEnable()
        {
            // Does nothing until a room has been set by ShowWindow, because RefreshRoomInformation
            // returns early without profile data.
            RefreshRoomInformation();
        }

        public void ToggleFTUEBlocker(bool enable)
        {
            // Enables or disables the tutorial blocker that HideWindow consults before closing.
            _blocker.enabled = enable;
        }

        public void HideWindow()
        {
            // Bail early if the window is not open OR input is currently blocked
            if (!_isOpen){ return; }
            if (!_root.enabled) { return; }
            if(_blocker != null && _blocker.enabled && !_blocker.CanClick()){ return; }

            // The room reapplies its saved asset choices, which drops any preview shown from a
            // picked alternative.
            _triggeringContext.OnRoomDeselected();

            _isOpen = false;
            _root.enabled = _isOpen;

            // Turning the alternatives menu off also calls OnDeselected on every registered
            // handler.
            ToggleRushMenu(false);
            ToggleUpgradeMenu(false);
            ToggleUpgradeBlockedMenu(false);
            ToggleContentAlternativesMenu(false);

            // Drops every callback, so the next ShowWindow starts with only the new room's
            // handlers.
            OnRepairButtonSelectedAction = null;
            OnStateAlternativeTriggeredAction = null;
            OnStateChangeTriggeredAction = null;
            OnStateRushTriggeredAction = null;

            _windowAnimator.SetBool("isOpen", _isOpen);
            _closeButtonOverlay.SetActive(false);
            // The canvas was already disabled above. After half a second WaitFor applies _isOpen
            // once more.
            StartCoroutine(WaitFor(0.5f));

            // Gives back camera movement, which ShowWindow turned off when the window opened.
            HeadquartersInputCamera.MovementEnabled = true;

        }

        /// <summary>
        /// Deactivates root canvas when delay to finish closing animations has passed.
        /// Prevents triggering input on HUD elements no longer visible
        /// </summary>
        IEnumerator WaitFor(float time)
        {
            yield return new WaitForSeconds(time);
            // Reads _isOpen at the end of the wait instead of forcing false. If ShowWindow
            // reopened the window during the delay, the canvas stays enabled.
            _root.enabled = _isOpen;
        }

        public void ShowWindow(params object[] args)
        {
            // Deselect the previously selected room if the window is already open
            if (_isOpen)
            {
                if (_triggeringContext != null)
                {
                    _triggeringContext.OnRoomDeselected();
                }
                // Clears the old room's callbacks because SetContextData appends the new ones with
                // +=. Without this, a pick would also fire the previous room's handlers.
                OnStateAlternativeTriggeredAction = null;
                OnStateChangeTriggeredAction = null;
                OnStateRushTriggeredAction = null;
            }

            // args must follow the order that RoomObjectController.ShowManagementMenu builds:
            // controller, profile, configuration, then the alternative, start and rush callbacks.
            // An element of the wrong type throws InvalidCastException.
            SetContextData(args);
            // Runs on every call, so switching rooms while the window is open updates the title
            // and sub-menus in place.
            RefreshRoomInformation();

            // Only the first opening locks the camera, enables the canvas and plays the open
            // animation. Switching rooms while open skips this block.
            if (!_isOpen)
            {
                HeadquartersInputCamera.MovementEnabled = false;

                _isOpen = true;
                _root.enabled = _isOpen;

                _windowAnimator.SetBool("isOpen", _isOpen);
                _closeButtonOverlay.SetActive(true);
            }
        }

        private void SetContextData(params object[] args)
        {
            _triggeringContext = (RoomObjectController)args[0];
            _roomProfileData = (RoomProfileData)args[1];
            _roomConfigurationData = (RoomConfigurationData.RoomBaseConfiguration)args[2];
            this.OnStateAlternativeTriggeredAction += (System.Action<int>)args[3];
            this.OnStateChangeTriggeredAction += (System.Action<int>)args[4];
            this.OnStateRushTriggeredAction += (System.Action)args[5];

            // The room's upgrade list comes from the global configuration by room id. Its entry
            // count decides the maximum level.
            RoomUpgradeConfigDefinition roomDefinition = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomDef(_roomProfileData.roomID);
            int amountOfMaxUpgrades = roomDefinition.UpgradeConfiguration.Count;

            // For example, 4 entries make level 3 the maximum. With 1 entry, level 0 is already
            // maximal and _upgradeUnavailable becomes true.
            _reachedMaxLevel = _roomProfileData.level == (amountOfMaxUpgrades - 1); //Upgrades -1, because repair is counted with the upgrade, but is not one
            // _upgradeUnavailable is read only inside the max-level branch of
            // ToggleUpgradeBlockedMenu.
            if (_reachedMaxLevel)
                _upgradeUnavailable = amountOfMaxUpgrades == 1;
        }

        /// <summary>
        /// Set up custom parameters for view of windows given the current data of the HQ room
        /// </summary>
        public void RefreshRoomInformation()
        {
            if (_roomProfileData == null)
                return;

            // The department name key doubles as fallback text when no translation is found.
            RoomNameTitle.text = Applanga.GetString(_roomConfigurationData.DepartmentNameKey, _roomConfigurationData.DepartmentNameKey);

            switch (_roomProfileData.state)
            {
                // Idle shows the blocked menu when the manager reports no upgrade available, and
                // the repair/upgrade button otherwise. Each branch hides the other three menus.
                case ERoomState.Idle:
                    if (!Singleton<HeadquartersManager>.Instance.HasRoomUpgradeAvailable(_roomProfileData.roomID))
                    {
                        ToggleUpgradeBlockedMenu(true);
                        ToggleUpgradeMenu(false);
                        ToggleRushMenu(false);
                        ToggleContentAlternativesMenu(false);
                    }
                    else
                    {
                        ToggleUpgradeMenu(true);
                        ToggleUpgradeBlockedMenu(false);
                        ToggleRushMenu(false);
                        ToggleContentAlternativesMenu(false);
                    }
                    break;

                case ERoomState.Upgrading:
                    {
                        //To account for array of levels starting at lvl1
                        if (!_reachedMaxLevel)
                        {
                            // The rush price comes from the entry after the current level. For
                            // example, a room at level 1 that is upgrading reads entry 2.
                            int currentLevel = _roomProfileData.level + 1;
                            RoomUpgradeConfigDefinition roomDefinition = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomDef(_roomProfileData.roomID);

                            _rushActionCost = roomDefinition.UpgradeConfiguration[currentLevel].UpgradeRushPrice;
                            _rushActionCurrencyType = roomDefinition.UpgradeConfiguration[currentLevel].UpgradeRushPriceType;
                        }

                        // While upgrading, only the rush menu is visible.
                        ToggleRushMenu(true);
                        ToggleUpgradeMenu(false);
                        ToggleUpgradeBlockedMenu(false);
                        ToggleContentAlternativesMenu(false);
                    }
                    break;

                // Any other state leaves the menus exactly as they were.
                default:
                    break;
            }
        }

        private void ToggleUpgradeBlockedMenu(bool enable)
        {
            if (enable)
            {
                // At max level, the text says either that no upgrade exists at all or that the top
                // level is reached. The action button is hidden in both cases.
                if (_reachedMaxLevel)
                {
                    if (_upgradeUnavailable)
                    {
                        UpgradeBlockedMenuText.text = Applanga.GetString(UpgradeUnavailableText,UpgradeUnavailableText);
                    }
                    else
                    {
                        UpgradeBlockedMenuText.text = Applanga.GetString(UpgradeBlockedByMaxLevelText, UpgradeBlockedByMaxLevelText);
                    }
                    UpgradeBlockedMenuButton.SetActive(false);
                }
                else
                {
                    // Below max level, the manager's remaining case count fills the localized
                    // format string. For example, 3 puts "3" into the first placeholder, and the
                    // button is shown.
                    string missingCases = Singleton<HeadquartersManager>.Instance.GetRemainingCasesToNextUpgrade().ToString();
                    string localizedText = Applanga.GetString(UpgradeBlockedDescriptionText, UpgradeBlockedDescriptionText);
                    UpgradeBlockedMenuText.text = string.Format(localizedText, missingCases);
                    UpgradeBlockedMenuButton.SetActive(true);
                }
            }

            // Disabling only hides the container and leaves the text as it was.
            UpgradeBlockedMenuContainer.SetActive(enable);
        }

        private void ToggleUpgradeMenu(bool enable)
        {
            if (enable)
            {
                if (_roomProfileData.level == 0) //If level is 1, then it is a repair and not an upgrade
                    UpgradeButtonText.text = Applanga.GetString(RepairButtonTextKey, RepairButtonTextKey);

                else
                    UpgradeButtonText.text = Applanga.GetString(UpgradeButtonTextKey, UpgradeButtonTextKey);


            }

            // The label is set before the container is shown, so it never appears with the
            // previous room's text.
            UpgradeMenuContainer.SetActive(enable);
        }

        private void ToggleContentAlternativesMenu(bool enable)
        {
            if (enable)
            {
                // Without a prefab nothing is built, but the container and animator below are
                // still switched.
                if (ContentAlternativePrefab != null)
                {
                    // Assets and prices are both read for the next level, level + 1. The thumbnail
                    // count sets how many options are offered.
                    RoomConfigurationData.RoomUpgradeConfiguration config = _roomConfigurationData.UpgradeAssetsConfiguration[_roomProfileData.level + 1];
                    RoomUpgradeConfigDefinition roomDefinition = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomDef(_roomProfileData.roomID);
                    RoomUpgradeConfigDefinition.RoomUpgradeConfiguration upgradeConfigDef = roomDefinition.UpgradeConfiguration[_roomProfileData.level + 1];

                    int amountOfAlternatives = config.RoomElementAlternativesThumbnail.Count;
                    for (int i = 0; i < amountOfAlternatives; i++)
                    {
                        //Bail if this happens -or errors will start appearing-
                        if (i >= upgradeConfigDef.RoomElementAlternativePrice.Count) continue;

                        UpgradeAlternativeHUDHandler alternativeHandler = null;
                        // Handlers are created only for indices not yet registered. Existing
                        // handlers are reused by index.
                        if (i >= _registeredUpgradeOptions.Count)
                        {
                            GameObject instantiatedAlternative = Instantiate(ContentAlternativePrefab);
                            alternativeHandler = instantiatedAlternative.GetComponent<UpgradeAlternativeHUDHandler>();
                            // Parented with worldPositionStays false, so the new option takes the
                            // anchor's local layout.
                            alternativeHandler.transform.SetParent(ContentAlternativesAnchor, false);
                        }
                        else
                        {
                            alternativeHandler = _registeredUpgradeOptions[i];
                        }

                        int cost = upgradeConfigDef.RoomElementAlternativePrice[i];
                        ECurrencyTypes currencyType = upgradeConfigDef.RoomElementAlternativePriceType[i];

                        // Init binds the index, price, currency, thumbnail and the select/confirm
                        // callbacks on every opening. This makes reused handlers show the current
                        // room's data.
                        alternativeHandler.Init(i, cost, currencyType, 
                            config.RoomElementAlternativesThumbnail[i], OnUpgradeOptionSelected, OnUpgradeSelectionConfirmed);
                        // Only newly created handlers are added to the list.
                        if (i >= _registeredUpgradeOptions.Count)
                            _registeredUpgradeOptions.Add(alternativeHandler);
                    }
                }
            }
            else
            {
                // Closing deselects every handler ever registered, not just the one picked.
                int amoundOfAlternativeOptions = _registeredUpgradeOptions.Count;
                for (int i = 0; i < amoundOfAlternativeOptions; i++)
                {
                    _registeredUpgradeOptions[i].OnDeselected();
                }
            }

            ContentAlternativesMenuContainer.SetActive(enable);
            // The animator flag follows the container, so opening and closing also play the list's
            // animation.
            ContentAlternativeAnimator.SetBool("isOpen", enable);
        }

        private void ToggleRushMenu(bool enable)
        {
            if (enable)
            {

                // A cost of zero or less shows the localized free label instead of a number.
                RushMenuCostText.text = _rushActionCost > 0 
                    ? _rushActionCost.ToString() 
                    : Applanga.GetString("Common.Free", "Free");
                // Shows one icon for each known currency type. Any other type shows neither icon.
                RushMenuCostIconHardCurrency.SetActive(_rushActionCurrencyType == ECurrencyTypes.eHardCurrency);
                RushMenuCostIconSoftCurrency.SetActive(_rushActionCurrencyType == ECurrencyTypes.eSoftCurrency);
            }

            RushMenuContainer.SetActive(enable);
        }

        /// <summary>
        /// UI method 
        /// </summary>
        public void OnGoToDistrictConfirmed()
        {
            SceneModel sceneModel = new SceneModel();
            sceneModel.sceneIndex = SceneIndexEnum.D0_RiverDistrict;
            // The scene model and the load call both name the same district scene index.
            SceneTransitionManager.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, sceneModel);
        }

        /// <summary>
        /// UI method
        /// </summary>
        public void OnRepairSelected()
        {
            if (OnRepairButtonSelectedAction != null)
            {
                OnRepairButtonSelectedAction();
            }

            // Repair and upgrade both lead to the alternatives list, which replaces the button.
            ToggleUpgradeMenu(false);
            ToggleContentAlternativesMenu(true);
        }

        /// <summary>
        /// Called by an alternative handler when it is picked. It deselects the previously picked
        /// handler if it differs, remembers the index, and passes the index to the room, which
        /// previews that alternative's asset.
        /// </summary>
        public void OnUpgradeOptionSelected(int optionSelected)
        {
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
            //Check whether is enough money
            RoomUpgradeConfigDefinition roomDefinition = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomDef(_roomProfileData.roomID);
            // Price and currency come from the next level's entry at the remembered selection
            // index. optionSelected is only forwarded to the start callback.
            int currentLevel = _roomProfileData.level + 1;
            RoomUpgradeConfigDefinition.RoomUpgradeConfiguration upgradeConfigDef = roomDefinition.UpgradeConfiguration[currentLevel];

            ECurrencyTypes currencyType = upgradeConfigDef.RoomElementAlternativePriceType[_lastSelectedUpgradeOptionIdx];
            int actionCost = upgradeConfigDef.RoomElementAlternativePrice[_lastSelectedUpgradeOptionIdx];

            //Hard Currency
            if (currencyType == ECurrencyTypes.eHardCurrency)
            {
                // When the player is short of hard currency, the store's pop-up is shown and the
                // window stays open with nothing charged. The soft branch works the same way.
                if (Singleton<PlayerProfile>.Instance.HardC < actionCost)
                {
                    StoreSceneController.DisplayNotEnoughHCPopUp();
                    return;
                }
            }
            else if (currencyType == ECurrencyTypes.eSoftCurrency)
            {
                if (Singleton<PlayerProfile>.Instance.SoftC < actionCost)
                {
                    StoreSceneController.DisplayNotEnoughSCPopUp(false);
                    return;
                }
            }
            // Free alternatives skip the currency call. The amount is passed negative to deduct
            // it, and only the analytics product matching the currency is set, with the other left
            // Undefined.
            if(actionCost > 0){
                Singleton<PlayerProfile>.Instance.ModifyCurrency(
                    currencyType, -actionCost, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone,
                    (currencyType == ECurrencyTypes.eSoftCurrency) ? AnalyticsSystem.ECashProductPurchasable.eUnlockDepartmentUpgrade_Soft : AnalyticsSystem.ECashProductPurchasable.Undefined,
                    (currencyType == ECurrencyTypes.eHardCurrency) ? AnalyticsSystem.EGoldProductPurchasable.eUnlockDepartmentUpgrade_Hard : AnalyticsSystem.EGoldProductPurchasable.Undefined);
            }

            // The room starts its upgrade before HideWindow. The deselect that HideWindow triggers
            // then reapplies the room's saved assets.
            if (OnStateChangeTriggeredAction != null)
            {
                OnStateChangeTriggeredAction(optionSelected);
            }

            HideWindow();
        }

        public void OnRushSelected()
        {
            //Check whether is enough money
            if (_rushActionCurrencyType == ECurrencyTypes.eHardCurrency)
            {
                if (Singleton<PlayerProfile>.Instance.HardC < _rushActionCost)
                {
                    StoreSceneController.DisplayNotEnoughHCPopUp();
                    return;
                }
            }
            else if (_rushActionCurrencyType == ECurrencyTypes.eSoftCurrency)
            {
                if (Singleton<PlayerProfile>.Instance.SoftC < _rushActionCost)
                {
                    StoreSceneController.DisplayNotEnoughSCPopUp(false);
                    return;
                }
            }
            if(_rushActionCost > 0)
                Singleton<PlayerProfile>.Instance.ModifyCurrency(
                    _rushActionCurrencyType, -_rushActionCost, false, AnalyticsSystem.EGoldSources.eNone, AnalyticsSystem.ECashSources.eNone,
                    (_rushActionCurrencyType == ECurrencyTypes.eSoftCurrency) ? AnalyticsSystem.ECashProductPurchasable.eRushDepartment_Soft : AnalyticsSystem.ECashProductPurchasable.Undefined,
                    (_rushActionCurrencyType == ECurrencyTypes.eHardCurrency) ? AnalyticsSystem.EGoldProductPurchasable.eRushDepartment_Hard : AnalyticsSystem.EGoldProductPurchasable.Undefined);

            // The room passes the rush on to its HUD, then the window closes.
            if (OnStateRushTriggeredAction != null)
            {
                OnStateRushTriggeredAction();
            }

            HideWindow();
        }
    }
}
