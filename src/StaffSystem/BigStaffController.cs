/*
 * Large staff card that builds on the medium card with name, type label and duplicates progress;
 * Init fills the name and type once, and UpdateCard redraws the level progress each time the base
 * card updates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    public class BigStaffController : MediumStaffController
    {
        [SerializeField]
        private Text _characterName;
        [SerializeField]
        private Text _levelInfoText;
        [SerializeField]
        private Slider _levelSlider;
        [SerializeField]
        private Text _characterTypeText;
        [SerializeField]
        private Text _statisticsText;

        public override void Init(StaffMemberDatabase.StaffCard staff)
        {
            base.Init(staff);

            _characterName.text = staff.Name;
            _characterTypeText.text = staff.Type.ToString();
        }

        public override void UpdateCard()
        {
            base.UpdateCard();

            // Progress is duplicates over the requirement for the current level; for example 3
            // duplicates of 5 shows "3/5" and sets the slider to 0.6.
            int requirement = Staff.DuplicatesToLevel(Staff.RosterPointer.Level);
            _levelInfoText.text = $"{Staff.RosterPointer.Duplicates}/{requirement}";
            _levelSlider.value = (float)Staff.RosterPointer.Duplicates / requirement;
            _statisticsText.text = "0";
        }
    }
}
