// Replacement for Unity UI Extensions: ExtensionsToggle (namespace UnityEngine.UI, where its callers look), a toggle known by a UniqueID.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A toggle with an id. Turned on, it turns off the other toggles of the ExtensionsToggleGroup
    /// above it; clicking an on toggle in a group leaves it on.
    /// </summary>
    public class ExtensionsToggle : Selectable, IPointerClickHandler
    {
        public string UniqueID;

        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }

                m_IsOn = value;
                ExtensionsToggleGroup group = GetComponentInParent<ExtensionsToggleGroup>();
                if (value && group != null)
                {
                    group.TurnOffOthers(this);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            if (m_IsOn && GetComponentInParent<ExtensionsToggleGroup>() != null)
            {
                return;
            }
            isOn = !m_IsOn;
        }
    }
}
