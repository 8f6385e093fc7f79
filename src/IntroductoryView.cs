/*
 * Plays an intro animation and then waits a fixed time before revealing the continue button.
 * Clicking that button hides the view and runs the action that was given to Play. Play hides the
 * button first, then fires either the IntroAnim trigger or a random AnimN trigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IntroductoryView : MonoBehaviour
{
    public Animator AnimationController;
    public Button ContinueButton;

    [Header("Core Parameters")]
    public float AnimationDuration = 6.1f;
    public float AnimDurationAlt = 2;
    [Header("Random Parameters")]
    public int MaxRandomIndex = 2;

    private System.Action OnContinue;

    public void Play(bool specialAnimation, System.Action PostAnimationAction)
    {
        ContinueButton.gameObject.SetActive(false);
        StartCoroutine(DelayedAnimation(specialAnimation, PostAnimationAction));
    }

    private IEnumerator DelayedAnimation(bool specialAnimation, System.Action PostAnimationAction)
    {
        if (specialAnimation)
            AnimationController.SetTrigger("IntroAnim");
        else
            AnimationController.SetTrigger("Anim"+Random.Range(0,MaxRandomIndex));

        yield return new WaitForSeconds(specialAnimation ? AnimationDuration : AnimDurationAlt);

        ContinueButton.gameObject.SetActive(true);
        // The action is stored only after the wait, so OnContinueAction does nothing before the
        // button appears.
        OnContinue = PostAnimationAction;
    }

    public void OnContinueAction()
    {
        if (OnContinue != null)
        {
            gameObject.SetActive(false);
            OnContinue();
        }
    }
}
