// Stand-in for the Unity engine: Selectable and the controls built on it (Button, Toggle, Slider, InputField, Dropdown).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        /// <summary>
        /// Setting false here only stores the flag; Unity's setter also clears the EventSystem
        /// selection when this object is selected and refreshes the visual state.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        /// <summary>Interactable, and no CanvasGroup above it turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // The walk never stops at a CanvasGroup with ignoreParentGroups set, unlike Unity,
            // where such a group keeps the groups above it from counting.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty in this stub; Unity's OnPointerDown selects an interactable object on a left
        /// press.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a different value invokes onValueChanged, as Unity does.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Clamped to Unity's default range [0, 1]; a change invokes onValueChanged.</summary>
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }

        /// <summary>Setting a different text (cut to characterLimit when set) invokes onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (m_Text == v) return;
                m_Text = v;
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class Dropdown : Selectable
    {
    }
}
