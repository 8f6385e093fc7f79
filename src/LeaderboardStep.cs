using UnityEngine;
using ArchiveSystem;
using LeaderboardSystem;

public class LeaderboardStep : MonoBehaviour
{
    [SerializeField] GameObject _leaderboardHandlerPrefab;
    [SerializeField] Transform _leaderboardContainer;

    private void OnEnable()
    {
        if (_leaderboardHandlerPrefab != null)
        {
            // A new leaderboard is built every time the object is enabled, and earlier copies are
            // not removed.
            GameObject go = Instantiate(_leaderboardHandlerPrefab, _leaderboardContainer);
            go.GetComponent<LeaderboardHandler>().Init("ARCHIVE_LB", ArchiveManager.Instance.CurrentArchiveSceneID, false, true, 5);
        }
    }

}
