using System.Collections.Generic;
using UnityEngine;
using SaveSystem;

namespace StaffSystem
{
    public class StaffManager : Singleton<StaffManager>
    {
        public StaffMemberDatabase MainDataBase;

        /// <summary>
        /// This contains The list of Uid of Staff to unassign on each AppOpen.
        /// This was created to resolve the Offline protected staff issue;
        /// </summary>
        [SaveData, HideInInspector]
        public List<string> QueuedUnassignStaff = new List<string>();
    }
}
