/*
 * Builds the archive screen's thumbnail list when the scene starts and drives its two FTUE hints.
 * Start replaces the container's children with one ArchiveButton per configured entry, disabled
 * filler buttons up to a minimum count and a closing disabled button. It then clears the
 * just-completed case list and raises OnSceneLoaded, so buttons waiting on it play their unlock
 * animation. Each button reports readiness through OnArchiveButtonUnlockFinished, and the hints
 * are only considered once every listed button is ready.
 */
using System;
using UnityEngine;
using SceneManagement;
using SaveSystem;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ArchiveSystem
{
    public class ArchiveHandler : Singleton<ArchiveHandler>
    {
        [SerializeField]
        private ArchiveButton ThumbnailPrefab;

        [SerializeField]
        private List<ArchiveEntry> EntriesList;

        [SerializeField]
        private Transform ThumbnailsContainer;

        [Serializable]
        public class ArchiveEntry
        {
            /// <summary>
            /// This key links the entry to the score progress, the target table, the unlocked
            /// archive lists and CurrentArchiveSceneID.
            /// </summary>
            public string CaseID;
            [EnumSearch(typeof(SceneIndexEnum))]
            public SceneIndexEnum HOScene;
            public Sprite HOPreviewImage;
            public string CaseNameLocKey;
            public string BriefingTitleLocKey;
            public string BriefingDescLocKey;
        }

        [Header("FTUE Config")]
        [SerializeField]
        private FTUETrigger[] _ftueTriggers;

        /// <summary>
        /// Holds only the real entry buttons; filler and closing buttons are never added, so they
        /// never block the readiness check.
        /// </summary>
        private List<ArchiveButton> _availableArchives = new List<ArchiveButton>();

        /// <summary>
        /// Raised once at the end of Start; ArchiveButton subscribes here to play its unlock
        /// animation.
        /// </summary>
        public Action OnSceneLoaded;

	    [SerializeField]
	    [Tooltip("Make sure we have at least this amount of elements in the screen")]
		private int _minAmountOfButtons = 8;

        void Start()
        {
            // Example: with 3 entries the count ends at 4, the filler loop runs for i = 4 to 7,
            // and the screen shows 3 entries, 4 fillers and 1 closing button, 8 in total. With 10
            // entries no fillers are added and there are 11 buttons.
            int availableCount = 1; //Since at the end there's a "Coming Soon!" we start at 1
            foreach (Transform child in ThumbnailsContainer)
            {
                // Destroy takes effect at the end of the frame, so the new thumbnails are appended
                // after children that are still being removed.
                Destroy(child.gameObject);
            }

            //Initialize "Available to play" entries
            foreach(ArchiveEntry entry in EntriesList)
            {
                availableCount++;
                ArchiveButton thumb = Instantiate(ThumbnailPrefab) as ArchiveButton;
                // The button is added to the list only after SetUpButton returns, so readiness
                // reports made during setup see only the earlier buttons.
                thumb.SetUpButton(entry, ThumbnailsContainer);
                _availableArchives.Add(thumb);
            }

            for (int i = availableCount; i < _minAmountOfButtons; i++)
            {
                // Fillers and the closing button never go through SetUpButton; they are disabled
                // prefab instances with no entry.
                Button thumb = (Instantiate(ThumbnailPrefab) as ArchiveButton).GetComponent<Button>();
                thumb.interactable = false;
                thumb.transform.SetParent(ThumbnailsContainer);
                thumb.transform.localScale = Vector3.one;
            }
            
            //Initialize "Coming soon"
            Button go = (Instantiate(ThumbnailPrefab) as ArchiveButton).GetComponent<Button>();
            go.interactable = false;
            go.transform.SetParent(ThumbnailsContainer);
            go.transform.localScale = Vector3.one;

            //Clean the list of just completed cases so it does not appear on every scene change
            Singleton<ArchiveManager>.Instance.JustCompletedCases.Clear();
            // The list is cleared only after every button has read it during SetUpButton, and only
            // that field is saved. The next visit therefore plays no unlock animation again.
            Singleton<SaveDataManager>.Instance.PartialSave(Singleton<ArchiveManager>.Instance,
                            nameof(ArchiveManager.JustCompletedCases));
            // Raised last, so every button has already subscribed.
            OnSceneLoaded?.Invoke();
        }

        public void OnArchiveButtonUnlockFinished()
        {
            CheckForFTUETriggersAfterUnlock();
        }

        public bool CanBackTransition()
        {
            // Back navigation is allowed once the first hint's trigger ID is in the seen counter.
            return Singleton<FTUEManager>.Instance.SeenFTUEObjectCounter.ContainsKey(_ftueTriggers[0].TriggerID);
        }

        #region FTUE METHODS

        private void CheckForFTUETriggersAfterUnlock()
        {
            // The method exits early when neither hint can fire, and again below if any button is
            // still animating. This makes it run fully only on the last readiness report.
            if (!Singleton<FTUEManager>.Instance.CanTrigger(_ftueTriggers[0]) &&
                !Singleton<FTUEManager>.Instance.CanTrigger(_ftueTriggers[1]))
            {
                return;
            }

            bool hasProgressedInAP = false;
            foreach (var archiveButton in _availableArchives)
            {
                if (!archiveButton.IsUnlockAnimationReady)
                {
                    return;
                }
                
                if (archiveButton.HasProgressInArchive())
                {
                    hasProgressedInAP = true;
                }
            }

            // The first hint takes priority. The second is shown only when the first cannot fire
            // and at least one archive has progress above zero.
            if (Singleton<FTUEManager>.Instance.CanTrigger(_ftueTriggers[0]))
            {
                ShowFTUEStep(0);
            }
            else if (hasProgressedInAP)
            {
                ShowFTUEStep(1);
            }
        }
        
        private void ShowFTUEStep(int index)
        {
            // The bounds check only guards this index; CheckForFTUETriggersAfterUnlock has already
            // read both slots.
            if (_ftueTriggers.Length > index)
            {
                _ftueTriggers[index].enabled = true;
            }
        }

        public void OnFTUETriggerCompleted()
        {
            //When the first that appears (case 47a) is completed, we press the retail archive button
            foreach (var archiveButton in _availableArchives)
            {
                // The click is simulated on the PR_Archive button, so it passes through
                // OnButtonPressed and is ignored if that button is not ready yet.
                if (archiveButton.IsArchiveButtonForScene(SceneIndexEnum.PR_Archive))
                {
                    var button = archiveButton.GetComponent<Button>();
                    button.onClick?.Invoke();
                    break;
                }
            }
        }
        #endregion
    }
}
