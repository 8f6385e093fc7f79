/*
 * Minigame block that pauses the game on start and then either shows a configured narrative or
 * completes directly. Completion waits one frame, resumes the game and reports the block as
 * completed.
 */
using NarrativesSystem;
using System.Collections;
using UnityEngine;

public class LaunchNarrativeBlock : MonoBehaviour
{
    [SerializeField]
    [NarrativeField]
    private string _narrativeToLaunch;

    void Start()
    {
        Singleton<MGController>.Instance.RequestPauseGame();
        // The narrative is shown when SkipAutopsies is set or AcceptanceTimes is below 2;
        // otherwise the block completes right away.
        if (Singleton<SettingsManager>.Instance.SkipAutopsies || Singleton<SettingsManager>.Instance.AcceptanceTimes < 2)
        {
            ShowNarrative();
        }
        else
        {
            StartCoroutine(CompleteBlock());
        }
    }

    private void ShowNarrative()
    {
        NarrativeConfig cfg = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_narrativeToLaunch, this).Clone();
        cfg.OnComplete += CompleteBlock;
        Singleton<NarrativesManager>.Instance.StartNarrative(cfg, -1f, true, null, false);
    }

    private IEnumerator CompleteBlock()
    {
        yield return null;
        Singleton<MGController>.Instance.RequestResumeGame();
        Singleton<MGController>.Instance.MinigameBlockCompleted();
    }
}
