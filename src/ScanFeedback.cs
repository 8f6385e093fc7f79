/*
 * Fires the GoodFeedback or BadFeedback animator trigger chosen by the flag passed to Init.
 */
using UnityEngine;

public class ScanFeedback : MonoBehaviour
{
    [SerializeField]
    private GameObject _goodFeedback = null;
    [SerializeField]
    private GameObject _badFeedback = null;

    [SerializeField]
    private Animator _feedbackAnimator = null;

    public void Init(bool goodFeedback)
    {
        _feedbackAnimator.SetTrigger(goodFeedback ? "GoodFeedback" : "BadFeedback");
    }
}
