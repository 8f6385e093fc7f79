/*
 * Tray card whose overlays follow a single feedback state set by ShowFeedback. Each state switches
 * its own overlay, hides or shows the toggled info objects and decides the level-up button, and
 * the seven named states mark the card as blocked. The level-up button appears only below max
 * level, after the tutorial's level-up step, and when enough duplicates are held or a value is
 * forced; in the None state the type icon swaps with it. Update polls timers per state and asks
 * the tray to refresh once a resting member's fatigue ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    /// <summary>
    /// Used in the tray window. Minimal staff card shows character info, energy/alert info, and indicative feedback of card state.
    /// </summary>
    public class TrayMinimalStaffController : StaffCardController
    {
        [Header("Tray feedback")]
        [SerializeField]
        private GameObject _energyFeedback;
        [SerializeField]
        private Animator _energyStateAnimator;
        [SerializeField]
        private GameObject _levelUpFeedback;
        [SerializeField]
        private GameObject _selectedFeedback;
        [SerializeField]
        private GameObject _busyFeedback;
        [SerializeField]
        private GameObject _invalidFeedback;

        [Header("Information objects")]
        [SerializeField]
        private Text _energyAmountText;
        [SerializeField]
        private Text _confirmEnergyAmountText;
        [SerializeField]
        private Text _energyRefillButtonText;

        [SerializeField]
        private Text _energyTimeText;
        [SerializeField]
        private Text _confirmCooldownTimerText;


        [SerializeField]
        private Slider _energyRefillSlider;
        [SerializeField]
        private GameObject[] _objectsToToggle;
        [SerializeField]
        public Button _energyRefillConfirmButton;

        [SerializeField]
        public Button _energyCancelButton;

        [SerializeField]
        public Button _levelUpButton;

        [SerializeField]
        public GameObject _staffTypeObj;

        private StaffFeedbackState _currentState;
        public Animator EnergyStateAnimator => _energyStateAnimator;

        private bool _blocked;
        public bool IsBlocked => _blocked;

        //Feedback states properties
        public bool Energy => _currentState == StaffFeedbackState.Energy;
        public bool EnergyConfirmation => _currentState == StaffFeedbackState.EnergyConfirm;
        public bool Resting => _currentState == StaffFeedbackState.Resting;
        public bool Selected => _currentState == StaffFeedbackState.Selected;
        public bool Level => _currentState == StaffFeedbackState.Level;
        public bool Busy => _currentState == StaffFeedbackState.Busy;
        public bool Invalid => _currentState == StaffFeedbackState.Invalid;

        public void ShowFeedback(StaffFeedbackState currentState = StaffFeedbackState.None)
        {
            _currentState = currentState;

            //This status carries a visual element that requires interaction to dismiss, thus it can't be overriden
            //by other statuses
            _blocked = (Energy || EnergyConfirmation || Selected || Busy || Invalid || Level || Resting);

            // One energy overlay serves the energy, confirm and resting states.
            _energyFeedback.SetActive(Energy || EnergyConfirmation || Resting);

            _selectedFeedback.SetActive(Selected);
            _busyFeedback.SetActive(Busy); //Nested
            _invalidFeedback.SetActive(Invalid);
            _levelUpFeedback.SetActive(Level);


            //All the exclusive interactable objects should be turned off
            _energyAmountText.gameObject.SetActive(false);
            _energyRefillSlider.gameObject.SetActive(false);
            _confirmEnergyAmountText.gameObject.SetActive(false);
            switch (_currentState)
            {
                // Energy and Resting play the energy animation and leave the level-up button to
                // the duplicates rule.
                case StaffFeedbackState.Energy:
                case StaffFeedbackState.Resting:
                    TriggerEnergyAnimation("Energy");
                    ToggleElements(false);
                    ToggleLevelUpButton();
                    break;
                // These states force the level-up button off.
                case StaffFeedbackState.Selected:
                case StaffFeedbackState.EnergyConfirm:
                case StaffFeedbackState.Level:
                case StaffFeedbackState.Busy:
                    ToggleLevelUpButton(false);
                    ToggleElements(false);
                    break;
                case StaffFeedbackState.Invalid:
                    ToggleLevelUpButton();
                    ToggleElements(false);
                    break;
                // None, or any state not listed, shows the toggled info objects again.
                default:
                    ToggleElements(true);
                    ToggleLevelUpButton();
                    break;
            }

            // Redraws the base card after the overlays are set.
            UpdateCard();
         }

        private void ToggleElements(bool active)
        {
            foreach (var obj in _objectsToToggle)
            {
                obj.SetActive(active);
            }
        }

        private void ToggleLevelUpButton(bool? forceValue = null)
        {
            bool invertBool = false;

            // At max level or before the tutorial's level-up step, the button stays hidden and the
            // type icon shows, whatever the state or forced value.
            if (IsMaxLevel || Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_CardLevelUpStep)
            {
                _levelUpButton.gameObject.SetActive(false);

                _staffTypeObj.SetActive(true);
                return;
            }

            if(forceValue.HasValue)
            {
                // Both enabled and active follow the forced value, which overrides the duplicates
                // rule.
                _levelUpButton.enabled = forceValue.Value;
                _levelUpButton.gameObject.SetActive(forceValue.Value);
                invertBool = !forceValue.Value;
            }
            else
            {
                // Example: 4 duplicates against a requirement of 4 shows the button, while 3 hides
                // it.
                bool setActive = Staff.DuplicatesToLevel(Staff.RosterPointer.Level) <= Staff.RosterPointer.Duplicates;
                _levelUpButton.enabled = setActive;
                _levelUpButton.gameObject.SetActive(setActive);

                invertBool = !setActive;
            }    

            // Only in the None state does the type icon swap with the button; other states leave
            // the icon as it was.
            if(_currentState == StaffFeedbackState.None)
            {
                _staffTypeObj.SetActive(invertBool);
            }
        }

        public void TriggerEnergyAnimation(string paramName)
        {
            _energyStateAnimator.SetTrigger(paramName);
        }

        protected override void Update()
        {
            if (Staff == null)
                return;

            // While confirming, the timer and refill price are rewritten every frame, since both
            // depend on the current time.
            if (EnergyConfirmation)
            {
                _confirmCooldownTimerText.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                _energyRefillButtonText.text = Staff.GoldToRecoverFatigue.ToString();
            }
            else if (Resting)
            {
                // Resting bypasses the base Update, so here only the label ticks until
                // CheckFatigue reports the fatigue is over.
                if (!Staff.RosterPointer.CheckFatigue())
                {
                    _cooldownLbl.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                }
                else
                {
                    //Fatigue was just completed it's time to refresh the card
                    Singleton<StaffTrayWindowHandler>.Instance.Refresh();
                }
            }
            else
            {
                // Every other state falls back to the base polling.
                base.Update();
            }
        }
    }
}
