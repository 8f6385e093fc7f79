/*
 * Data definitions for random case generation themes. A Body wraps a Theme, which is a game type
 * plus string lists named includes, excludes and oneOf. An RCGThemeConfig asset holds one array of
 * variations for each minigame type, and its variations property hands back the array matching its
 * gameType. Each Variation subtype adds the asset paths, scene indexes and numbers its minigame
 * reads, on top of the shared tags, description and rare value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RandomCaseGeneration
{
    /// <summary>
    /// Theme is a plain serializable class, not an asset, so it is stored inline in each Body and
    /// each package body carries its own copy of the game type and the three lists.
    /// </summary>
    [Serializable]
    public class Theme
    {
        public RCGGameTypes gameType;
        public List<String> includes;
        public List<String> excludes;
        public List<String> oneOf;
    }

    [Serializable]
    public class Body
    {
        public Theme theme;
    }

    /// <summary>
    /// Listed in the editor's Create menu under RCG/Theme. Unlike the package config, its iD is
    /// shown in the inspector.
    /// </summary>
    [CreateAssetMenu(menuName = "RCG/Theme")]
    public class RCGThemeConfig : ScriptableObject
    {
        public string iD;
        public RCGGameTypes gameType;
        public string titleKey;
        public string description;

        [AssetPath(true, false)]
        [Tooltip("Clue type to be shown in the tally screen")]
        public string TallyCluePath;

        public ScanVariation[] scanVariations;
        public MatchVariation[] matchVariations;
        public RevealVariation[] revealVariations;
        public TimeGateVariation[] timegateVariations;
        public InspectVariation[] inspectVariations;
        public HiddenObjectVariation[] hiddenObjectVariations;
        public AutopsyVariation[] autopsyVariations;

        /// <summary>
        /// Picks one array by gameType, and any game type not handled by the switch falls back to
        /// scanVariations. For example, a Reveal theme returns revealVariations even if
        /// scanVariations also has entries. The array itself is returned, not a copy, so changes
        /// made through it change the asset's data.
        /// </summary>
        public Variation[] variations
        {
            get
            {
                switch (gameType)
                {
                    case RCGGameTypes.Scan:
                        return scanVariations;
                    case RCGGameTypes.Match:
                        return matchVariations;
                    case RCGGameTypes.Reveal:
                        return revealVariations;
                    case RCGGameTypes.TimeGate:
                        return timegateVariations;
                    case RCGGameTypes.Inspect:
                        return inspectVariations;
                    case RCGGameTypes.HiddenObject:
                        return hiddenObjectVariations;
                    case RCGGameTypes.Autopsy:
                        return autopsyVariations;
                    default:
                        return scanVariations;
                }
            }
        }

        [Tooltip("In Match themes, the scene that will be used for all the variations")]
        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum BaseScene = SceneManagement.SceneIndexEnum.RCG_Match_Office;
    }

    /// <summary>
    /// Base for the variation classes. Unity serializes each array by its declared element type, so
    /// an element of scanVariations stores the Scan fields along with the shared tags, description
    /// and rare.
    /// </summary>
    [Serializable]
    public class Variation
    {
        public List<string> tags;
        public string description;
        public int rare;
    }

    [Serializable]
    public class ScanVariation : Variation
    {
        [AssetPath]
        public string foregroundImage;
        /// <summary>
        /// NonSerialized keeps backgroundImage out of the asset data despite its AssetPath
        /// attribute, so it is not saved with the theme and is null when the asset loads.
        /// </summary>
        [NonSerialized]
        [AssetPath]
        public string backgroundImage;
        [AssetPath]
        public string scannedBackgroundImage;
        public List<RCGScanElement> elementsToScan;

        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum SceneIndexOverride = SceneManagement.SceneIndexEnum.None;
        public Color multiplyColor = new Color(0.2f, 0.313f, 0.737f);

        /// <summary>
        /// Stored inline within each ScanVariation. CluePosition is a bare float array whose length
        /// the type does not fix, and Type is a plain int.
        /// </summary>
        [Serializable]
        public class RCGScanElement
        {
            public float[] CluePosition;
            public int Type;
        }
    };

    [Serializable]
    public class MatchVariation : Variation
    {
        public List<MGMatch.RCGMatchConfig.PartialClue> PartialCluesPaths;
        
        [AssetPath]
        public string ReconstructedClueBackgroundImagePath;
        [AssetPath]
        public string ReconstructedClueAreaLayoutPrefabPath;

        public List<MGMatch.RCGMatchConfig.DatabaseClue> DatabaseCluesPaths;

        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum SceneIndexOverride = SceneManagement.SceneIndexEnum.None;
    };

    [Serializable]
    public class RevealVariation : Variation
    {
        [AssetPath]
        public string OriginalImagePath;
        [AssetPath]
        public string RevealImagePath;
        [AssetPath]
        public string ColorImagePath;
        public List<Color> IncorrectCluesColors;
        public MGReveal.RevealMainTool MainToolType;

        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum SceneIndexOverride = SceneManagement.SceneIndexEnum.None;
    }

    [Serializable]
    public class TimeGateVariation : Variation
    {
        public int MinutesToComplete;
        public int RushCost;
        
        [AssetPath]
        public string TimeGateStepsPrefabPath;
    };

    [Serializable]
    public class InspectVariation : Variation
    {
        public int patternIndex;
        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum sceneIndex;
    }

    [Serializable]
    public class HiddenObjectVariation : Variation
    {
        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum sceneIndex;
        public List<int> elementIndexes;
        [Tooltip("The id to identify this hidden object as one of the scenes on the archive. If left empty, this hidden object will not unlock an archive version.")]
        public string archiveVersionId;
    }

    [Serializable]
    public class AutopsyVariation : Variation
    {
        [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
        public SceneManagement.SceneIndexEnum sceneIndex;
    }
}
