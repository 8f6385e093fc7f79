/*
 * When the animator state this behaviour sits on exits, it tells the nearest ArchiveButton above
 * it that its unlock animation has finished.
 */
using ArchiveSystem;
using UnityEngine;

public class ArchiveAvailableAnimation : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<ArchiveButton>().OnUnlockAnimationReady();
    }
}
