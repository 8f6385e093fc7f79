/*
 * Runs one multiplier section of a HUD bar: its fill image, highlight, "x" label and Animator
 * bools that follow the section's state. SetState does the main work. Empty clears the fill.
 * Active drains the fill from full to zero over the HUD manager's depletion time, then asks that
 * manager to decrease the multiplier. Idle holds the fill full and white. The other public methods
 * pause, resume, kill or restart the one stored depletion tween.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MultiplierSectionHandler : MonoBehaviour {
    #region FIELDS
    [SerializeField] private Image _fill;
    [SerializeField] private Image _highlight;
    [SerializeField] private Text _multiplierValue;
    [SerializeField] private string _barKillSFX;
    /// <summary>
    /// Set in Awake, so Awake must run before Init or SetState, which write Animator bools through
    /// it.
    /// </summary>
    private Animator _animator;
    private EMultiplierState _currentState;
    private Tween _depletionTween;
    #endregion
    
    #region UNTIY_API
    private void Awake() {
        _animator = GetComponent<Animator>();
    }
    #endregion

    #region PUBLIC_FUNCS

    public void Init(int multiplier) {
        SetState(EMultiplierState.eEmpty);
        _multiplierValue.text = "x" + multiplier;
    }

    /// <summary>
    /// Re-applies the stored state; when active, this restarts the drain from a full fill.
    /// </summary>
    public void ActivateAnimation() {
        KillAnimation();
        SetState(_currentState);
    }

    public void KillAnimation() {
        if (_depletionTween != null) {
            _depletionTween.Kill();
        }
    }

    /// <summary>
    /// Changes only the stored state, not the visuals, so a later SetState(eEmpty) plays no kill
    /// sound.
    /// </summary>
    public void StopAnimation() {
        _currentState = EMultiplierState.eEmpty;
        KillAnimation();
    }

    public void PauseAnimation() {
        if (_depletionTween != null) {
            _depletionTween.Pause();
        }
    }

    public void ResumeAnimation() {
        if (_depletionTween != null) {
            _depletionTween.Play();
        }
    }
  
    public void SetState(EMultiplierState state) {
        switch (state) {
            case EMultiplierState.eEmpty: {
                _fill.fillAmount = 0;
                _highlight.gameObject.SetActive(false);
                if (_depletionTween != null) {
                    _depletionTween.Kill();
                }

                // _currentState still holds the previous state here, so the sound plays only on an
                // active-to-empty change.
                if (_currentState == EMultiplierState.eActive) {
                    Singleton<MAAudioManager>.Instance.PlaySound(_barKillSFX, 1f, false);
                }

                break;
            }
            case EMultiplierState.eActive: {
                _fill.fillAmount = 1;
                _highlight.gameObject.SetActive(true);
                // Kept so a later state change can kill it; a killed tween never runs OnComplete.
                _depletionTween = _fill.DOFillAmount(0, Singleton<HUDManager>.Instance._multiplierDepletionTime).OnComplete(() => {
                    Singleton<HUDManager>.Instance.DecreaseMultiplier();
                    _highlight.gameObject.SetActive(false);
                });
                break;
            }
            case EMultiplierState.eIdle: {
                _highlight.gameObject.SetActive(true);
                if (_depletionTween != null) {
                    _depletionTween.Kill();
                }
                
                _fill.fillAmount = 1;
                _fill.color = Color.white;
                break;
            }
        }

        _currentState = state;
        UpdateAnimation(_currentState);
    }
    #endregion

    #region PRIVATE_FUNCS
    private void UpdateAnimation(EMultiplierState state) {
        foreach (EMultiplierState animState in Enum.GetValues(typeof(EMultiplierState))) {
            // Each enum name is an Animator bool, and only the given state's bool is true.
            _animator.SetBool(animState.ToString(), animState == state);
        }
    }
    #endregion
}
