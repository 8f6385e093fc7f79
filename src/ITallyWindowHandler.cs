using System.Collections;
using UnityEngine;

/// <summary>
/// A results screen driven by TallyManager: its steps play in order and can be skipped to their
/// end.
/// </summary>
public interface ITallyWindowHandler
{
    ITallyStep[] TallySteps { get; }
    Animator[] TallyAnimators { get; }
    bool Skipped { get; set; }

    void Init();
    void ShowTally(params object[] args);
    void DisplayTally();
    IEnumerator StepsCoroutine();
    void CloseTally();
}
