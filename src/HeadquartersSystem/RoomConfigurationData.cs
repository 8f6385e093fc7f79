/*
 * Scriptable asset holding the room configurations edited in the inspector, together with a
 * dictionary of them by ID that is rebuilt after every deserialization. Each room lists one
 * upgrade configuration per level, with index-paired lists of asset paths and thumbnails, plus the
 * file names of images for the upgrade-ready popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HeadquartersSystem
{
    [CreateAssetMenu(menuName = "Headquarters/Room Database")]
    public class RoomConfigurationData : ScriptableObject, ISerializationCallbackReceiver
    {
        [Serializable]
        public struct RoomBaseConfiguration
        {
            public string ID;
            [ApplangaKey, Tooltip("Localization key for the room name")]
            public string DepartmentNameKey;
            [AssetPath(isFolder: true, isRelative: false)]
            public string PrefabPath;
            
            public string PathToUpgradeReadyImgs;
            [AssetPath(isFolder: true, isRelative: false)]
            public string[] UpgradeReadyImgAssets;

            /// <summary>
            /// Indexed by room level in HeadquartersManager.
            /// </summary>
            public RoomUpgradeConfiguration[] UpgradeAssetsConfiguration;
        }

        [Serializable]
        public class RoomUpgradeConfiguration
        {
            /// <summary>
            /// Paired by index with RoomElementAlternativesThumbnail.
            /// </summary>
            [AssetPath(isFolder: true, isRelative: false)]
            public List<string> RoomElementAlternativePath;
            public List<Sprite> RoomElementAlternativesThumbnail;
        }

        public RoomBaseConfiguration[] RoomsConfiguration;
        [HideInInspector]
        public Dictionary<string, RoomBaseConfiguration> RoomsDatabase;

        /// <summary>
        /// Has nothing to write back, because the dictionary is only derived data.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            RoomsDatabase = new Dictionary<string, RoomBaseConfiguration>();
            foreach (var room in RoomsConfiguration)
            {
                // Dictionary.Add throws on a repeated key, so every ID in RoomsConfiguration must
                // be unique.
                RoomsDatabase.Add(room.ID, room);
            }
        }
    }
}
