/*
 * The first time its animator state completes one play-through, this asks the MGEstablishingShot
 * on the animator's parent for a delayed game start, and only once.
 */
using UnityEngine;

public class EstablishingShotAnimation : StateMachineBehaviour
{
    private bool hasEnded = false;

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!hasEnded && stateInfo.normalizedTime >= 1f)
        {
            MGEstablishingShot establishingShot = animator.transform.parent.GetComponent<MGEstablishingShot>();
            establishingShot.RequestDelayedGameStart();
            hasEnded = true;
        }
    }
}
