/*
 * Holds narrative character art and text as an inspector-edited array. After each deserialization
 * it flattens that array into three dictionaries keyed by character and emotion. CharacterDef is
 * the key: as a struct of two enums it compares by value, so a newly built CharacterDef finds its
 * entry. For every emotion of every character, the image, the thumbnail path and the character's
 * shared description are stored under the same key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NarrativesSystem
{
    public struct CharacterDef
    {
        public ECharactersList CharID;
        public EEmotionsList CharEmotion;

        public CharacterDef(ECharactersList c, EEmotionsList e)
        {
            CharID = c;
            CharEmotion = e;
        }
    }

    [CreateAssetMenu(menuName = "Narratives/Character Database")]
    public class CharactersDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField]
        private NarrativeCharacters[] _charactersList;

        [System.Serializable]
        private struct NarrativeCharacters
        {
            public ECharactersList Character;
            public DescriptionData CharDesc;
            public EmotionData[] EmotionsList;
        }

        [System.Serializable]
        private struct EmotionData
        {
            public EEmotionsList Emotion;
            public Sprite Image;
            [AssetPath]
            public string ImageThumbPath;
        }

        [System.Serializable]
        public struct DescriptionData
        {
            public string NameKey;
            public string JobDescKey;
        }

        /// <summary>
        /// Runtime lookups only: Unity does not serialize Dictionary, so these are rebuilt in
        /// OnAfterDeserialize.
        /// </summary>
        [HideInInspector]
        public Dictionary<CharacterDef, Sprite> ImagesDatabase;
        [HideInInspector]
        public Dictionary<CharacterDef, string> ThumbnailsPaths;
        [HideInInspector]
        public Dictionary<CharacterDef, DescriptionData> DescriptionDatabase;

        /// <summary>
        /// Nothing is written back, because the array is the serialized source.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            ImagesDatabase = new Dictionary<CharacterDef, Sprite>();
            DescriptionDatabase = new Dictionary<CharacterDef, DescriptionData>();
            ThumbnailsPaths = new Dictionary<CharacterDef, string>();

            // A repeated character/emotion pair makes Add throw, which leaves the dictionaries
            // partly filled.
            foreach (NarrativeCharacters ch in _charactersList)
            {
                foreach (EmotionData e in ch.EmotionsList)
                {
                    CharacterDef key = new CharacterDef(ch.Character, e.Emotion);

                    ThumbnailsPaths.Add(key, e.ImageThumbPath);
                    ImagesDatabase.Add(key, e.Image);
                    // The description is repeated for every emotion of the character, so any
                    // emotion key resolves it.
                    DescriptionDatabase.Add(key, ch.CharDesc);
                } 
            }
        }
   }
}
