/*
 * Keeps the saved per-room headquarters progress and the solved-case count that gates room
 * upgrades, and turns changes in them into popups. After the splash loader's post-load event,
 * InitializeRoomData adds a profile for every room in MainDatabase that the save does not already
 * hold. Upgrades then move through OnRoomUpgradeStarted and OnRoomUpgradeFinished, and each of
 * these ends in a save. Solved cases go through OnNewCrimeSolved, which may call
 * CheckForUpgradeUnlock to add an unlock popup scene. A finished upgrade builds an upgrade-ready
 * model that waits in _nextUpgradeReadyScene, and these models are shown one at a time, with the
 * next one appearing when the current popup closes.
 */
using SaveSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using ApplangaSDK.Unity;

namespace HeadquartersSystem
{
    public class HeadquartersManager : Singleton<HeadquartersManager>
    {
        /// <summary>
        /// Saved room profiles keyed by room ID. InitializeRoomData adds an entry for each room in
        /// the database that is missing after the save loads, so a room ID that is absent from
        /// MainDatabase finds nothing here.
        /// </summary>
        [SaveData]
        private Dictionary<string, RoomProfileData> _roomData = new Dictionary<string, RoomProfileData>();
        /// <summary>
        /// Room database asset. Its RoomsDatabase dictionary supplies the room IDs and the
        /// per-level asset alternatives that this class indexes by room level.
        /// </summary>
        public RoomConfigurationData MainDatabase;
        /// <summary>
        /// Returns the field itself, so callers see later changes to the saved profiles.
        /// </summary>
        public Dictionary<string, RoomProfileData> RoomData => _roomData;
        /// <summary>
        /// Running total of solved cases, persisted. It is compared against each unlock
        /// definition's MinAmountOfTotalCasesToUnlock.
        /// </summary>
        [SaveData]
        private int _totalCrimesSolvedForUpgradeUnlocks;
        /// <summary>
        /// Case total at which the last unlock popup fired. CheckForUpgradeUnlock needs the current
        /// total to be above it, so the same total cannot announce an unlock twice.
        /// </summary>
        [SaveData]
        private int _amountOfSolvedCasesOnLastUpgradeNotification;

        // Once a new building is unlocked or a building completes an upgrade, a popup will show with explanation of its prospective purpose.
        // These queues are necesary in order to properly sequence their display, as well as when the player is in the middle of a mission or any other popup queue.
        private Queue<RoomUpgradeReadySceneModel> _nextUpgradeReadyScene = new Queue<RoomUpgradeReadySceneModel>();

        /// <summary>
        /// Localization key for the popup text used when a further unlock still follows.
        /// </summary>
        private const string c_upgradePreviewDescKey = "UI.HQReward.NextReward";
        /// <summary>
        /// Localization key used when the unlock just reached is the final entry of the global
        /// unlock list.
        /// </summary>
        private const string c_upgradeDoneDescKey = "UI.HQReward.Completed";

        /// <summary>
        /// Room setup is tied to the splash loader's post-load event instead of running during
        /// Awake.
        /// </summary>
        protected override void onAwake()
        {
            SplashSceneLoader.OnPostLoad += OnPostLoad;
        }

        private void OnPostLoad()
        {
            InitializeRoomData();
        }

        /// <summary>
        /// Used as the confirm action of the unlock popup, so accepting that popup takes the player
        /// to the headquarters main scene.
        /// </summary>
        public void LoadHeadquartersScene()
        {
            SceneManagement.SceneModel model = new SceneManagement.SceneModel();
            model.sceneIndex = SceneManagement.SceneIndexEnum.HeadquartersMain;

            Singleton<SceneManagement.SceneTransitionManager>.Instance.LoadScene(SceneManagement.SceneIndexEnum.HeadquartersMain, new SceneManagement.SceneModel());
        }

        private void InitializeRoomData()
        {
            // First initialization of each room data, includes default system configuration.
            foreach (var currentRoomData in MainDatabase.RoomsDatabase.Values)
            {
                // Profiles already in the save are left as they are, so loaded progress is kept
                // and only rooms new to the database get a fresh profile.
                if (!_roomData.ContainsKey(currentRoomData.ID))
                {
                    var id = currentRoomData.ID;
                    RoomProfileData roomData = new RoomProfileData(id);
                    // Reads the new profile's level right after construction, so the starting
                    // level's list of alternatives becomes its initial asset selection.
                    roomData.InitRoomAssetSelection(currentRoomData.UpgradeAssetsConfiguration[roomData.level].RoomElementAlternativePath);
                    _roomData.Add(currentRoomData.ID, roomData);
                }
            }

            // Saves even when no room was added.
            SaveData();
        }

        /// <summary>
        /// An unknown roomId skips the upgrade but still saves. The same next-level index is used
        /// in both the global timing config and the local asset config, so both need an entry for
        /// level + 1.
        /// </summary>
        public void OnRoomUpgradeStarted(string roomId, int upgradeOptionSelected)
        {
            RoomProfileData roomData = null;
            if (_roomData.TryGetValue(roomId, out roomData))
            {
                RoomConfigurationData.RoomBaseConfiguration configData = GetRoomConfiguration(roomId);

                // Room upgrads are in range of [0 - (level count)], upgrade in 0 is initial state of the room (created when instantiating the room for first time).
                // This means, when checking for values in the configuration data to determine the next upgrade information, we will want to account for the next level. 
                // Example: Room is Level 0, we retrieve the next config data (next level) in order to determine what assets are being used for next upgrade. 
                int NextLevelConfig = roomData.level + 1;

                RoomUpgradeConfigDefinition roomConfigFromGlobal = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomDef(roomId);
                int secondsToCompleteUpgrade = roomConfigFromGlobal.UpgradeConfiguration[NextLevelConfig].SecondsToCompleteUpgrade;
                // upgradeOptionSelected indexes that level's alternatives. For example, with a
                // level 1 room and option 0, index 2 is read from both configs and the first path
                // listed there is chosen.
                string assetSelected = configData.UpgradeAssetsConfiguration[NextLevelConfig].RoomElementAlternativePath[upgradeOptionSelected];
                roomData.StartUpgrade(assetSelected, secondsToCompleteUpgrade);
            }

            SaveData();
        }

        public void OnRoomUpgradeFinished(string roomId)
        {
            RoomProfileData roomData = null;
            if (_roomData.TryGetValue(roomId, out roomData))
            {
                // Only a profile in the Upgrading state is applied, so a second call for the same
                // room does nothing except save.
                if (roomData.state == ERoomState.Upgrading)
                {
                    roomData.ApplyUpgrade();
                    // The level is read after ApplyUpgrade, so the popup describes the level just
                    // reached.
                    OnNewUpgradeFinished(roomId, roomData.level);
                }
            }

            SaveData();
        }

        /// <summary>
        /// Writes this manager's [SaveData] fields and flushes them at once. Every method here that
        /// changes state finishes by calling this.
        /// </summary>
        public void SaveData()
        {
            SaveDataManager.Instance.PartialSave(this);
            SaveDataManager.Instance.Flush();
        }

        /// <summary>
        /// On a miss, TryGetValue sets data to the default struct, so the caller gets a
        /// configuration with null ID, keys and arrays instead of an exception.
        /// </summary>
        public RoomConfigurationData.RoomBaseConfiguration GetRoomConfiguration(string roomId)
        {
            RoomConfigurationData.RoomBaseConfiguration data = new RoomConfigurationData.RoomBaseConfiguration();
            if (MainDatabase.RoomsDatabase.TryGetValue(roomId, out data))
            {
                return data;
            }

            return data;
        }

        // <summary>
        /// Called each time a case has been solved, increments the amount of cases solved and checks for unlocks if desired.
        /// </summary>
        public void OnNewCrimeSolved(bool checkForUpgradeUnlock)
        {
            // The total grows even when no check is requested, so any later CheckForUpgradeUnlock
            // compares against the full count.
            _totalCrimesSolvedForUpgradeUnlocks++;

            if (checkForUpgradeUnlock)
            {
                CheckForUpgradeUnlock();
            }

            SaveData();
        }

        public int GetTotalCrimesSolved()
        {
            return _totalCrimesSolvedForUpgradeUnlocks;
        }

        // DEV CLIENT ONLY
        public void ForceInitialTotalCrimesSolved()
        {
            // Sets the total directly, without saving or checking for unlocks.
            _totalCrimesSolvedForUpgradeUnlocks = 1;
        }

        /// <summary>
        /// Returns the room's unlock definitions whose LevelUnlocked is above the room's current
        /// level. A room with no profile gets the global list unfiltered, and a null list is passed
        /// straight through.
        /// </summary>
        private List<RoomUpgradeUnlockConfigDefinition> GetAvailableRoomUpgrades(string roomId)
        {
            RoomProfileData roomData = null;
            List<RoomUpgradeUnlockConfigDefinition> upgradesForRoom = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.GetHQRoomUpgradeUnlocksDef(roomId);
            if (upgradesForRoom != null && upgradesForRoom.Count > 0 && _roomData.TryGetValue(roomId, out roomData))
            {
                // Check if room has already completed an upgrade to remove it from available.
                upgradesForRoom = upgradesForRoom.FindAll(x => x.LevelUnlocked > roomData.level);
            }

            return upgradesForRoom;
        }

        public bool HasAnyRoomUpgradeAvailable()
        {
            foreach (var roomId in _roomData.Keys)
            {
                List<RoomUpgradeUnlockConfigDefinition> upgradesForRoom = GetAvailableRoomUpgrades(roomId);
                // Only the first remaining entry is compared, so the order in the config decides
                // the threshold. For example, entries at 3 and 8 cases with the room at level 0
                // and 5 cases solved give true, because the first entry needs 3.
                if (upgradesForRoom != null && upgradesForRoom.Count > 0 && _totalCrimesSolvedForUpgradeUnlocks >= upgradesForRoom[0].MinAmountOfTotalCasesToUnlock)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasRoomUpgradeAvailable(string roomId)
        {
            List<RoomUpgradeUnlockConfigDefinition> upgradesForRoom = GetAvailableRoomUpgrades(roomId);
            // Same test as HasAnyRoomUpgradeAvailable, applied to one room.
            if (upgradesForRoom != null && upgradesForRoom.Count > 0 && _totalCrimesSolvedForUpgradeUnlocks >= upgradesForRoom[0].MinAmountOfTotalCasesToUnlock)
            {
                return true;
            }

            return false;
        }

        public bool HasRoomUpgradeInProgress(string roomId)
        {
            RoomProfileData roomData = null;
            if (_roomData.TryGetValue(roomId, out roomData))
            {
                // A room counts as in progress whenever its profile holds an upgrade task,
                // whatever state that task is in.
                if (roomData.GetUpgradeTask() != null)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasAnyRoomUpgradeFinished()
        {
            foreach (var roomData in _roomData.Values)
            {
                // A task counts as finished either by its state or while it is still InProgress
                // with its timer at or below zero, so an expired timer counts before its state
                // changes.
                if (roomData.GetUpgradeTaskState() == ERoomUpgradeState.Finished || (roomData.GetUpgradeTaskState() == ERoomUpgradeState.InProgress && roomData.GetUpgradeTask().TimeLeft <= TimeSpan.Zero))
                {
                    return true;
                }
            }

            return false;
        }

        public int GetRemainingCasesToUnlockRoomUpgrade(string roomId)
        {
            int currentCasesNeededForUpgrade = 0;
            List<RoomUpgradeUnlockConfigDefinition> upgradesForRoom = GetAvailableRoomUpgrades(roomId);
            // The result is 0 when no unlock remains, and it goes negative once the total passes
            // the threshold. For example, a threshold of 8 with 5 solved gives 3, and with 10
            // solved gives -2.
            if (upgradesForRoom != null && upgradesForRoom.Count > 0)
            {
                currentCasesNeededForUpgrade = upgradesForRoom[0].MinAmountOfTotalCasesToUnlock;
                currentCasesNeededForUpgrade -= _totalCrimesSolvedForUpgradeUnlocks;
            }

            return currentCasesNeededForUpgrade;
        }

        // We pick the next crimes needed for unlock, regardless of the HQ room id, since its not shown for each room, but as an overall allway.
        public int GetRemainingCasesToNextUpgrade()
        {
            int currentCasesNeededForUpgrade = 0;
            var lastUnlockConfig = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.HQUpgradeUnlockConfiguration;
            int countOfUpgrades = lastUnlockConfig.Count;

            // Walks the global unlock list in order and stops at the first threshold not yet
            // reached. For example, thresholds 3, 8 and 15 with 5 solved give 8 - 5 = 3, and any
            // total of 15 or more gives 0.
            for (int i = 0; i < countOfUpgrades; i++)
            {
                if (_totalCrimesSolvedForUpgradeUnlocks < lastUnlockConfig[i].MinAmountOfTotalCasesToUnlock)
                {
                    currentCasesNeededForUpgrade = lastUnlockConfig[i].MinAmountOfTotalCasesToUnlock - _totalCrimesSolvedForUpgradeUnlocks;
                    break;
                }
            }

            return currentCasesNeededForUpgrade;
        }

        public bool CheckForUpgradeUnlock()
        {
            // No unlock popup is shown before the prologue case conclusion step of the first-time
            // flow.
            if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_PrologueCaseConclusionStep)
            {
                return false;
            }

            var lastUnlockConfig = Singleton<GlobalConfigManager>.Instance.HQRoomsConfiguration.HQUpgradeUnlockConfiguration;
            int countOfUpgrades = lastUnlockConfig.Count;
            for (int i = 0; i < countOfUpgrades; i++)
            {
                var upgradeData = lastUnlockConfig[i];
                RoomProfileData roomData = null;
                _roomData.TryGetValue(upgradeData.UnlockedRoomID, out roomData);

                // Skips entries whose room has already reached the level they unlock.
                if (roomData.level < upgradeData.LevelUnlocked)
                {
                    // The total must equal the threshold exactly, so the popup fires only on the
                    // check made when the count lands on it. The second condition stops a repeat
                    // at the same total.
                    if (upgradeData.MinAmountOfTotalCasesToUnlock == _totalCrimesSolvedForUpgradeUnlocks && _totalCrimesSolvedForUpgradeUnlocks > _amountOfSolvedCasesOnLastUpgradeNotification)
                    {
                        RoomConfigurationData.RoomBaseConfiguration newRoom = GetRoomConfiguration(upgradeData.UnlockedRoomID);
                        string nextLevelDescription = string.Empty;
                        int nextLevelUnlocksAfterXCases = 0;

                        // The preview comes from the next entry in the global list, which may
                        // belong to another room. For example, thresholds 3 and 8 with 3 cases
                        // solved give an amount of 5.
                        int nextUpgradeIndex = i + 1;
                        if (nextUpgradeIndex < countOfUpgrades)
                        {
                            RoomUpgradeUnlockConfigDefinition nextConfigUnlock = lastUnlockConfig[nextUpgradeIndex];
                            nextLevelDescription = Applanga.GetString(c_upgradePreviewDescKey, c_upgradePreviewDescKey);
                            nextLevelUnlocksAfterXCases = nextConfigUnlock.MinAmountOfTotalCasesToUnlock - _totalCrimesSolvedForUpgradeUnlocks;
                        }
                        else
                        {
                            // At the last entry the amount stays 0 and the completed text is used
                            // instead.
                            nextLevelDescription = Applanga.GetString(c_upgradeDoneDescKey, c_upgradeDoneDescKey);
                        }

                        // The key is passed as both arguments of GetString.
                        string departmentName = Applanga.GetString(newRoom.DepartmentNameKey, newRoom.DepartmentNameKey);
                        OnNewUpgradeUnlocked(departmentName, nextLevelDescription, nextLevelUnlocksAfterXCases, null);

                        // If any upgrades were unlocked, update value for next check.
                        _amountOfSolvedCasesOnLastUpgradeNotification = _totalCrimesSolvedForUpgradeUnlocks;
                        // Returns on the first match, so each check raises at most one unlock
                        // popup.
                        return true;
                    }
                }
            }

            return false;
        }

        private void OnNewUpgradeUnlocked(string roomTitle, string upgradeDesc, int upgradeDescAmount, Sprite upgradePreview)
        {
            // Builds the unlock popup model with the amount converted to text and adds it as a
            // scene. Confirming the popup loads the headquarters scene.
            RoomUpgradeUnlockedPopUpModel model = new RoomUpgradeUnlockedPopUpModel
            {
                sceneIndex = SceneManagement.SceneIndexEnum.CongratulationsPopUp,
                RoomTitle = roomTitle,
                NextUpgradeDesc = upgradeDesc,
                NextUpgradeDescAmount = upgradeDescAmount.ToString(),
                RoomUnlocked = upgradePreview,
                onConfirm = LoadHeadquartersScene,
                onClose = null  // No action for close
            };

            Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.CongratulationsPopUp, model);
        }

        private void OnNewUpgradeFinished(string roomId, int levelAchieved)
        {
            RoomProfileData profileData = null;
            if (_roomData.TryGetValue(roomId, out profileData))
            {
                RoomConfigurationData.RoomBaseConfiguration roomBaseConfig = GetRoomConfiguration(roomId);

                Sprite currentThumbnail = null;
                string assetSelected = profileData.GetAssetSelectedForLevel(levelAchieved);
                var assetPaths = roomBaseConfig.UpgradeAssetsConfiguration[levelAchieved].RoomElementAlternativePath;
                // Finds the selected path among this level's alternatives and takes the thumbnail
                // at the same index, so the path and thumbnail lists must line up. If no path
                // matches, the thumbnail stays null.
                for (int i = 0, c = assetPaths.Count; i < c; i++)
                {
                    if (assetPaths[i] == assetSelected)
                    {
                        currentThumbnail = roomBaseConfig.UpgradeAssetsConfiguration[levelAchieved].RoomElementAlternativesThumbnail[i];
                        break;
                    }
                }

                int nextLevelConfig = levelAchieved + 1;
                List<Sprite> nextUpgradeAssetThumbnails = new List<Sprite>();
                // Past the last configured level this list stays empty, so the popup shows no next
                // options.
                if (nextLevelConfig < roomBaseConfig.UpgradeAssetsConfiguration.Length)
                {
                    nextUpgradeAssetThumbnails.AddRange(roomBaseConfig.UpgradeAssetsConfiguration[nextLevelConfig].RoomElementAlternativesThumbnail);
                }

                string upgradeReadyRawAsset = string.Empty;
                for (int i = 0, c = roomBaseConfig.UpgradeReadyImgAssets.Length; i < c; i++)
                {
                    // The upgrade-ready image is matched against the asset chosen for level 1,
                    // whatever level was just reached. The path is the folder plus the file name,
                    // and it stays empty if nothing matches.
                    if (roomBaseConfig.UpgradeReadyImgAssets[i] == profileData.GetAssetSelectedForLevel(1))
                    {
                        upgradeReadyRawAsset = roomBaseConfig.PathToUpgradeReadyImgs + roomBaseConfig.UpgradeReadyImgAssets[i];
                        break;
                    }
                }

                // Calculate the remaining cases to unlock the next upgrade.
                int remainingCases = GetRemainingCasesToNextUpgrade();

                RoomUpgradeReadySceneModel model = new RoomUpgradeReadySceneModel
                {
                    sceneIndex = SceneManagement.SceneIndexEnum.HQRoomUpgradeReady,
                    RoomNameKey = roomBaseConfig.DepartmentNameKey,
                    RoomImagePath = upgradeReadyRawAsset,
                    LatestUpgradeImage = currentThumbnail,
                    LevelAchieved = levelAchieved,
                    NextUpgradeDescKey = c_upgradePreviewDescKey,
                    NextUpgradeDescAmount = remainingCases,
                    NextUpgradeImages = nextUpgradeAssetThumbnails,
                    OnClose = () =>
                    {
                        // Closing removes the shown model from the head of the queue and then
                        // shows whatever is next, if anything.
                        if (_nextUpgradeReadyScene.Count > 0)
                        {
                            _nextUpgradeReadyScene.Dequeue();
                            ShowNextUpgradeFinishedScreen();
                        }
                    }
                };

                CheckForNextSceneToDisplay(model);
            }
        }

        /// <summary>
        /// Every finished-upgrade popup goes through this queue, so only one of them is handed to
        /// the scene manager at a time.
        /// </summary>
        private void CheckForNextSceneToDisplay(RoomUpgradeReadySceneModel model)
        {
            _nextUpgradeReadyScene.Enqueue(model);

            // The scene was shown immediately since its empty when enqueueing, otherwise will be shown after first item of queue has been manually discared.
            var upgradeReadyNext = _nextUpgradeReadyScene.Peek();
            if (model == upgradeReadyNext)
            {
                ShowNextUpgradeFinishedScreen();
            }
        }

        private void ShowNextUpgradeFinishedScreen()
        {
            if (_nextUpgradeReadyScene.Count > 0)
            {
                // Uses Peek rather than Dequeue, so the model stays at the head until its OnClose
                // removes it, which is what keeps later models waiting.
                var upgradeReadyNext = _nextUpgradeReadyScene.Peek();
                Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(SceneManagement.SceneIndexEnum.HQRoomUpgradeReady, upgradeReadyNext);
            }
        }
    }
}
