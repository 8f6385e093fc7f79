using System;
using System.Collections;
using UnityEngine;

public static class AnimatorExtensions
{
    /// <summary>
    /// Coroutine that waits until the animator has played the state stateName (on layer 0) to its
    /// end, then waits delay seconds and calls onEnd. It first lets one frame pass, so a trigger
    /// set just before has started the transition.
    /// </summary>
    public static IEnumerator WaitForAnimationEnd(this Animator animator, string stateName, Action onEnd, float delay = 0f)
    {
        yield return null;

        while (animator != null && IsPlaying(animator, stateName))
        {
            yield return null;
        }

        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (onEnd != null)
        {
            onEnd();
        }
    }

    /// <summary>
    /// True while the animator is moving into the state or the state has not reached its end.
    /// </summary>
    private static bool IsPlaying(Animator animator, string stateName)
    {
        if (animator.GetNextAnimatorStateInfo(0).IsName(stateName))
        {
            return true;
        }

        AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
        return current.IsName(stateName) && current.normalizedTime < 1f;
    }
}
