using System;
using System.Collections.Generic;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace HeadquartersSystem
{
    /// <summary>
    /// Contains main data structure to populate the upgraded room unlocked pop up
    /// </summary>
    public class RoomUpgradeReadySceneModel : SceneModel
    {
        /// <summary>
        /// Holds the data for RoomUpgradedUnlockedPopUp. The description key takes
        /// NextUpgradeDescAmount as its argument.
        /// </summary>
        public string RoomNameKey = string.Empty;
        public string RoomImagePath = string.Empty;
        public string NextUpgradeDescKey = string.Empty;
        public int NextUpgradeDescAmount;
        public int LevelAchieved;
        public Sprite LatestUpgradeImage;
        public List<Sprite> NextUpgradeImages = new List<Sprite>();
        public Action OnClose = null;
    }
}
