/*
 * Collection list card that picks one of three areas from the roster state: the level-up timer
 * while leveling, the cooldown timer while resting, or the duplicates count otherwise. It also
 * lights an upgrade highlight when enough duplicates are held below max level, and a claim marker
 * once the upgrade task has no time left. The base UpdateCard runs last to set the level text and,
 * when resting, the cooldown label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    /// <summary>
    /// Handles the information shown at the staff collection list
    /// </summary>
    public class CollectionStaffCardController : StaffCardController
    {
        [Header("Collection Card Elements")]
        [SerializeField]
        private Text _levelingTimer;
        [SerializeField]
        private Text _duplicatesText;

        [SerializeField]
        private GameObject _claimLvlUp;  //This member ready to claim 

        [SerializeField]
        private GameObject _duplicatesArea;
        [SerializeField]
        private GameObject _levelupArea;

        [SerializeField]
        private GameObject _canUpgradeHighlight;
        [SerializeField]
        private GameObject _cooldownArea;
        

        public override void Init(StaffMemberDatabase.StaffCard staff)
        {
            base.Init(staff);
        }

        public override void UpdateCard()
        {
			// At max level only the raw duplicate count is shown, because there is no next
			// requirement to display.
			if (IsMaxLevel)
			{
				this._duplicatesText.text = $"{Staff.RosterPointer.Duplicates}";
			}
			else
			{
				this._duplicatesText.text = $"{Staff.RosterPointer.Duplicates}/{Staff.DuplicatesToLevel(Staff.RosterPointer.Level)}"; 
			}

            if (Staff.RosterPointer.State == EStaffStatus.Leveling)
            {
                _levelingTimer.text = Staff.RosterPointer.UpgradeTask.GetTimeLeftText();
            }

            if (Staff.RosterPointer.State == EStaffStatus.Resting)
            {
                 _cooldownLbl.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
            }

            // Both flags come from the same state field, so at most one is true and exactly one of
            // the three areas is visible.
            bool leveling = Staff.RosterPointer.State == EStaffStatus.Leveling;
            bool cooldown = Staff.RosterPointer.State == EStaffStatus.Resting;

            _levelupArea.SetActive(leveling && !cooldown);
            _levelingTimer.gameObject.SetActive(leveling && !cooldown);

            _duplicatesArea.SetActive(!leveling && !cooldown);
            _duplicatesText.gameObject.SetActive(!leveling && !cooldown);
            
            _cooldownArea.SetActive(!leveling && cooldown);
            _cooldownLbl.gameObject.SetActive(!leveling && cooldown);
            // Example: 5 duplicates against a requirement of 5 lights the highlight, unless the
            // card is already at max level.
            _canUpgradeHighlight.SetActive(Staff.RosterPointer.Duplicates >= Staff.DuplicatesToLevel(Staff.RosterPointer.Level)  && !IsMaxLevel);

            // The claim marker depends only on the upgrade task, not on the state; with no task it
            // stays hidden.
            bool finishedLeveling = Staff.RosterPointer.UpgradeTask != null && Staff.RosterPointer.UpgradeTask.TimeLeft <= System.TimeSpan.Zero;
            _claimLvlUp.SetActive(finishedLeveling);
            

            // Called last, so the base class sets the level text and writes the cooldown label
            // again for a resting member.
            base.UpdateCard();
        }
    }
}
