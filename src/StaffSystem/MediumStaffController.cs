/*
 * Tray card that, after the base card update, colours three bonus icons: hints when any are
 * granted, score when its multiplier exceeds 1, and reputation when its multiplier exceeds 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    /// <summary>
    /// Used for the staff trays when you are selecting a new staff.
    /// </summary>
    public class MediumStaffController : StaffCardController
    {
        [Header("Medium Card Properties")]
        [SerializeField]
        private Text _energyInfoText;

        [SerializeField]
        private Image[] _bonusImages;

        [SerializeField]
        private Color _activeColor;
        [SerializeField]
        private Color _inactiveColor;
    

        public override void Init(StaffMemberDatabase.StaffCard staff)
        {
            base.Init(staff);
        }

        public override void UpdateCard()
        {
            base.UpdateCard();
         
            // The icon array needs at least three entries, in the order hints, score, reputation.
            _bonusImages[0].color = Staff.HintsGranted > 0 ? _activeColor : _inactiveColor;
            _bonusImages[1].color = Staff.ScoreMultiplier > 1 ? _activeColor : _inactiveColor;
            _bonusImages[2].color = Staff.ReputationMultiplier > 1 ? _activeColor : _inactiveColor;
        }
    }
}
