using System.Collections.Generic;
using System.Linq;
using AnalyticsSystem;
using SaveSystem;
using UnityEngine;

namespace ArchiveSystem
{
    /// <summary>
    /// Saved state of the archive: which hidden-object levels are unlocked, the score progress of
    /// each towards its reward, and the levels unlocked since the archive screen was last opened.
    /// </summary>
    public class ArchiveManager : Singleton<ArchiveManager>
    {
        [SaveData]
        public List<string> UnlockedRCGArchives = new List<string>();
        [SaveData]
        public List<string> UnlockedPartnerArchives = new List<string>();
        /// <summary>
        /// Unlocked levels whose archive button still has to play its unlock animation; the archive
        /// screen clears it.
        /// </summary>
        [SaveData]
        public List<string> JustCompletedCases = new List<string>();
        /// <summary>
        /// Actions scored per archive level, capped at the level's target in the archive config.
        /// </summary>
        [SaveData]
        public Dictionary<string, int> LevelsScoreProgress = new Dictionary<string, int>();

        /// <summary>
        /// The archive level being played, set when its button is pressed.
        /// </summary>
        public string CurrentArchiveSceneID { get; set; }

        /// <summary>
        /// Unlocks an archive level the first time its case is completed and queues its unlock
        /// animation; true only then. Partner case archives go to the partner list unless
        /// isRCGArchive is set; every other level goes to the RCG list.
        /// </summary>
        public bool CheckAndAddToJustCompletedCases(string archiveID, bool isRCGArchive = false)
        {
            bool isRCG = isRCGArchive || !IsPartnerArchive(archiveID);
            List<string> unlockedArchives = isRCG ? UnlockedRCGArchives : UnlockedPartnerArchives;
            if (unlockedArchives.Contains(archiveID))
            {
                return false;
            }

            unlockedArchives.Add(archiveID);
            JustCompletedCases.Add(archiveID);

            SaveDataManager.Instance.PartialSave(this, isRCG ? nameof(UnlockedRCGArchives) : nameof(UnlockedPartnerArchives));
            SaveDataManager.Instance.PartialSave(this, nameof(JustCompletedCases));
            return true;
        }

        /// <summary>
        /// Every ScorePerAction points of score is one action towards the current level's target;
        /// reaching the target grants an archive pack once.
        /// </summary>
        public void AddGachaPoints(int score)
        {
            if (string.IsNullOrEmpty(CurrentArchiveSceneID))
            {
                return;
            }

            int target = GetCurrentMGTarget();
            int previous = GetCurrentMGProgress();
            int actions = score / Mathf.Max(1, Singleton<GlobalConfigManager>.Instance.Archive.ScorePerAction);
            int progress = target > 0 ? Mathf.Min(previous + actions, target) : previous + actions;

            LevelsScoreProgress[CurrentArchiveSceneID] = progress;
            SaveDataManager.Instance.PartialSave(this, nameof(LevelsScoreProgress));

            if (target > 0 && previous < target && progress >= target)
            {
                GameSparksManager.GrantGacha(GameSparksManager.s_archiveGacha, 1);
            }
        }

        public int GetCurrentMGProgress()
        {
            int progress;
            return CurrentArchiveSceneID != null && LevelsScoreProgress.TryGetValue(CurrentArchiveSceneID, out progress) ? progress : 0;
        }

        /// <summary>
        /// Zero when the archive config has no target for the current level.
        /// </summary>
        public int GetCurrentMGTarget()
        {
            int target;
            Dictionary<string, int> targets = Singleton<GlobalConfigManager>.Instance.Archive.TargetsTable;
            return CurrentArchiveSceneID != null && targets != null && targets.TryGetValue(CurrentArchiveSceneID, out target) ? target : 0;
        }

        /// <summary>
        /// Analytics name the current level by its partner case when it belongs to one.
        /// </summary>
        public bool ReportAsPartnerCase()
        {
            return IsPartnerArchive(CurrentArchiveSceneID);
        }

        private static bool IsPartnerArchive(string archiveID)
        {
            return AnalyticsIDs.c_partnerCaseCodes.Any(code => AnalyticsIDs.GetPartnerArchiveCaseCode(code) == archiveID);
        }
    }
}
