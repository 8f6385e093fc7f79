/*
 * Icon table per minigame type, rebuilt into the DB dictionary from the serialized array after
 * each deserialization.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RandomCaseGeneration
{
    [CreateAssetMenu(menuName = "RCG/RCG Icons Assets Database")]
    public class RCGMinigameIconsDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class RCGIcon
        {
            public RCGGameTypes Type;
            public Sprite MinigameIcon;

            public RCGIcon(RCGIcon toClone)
            {
                Type = toClone.Type;
                MinigameIcon = toClone.MinigameIcon;
            }
        }

        [SerializeField]
        private RCGIcon[] _iconsAssetsDB;
        [HideInInspector]
        public Dictionary<RCGGameTypes, RCGIcon> DB;

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// The array is the serialized source and the dictionary is rebuilt from it. Each Type must
        /// appear once, because Dictionary.Add throws on a repeated key.
        /// </summary>
        public void OnAfterDeserialize()
        {
            DB = new Dictionary<RCGGameTypes, RCGIcon>();
            for (int i = 0; i < _iconsAssetsDB.Length; i++)
            {
                DB.Add(_iconsAssetsDB[i].Type, _iconsAssetsDB[i]);
            }
        }
    }
}
