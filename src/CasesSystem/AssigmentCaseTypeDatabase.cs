/*
 * A ScriptableObject asset that maps each AssignmentCaseTypes value to its sprites. The serialized
 * array is rebuilt into the DB dictionary after every deserialization, so labels can look up
 * thumbnails by type.
 */
using CasesSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CasesSystem
{
    [CreateAssetMenu(menuName = "Cases/Assignment Case Assets Database")]
    public class AssigmentCaseTypeDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
        [Serializable]
        public class AssigmentCase
        {
            public AssignmentCaseTypes Type;
            public Sprite CaseImage;
            public Sprite BigCaseImageBackground;

            /// <summary>
            /// The copy constructor copies Type and CaseImage; BigCaseImageBackground is left at
            /// its default.
            /// </summary>
            public AssigmentCase(AssigmentCase toClone)
            {
                Type = toClone.Type;
                CaseImage = toClone.CaseImage;
            }
        }

        [SerializeField] AssigmentCase[] _assignmentCaseDB;

        [HideInInspector]
        public Dictionary<AssignmentCaseTypes, AssigmentCase> DB;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            DB = new Dictionary<AssignmentCaseTypes, AssigmentCase>();
            for (int i = 0; i < _assignmentCaseDB.Length; i++)
            {
                // Add throws ArgumentException if two array entries share a Type.
                DB.Add(_assignmentCaseDB[i].Type, _assignmentCaseDB[i]);
            }
        }
    }
}
