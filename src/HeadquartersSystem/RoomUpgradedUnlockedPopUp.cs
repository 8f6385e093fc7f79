using System;
using UnityEngine;
using UnityEngine.UI;

namespace HeadquartersSystem
{
    /// <summary>
    /// Pop up displayed when a room has been upgraded, it shows the next possible upgrade and it's progess to unlock
    /// </summary>
    public class RoomUpgradedUnlockedPopUp : PopupHandler
    {

        [SerializeField]
        private Text _roomTitle = null;
        [SerializeField]
        private Text _nextUpgradeDesc = null;
        [SerializeField]
        private Image _roomUnlocked = null;


        /// <summary>
        /// nextUpgradeDesc must contain {0}, which receives nextUpgradeDescAmount.
        /// </summary>
        public void Show(string roomTitle, string nextUpgradeDesc, string nextUpgradeDescAmount, Sprite roomUnlocked, Action onConfirm,Action onClose)
        {
            _roomTitle.text = roomTitle; 
            _nextUpgradeDesc.text = String.Format(nextUpgradeDesc, nextUpgradeDescAmount);

            // A null sprite keeps whatever image the prefab already shows.
            if(roomUnlocked != null)
                _roomUnlocked.sprite = roomUnlocked;

            // The title is passed as empty because it has already been set above.
            base.Show(string.Empty, onConfirm, onClose);
        }

    }
}
