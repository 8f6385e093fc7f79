/*
 * Detail card for one staff member. Init adds the name and bonus values and, for a resting member,
 * fetches the cooldown animator and opens the cooldown area. Update keeps the cooldown and confirm
 * texts ticking while fatigued and hides the area in any other state. The refill flow is
 * ShowQuickRefillConfirm followed by CancelQuickRefill or BuyQuickRefill; a purchase spends hard
 * currency through the player profile, then waits for the outro animation before hiding the area.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    public class StaffDetailCardController : StaffCardController
    {
        [SerializeField]
        protected Text _characterName;

        [SerializeField]
        protected Image _duplicatesBar;
        [SerializeField]
        protected Text _duplicatesLbl;

        [SerializeField]
        protected GameObject _cooldownArea;

        /// <summary>
        /// Set only when Init sees a resting member, and the refill methods rely on it being set.
        /// </summary>
        Animator _cooldownAnim;

        [SerializeField]
        protected Text _cooldownConfirmText;
        [SerializeField]
        protected Text _cooldownConfirmPriceText;


        //Bonus area
        [SerializeField]
        [Tooltip("Hints granted")]
        protected Text _bonus1;
        [SerializeField]
        [Tooltip("Base Score Multiplier")]
        protected Text _bonus2;
        [SerializeField]
        [Tooltip("Reputation Multiplier")]
        protected Text _bonus3;


        public override void Init(StaffMemberDatabase.StaffCard staff)
        {
            base.Init(staff);

            _characterName.text = staff.Name;

            // Example: 2 hints shows "+2", and a score multiplier of 1.5 shows "x1.5".
            _bonus1.text = $"+{staff.HintsGranted}";
            _bonus2.text = $"x{staff.ScoreMultiplier}";

            // Only the part above 1 is shown, as a percentage; a multiplier of 1.25 becomes
            // "+25%".
            float extraBonus = staff.ReputationMultiplier - 1f;
            _bonus3.text = $"+{extraBonus:#0%}";

            if (staff.RosterPointer.State == EStaffStatus.Resting)
            {
                _cooldownAnim = _cooldownArea.GetComponent<Animator>();

                _cooldownLbl.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                _cooldownArea.SetActive(true);
            }
        }

        protected override void Update()
        {
            // This replaces the base polling entirely, so a leveling card gets no per-second
            // redraw here.
            if (Staff.RosterPointer.State == EStaffStatus.Resting)
            {
                if (!Staff.RosterPointer.CheckFatigue())
                {
                    _cooldownLbl.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                    _cooldownConfirmText.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                    _cooldownConfirmPriceText.text = Staff.GoldToRecoverFatigue.ToString();
                }
            }
            else
            {
                // Any state other than resting hides the cooldown area on every frame.
                _cooldownArea.SetActive(false);
            }
        }

        public override void UpdateCard()
        {
            // Same test as IsMaxLevel, written inline.
            bool maxLvl = Staff.RosterPointer.Level >= GlobalConfigManager.Instance.Staff.MaxStaffLevel;

            _levelText.text = Staff.RosterPointer.Level.ToString();

            int requirement = Staff.DuplicatesToLevel(Staff.RosterPointer.Level);
            if (maxLvl)
            {
                _duplicatesLbl.text = $"{Staff.RosterPointer.Duplicates}";
                // At max level the bar is shown full and the label leaves out the requirement.
                _duplicatesBar.fillAmount = 1f;
            }
            else
            {
                _duplicatesLbl.text = $"{Staff.RosterPointer.Duplicates}/{requirement}";
                // Example: 2 duplicates of a requirement of 4 fills the bar halfway.
                _duplicatesBar.fillAmount = (float)Staff.RosterPointer.Duplicates / requirement;
            }
        }

        /// <summary>
        /// Left empty, so Init and the enable and resume hooks do no fatigue check for detail
        /// cards.
        /// </summary>
        protected override void CheckForTimeRegeneration()
        {
            
        }

        public void ShowQuickRefillConfirm()
        {
            _cooldownConfirmPriceText.text = Staff.GoldToRecoverFatigue.ToString();
            _cooldownAnim.SetTrigger("EnergyConfirm");
        }
        public void CancelQuickRefill()
        {
            _cooldownAnim.SetTrigger("Cancel");
        }
        public void BuyQuickRefill()
        {
            int cost = Staff.GoldToRecoverFatigue;

            // The purchase needs the hard currency balance to cover the cost; otherwise the
            // store's not-enough popup is shown and nothing is spent.
            if(cost <= Singleton<PlayerProfile>.Instance.HardC)
            {
                Singleton<PlayerProfile>.Instance.RemoveStaffFatigue(this.Staff.UID, cost);
                StartCoroutine(WaitForAnimationToRefresh());
            }
            else
            {
                StoreSceneController.DisplayNotEnoughHCPopUp();
            }            
        }

        IEnumerator WaitForAnimationToRefresh(System.Action onRefillComplete = null)
        {
            _cooldownAnim.SetTrigger("RefillOutro");
            // Waits frame by frame until the animator reaches the outro state, then for that
            // state's length, before hiding the area.
            while (!_cooldownAnim.GetCurrentAnimatorStateInfo(0).IsName("EnergyOutro"))
                yield return null;

            yield return new WaitForSeconds(_cooldownAnim.GetCurrentAnimatorStateInfo(0).length);
            _cooldownArea.SetActive(false);

            // The callback is optional, and BuyQuickRefill passes none.
            if (onRefillComplete != null)
                onRefillComplete();
        }
    }
}
