/*
 * Confirmation model adding room title, next-upgrade description strings and the unlocked room's
 * sprite.
 */
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class RoomUpgradeUnlockedPopUpModel : GenericConfirmationPopupModel
{
    public string RoomTitle;
    public string NextUpgradeDesc;
    public string NextUpgradeDescAmount;

    public Sprite RoomUnlocked;
}
