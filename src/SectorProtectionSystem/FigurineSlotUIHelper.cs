/*
 * Drives the visuals of a protection slot for its FigurineSlotController. It switches between the
 * blocked, empty and staffed objects, spawns the staff figurine, and shows the collect button,
 * energy bar and coin animations according to the controller's cash data. Taps arrive through
 * AddStaff, RemoveStaff, Collect and OnFocus. A staff card dropped onto the slot is passed to the
 * staff tray with this slot's controller as the context. The helper keeps its own focus state
 * (disabled, blur, focus), separate from the controller's sector state.
 */
using ApplangaSDK.Unity;
using ParticleVFX;
using StaffSystem;
using static StaffSystem.StaffMemberDatabase;
using static ParticleVFX.VFX;
using SceneManagement;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SectorProtectionSystem
{
    /// <summary>
    /// Awake fetches the controller with GetComponent, so the controller must sit on the same
    /// object.
    /// </summary>
    [RequireComponent(typeof(FigurineSlotController))]
    public class FigurineSlotUIHelper : MonoBehaviour, IDropHandler
    {
        private FigurineSlotController _controller;

        [Header("Pointers shortcuts")]
        [SerializeField]
        private GameObject _blockedObject;
        [SerializeField]
        private GameObject _emptyObject;
        [SerializeField]
        private GameObject _staffObject;
        [SerializeField]
        private GameObject _collectBtn;
        [SerializeField]
        private GameObject _addBtn;
        [SerializeField]
        private GameObject _rechargeBtn;
        [SerializeField]
        private GameObject _energyBar;
        [SerializeField]
        private Text _energyLbl;
        [SerializeField]
        private GameObject _focusZone;
        [SerializeField]
        private Image _backgroundRarity;
        [SerializeField]
        private Image _characterImage;
        [SerializeField]
        private Text _characterLevelText;
        [SerializeField]
        private Image _characterTypeImage;
        [SerializeField]
        private Animator _figurineAnimator;
        [SerializeField]
        private Animator _coinAnimator;
        [SerializeField]
        private Animator _energyBarAnimator;
        [Header("Currency UI sprites")]
        [SerializeField]
        private Sprite _normalMoneyImg;
        [SerializeField]
        private Sprite _fullMoneyImg;
        [Header("Parent to the figurine 3D Object")]
        [SerializeField]
        private Transform _staffParentModel;
        private GameObject _figurine;
        [Header("Pointer to energy slider bar")]
        [SerializeField]
        private Slider _energyBarSlider;

        /// <summary>
        /// Makes the full-coin animation start once per fill; Collect clears it when a harvest
        /// begins.
        /// </summary>
        private bool _moneyLimitFlag = false;

        private enum FigUIState
        {
            eDisabled,
            eBlur,
            eFocus
        };

        private FigUIState _currentState;
        /// <summary>
        /// True only while OnDrop's selection call runs. This lets the controller tell a drop from
        /// a tap and leave the tray open after a drop.
        /// </summary>
        private bool _wasDroped = false;
        public bool WasCardDroped { get { return _wasDroped; } }

        private void Awake()
        {
            _controller = GetComponent<FigurineSlotController>();
            _energyBar.gameObject.SetActive(false);
            _energyLbl.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces any figurine already spawned; a null prefab leaves the slot without one.
        /// </summary>
        public void ShowFigurine(GameObject figurinePrefab)
        {
            if (_figurine != null)
            {
                Destroy(_figurine);
            }
            if (figurinePrefab != null)
            {
                _figurine = Instantiate(figurinePrefab, _staffParentModel);
            }
        }

        public void UpdateStaffInfo(StaffCard staff, RosterItem pointer)
        {
            _backgroundRarity.color = Singleton<StaffCardBuilder>.Instance.GetRarityColor(staff.Rarity);
            _characterImage.sprite = staff.CardImage;
            _characterLevelText.text = pointer.Level.ToString();
            _characterTypeImage.sprite = Singleton<StaffCardBuilder>.Instance.GetTypeIcon(staff.Type);
        }

        /// <summary>
        /// The collect button replaces the energy bar once the cash reaches MinimalPercentToCollect
        /// percent of capacity, unless the slot is focused. With capacity 500 and 10 percent, that
        /// means 50 or more.
        /// </summary>
        public void UpdateUI()
        {
            if(_controller.SSData != null && _controller.SSData.CurrentCashGenerated >= _controller.MinimalPercentToCollect * _controller.MaxStaffCapacity / 100.0f && _currentState != FigUIState.eFocus)
            {
                _figurineAnimator.SetBool("isOpen", false);
                _collectBtn.SetActive(true);
                _energyBar.SetActive(false);
                if (!_moneyLimitFlag && _controller.CashGeneratedPercent >= 1f)
                {
                    _moneyLimitFlag = true;
                    _coinAnimator.SetBool("isFull", true);
                }
            }
            else
            {
                _coinAnimator.SetBool("isFull", false);
                _collectBtn.SetActive(false);
                _energyBar.SetActive(true);
            }
        }

        public void ChangeState(ESectorState newState, bool showLock)
        {
            switch (newState)
            {
                case ESectorState.eDisabled:
                    _emptyObject.SetActive(false);
                    _staffObject.SetActive(false);
                    // In the disabled state the blocked visual appears only when showLock is true.
                    _blockedObject.SetActive(showLock);
                    _currentState = FigUIState.eDisabled;
                    break;
                case ESectorState.eEmpty:
                    _blockedObject.SetActive(false);
                    _staffObject.SetActive(false);
                    _emptyObject.SetActive(true);
                    OnBlur();
                    break;
                case ESectorState.eAssigned:
                    _blockedObject.SetActive(false);
                    _emptyObject.SetActive(false);
                    _staffObject.SetActive(true);
                    OnBlur();
                    // The Assigned trigger fires before UpdateUI settles the collect button and
                    // the energy bar.
                    OnAssigned();
                    UpdateUI();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A second tap on the focused slot blurs it instead of refocusing. Focusing opens the
        /// staff tray and highlights the sector mesh.
        /// </summary>
        public void OnFocus()
        {
            if(_currentState == FigUIState.eFocus)
            {
                OnBlur();
                return;
            }
            SectorProtectionManager.Instance.ForceBlur();
            _figurineAnimator.SetBool("isOpen", true);
            _currentState = FigUIState.eFocus;
            _controller.ShowTray();
            _controller.ParentSector.meshPresenter.ManageSectorHighlight(true);
        }

        /// <summary>
        /// Returns early when already blurred, so repeated calls don't reset the animator or the
        /// highlight.
        /// </summary>
        public void OnBlur()
        {
            if(_currentState == FigUIState.eBlur)
            {
                return;
            }
            _currentState = FigUIState.eBlur;
            _figurineAnimator.SetBool("isOpen", false);
            _controller.ParentSector.meshPresenter.ManageSectorHighlight(false);
        }

        public void OnAssigned()
        {
            // Plays the assign animation only while the staff tray is open.
            if (StaffTrayWindowHandler.Instance.IsOpen)
            {
                _figurineAnimator.SetTrigger("Assigned");
            }
        }

        public void AddStaff()
        {
            // During onboarding, a blocker on this object can refuse the tap and show its
            // narrative instead of opening the tray.
            FTUEBlocker blocker = GetComponent<FTUEBlocker>();
            if (blocker != null && !blocker.CanClick())
            {
                FTUEManager.Instance.ShowBlockNarrative();
                return;
            }
            _figurineAnimator.SetTrigger("Tapped");
            _controller.ShowTray();
        }

        public void RemoveStaff()
        {
            _controller.DeselectStaff();
        }

        public void Collect()
        {
            //if we are in the process of collecting dont trigger 2 animations at the same time
            if (_coinAnimator.GetBool("hasToCollect")) { return; }

            // Below the collect threshold a tap focuses the slot instead: with 10 percent, a fill
            // of 0.08 opens the tray and 0.10 collects.
            if (_controller.CashGeneratedPercent < _controller.MinimalPercentToCollect / 100.0f)
            {
                //Shortcut to add staff to selected sector
                OnFocus();
                return;
            }
            
            VFXManager.Instance.ExecuteWorldUIParticleSystem(VFXId.SoftCurrency, _collectBtn.transform.position);
            _coinAnimator.SetBool("hasToCollect", true);
            _moneyLimitFlag = false;
            
            // The cash is paid out only after the harvest-out animation ends, so CollectCash uses
            // the amount held at that moment.
            StartCoroutine(WaitForAnimation(_coinAnimator, "CurrencyHarvestOut", () =>
            {
                _coinAnimator.SetBool("hasToCollect", false);
                _coinAnimator.SetBool("isFull", false);
                _controller.CollectCash();
            }));
        }

        /// <summary>
        /// Waits until layer 0 enters the named state, then waits for that state's length before
        /// calling onEndAnim. An empty name calls it at once.
        /// </summary>
        IEnumerator WaitForAnimation(Animator anim, string animationName, Action onEndAnim)
        {
            if (!string.IsNullOrEmpty(animationName))
            {
                while (!anim.GetCurrentAnimatorStateInfo(0).IsName(animationName))
                {
                    yield return null;
                }
                yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
            }
            onEndAnim();
        }

        public void OnDrop(PointerEventData eventData)
        {
            GameObject dragging = eventData.pointerDrag;
            // Only drags that carry a StaffCardController are handled; anything else dropped here
            // is ignored.
            StaffCardController controller = dragging.GetComponent<StaffCardController>();
            if (controller == null)
            {
                return;
            }
            _wasDroped = true;
            // Switches the tray's context to this slot first, so a card dragged while another slot
            // owned the tray is assigned here.
            StaffTrayWindowHandler.Instance.ChangeTriggeringContext(_controller);
            StaffTrayWindowHandler.Instance.SelectStaff(controller);
            _wasDroped = false;
        }
    }
}
