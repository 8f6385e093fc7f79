/*
 * Shows the case number and completion percentage on the case board card. Initialize fills both
 * and subscribes to the nodes handler's recalculation callback. OnEnable resubscribes and
 * refreshes only after that first call, and OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaseDetailCard : MonoBehaviour
{
    [SerializeField]
    private Text _caseNumber;

    [SerializeField]
    private Text _casePercentage;

    [SerializeField]
    private Image _caseProgress;

    private bool _initialized;

    public void Initialize()
    {
        // Shows completed cases plus one, padded to four digits, so 6 completed shows 0007.
        _caseNumber.text = string.Format("{0:0000}", (Singleton<CaseBoardProgressionManager>.Instance.CasesCompletedCount + 1));
        UpdateCasePercentage();

        Singleton<CaseBoardNodesHandler>.Instance.onCalculateCompletionVariables += UpdateCasePercentage;
        _initialized = true;
    }

    private void OnEnable()
    {
        if (!_initialized)
        {
            return;
        }
        Singleton<CaseBoardNodesHandler>.Instance.onCalculateCompletionVariables -= UpdateCasePercentage;
        // Removing before adding keeps a single subscription even if one is already present.
        Singleton<CaseBoardNodesHandler>.Instance.onCalculateCompletionVariables += UpdateCasePercentage;
        UpdateCasePercentage();
    }

    private void OnDisable()
    {
        Singleton<CaseBoardNodesHandler>.Instance.onCalculateCompletionVariables -= UpdateCasePercentage;
    }

    public void UpdateCasePercentage()
    {
        // Example: 1 of 4 minigames gives 0.25, shown as 25% and a quarter-filled bar.
        float progress = Singleton<CaseBoardNodesHandler>.Instance.CompletedMinigames / Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames;
        _casePercentage.text = string.Format("{0:#0%}", progress);
        _caseProgress.fillAmount = progress;
    }
}
