/*
 * Runs the gacha window. ShowWindow shows the pack named by the model or the first owned pack, and
 * opening it sends a request through GachaFactory. On success, the reply becomes a CommonGacha
 * whose items are generated and granted at once, then revealed one by one after the box and camera
 * animations. On failure, a popup offers a retry. _alreadyOpeningGacha blocks a second request
 * until the reveal ends or the popup closes, and _selectedGacha is the one pack instance on
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ApplangaSDK.Unity;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GachaSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class GachaWindowHandler : Singleton<GachaWindowHandler>,IWindowHandler
{
    private GachaWindowSceneModel _model;

    [SerializeField] private List<GachaScreenItem> _gachaPrefabs;

    [Header("Screens")]
    [SerializeField] private GameObject _briefScreen;
    [SerializeField] private GameObject _openGachaScreen;

    [Header("Objects")]
    [SerializeField] private Text _gachasLeft;
    [SerializeField] private RectTransform _gachaCardsContainer;
    [SerializeField] private RectTransform _gachaPacksContainer;
    [SerializeField, Tooltip("These objects shouldnare always present inside the scroll content")] private RectTransform[] _baseContent;
    [SerializeField] private Button _openGachaButton;
    private RectTransform _gachaScrollerContent;
    [SerializeField] private Animator _cameraAnimator;
    [SerializeField] private Button _goBackButton;
    [SerializeField] private Button _closeButton;
    [SerializeField] private FTUETrigger[] _ftueTriggers;

    private CommonGacha _currentGacha;
    private GachaScreenItem _selectedGacha;
    private bool _alreadyOpeningGacha = false;
    private GameObject _root;

    /// <summary>
    /// All window visuals sit under the first child, so showing and hiding toggle that child and
    /// leave this object active.
    /// </summary>
    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
    }

    /// <summary>
    /// Re-enables what ShowWindow turned off, destroys every revealed card, and then runs the
    /// model's close callback.
    /// </summary>
    public void HideWindow()
    {
        ToggleActiveManager.TurnOn();
        _root.SetActive(false);

        foreach (RectTransform child in _gachaCardsContainer)
        {
            Destroy(child.gameObject);
        }

        _model.OnClose();
    }

    public void ShowWindow(params System.Object[] args)
    {
        _model = (GachaWindowSceneModel) args[0];
        UpdateLeftAmount();

        // A pack named in the model takes priority; otherwise RefreshUI picks one from the wallet.
        if (!string.IsNullOrEmpty(_model.OpenGachaId))
        {
            if (_selectedGacha != null)
            {
                Destroy(_selectedGacha.gameObject);
            }
            CreateGachaBox(_model.OpenGachaId);
            _briefScreen.SetActive(true);
            _closeButton.gameObject.SetActive(false);
            _goBackButton.gameObject.SetActive(false);
            _openGachaButton.gameObject.SetActive(true);
            _openGachaScreen.SetActive(false);
        }
        else
        {
            RefreshUI();
        }
        _root.SetActive(true);
        ToggleActiveManager.TurnOff(gameObject);
    }

    public void UpdateLeftAmount()
    {
        int left = Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount();
        // The count badge shows only above one pack: with 1 left it stays hidden, and with 3 it
        // reads "3".
        if (left > 1)
        {
            _gachasLeft.text = left.ToString();
            _gachasLeft.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _gachasLeft.transform.parent.gameObject.SetActive(false);
        }
    }

    public void RefreshUI()
    {
        if (_selectedGacha != null)
        {
            Destroy(_selectedGacha.gameObject);
        }

        foreach (var gachaPair in Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable)
        {
            // Takes the first entry, in dictionary order, that has a positive count and an ID
            // listed in s_gachaComparisonArray.
            if (gachaPair.Value <= 0 || !GameSparksManager.s_gachaComparisonArray.Contains(gachaPair.Key))
                continue;

            CreateGachaBox(gachaPair.Key);
            break;
        }

        _briefScreen.SetActive(true);
        _closeButton.gameObject.SetActive(false);
        _goBackButton.gameObject.SetActive(false);
        _openGachaButton.gameObject.SetActive(true);
        _openGachaScreen.SetActive(false);

        UpdateLeftAmount();
    }

    private void CreateGachaBox(string gachaId)
    {
        int gachasLeft;
        // Does nothing when the wallet has no entry for the ID, the count is zero or less, or no
        // prefab matches; _selectedGacha is then left as it was.
        if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable.TryGetValue(gachaId, out gachasLeft))
        {
            if (gachasLeft <= 0) return;
            var gachaScreenItem = _gachaPrefabs.Find(p => p.GachaID == gachaId);
            if (gachaScreenItem == null)
            {
                return;
            }
            var newPack = Instantiate(gachaScreenItem, _gachaPacksContainer, false);
            newPack.Init(gachasLeft);
            _selectedGacha = newPack;
        }
    }

    public void OpenCurrentGacha()
    {
        OpenGacha(_selectedGacha);
    }

    public void OpenGacha(GachaScreenItem id)
    {
        if (_alreadyOpeningGacha)
        {
            return;
        }
        // Opens only the pack currently shown, and only while the wallet counts it above zero.
        if (id != null && id.GachaID == _selectedGacha.GachaID && Singleton<PlayerProfile>.Instance.Wallet.GachasAvailable[id.GachaID] > 0)
        {
            Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();
            _goBackButton.interactable = false;
            _closeButton.interactable = false;
            _openGachaButton.gameObject.SetActive(false);
            // Set before the request so that repeated taps during the wait return early.
            _alreadyOpeningGacha = true;
            Singleton<GachaFactory>.Instance.RequestGacha(id.GachaID, GachaReceived);
        }
    }

    private void GachaReceived(LogEventResponse response)
    {
        GSData data = response.ScriptData;
        if (!response.HasErrors)
        {
            _gachasLeft.transform.parent.gameObject.SetActive(false);
            // The wallet is updated and every item is generated and collected before any animation
            // starts.
            Singleton<PlayerProfile>.Instance.OpenGacha(_selectedGacha.GachaID);
            _currentGacha = new CommonGacha(data, _selectedGacha.GachaID);
            _currentGacha.GenerateItems();
            _currentGacha.CollectItems();
            _selectedGacha.ToggleUIInfo(false);
            StartCoroutine(ShowItems());
        }
        else
        {
            var msgModel = new GenericConfirmationPopupModel()
            {
                msgKey = Applanga.GetString(Constants.KEY_E_GachaOpening, Constants.KEY_E_GachaOpening),
                sceneIndex = SceneIndexEnum.GenericConfirmationPopUp,
                onClose = () =>
                {
                    // The flag is cleared first because OpenGacha returns at once while it is set;
                    // the retry then uses the same selected pack.
                    _alreadyOpeningGacha = false;
                    OpenCurrentGacha();
                },
                closeButtonKey = Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry)
            };
            Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, msgModel, false,
                false, true);
        }
        Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
    }

    /// <summary>
    /// Cards are only hidden here; HideWindow is what destroys them. If packs remain, the window
    /// returns to the brief screen; otherwise its additive scene closes.
    /// </summary>
    public void ScreenGoBack()
    {
        foreach (RectTransform child in _gachaCardsContainer)
        {
            child.gameObject.SetActive(false);
        }

        if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() > 0)
        {
            RefreshUI();
        }
        else
        {
            HideWindow();
            Singleton<SceneTransitionManager>.Instance.CloseAdditiveSceneBySceneModel(_model);
        }
    }

    private IEnumerator ShowItems()
    {
        // The starter gacha uses its own camera trigger; every other gacha uses "OpenBox".
        string cameraAnimTrigger = _currentGacha.gachaID != GameSparksManager.s_starterGacha ? "OpenBox" : "OpenStarterPack";

        var boxAnimator = _selectedGacha.BoxAnimator;
        boxAnimator.enabled = true;
        boxAnimator.SetTrigger("OpenBox");
        _cameraAnimator.SetTrigger(cameraAnimTrigger);

        // Polls each frame until the box reaches "gacha_unboxing", then waits that state's length
        // before switching screens.
        while (!boxAnimator.GetCurrentAnimatorStateInfo(0).IsName("gacha_unboxing"))
        {
            yield return null;
        }

        yield return new WaitForSeconds(boxAnimator.GetCurrentAnimatorStateInfo(0).length);
        _briefScreen.SetActive(false);
        _openGachaScreen.SetActive(true);
        _cameraAnimator.SetTrigger("Init");
        boxAnimator.SetTrigger("Init");

        var item = _currentGacha.DequeueItem();
        while (item != null)
        {
            // Items with a Qty of zero or less are skipped without a delay.
            if (item.Qty <= 0)
            {
                item = _currentGacha.DequeueItem();
                continue;
            }
            item.ShowVisualElement(_gachaCardsContainer);
            // Each shown item adds 0.3 seconds, so four items take about 1.2 seconds before the
            // final one-second pause.
            yield return new WaitForSeconds(0.3f);
            item = _currentGacha.DequeueItem();
        }

        // The second FTUE trigger turns on only when exactly two common gachas have been opened
        // and the FTUE manager allows it.
        if (Singleton<FTUEManager>.Instance.CanTrigger(_ftueTriggers[1]) && Singleton<PlayerProfile>.Instance.Wallet.CommonGachaOpened == 2)
        {
            _ftueTriggers[1].enabled = true;
        }

        yield return new WaitForSeconds(1f);
        _alreadyOpeningGacha = false;
        _goBackButton.interactable = true;
        _closeButton.interactable = true;
        // Exactly one button shows: go back while packs remain, or close when none are left.
        _goBackButton.gameObject.SetActive(Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() > 0);
        _closeButton.gameObject.SetActive(Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() <= 0);
        UpdateLeftAmount();
    }
}
