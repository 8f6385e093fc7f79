/*
 * Plays a one-card staff reward as a gacha unboxing. ShowWindow takes the scene model, spawns one
 * pack and shows the brief screen. Opening the pack builds a local gacha holding one item for the
 * model's staff ID and amount, and a coroutine plays the box and camera animations, swaps to the
 * reveal screen and shows the cards. HideWindow destroys the shown cards and runs the model's
 * close callback.
 */
using System.Collections;
using GachaSystem;
using UnityEngine;
using UnityEngine.UI;

public class GetStaffWindowHandler : Singleton<GetStaffWindowHandler>, IWindowHandler
{
    private GetStaffWindowSceneModel _model;

    [SerializeField]
    private GachaScreenItem _gachaPrefab;

    [Header("Screens")]
    [SerializeField]
    private GameObject _briefScreen;

    [SerializeField]
    private GameObject _openGachaScreen;

    [Header("Objects")]
    [SerializeField]
    private RectTransform _gachaCardsContainer;

    [SerializeField]
    private RectTransform _gachaPacksContainer;

    [SerializeField]
    [Tooltip("These objects shouldnare always present inside the scroll content")]
    private RectTransform[] _baseContent;

    [SerializeField]
    private Button _openGachaButton;

    private RectTransform _gachaScrollerContent;

    [SerializeField]
    private Animator _cameraAnimator;

    [SerializeField]
    private Button _closeButton;

    private CommonGacha _currentGacha;

    private GachaScreenItem _selectedGacha;

    private bool _alreadyOpeningGacha = false;

    private GameObject _root;

    /// <summary>
    /// Showing and hiding switch only this first child, so the handler's own GameObject stays
    /// active.
    /// </summary>
    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
    }

    public void HideWindow()
    {
        ToggleActiveManager.TurnOn();
        _root.SetActive(false);

        // Destroy savedope inserted during wait
        // Failsafe

        foreach (Transform child in _gachaCardsContainer)
        {
            Destroy(child.gameObject);
        }

        _model.OnClose();
    }

    public void ShowWindow(params object[] args)
    {
        // args[0] must be a GetStaffWindowSceneModel; any other type makes the cast throw
        // InvalidCastException.
        _model = (GetStaffWindowSceneModel)args[0];
        CreateGachaBox();
        _briefScreen.SetActive(true);
        _closeButton.gameObject.SetActive(false);
        _openGachaButton.gameObject.SetActive(true);

        _openGachaScreen.SetActive(false);

        _root.SetActive(true);
        ToggleActiveManager.TurnOff(gameObject);
    }

    /// <summary>
    /// Create Gacha pack
    /// </summary>
    private void CreateGachaBox()
    {
        GachaScreenItem instancedGacha = Instantiate(_gachaPrefab, _gachaPacksContainer, false);
        instancedGacha.Init(1);
        _selectedGacha = instancedGacha;
    }

    public void OpenCurrentGacha()
    {
        OpenGacha(_selectedGacha);
    }

    public void OpenGacha(GachaScreenItem id)
    {
        // Blocks re-entry from repeated taps; the flag is cleared only at the end of ShowItems,
        // after the last card and a one-second pause.
        if (_alreadyOpeningGacha) return;
        ScreenFadeController.Instance.ShowWaitingScreen();

        _openGachaButton.gameObject.SetActive(false);
        _alreadyOpeningGacha = true;

        StaffReceived();
    }

    private void StaffReceived()
    {
        // The gacha is built locally from an empty GSData and the pack's GachaID, and its queue
        // gets a single item from the model's staff ID and amount.
        _currentGacha = new CommonGacha(new GameSparks.Core.GSData(), _selectedGacha.GachaID);

        var genericItem = new GenericGachaItem
        {
            ID = _model.staffID,
            Qty = _model.staffAmount
        };

        genericItem.Generate(_currentGacha, _model.firstCard);
        _currentGacha.ItemQueue.Enqueue(genericItem);
        _selectedGacha.ToggleUIInfo(false);
        StartCoroutine(ShowItems());
        // StartCoroutine has only run ShowItems up to its first yield, so the waiting screen is
        // hidden while the animations are still playing.
        ScreenFadeController.Instance.HideWaitingScreen();
    }

    private IEnumerator ShowItems()
    {
        // Only the camera trigger depends on the gacha ID; the box always gets OpenBox.
        string cameraAnimTrigger = (_currentGacha.gachaID != GameSparksManager.s_starterGacha) ? "OpenBox" : "OpenStarterPack";

        var boxAnimator = _selectedGacha.BoxAnimator;
        boxAnimator.enabled = true;
        boxAnimator.SetTrigger("OpenBox");
        _cameraAnimator.SetTrigger(cameraAnimTrigger);
        // Polls once per frame until layer 0 reaches the gacha_unboxing state, then waits that
        // state's length so the reveal starts after the unboxing clip.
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

        // Dequeues until null; items with no quantity are skipped without delay and each shown
        // card is followed by 0.3 s, so the single card here takes 0.3 s plus the final 1 s before
        // the flag resets.
        while (item != null)
        {
            // Do not show the star pice if levelup
            if (item.Qty <= 0)
            {
                item = _currentGacha.DequeueItem();
                continue;
            }
            item.ShowVisualElement(_gachaCardsContainer);
            yield return new WaitForSeconds(0.3f);
            item = _currentGacha.DequeueItem();
        }

        yield return new WaitForSeconds(1f);
        _alreadyOpeningGacha = false;
        // Close appears once the card has been shown; this screen has no other way out.
        _closeButton.gameObject.SetActive(true);
    }
}
