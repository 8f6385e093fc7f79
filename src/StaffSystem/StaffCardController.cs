/*
 * Base for all staff cards. Init stores the card data, hides the legacy energy widgets, sets the
 * portrait, type icon and rarity-coloured backgrounds, checks fatigue and then calls the virtual
 * UpdateCard. Update polls each frame and redraws only while a resting card is still fatigued, or
 * when a leveling card's timer has changed its seconds. Resuming the app or enabling the object
 * runs the fatigue check again, and subclasses override UpdateCard, usually calling this one for
 * the level text.
 */
using TimeManagement;
using UnityEngine;
using UnityEngine.UI;

namespace StaffSystem
{
    /// <summary>
    /// Base class that handles common behaviour for all card types.
    /// </summary>
    public class StaffCardController : MonoBehaviour
    {
        public StaffMemberDatabase.StaffCard Staff { get; private set; }

        /// <summary>
        /// True at or above the configured max level; Staff must be set before this is read.
        /// </summary>
        public bool IsMaxLevel => Staff.RosterPointer.Level >= GlobalConfigManager.Instance.Staff.MaxStaffLevel;

        [SerializeField]
        protected Image _characterImage;
        [SerializeField]
        protected Image _characterTypeImage;

        [SerializeField]
        [System.Obsolete]
        protected Slider _energyBar;
        [SerializeField]
        [System.Obsolete]
        protected Text _energyLbl;

        [SerializeField]
        protected Text _cooldownLbl;
        [SerializeField]
        protected Text _levelText;

        [SerializeField]
        protected Image[] _customizedBackground;

        public virtual void Init(StaffMemberDatabase.StaffCard staff)
        {
            // Staff is assigned first because CheckForTimeRegeneration and UpdateCard both read
            // it.
            Staff = staff;

            //Make sure the card isn't showing any energy information
            if(_energyBar != null)
                _energyBar.gameObject.SetActive(false);

            if (_energyLbl != null)
                _energyLbl.gameObject.SetActive(false);



            _characterImage.sprite = staff.CardImage;
            _characterTypeImage.sprite = Singleton<StaffCardBuilder>.Instance.GetTypeIcon(staff.Type);

            CheckForTimeRegeneration();

            Color newColor = Singleton<StaffCardBuilder>.Instance.GetRarityColor(staff.Rarity);
            // Every background image gets the same rarity colour.
            foreach(Image bkGround in _customizedBackground)
            {
                bkGround.color = newColor;
            }            

            // Virtual call, so the subclass's UpdateCard runs here after all the shared visuals
            // are set.
            UpdateCard();
        }

		/// <summary>
		/// This method was used to check if it was necessary to update the energy of a card.
		/// Something that no longer exists with staff cards.
		/// This stays to fix the update order, for when we introduce the fatigue mechanic.
		/// </summary>
        protected virtual void CheckForTimeRegeneration()
        {
            if (Staff == null)
                return;

			if (Staff.RosterPointer.State == EStaffStatus.Resting)
            {
				Staff.RosterPointer.CheckFatigue();
            }
        }

		protected virtual void OnApplicationPause(bool pause)
        {
            // Only resuming from pause triggers the check; pausing itself does nothing.
            if (!pause)
            {
                CheckForTimeRegeneration();
            }
        }

        protected virtual void OnEnable()
        {
            // Before Init, Staff is null and the check is skipped.
            if (Staff != null)
                CheckForTimeRegeneration();
        }

        protected virtual void Update()
        {
            if (Staff == null)
                return;

			// CheckFatigue returning false means the member is still fatigued, so the card redraws
			// every frame during the cooldown.
			if (Staff.RosterPointer.State == EStaffStatus.Resting && !Staff.RosterPointer.CheckFatigue())
            {
                UpdateCard();
            }

            // Leveling cards redraw only when the upgrade task reports a changed second, not on
            // every frame.
            if(Staff.RosterPointer.State == EStaffStatus.Leveling && Staff.RosterPointer.UpgradeTask.HaveSecondsChanged())
            {
                UpdateCard();
            }
        }

        public virtual void UpdateCard()
        {
            _levelText.text = Staff.RosterPointer.Level.ToString();

            // Only Resting does any work; Inactive and all other states leave the cooldown label
            // as it is.
            switch (Staff.RosterPointer.State)
            {
                case EStaffStatus.Inactive:
                    break;
                case EStaffStatus.Resting:
                    if(_cooldownLbl != null)
                    {
						_cooldownLbl.text = Staff.RosterPointer.TimeLeftToRecoverFromFatigue();
                    }

                    break;
            }
        }
    }
}
