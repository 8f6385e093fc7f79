// Replacement for Unity UI Extensions: ExtensionsToggleGroup (namespace UnityEngine.UI, where its callers look), which keeps one ExtensionsToggle on.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ExtensionsToggleGroup : UIBehaviour
    {
        /// <summary>The toggle below this group that is on, or null.</summary>
        public ExtensionsToggle SelectedToggle
        {
            get
            {
                foreach (ExtensionsToggle toggle in GetComponentsInChildren<ExtensionsToggle>())
                {
                    if (toggle.isOn)
                    {
                        return toggle;
                    }
                }
                return null;
            }
        }

        internal void TurnOffOthers(ExtensionsToggle on)
        {
            foreach (ExtensionsToggle toggle in GetComponentsInChildren<ExtensionsToggle>(true))
            {
                if (toggle != on && toggle.isOn)
                {
                    toggle.isOn = false;
                }
            }
        }
    }
}
