/*
 * Configures one archive thumbnail. From the saved score progress, the configured target and the
 * unlocked archive lists, it shows a completed, available or blocked state, and it wires a click
 * that opens the archive briefing window. Presses are ignored until the button is ready, meaning
 * its unlock animation is done. For a case just completed, the Unlock trigger waits for
 * ArchiveHandler's OnSceneLoaded, and ArchiveAvailableAnimation reports the animation's end
 * through OnUnlockAnimationReady. Each readiness report goes to ArchiveHandler, which uses it to
 * decide on FTUE hints.
 */
using System.Collections.Generic;
using System.Linq;
using ApplangaSDK.Unity;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace ArchiveSystem
{
    public class ArchiveButton : MonoBehaviour
    {
        #region Inspector Values
        
        [Header("State Objects")] [SerializeField]
        [Tooltip("When the MG can be played and the prize is still available")]
        private GameObject _availableObj;
        [SerializeField]
        [Tooltip("When the prize has already been granted")]
        private GameObject _completedObj;
        [SerializeField]
        [Tooltip("When the MG is not unlocked yet")]
        private GameObject _blockedObj;
        [SerializeField]
        [Tooltip("Graphic to use at the end of the list")]
        private GameObject _commingSoonObj;
        
        [Header("Available Details")] [SerializeField]
        private Text _avCaseName;
        [SerializeField]
        [Tooltip("Progressbar of this MG")]
        private Slider _scoreProgress;
        [SerializeField]
        [Tooltip("Percentage progress of this MG")]
        private Text _scoreLabel;
        
        [Header("Complete Details")]  [SerializeField]
        private Text _comCaseName;
        
        #endregion

        /// <summary>
        /// This flag is what OnButtonPressed and ArchiveHandler check; it only ever becomes true,
        /// through OnUnlockAnimationReady.
        /// </summary>
        private bool _isUnlockAnimationReady;
        public bool IsUnlockAnimationReady => _isUnlockAnimationReady;

        private ArchiveHandler.ArchiveEntry _entry;

        public void SetUpButton(ArchiveHandler.ArchiveEntry entry, Transform container)
        {
            _entry = entry;
            var button = GetComponent<Button>();

            button.image.sprite = _entry.HOPreviewImage;

            _availableObj.SetActive(false);
            _completedObj.SetActive(false);
            _blockedObj.SetActive(false);
            _commingSoonObj.SetActive(false);

            // A case with no saved score counts as zero progress. The target lookup has no such
            // fallback, so every entry's CaseID needs a row in TargetsTable.
            var currentProgress = Singleton<ArchiveManager>.Instance.LevelsScoreProgress.ContainsKey(entry.CaseID)
                ? Singleton<ArchiveManager>.Instance.LevelsScoreProgress[entry.CaseID]
                : 0.0f;
            var targetProgress = Singleton<GlobalConfigManager>.Instance.Archive.TargetsTable[entry.CaseID];

            button.interactable = true;

            // Reaching the target is checked before the unlock lists, so a completed case shows as
            // completed even if neither list contains it.
            if (currentProgress >= targetProgress)
            {
                _completedObj.SetActive(true);
                // The localization key doubles as the default text when no translation is found.
                _comCaseName.text = Applanga.GetString(entry.CaseNameLocKey, entry.CaseNameLocKey);
                AddLoadBriefingCallback(button);
                OnUnlockAnimationReady();
            }
            else if (Singleton<ArchiveManager>.Instance.UnlockedPartnerArchives.Contains(_entry.CaseID) ||
                      Singleton<ArchiveManager>.Instance.UnlockedRCGArchives.Contains(_entry.CaseID))
            {
                _availableObj.SetActive(true);
                _avCaseName.text = Applanga.GetString(entry.CaseNameLocKey, entry.CaseNameLocKey);
                // Example: progress 30 against a target of 120 gives 0.25, and the cast below
                // truncates it to "25%". A value of 0.666 would show "66%".
                _scoreProgress.value = currentProgress / targetProgress;
                int percInt = (int)(_scoreProgress.value * 100);
                _scoreLabel.text = $"{percInt}%";
                
                AddLoadBriefingCallback(button);

                // A case listed as just completed waits for ArchiveHandler's OnSceneLoaded to play
                // its Unlock animation. That works because ArchiveHandler.Start sets up the
                // buttons before clearing the list and raising the event.
                if (Singleton<ArchiveManager>.Instance.JustCompletedCases.Any(x => x.Contains(_entry.CaseID)))
                {
                    Singleton<ArchiveHandler>.Instance.OnSceneLoaded += playUnlockAnimation;
                }
                else
                {
                    OnUnlockAnimationReady();
                }
            }
            else
            {
                _blockedObj.SetActive(true);
                // Blocked buttons get no briefing callback and no readiness gate; a press only
                // plays the Blocked animation.
                button.onClick.AddListener(() =>
                {
                    _blockedObj.GetComponent<Animator>().SetTrigger("Blocked");
                });

                // Every branch except the pending unlock reports readiness at once. During setup,
                // ArchiveHandler's list holds only the buttons set up before this one.
                OnUnlockAnimationReady();
            }

            transform.SetParent(container);
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// A CNMinigame component is added to this GameObject to act as the node for the briefing
        /// window. It carries the archive's scene, briefing text keys and the energy and staff
        /// needs from the archive config, with an empty list of slot requirements.
        /// </summary>
        private void AddLoadBriefingCallback(Button button)
        {
            //Dummy node for the HO briefing
            CNMinigame dummyNode = gameObject.AddComponent<CNMinigame>();
            
            dummyNode.MGScene = _entry.HOScene;
            dummyNode.windowTitleID = _entry.BriefingTitleLocKey;
            dummyNode.windowDescriptionID = _entry.BriefingDescLocKey;
            GlobalConfigManager.ArchiveConfig configArchive = Singleton<GlobalConfigManager>.Instance.Archive;
            StaffAndClueRequirement requirements = new StaffAndClueRequirement();
            requirements.EnergyRequirement = configArchive.GetEnergyNeededForArchive;
            requirements.StaffAmountRequirement = configArchive.GetStaffAmountForArchive;
            requirements.SlotsRequirements = new List<StaffRequirement>();
            dummyNode.Requirements = requirements;
            
            //Set HO Window callback
            button.onClick.AddListener(() => OnButtonPressed(dummyNode));
        }

        private void OnButtonPressed(CNMinigame dummyNode)
        {
            // Clicks are dropped while the unlock animation is still pending.
            if (!_isUnlockAnimationReady)
            {
                return;
            }

            //Show window then enter game
            CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.MGBriefingWindow);
            // A step index of -1 and empty narrative IDs give the briefing window no case step or
            // narrative to play around the minigame.
            model.origin = dummyNode;
            model.currentNodeStepIndex = -1;
            model.narrativeID = string.Empty;
            model.endNarrativeID = string.Empty;
            model.windowTitleID = dummyNode.windowTitleID;
            model.windowDescriptionID = dummyNode.windowDescriptionID;
            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ArchiveMGBriefingWindow, model, false, false, true);

            // The case ID is recorded after the scene is queued; the archive manager uses it to
            // know which archive is being played.
            Singleton<ArchiveManager>.Instance.CurrentArchiveSceneID = _entry.CaseID;
        }

        public bool IsArchiveButtonForScene(SceneIndexEnum sceneToCheck)
        {
            return _entry.HOScene == sceneToCheck;
        }
        
        public bool HasProgressInArchive()
        {
            // The slider is only set in the available state. Completed and blocked buttons report
            // whatever value the prefab's slider holds.
            return _scoreProgress.value > 0.0f;
        }
        
        // Plays the unlock animation if player finished an AP
        private void playUnlockAnimation()
        {
            _availableObj.GetComponent<Animator>().SetTrigger("Unlock");
        }

        /// <summary>
        /// Called directly from SetUpButton, or later by ArchiveAvailableAnimation when the Unlock
        /// state exits. Each call asks ArchiveHandler to re-check the FTUE triggers.
        /// </summary>
        public void OnUnlockAnimationReady()
        {
            _isUnlockAnimationReady = true;
            Singleton<ArchiveHandler>.Instance.OnArchiveButtonUnlockFinished();
        }
    }
}
