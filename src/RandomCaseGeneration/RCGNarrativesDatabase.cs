/*
 * Table of in and out narrative pairs for random cases. GetNarratives filters entries by game
 * type, originator and tags, then picks an entry at random and one narrative of each kind from it.
 */
using NarrativesSystem;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/RCG Narratives Database")]
    public class RCGNarrativesDatabase : ScriptableObject
    {
        [System.Serializable]
        public class DBEntry
        {
            public RCGGameTypes GameType;
            public ECharactersList Originator;

            public string[] Tags;

            [NarrativeField]
            public string[] InNarratives;
            [NarrativeField]
            public string[] OutNarratives;

            /// <summary>
            /// Random.Range with ints excludes the upper bound, so any index is valid; an empty
            /// array would give index 0 and throw.
            /// </summary>
            public string GetRandomInNarrative()
            {
                return InNarratives[Random.Range(0, InNarratives.Length)];
            }

            public string GetRandomOutNarrative()
            {
                return OutNarratives[Random.Range(0, OutNarratives.Length)];
            }
        }

        public DBEntry[] List;

        /// <summary>
        /// An entry qualifies when each of its tags is in requiredTags; entry {"a"} with required
        /// {"a","b"} matches, while entry {"a","c"} does not. Entries with no tags match any
        /// request. Returns false with both outputs empty when nothing matches.
        /// </summary>
        public bool GetNarratives(RCGGameTypes type, ECharactersList origin, string[] requiredTags, out string inNarrative, out string outNarrative)
        {
            inNarrative = outNarrative = string.Empty;
            DBEntry[] validNarrativeList = List
                .Where(e => e.GameType == type && e.Originator == origin && e.Tags.Except(requiredTags).Count() == 0)
                .ToArray();

            if (validNarrativeList.Length > 0)
            {
                int index = Random.Range(0, validNarrativeList.Length);
                inNarrative = validNarrativeList[index].GetRandomInNarrative();
                outNarrative = validNarrativeList[index].GetRandomOutNarrative();
                return true;
            }

            return false;
        }
    }
}
