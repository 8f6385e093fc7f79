/*
 * Runs the score tally in three beats. Each beat starts with the NextStep animator trigger and
 * ends when ContinueStep sets _nextStep. The first beat shows the HUD score, time and hints. The
 * second and third convert the remaining time, then the remaining hints, into bonus score. In each
 * conversion, a DOTween sequence counts the source down to 0 while the score climbs by the bonus
 * after retry penalization, and a particle flies to the score pivot. The object deactivates itself
 * after the last beat.
 */
#region usings

using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ScoreStep : MonoBehaviour, ITallyStep
{
    [SerializeField]
    private Text _scoreLabel;
    [SerializeField]
    private RectTransform _scorePivot;

    [SerializeField]
    private Text _timeLabel;
    [SerializeField]
    private RectTransform _timePivot;

    [SerializeField]
    private Text _hintsLabel;
    [SerializeField]
    private RectTransform _hintsPivot;

    [Header("Audio Config")]
    [SerializeField]
    private string _eventName;

    [SerializeField]
    private float _basePitch = 1f;
    [SerializeField]
    private float _finalPitch = 1.5f;

    private const string c_animTriggerName = "NextStep";
    private const float c_scoreAnimTime = 1f;
    private const float c_scoreWithParticlesAnimTime = 1.5f;

    private Animator _animator;
    private bool _nextStep = false;
    /// <summary>
    /// The running score, read and written by the tween setters, so the hints phase starts from the
    /// result of the time phase.
    /// </summary>
    private int _score = 0;

    public IEnumerator PlayStep()
    {
        _animator = GetComponent<Animator>();
        _scoreLabel.text = "0";
        _timeLabel.text = Singleton<HUDManager>.Instance.CurrentTime + "s";
        _hintsLabel.text = Singleton<HUDManager>.Instance.CurrentHints.ToString();

        ShowStep();

        int finalScore = Singleton<HUDManager>.Instance.CurrentScore;
        _score = finalScore;

        _scoreLabel.text = finalScore.ToString();

        _animator.SetTrigger(c_animTriggerName);

        // Waits for ContinueStep. The flag is then cleared, so the next wait needs a new call.
        while (!_nextStep)
        {
            yield return null;
        }

        _nextStep = false;

        int timePassed = Singleton<HUDManager>.Instance.CurrentTime;
        // The time bonus from HUDManager, reduced by its retry penalization.
        int scoreToAdd = Singleton<HUDManager>.Instance.ApplyRetryPenalization(Singleton<HUDManager>.Instance.GetTimeBonusScore());
        int baseScore = _score;
        finalScore = _score + scoreToAdd;

        Sequence animationSeq = DOTween.Sequence();

        animationSeq.Append(DOTween.To(() => timePassed, x =>
        {
            timePassed = x;
            _timeLabel.text = string.Format("{0}s", timePassed);
        }, 0, c_scoreWithParticlesAnimTime));

        // PrependCallback places the particle at the very start of the sequence, ahead of the
        // appended countdown.
        animationSeq.PrependCallback(() => 
        {
            Singleton<ParticleVFX.VFXManager>.Instance.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.GenericScoreTransfer, _timePivot, _scorePivot, -1);
        });

        // Join runs the score count-up alongside the countdown, over the same 1.5s.
        animationSeq.Join(DOTween.To(() => _score, x =>
        {
            // The pitch runs from 0 to 1 across the bonus; with a base of 100 and a bonus of 50, x
            // = 125 gives 0.5. No sound plays while the integer score stays the same, so a zero
            // bonus is silent.
            float currentPitch = (float)(x - baseScore) / (float)(finalScore - baseScore);
            
            if (_score != x)
                Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, currentPitch));

            _score = x;
            _scoreLabel.text = _score.ToString();

        }, _score + scoreToAdd, c_scoreWithParticlesAnimTime));

        yield return animationSeq.WaitForCompletion();

        _animator.SetTrigger(c_animTriggerName);

        while (!_nextStep)
        {
            yield return null;
        }

        _nextStep = false;
        int hintsLeft = Singleton<HUDManager>.Instance.CurrentHints;
        scoreToAdd = Singleton<HUDManager>.Instance.ApplyRetryPenalization(Singleton<HUDManager>.Instance.GetHintsBonusScore());
        animationSeq = DOTween.Sequence();
        baseScore = _score;
        finalScore = _score + scoreToAdd;

        // The hints phase repeats the time phase, starting from the score the time bonus left
        // behind.
        animationSeq.Append(DOTween.To(() => hintsLeft, x =>
        {
            hintsLeft = x;
            _hintsLabel.text = hintsLeft.ToString();
        }, 0, c_scoreWithParticlesAnimTime));

        animationSeq.PrependCallback(()=>
        {
            Singleton<ParticleVFX.VFXManager>.Instance.ExecuteUIParticleSystem(ParticleVFX.VFX.VFXId.GenericScoreTransfer, _hintsPivot, _scorePivot, -1);
        });

        animationSeq.Join(DOTween.To(() => _score, x =>
        {
            float currentPitch = (float)(x - baseScore) / (float)(finalScore - baseScore);

            if (_score != x)
                Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, currentPitch));
                
            _score = x;
            _scoreLabel.text = _score.ToString();

        }, _score + scoreToAdd, c_scoreWithParticlesAnimTime));

        yield return animationSeq.WaitForCompletion();

        _animator.SetTrigger(c_animTriggerName);

        while (!_nextStep)
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    public void StopStep()
    {
        // This StopStep also hides the object.
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    public void ShowStep()
    {
        gameObject.SetActive(true);
    }

    public void HideStep()
    {
        gameObject.SetActive(false);
    }

    public void ContinueStep()
    {
        _nextStep = true;
    }

    public bool CanSkipRightNow()
    {
        return true;
    }
}
