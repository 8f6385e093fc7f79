using System.Collections.Generic;
using System.Linq;
using AnalyticsSystem;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

namespace LeaderboardSystem
{
    /// <summary>
    /// Shows the top of one leaderboard (by game and the player's country) followed by the rows
    /// around the player, read from the server through GameSparksManager.
    /// </summary>
    public class LeaderboardHandler : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("One row per entry; its Text children are filled in order with rank, name and score")]
        private GameObject _entryPrefab;
        [SerializeField]
        private Transform _entriesContainer;
        [SerializeField]
        [Tooltip("Shown until the server answers")]
        private GameObject _loadingObj;

        /// <summary>
        /// hideWhenEmpty hides the whole board when nobody has a score yet; reportPlayerRank sends
        /// the player's rank to analytics once read, after a new score.
        /// </summary>
        public void Init(string leaderboardName, string gameID, bool hideWhenEmpty, bool reportPlayerRank, int maxEntries)
        {
            if (_loadingObj != null)
            {
                _loadingObj.SetActive(true);
            }

            string shortCode = Singleton<GameSparksManager>.Instance.GetLeaderboardShortCode(leaderboardName, gameID);
            Singleton<GameSparksManager>.Instance.GetLeaderboard(shortCode, (LogEventResponse response) =>
            {
                // The answer may arrive after this board was closed.
                if (this == null)
                {
                    return;
                }

                if (_loadingObj != null)
                {
                    _loadingObj.SetActive(false);
                }

                if (response.HasErrors || response.ScriptData == null)
                {
                    Debug.LogWarning("[LeaderboardHandler] Could not read leaderboard " + shortCode);
                    gameObject.SetActive(!hideWhenEmpty);
                    return;
                }

                // Top entries first, then the ones around the player, each rank once.
                List<GSData> entries = (response.ScriptData.GetGSDataList("entries") ?? new List<GSData>())
                    .Concat(response.ScriptData.GetGSDataList("aroundPlayer") ?? new List<GSData>())
                    .GroupBy(entry => entry.GetInt("rank"))
                    .Select(group => group.First())
                    .Take(maxEntries)
                    .ToList();

                if (entries.Count == 0 && hideWhenEmpty)
                {
                    gameObject.SetActive(false);
                    return;
                }

                foreach (GSData entry in entries)
                {
                    Text[] texts = Instantiate(_entryPrefab, _entriesContainer).GetComponentsInChildren<Text>(true);
                    string[] values = { entry.GetInt("rank").ToString(), entry.GetString("userName"), entry.GetInt("score").ToString() };
                    for (int i = 0; i < texts.Length && i < values.Length; i++)
                    {
                        texts[i].text = values[i];
                    }
                }

                GSData player = response.ScriptData.GetGSData("player");
                if (reportPlayerRank && player != null && player.GetInt("rank").HasValue)
                {
                    Singleton<AnalyticsManager>.Instance.NewLeaderboardScore(gameID, player.GetInt("rank").Value);
                }
            });
        }
    }
}
