/*
 * Runs the police station upgrade window, shown and hidden by toggling its first child. ShowWindow
 * stores the PoliceStationHandler from args[0], and RefreshWindow then picks the max-level,
 * upgrade or rush container and fills its labels from GlobalConfigManager's per-level config and
 * the district's data. Levelling up spends soft currency, starts the handler's upgrade and closes
 * the current additive scene. Rushing opens a hard-currency confirmation popup whose confirm
 * callback spends gold, rushes the upgrade and refreshes the window. While an upgrade runs, a
 * coroutine rewrites the time-left and gold labels every second until OnDisable stops it.
 */
using System.Collections;
using AnalyticsSystem;
using SceneManagement;
using TimeManagement;
using UnityEngine;
using UnityEngine.UI;

public class PoliceStationWindowHandler : Singleton<PoliceStationWindowHandler>, IWindowHandler
{
    /// <summary>
    /// Pairs a level label with the building sprite for that level; used for the current, next and
    /// rush-next previews.
    /// </summary>
    [System.Serializable]
    public class PoliceStationImage
    {
        public Text LvlLabel;
        public Image Render;
    }

    [Header("Upgrade UI")]
    [SerializeField]
    private PoliceStationImage _currentLvl;
    [SerializeField]
    private PoliceStationImage _nextLvl;
    [SerializeField]
    private Text _currentLvlLabel;
    [SerializeField]
    private Text _protectionSlotsLabel;
    [SerializeField]
    private Text _availableStaffLabel;
    [SerializeField]
    private Text _nextLvlLabel;
    [SerializeField]
    private Text _nextProtectionSlotsLabel;
    [SerializeField]
    private Text _nextAvailableStaffLabel;
    /// <summary>
    /// Indexed directly by level number: Level and Level + 1 are read, so the array must reach
    /// Level + 1 or the lookup throws IndexOutOfRangeException.
    /// </summary>
    [SerializeField][Tooltip("Images for each building lvl")]
    private Sprite[] _buildingLvlImages;
    [SerializeField]
    private Text _timer;
    [SerializeField]
    private Text _safetyNeeded;
    [SerializeField]
    private GameObject _lvlUpBtnContainer;
    [SerializeField]
    private GameObject _cantLvlUpContainer;
    [SerializeField]
    private Button _lvlUpBtn;
    [SerializeField]
    private GameObject _lvlUpHighlight;
    [SerializeField][Tooltip("Cash needed to lvl up")]
    private Text _cashNeeded;

    [Header("Rush UI")]
    [SerializeField]
    private PoliceStationImage _rushNextLvl;
    [SerializeField][Tooltip("Gold needed to rush")]
    private Text _goldNeeded;
    [SerializeField][Tooltip("Time to upgrade the police station")]
    private Text _timeUpgrading;
    [SerializeField]
    private Text _protectionSlotsRushLabel;
    [SerializeField]
    private Text _nextProtectionSlotsRushLabel;
    [SerializeField]
    private Text _availableStaffRushLabel;
    [SerializeField]
    private Text _nextAvailableStaffRushLabel;

    [Header("Window States")]
    [SerializeField]
    private GameObject _upgradeContainer;
    [SerializeField]
    private GameObject _maxLvlContainer;
    [SerializeField]
    private GameObject _rushContainer;

    /// <summary>
    /// Set by ShowWindow and kept after hiding; null only before the first show, which HideWindow
    /// and UpdateTimer check for.
    /// </summary>
    private PoliceStationHandler _stationHandler = null;
    /// <summary>
    /// Set in RushLvlUp and cleared by either popup callback, so GetRushModel returns null when no
    /// rush popup is pending.
    /// </summary>
    private HardCurrencyConfirmationPopupModel _rushModel;

    /// <summary>
    /// Localized format with {0} as the sectors needed and {1} as the next level.
    /// </summary>
    private const string c_upgradeButtonLockedKey = "PS_HQ_PopUp_Button_Blocked_Title";

    /// <summary>
    /// Set on quit so that OnDisable skips StopAllCoroutines during application shutdown.
    /// </summary>
    private bool isApplicationQuiting = false;

    /// <summary>
    /// Hiding toggles this child rather than the component's own object, so the component and its
    /// running coroutines stay active while the window is hidden.
    /// </summary>
    GameObject _root;

    /// <summary>
    /// Caches the root before HideWindow, which needs it; _stationHandler is still null here, so
    /// UpdateVisuals is skipped.
    /// </summary>
    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
        HideWindow();
    }

    /// <summary>
    /// args[0] must be a PoliceStationHandler, or the cast throws InvalidCastException; it is
    /// stored before RefreshWindow because every refresh step reads it.
    /// </summary>
    public void ShowWindow(params object[] args)
    {
        this._root.SetActive(true);
        this._stationHandler = (PoliceStationHandler)args[0];
        this.RefreshWindow();
        DistrictSceneController.RegisterWindowHandler(this);
    }

    public void HideWindow()
    {
        // Skipped when no station has ever been shown.
        if (this._stationHandler != null)
        {
            this._stationHandler.UpdateVisuals();
        }
        this._root.SetActive(false);
        DistrictSceneController.UnregisterWindowHandler(this);
    }

    /// <summary>
    /// Toggles only the root, without refreshing or changing registration.
    /// </summary>
    public void SetActive(bool isActive)
    {
        _root.SetActive(isActive);
    }

    void OnApplicationQuit()
    {
        isApplicationQuiting = true;
    }

    void OnDisable()
    {
        if (!isApplicationQuiting)
        {
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Endless loop with one tick per second; it ends only when coroutines are stopped or the
    /// object is destroyed. The gold label is recomputed from the time left on each tick, so the
    /// displayed rush price follows the remaining time.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        while (true)
        {
            if (this._stationHandler != null)
            {
                this._timeUpgrading.text = this._stationHandler.GetTimeLeftText();
                this._goldNeeded.text = GlobalConfigManager.Instance.GoldNeededToRush(this._stationHandler.GetTimeLeft()).ToString();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    //Window refresh. Selects which screen has to be shown and updates the UI

    private void RefreshWindow()
    {
        // Both values are read once, so the containers and branches below all agree on a single
        // state.
        bool maxLvl = this._stationHandler.Data.IsMaxLvl();
        bool upgrading = this._stationHandler.IsUpgrading();

        // Max level shows only the max container; otherwise upgrading picks rush and not upgrading
        // picks upgrade, so exactly one container is active.
        this._maxLvlContainer.SetActive(maxLvl);
        this._upgradeContainer.SetActive(!maxLvl && !upgrading);
        this._rushContainer.SetActive(!maxLvl && upgrading);

        if (upgrading)
        {
            // Starts the per-second updates for the rush labels.
            StartCoroutine(UpdateTimer());

            int nextLvl = this._stationHandler.Data.Level + 1;
            this._rushNextLvl.LvlLabel.text = nextLvl.ToString();
            this._rushNextLvl.Render.sprite = this._buildingLvlImages[nextLvl];

            // _timer is written here with the time left; in the upgrade branch it holds the full
            // upgrade duration instead.
            this._timer.text = this._stationHandler.GetTimeLeftText();
            this._goldNeeded.text = GlobalConfigManager.Instance.GoldNeededToRush(this._stationHandler.GetTimeLeft()).ToString();
        }
        else if (!maxLvl)
        {
            // Current lvl
            this._currentLvl.LvlLabel.text = this._stationHandler.Data.Level.ToString();
            this._currentLvl.Render.sprite = this._buildingLvlImages[this._stationHandler.Data.Level];

            // Next lvl
            int nextLvl = this._stationHandler.Data.Level + 1;
            string nextLvlStr = nextLvl.ToString();
            this._nextLvl.LvlLabel.text = nextLvlStr;
            this._nextLvl.Render.sprite = this._buildingLvlImages[nextLvl];

            // Timer
            int time = (int)(GlobalConfigManager.Instance.PoliceStation.GetTimeNeededPerLvl(nextLvl) * 60d);
            // The config value times 60 is used as seconds and truncated by the cast, e.g. 1.51 ->
            // 90.6 -> 90 s.
            this._timer.text = TimeManager.GetHumanFormattedTimeSpan(new System.TimeSpan(0, 0, time), true);

            // Safety needed
            string sectorsNeeded = GlobalConfigManager.Instance.PoliceStation.GetSectorsCompletedNeededPerLvl(nextLvl).ToString();
            // For example, 5 sectors at next level 3 format the text with "5" and 3.
            this._safetyNeeded.text = string.Format(ApplangaSDK.Unity.Applanga.GetString(c_upgradeButtonLockedKey), sectorsNeeded, nextLvl);

            // Cash needed
            this._cashNeeded.text = GlobalConfigManager.Instance.PoliceStation.GetCashNeededPerLvl(nextLvl).ToString();

            // Rank check
            bool enoughRankToLvlUp = this.EnoughRankToLvlUp();
            // Without enough completed sectors, the locked container replaces the level-up button.
            this._lvlUpBtnContainer.SetActive(enoughRankToLvlUp);
            this._cantLvlUpContainer.SetActive(!enoughRankToLvlUp);

            // Cash check
            bool enoughCash = this.EnoughCashToLvlUp();
            // The button stays visible but is disabled without enough cash, and the highlight
            // follows the same check.
            this._lvlUpBtn.interactable = enoughCash;
            this._lvlUpHighlight.SetActive(enoughCash);
        }


        // Runs for every state, including max level, so the summary labels below are always
        // filled.
        DistrictInfo districtInfo = DistrictsManager.Instance.QuickAccessDB[this._stationHandler.DistrictID];


        // Ready to Lvl Up Panel --------------------------------------------------------------------------------------

        this._currentLvlLabel.text = this._stationHandler.Data.Level.ToString();
        // Protection labels keep their old text when no DistrictsHandler exists; the rush labels
        // copy the upgrade labels, with argument 0 here and 1 for the next panel.
        if (DistrictsHandler.Instance != null) { 
            this._protectionSlotsLabel.text = DistrictsHandler.Instance.GetCurrentPoliceStation().MaxSectorsProtected(0).ToString();
            this._protectionSlotsRushLabel.text = this._protectionSlotsLabel.text;
        }
        // Staff equals max(1, Level) × StaffPerShelf: with 4 per shelf, level 0 gives 4 and level
        // 3 gives 12.
        this._availableStaffLabel.text = (Mathf.Max(1, this._stationHandler.Data.Level) * districtInfo.StaffPerShelf).ToString();
        this._availableStaffRushLabel.text = this._availableStaffLabel.text;

        // Next Level Panel -------------------------------------------------------------------------------------------
        this._nextLvlLabel.text = ( this._stationHandler.Data.Level + 1).ToString();

        if (DistrictsHandler.Instance != null) {
            this._nextProtectionSlotsLabel.text = DistrictsHandler.Instance.GetCurrentPoliceStation().MaxSectorsProtected(1).ToString();
            this._nextProtectionSlotsRushLabel.text = this._nextProtectionSlotsLabel.text;
        }
        // Uses Level + 1: with 4 per shelf, level 0 gives 4 and level 3 gives 16.
        this._nextAvailableStaffLabel.text = (Mathf.Max(1, this._stationHandler.Data.Level + 1) * districtInfo.StaffPerShelf).ToString();
        this._nextAvailableStaffRushLabel.text = this._nextAvailableStaffLabel.text;
    }

    /// <summary>
    /// Re-checks rank and cash, so a call with too little of either does nothing. The cost is
    /// applied as a negative soft-currency change tagged as a facility upgrade, then the upgrade
    /// starts and both the window and the additive scene close.
    /// </summary>
    public void LvlUpStation()
    {
        if (!this.EnoughRankToLvlUp() || !this.EnoughCashToLvlUp()) { return;}

        int cost = GlobalConfigManager.Instance.PoliceStation.GetCashNeededPerLvl(this._stationHandler.Data.Level + 1);
        PlayerProfile.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency,
            -cost,
            false, 
            EGoldSources.eNone,
            ECashSources.eNone,
            ECashProductPurchasable.eFacilityUpgraded,
            EGoldProductPurchasable.eNone);
        this._stationHandler.StartUpgrade();
        this.HideWindow();
        SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }

    /// <summary>
    /// True when the current district's completed sectors reach the requirement for Level + 1;
    /// equal counts pass.
    /// </summary>
    private bool EnoughRankToLvlUp()
    {
        int sectorsCompleted = GlobalConfigManager.Instance.PoliceStation.GetSectorsCompletedNeededPerLvl(this._stationHandler.Data.Level + 1);
        if (PlayerProfile.Instance.GetCurrentDistrictData().GetTotalSectorsCompleted() < sectorsCompleted) { return false; }
        return true;
    }

    /// <summary>
    /// True when soft currency is at least the Level + 1 cost; an exact match passes.
    /// </summary>
    private bool EnoughCashToLvlUp()
    {
        int cost = GlobalConfigManager.Instance.PoliceStation.GetCashNeededPerLvl(this._stationHandler.Data.Level + 1);
        if (PlayerProfile.Instance.SoftC < cost) { return false; }
        return true;
    }

    /// <summary>
    /// Without enough gold, the store's not-enough popup shows instead. The cost is captured once
    /// here, so a later confirm charges this amount even if the time left has changed meanwhile.
    /// </summary>
    public void RushLvlUp()
    {
        if (!this.CanRush())
        {
            StoreSceneController.DisplayNotEnoughHCPopUp();
            return;
        }

        int cost = GlobalConfigManager.Instance.GoldNeededToRush(this._stationHandler.GetTimeLeft());

        _rushModel = new HardCurrencyConfirmationPopupModel();
        _rushModel.msgKey = "TimedProcess.RushRequestMessage";
        _rushModel.HardCurrencyAmount = cost;
        _rushModel.onClose = () => { _rushModel = null; };
        // Spends the captured gold, rushes the upgrade and refreshes the window to reflect the new
        // state before clearing the model.
        _rushModel.onConfirm = () =>
        {
            PlayerProfile.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency,
                -cost, 
                false, 
                EGoldSources.eNone,
                ECashSources.eNone,
                ECashProductPurchasable.eNone,
                EGoldProductPurchasable.eRushPoliceStation);
            this._stationHandler.RushUpgrade();
            this.RefreshWindow();
            _rushModel = null;
        };
        _rushModel.sceneIndex = SceneIndexEnum.HardCurrencyConfirmPopUp;
        SceneTransitionManager.Instance.AddScene(_rushModel.sceneIndex, _rushModel, false, false, true);
    }

    /// <summary>
    /// True when hard currency covers the rush price for the current time left; an exact match
    /// passes.
    /// </summary>
    private bool CanRush()
    {
        int cost = GlobalConfigManager.Instance.GoldNeededToRush(this._stationHandler.GetTimeLeft());
        if (PlayerProfile.Instance.HardC < cost) { return false; }
        return true;
    }

    public HardCurrencyConfirmationPopupModel GetRushModel()
    {
        return _rushModel;
    }

}
