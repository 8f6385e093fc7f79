/*
 * Runs the narrative dialogue scene. NarrativeSceneModel carries the narrative config and an
 * OnInitialize callback that fires after loading. InitSequence picks a text printer, fades the
 * canvas in and hides every dialog helper. NarrativesManager calls ShowStep for each step: the
 * controller picks one of two portrait slots, animates the swap or focus change, fills the name
 * and job labels, hands the text to the printer and toggles helper objects. A click either
 * finishes the text animation or asks the manager for the next step. On the last step, a helper's
 * button can take over the main button's click event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AnalyticsSystem;
using ApplangaSDK.Unity;
using DG.Tweening;
using SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NarrativesSystem
{
    public class NarrativeSceneModel : SceneModel
    {
        public NarrativeConfig Config;
        public Action OnInitialize;

        public NarrativeSceneModel(NarrativeConfig config)
        {
            this.Config = config;
        }
    }

    public class NarrativeSceneController : SceneController
    {
        [SerializeField] private NarrativePortrait[] _charPortraits;
        [SerializeField] private Text _nameLabel;
        [SerializeField] private Text _jobLabel;

        [SerializeField] private Text _textBox;
        [SerializeField] private GameObject _buttonHighlight;
        [SerializeField] private List<GameObject> _dialogHelpers;
        [SerializeField] private bool _coverFullscreen;
        [SerializeField] private Button _mainButton;
        private NarrativeTextPrinter _textPresenter;

        /// <summary>
        /// −1 means no step has been shown yet. It is compared with the new slot to detect the same
        /// speaker, and it skips the label flip on the first step.
        /// </summary>
        int _lastIndex = -1;

        /// <summary>
        /// Used as a modulus for the other slot, so the slot logic assumes exactly two portraits.
        /// </summary>
        private const int c_lenght = 2;

        protected NarrativeSceneModel _narrativeModel;

        [Header("End Animation")] [SerializeField] private Animator _animator;
        [SerializeField] private string _endAnimationTrigger;
        [SerializeField] private float _endAnimationTime;
        /// <summary>
        /// Helper objects already found by name. Caching them lets later steps reuse them and lets
        /// ShowStep switch off helpers from earlier steps.
        /// </summary>
        private Dictionary<string, GameObject> _usedDialogHelpers = new Dictionary<string, GameObject>();

        /// <summary>
        /// Set once a helper button has been wired to the main button's click event on the last
        /// step. After that, clicks never skip the text animation.
        /// </summary>
        private bool _isGodBox;

        public override IEnumerator InitSequence(SceneModel model)
        {
            if (!_isInitialized)
            {
                this._sceneModel = model;
                this._narrativeModel = this._sceneModel as NarrativeSceneModel;

                // A printer that handles clues is used only when the config has clues.
                this._textPresenter = !_narrativeModel.Config.HasClues() ? new NarrativeTextPrinter() : new NarrativeClueTextPrinter();
                // EnableButtonHighlight is the printer's completion callback, so the highlight
                // appears once the text is fully printed. ShowStep hides it again for each new
                // step.
                this._textPresenter.Init(this, this._narrativeModel, this._textBox, EnableButtonHighlight, 
                    Singleton<NarrativesManager>.Instance.TextAnimLenght, Singleton<NarrativesManager>.Instance.WaitTimeTextAnim);

                if (!_coverFullscreen)
                {
                    // Fades from 0 to 1 over one second. A CanvasGroup must be present whenever
                    // the scene does not cover the full screen.
                    GetComponent<CanvasGroup>().DOFade(1f, 1f).ChangeStartValue(0f);
                }

                for (int i = 0; i < _dialogHelpers.Count; i++)
                {
                    _dialogHelpers[i].SetActive(false);
                }

                Singleton<AnalyticsManager>.Instance.MainScreenLoadedEvent();
                _isInitialized = true;
            }

            yield break;
        }

        public override IEnumerator OnPostLoading()
        {
            yield return base.OnPostLoading();
            // NarrativesManager appends a handler to this callback that starts step playback, so
            // the first step is shown only after post-loading has finished.
            if (_narrativeModel.OnInitialize != null)
            {
                _narrativeModel.OnInitialize();
            }
        }

        public override void OnBackTransition()
        {
        }

        public override IEnumerator OnDispose()
        {
            Singleton<NarrativesManager>.Instance.ClearCurrentNarrative();
            yield return null;
        }

        public void OnButtonClick()
        {
            // While the text is still typing, the first click completes it. Once it is complete,
            // or after a helper has taken over, the click advances.
            if (_textPresenter.IsAnimating() && !_isGodBox)
            {
                _textPresenter.SkipToFinish();
            }
            else
            {
                Singleton<NarrativesManager>.Instance.PlayNextStep();
            }
        }

        public virtual void ShowStep(NarrativeStep step, bool isLast)
        {
            var def = new CharacterDef(step.Character, step.Emotion);

            int nextIndex, otherIndex;
            GetNextIndex(out nextIndex, out otherIndex, def);

            var nextPortrait = _charPortraits[nextIndex];
            var lastPortrait = _charPortraits[otherIndex];

            if (nextIndex == _lastIndex) //Same character talking in row
            {
                // A different character is taking over the same slot. It slides out, waits one
                // animation time, then swaps the sprite and slides in. The sequence runs on
                // DOTween, so ShowStep returns before the swap happens.
                if (nextPortrait.CurrentChar != def.CharID)
                {
                    Sequence seq = DOTween.Sequence();
                    seq.AppendCallback(() =>
                    {
                        nextPortrait.ChangePosition(false);
                    });
                    seq.AppendInterval(NarrativePortrait.c_animTime);
                    seq.AppendCallback(() =>
                    {
                        //Update image
                        nextPortrait.SetCharacter(def);
                        //Anims
                        nextPortrait.ChangePosition(true);
                    });
                }
                else
                {
                    nextPortrait.SetCharacter(def);
                }
            }
            else
            {
                if (_lastIndex != -1)
                {
                    // (0, 1, 0, 0) is a 180° turn about Y. The name label, the job label and the
                    // name label's parent are each turned again every time the speaker changes
                    // slot. This is skipped on the first step, so the scene's starting orientation
                    // is kept.
                    Quaternion rot = new Quaternion(0, 1f, 0, 0);
                    _nameLabel.transform.localRotation *= rot;
                    _jobLabel.transform.localRotation *= rot;
                    _nameLabel.transform.parent.localRotation *= rot;
                }

                // The previous speaker's slot is greyed, shrunk and marked inactive.
                lastPortrait.ChangeFocus(false);
                if (nextPortrait.CurrentChar != def.CharID)
                {
                    Sequence seq = DOTween.Sequence();
                    seq.AppendCallback(() =>
                    {
                        nextPortrait.ChangePosition(false);
                    });
                    seq.AppendInterval(NarrativePortrait.c_animTime);
                    seq.AppendCallback(() =>
                    {
                        //Update image
                        nextPortrait.SetCharacter(def);
                        //Anims
                        nextPortrait.ChangePosition(true);
                    });
                }
                else
                {
                    //Update image
                    nextPortrait.SetCharacter(def);

                    //Anims
                    nextPortrait.ChangeFocus(true);
                }
            }

            if (_nameLabel != null)
            {
                // Descriptions are looked up by character and emotion. The key itself is the
                // fallback, so a missing translation shows the raw key.
                var data = Singleton<NarrativesManager>.Instance.MainDatabase.DescriptionDatabase[def];

                _nameLabel.text = Applanga.GetString(data.NameKey, data.NameKey);
                _jobLabel.text = Applanga.GetString(data.JobDescKey, data.JobDescKey);
            }

            _textPresenter.UpdateText(step);

            // Helpers named by the step are switched on, found by GameObject name the first time
            // and taken from the cache afterwards.
            for (int i = 0; i < step.DialogHelpers.Count; i++)
            {
                var helper = step.DialogHelpers[i];

                if (_usedDialogHelpers.ContainsKey(helper))
                {
                    _usedDialogHelpers[helper].SetActive(true);
                }
                else
                {
                    var helperGO = _dialogHelpers.Find(x => x.name == helper);
                    // A name with no matching object is skipped and not cached, so it is searched
                    // for again on later steps.
                    if (helperGO == null)
                        continue;

                    _usedDialogHelpers.Add(helper, helperGO);
                    helperGO.SetActive(true);
                }
            }

            // Any cached helper not named by this step is hidden, so only the current step's
            // helpers stay visible.
            foreach (var entry in _usedDialogHelpers)
            {
                if (step.DialogHelpers.Exists(x => x == entry.Key)) 
                    continue;

                entry.Value.SetActive(false);
            }

            // On the last step, the first active helper with a Button in its children receives the
            // main button's click event object, and the main button is hidden. Only one helper is
            // wired because of the break.
            if (isLast && _mainButton != null)
            {
                foreach (var helper in _usedDialogHelpers)
                {
                    var go = helper.Value;
                    if (go.activeSelf)
                    {
                        var btn = go.GetComponentInChildren<Button>();
                        if (btn != null)
                        {
                            btn.onClick = _mainButton.onClick;
                            _mainButton.gameObject.SetActive(false);
                            _isGodBox = true;
                            break;
                        }
                    }
                }
            }

            DisableButtonHighlight();

            // Remembered so the next step can tell whether the same slot is speaking again.
            _lastIndex = nextIndex;
        }

        void EnableButtonHighlight()
        {
            if (_buttonHighlight != null)
                _buttonHighlight.SetActive(true);
        }

        void DisableButtonHighlight()
        {
            if (_buttonHighlight != null)
                _buttonHighlight.SetActive(false);
        }

        /// <summary>
        /// Toggles a helper directly without caching it, so a helper enabled here is hidden by
        /// ShowStep only if a step has already used it.
        /// </summary>
        public void ToggleDialogueHelper(string helperGOName, bool enable)
        {
            if (_dialogHelpers.Count == 0)
            {
                return;
            }

            var helperGO = _dialogHelpers.Find(x => x.name == helperGOName);
            if (helperGO == null)
            {
                return;
            }

            helperGO.SetActive(enable);
        }

        void GetNextIndex(out int nextIndex, out int otherIndex, CharacterDef def)
        {
            //Find Character Already in Scene
            nextIndex = Array.FindIndex(_charPortraits, c => c.isInHistory(def.CharID));

            // Lookup order: a portrait that has already shown this character, then a free one,
            // then whichever is active. If all three fail (a swap is still sliding in), the last
            // speaker's slot is used.
            if (nextIndex == -1)
            {
                // Example with two empty slots: character A takes slot 0, then B takes slot 1. A
                // third character C finds no history and no free slot. It takes the active slot,
                // which is B's, because showing B unfocused slot 0.
                nextIndex = Array.FindIndex(_charPortraits, c => c.CurrentChar == ECharactersList.eNone);
                if (nextIndex == -1)
                {
                    nextIndex = Array.FindIndex(_charPortraits, c => c.IsActive);
                    if (nextIndex == -1)
                    {
                        nextIndex = _lastIndex;
                    }
                }
            }

            // The other slot is the one not chosen: 0 gives 1, and 1 gives 0.
            otherIndex = (nextIndex + 1) % c_lenght;
        }

        public IEnumerator PlayEndAnimation()
        {
            // Returns at once unless an animator, a trigger name and a positive time are all set.
            // Otherwise it waits the fixed time rather than watching the animator's state.
            if (_animator == null || string.IsNullOrEmpty(_endAnimationTrigger) || _endAnimationTime <= 0)
                yield break;

            _animator.SetTrigger(_endAnimationTrigger);
            yield return new WaitForSeconds(_endAnimationTime);
        }

        public void SkipAllNarrative()
        {
            // Finishing starts the end sequence, and the analytics event then reports the
            // narrative ID the manager last looked up.
            Singleton<NarrativesManager>.Instance.FinishNarrative();
            Singleton<AnalyticsManager>.Instance.SkipNarrative(Singleton<NarrativesManager>.Instance.CurrentNarrativeID);
        }
    }
}
