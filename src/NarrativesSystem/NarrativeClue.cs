/*
 * Data types for narrative steps and their clues, plus the UI slot that shows one clue.
 * NarrativeConfig bundles the background scene, the steps and a completion callback. NarrativeClue
 * remembers which clue element it displays, so a printer can skip showing the same clue again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NarrativesSystem
{
    [System.Serializable]
    public class NarrativeClueElement
    {
        public string AssetPath;
        public int ClueLocation;
    }

    [System.Serializable]
    public class NarrativeConfig
    {
        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum BackgroundScene;
        public List <NarrativeStep> Steps;
        public delegate System.Collections.IEnumerator OnNarrativeComplete();
        public OnNarrativeComplete OnComplete;
        public bool blockInput;

        public NarrativeConfig Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same Steps list, but delegates
            // added to the clone's OnComplete do not reach the original.
            return (NarrativeConfig)this.MemberwiseClone();
        }

        public bool HasClues()
        {
            // True when at least one step has a non-empty clue list; Any throws if Steps itself is
            // null.
            return Steps.Any(step => step.Clues != null && step.Clues.Count > 0);
        }
    }

    public class NarrativeClue : MonoBehaviour
    {
        [SerializeField]
        private Image _clueImage;

        private NarrativeClueElement _currentClueElement;

        public void Init(NarrativeClueElement clueElement, Sprite sprite)
        {
            _currentClueElement = clueElement;
            _clueImage.sprite = sprite;
        }

        public bool IsCurrentClueAssigned(NarrativeClueElement clue)
        {
            // Compares references, so a different element object with the same path and location
            // counts as unassigned.
            return clue == _currentClueElement;
        }

        public void Reset()
        {
            _currentClueElement = null;
            _clueImage.sprite = null;
        }
    }
}
