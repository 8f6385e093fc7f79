// Stand-in for the Unity engine: EventSystem and raycasters; nothing is hit, input reaches handlers only when called.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>The enabled EventSystem, or null.</summary>
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() { current = this; }

        protected override void OnDisable() { if (current == this) current = null; }

        /// <summary>No pointer is ever over UI here.</summary>
        public bool IsPointerOverGameObject() { return false; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
