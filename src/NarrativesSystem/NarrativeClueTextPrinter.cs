/*
 * Extends the narrative text printer so that clue pictures appear in slots as the dialogue
 * mentions them. Init preloads every step's clue sprites from Resources into a cache keyed by
 * path, and collects every NarrativeClue under the controller as a slot. UpdateText clears all
 * slots and finds each "<color=" tag in the translated text. It shows at once the clues that the
 * tags do not account for, then shows the rest in order, one per tag, after the text animation
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NarrativesSystem
{
    public class NarrativeClueTextPrinter : NarrativeTextPrinter
    {
        private GameObject _cluesParentGrid;
        protected const string _tagToDetectClue = "<color="; //Color is the <tag> in the localization string from clues

        [SerializeField]
        private List<NarrativeClue> _cluesPresenters = new List<NarrativeClue>();
        protected Dictionary<string, Sprite> _clueSpriteDictionary = new Dictionary<string, Sprite>();

        public override void Init(NarrativeSceneController controller, NarrativeSceneModel model, Text dialogText,
            TweenCallback onComplete, float textAnimLength, float waitTimeTextAnim)
        {
            base.Init(controller, model, dialogText, onComplete, textAnimLength,waitTimeTextAnim);

            // Slots are indexed by NarrativeClueElement.ClueLocation, so the order returned by
            // GetComponentsInChildren decides which slot a location means.
            _cluesPresenters = controller.GetComponentsInChildren<NarrativeClue>(true).ToList();

            foreach (NarrativeStep step in model.Config.Steps)
            {
                if (step.Clues == null)
                    continue;
                foreach (NarrativeClueElement clue in step.Clues)
                {
                    var loadedSprite = Resources.Load<Sprite>(clue.AssetPath);
                    // Each path is loaded from Resources even if it is already cached; only the
                    // first successful load is kept.
                    if (loadedSprite != null && !_clueSpriteDictionary.ContainsKey(clue.AssetPath))
                    {
                        _clueSpriteDictionary.Add(clue.AssetPath, loadedSprite);
                    }
                    else if (loadedSprite == null)
                    {
                        Debug.LogError("Couldn't load clue sprite: " + clue.AssetPath + " for narrative!");
                    }
                }
            }
        }

        public override void UpdateText(NarrativeStep step)
        {
            foreach (NarrativeClue cluePresenter in _cluesPresenters)
            {
                cluePresenter.gameObject.SetActive(false);
                cluePresenter.Reset();
            }

            // Tag positions are counted in the raw translated text, with the tags included.
            List<int> clueIndexesInString = EvaluateStringForClueDisplay(step.GetTranslatedText(false));

            if (step.Clues != null)
            {
                int totalClues = step.Clues.Count;
                //If there are clues, but none ids on the string, it means we arrive to this steps on the middle and should present all the clues

                if (totalClues > clueIndexesInString.Count)
                {
                    // With 3 clues and 1 tag, cluesNoMatch is 2, so Clues[2] and Clues[1] show
                    // now, counting back from the end, and Clues[0] waits for its tag.
                    int cluesNoMatch = totalClues - clueIndexesInString.Count;
                    for (int i = 0; i < cluesNoMatch; i++)
                    {
                        NarrativeClueElement clue = step.Clues[(step.Clues.Count-1) - i];
                        NarrativeClue cluePresenter = _cluesPresenters[clue.ClueLocation];
                        DisplayClue(cluePresenter, clue);
                    }
                }
            }

            // Clues matched to tags appear only once the text animation finishes, through this
            // callback.
            AnimateText(step.GetTranslatedText(false), () =>
            {
                if (clueIndexesInString.Count > 0)
                {
                    DisplayCluesInString(step, clueIndexesInString);
                }
            });
        }

        //Displays cluess that are found during the text animation, using indexes
        private void DisplayCluesInString(NarrativeStep step, List<int> clueIndexesInString)
        {
            for (int i = 0; i < clueIndexesInString.Count; i++)
            {
                int index = clueIndexesInString[i];
                // Tag i is paired with Clues[i]; the loop stops at the first index past the
                // displayed text length or when the clues run out.
                if (index > _dialogText.text.Length || step.Clues == null || i >= step.Clues.Count)
                    break;

                NarrativeClueElement clue = step.Clues[i];
                NarrativeClue cluePresenter = _cluesPresenters[clue.ClueLocation];

                DisplayClue(cluePresenter, clue);
            }
        }

        private void DisplayClue(NarrativeClue targetCluePresenter, NarrativeClueElement targetClue)
        {
            // Skips a slot that already holds this element, and skips clues whose sprite failed to
            // load.
            if (!targetCluePresenter.IsCurrentClueAssigned(targetClue) && _clueSpriteDictionary.ContainsKey(targetClue.AssetPath))
            {
                targetCluePresenter.Init(targetClue, _clueSpriteDictionary[targetClue.AssetPath]);
                targetCluePresenter.gameObject.SetActive(true);
            }
        }

        //Evaluates string for the amount and type of locpacement of the  clues, which happens on the tag color
        private List<int> EvaluateStringForClueDisplay(string inputString)
        {
            List<int> clueIndexesInString = new List<int>();

            string input = inputString;
            // The tag sits in one capturing group and contains no regex metacharacters, so it
            // matches literally.
            string pattern = @"(" + _tagToDetectClue + ")";

            for ( Match m = Regex.Match( input, pattern ); m.Success; m = m.NextMatch() )
            {
                Group g = m.Groups[0];  //<color=> for per match (matched for the whole pattern)
                CaptureCollection cc = g.Captures; //Only one match the is the key color='

                // For "a <color=x>b</color> <color=y>" this yields [2, 21]; the closing "</color>"
                // does not match.
                for ( int j = 0; j < cc.Count; j++ )
                {
                    Capture c = cc[j];
                    clueIndexesInString.Add(c.Index); //Saves the indext in the string of where the cluee Id starts
                }
            }

            return clueIndexesInString;
        }
    }
}
