using UnityEngine;
using ArchiveSystem;
using LeaderboardSystem;

public class LeaderboardStep : MonoBehaviour
{
    [SerializeField] GameObject _leaderboardHandlerPrefab;
    [SerializeField] Transform _leaderboardContainer;

    private GameObject _leaderboardInstance;

    private void OnEnable()
    {
        if (_leaderboardHandlerPrefab != null)
        {
            // A new leaderboard is built every time the object is enabled, and the earlier copy is
            // removed.
            if (_leaderboardInstance != null)
                Destroy(_leaderboardInstance);
            GameObject go = Instantiate(_leaderboardHandlerPrefab, _leaderboardContainer);
            _leaderboardInstance = go;
            go.GetComponent<LeaderboardHandler>().Init("ARCHIVE_LB", ArchiveManager.Instance.CurrentArchiveSceneID, false, true, 5);
        }
    }

}
