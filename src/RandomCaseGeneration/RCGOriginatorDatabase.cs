/*
 * Per-originator start and end narrative IDs and case sprite, authored as an array and looked up
 * through the NarrativeDB dictionary.
 */
using NarrativesSystem;
using System.Collections.Generic;
using UnityEngine;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/RCG Originator Narrative Database")]
    public class RCGOriginatorDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class OriginatorNarrative
        {
            public ECharactersList Originator;
            public Sprite originatorCaseSprite;

            [NarrativeField]
            public string[] StartNarrativeIDs;
            [NarrativeField]
            public string[] EndNarrativeIDs;
        }

        [SerializeField]
        private OriginatorNarrative[] _narrativeDB;

        [HideInInspector]
        public Dictionary<ECharactersList, OriginatorNarrative> NarrativeDB;

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Rebuilds the lookup after each deserialization because Unity does not serialize
        /// dictionaries. Each originator must appear once, since Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        public void OnAfterDeserialize()
        {
            NarrativeDB = new Dictionary<ECharactersList, OriginatorNarrative>();
            for (int i = 0; i < _narrativeDB.Length; i++)
            {
                NarrativeDB.Add(_narrativeDB[i].Originator, _narrativeDB[i]);
            }
        }
    }
}
