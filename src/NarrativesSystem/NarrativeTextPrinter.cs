/*
 * Prints a step's dialogue into a UI Text. Static helpers replace case-insensitive placeholder
 * tags with the player name and case details. Init stores the controller, model, text target,
 * completion callback and timing. UpdateText goes through AnimateText, which cancels any running
 * tween or wait, clears the text and starts a coroutine on the Text component. That coroutine
 * waits, then types the text with DOTween and calls the completion callback at the end.
 * IsAnimating and SkipToFinish let the controller finish the typing on a click.
 */
using ApplangaSDK.Unity;
using DG.Tweening;
using System.Collections;
using System.Text.RegularExpressions;
using static RandomCaseGeneration.IDRCGData;
using UnityEngine;
using UnityEngine.UI;

namespace NarrativesSystem
{
    public class NarrativeTextPrinter
    {
        protected NarrativeSceneController _controller;
        protected NarrativeSceneModel _model;
        protected Text _dialogText;
        protected Tween _textTween;
        /// <summary>
        /// Because of SetSpeedBased, this value is used as a typing rate rather than a duration.
        /// Zero or less prints the text instantly.
        /// </summary>
        protected float _textAnimLenght = 28f;
        protected float _waitTimeTextAnim = 1f;

        private TweenCallback _onComplete;
        private Coroutine _waitCoroutine;

        /// <summary>
        /// Each letter is a character class, so "&lt;Player&gt;" and "&lt;PLAYER&gt;" both match.
        /// </summary>
        private static Regex c_playerRegex = new Regex("<[Pp][Ll][Aa][Yy][Ee][Rr]>");
        private static Regex c_victimNameRegex = new Regex("<[Vv][Ii][Cc][Tt][Ii][Mm][Nn][Aa][Mm][Ee]>");
        private static Regex c_suspectNameRegex = new Regex("<[Ss][Uu][Ss][Pp][Ee][Cc][Tt][Nn][Aa][Mm][Ee]>");
        private static Regex c_CoDRegex = new Regex("<[Cc][Oo][Dd]>");
        private static Regex c_locationRegex = new Regex("<[Ll][Oo][Cc][Aa][Tt][Ii][Oo][Nn]>");

        public static string InsertPlayerName(string localizedText, string playerName)
        {
            // Null or empty text becomes an empty string, and no replacement is attempted.
            if (string.IsNullOrEmpty(localizedText))
                return string.Empty;

            return c_playerRegex.Replace(localizedText, playerName);
        }

        public static string InsertConsultantInfo(string localizedText, string playerName, IConsultantInfo caseInfo, bool fromEditor = false)
        {
            string dialog = InsertPlayerName(localizedText, playerName);

            // Without case info, which is what the editor path passes, only the player name is
            // replaced.
            if (caseInfo == null)
                return dialog;

            RCGPerson victim = fromEditor ? null : caseInfo.GetVictim();
            RCGPerson suspect = fromEditor ? null : caseInfo.GetSuspect();
            // Localized cause-of-death and location tags fall back to "COD" and "LOC" when no
            // translation is found.
            string cod = fromEditor ? "COD" : Applanga.GetString(caseInfo.GetCauseOfDeath().TagTextKey, "COD");
            string location = fromEditor ? "LOC" : Applanga.GetString(caseInfo.GetLocation().TagTextKey, "LOC");

            // Names are built as Surname, a space, then Lastname.
            dialog = c_victimNameRegex.Replace(dialog, fromEditor ? "VICTIM" : victim.Surname + " " + victim.Lastname);
            dialog = c_suspectNameRegex.Replace(dialog, fromEditor ? "SUSPECT" : suspect.Surname + " " + suspect.Lastname);
            dialog = c_CoDRegex.Replace(dialog, cod);
            dialog = c_locationRegex.Replace(dialog, location);
             
            return dialog;
        }

        public virtual void Init(NarrativeSceneController controller, NarrativeSceneModel model, Text dialogText, TweenCallback onComplete, float textAnimLength, float waitTimeTextAnim)
        {
            _controller = controller;
            _model = model;
            _dialogText = dialogText;
            _onComplete = onComplete;
            _textAnimLenght = textAnimLength;
            _waitTimeTextAnim = waitTimeTextAnim;

            _dialogText.text = string.Empty;
        }

        public virtual void UpdateText(NarrativeStep step)
        {
            AnimateText(step.GetTranslatedText(), null);
        }
        
        protected void AnimateText(string translatedText, TweenCallback OnUpdate)
        {
            if (_textTween != null)
            {
                // Kill(false) stops the tween without completing it, so the replaced text never
                // fires the completion callback.
                _textTween.Kill(false);
            }

            _dialogText.text = string.Empty;
            if (_waitCoroutine != null)
            {
                // The coroutine was started on the Text component, so it must be stopped there
                // too.
                _dialogText.StopCoroutine(_waitCoroutine);
            }
            // The new coroutine replaces any pending delay, so only the latest step's text is ever
            // printed.
            _waitCoroutine = _dialogText.StartCoroutine(WaitForTextAnimation(translatedText, OnUpdate));
        }

        protected IEnumerator WaitForTextAnimation(string translatedText, TweenCallback OnUpdate)
        {
            // Delay before typing starts. During it no new tween exists yet, so a click falls
            // through to advancing.
            yield return new WaitForSeconds(_waitTimeTextAnim);

            if (_textAnimLenght <= 0f)
            {
                _dialogText.text = translatedText;
                if (_onComplete != null)
                {
                    _onComplete();
                }
                yield break;
            }

            // OnComplete receives the stored callback, and OnUpdate lets subclasses react as each
            // character appears.
            _textTween = _dialogText.DOText(translatedText, _textAnimLenght)
                .SetSpeedBased()
                .SetEase(Ease.Linear)
                .OnUpdate(OnUpdate)
                .OnComplete(_onComplete);
        }

        public bool IsAnimating()
        {
            return _textTween != null && _textTween.IsPlaying();
        }

        public void SkipToFinish()
        {
            if (_textTween != null)
            {
                // Complete(true) jumps to the full text and runs the callbacks, so the button
                // highlight still appears.
                _textTween.Complete(true);
            }
        }
    }
}
