/*
 * Shows one character slot in the dialogue UI. Awake caches the RectTransform, its laid-out
 * anchored position (used as the on-screen spot) and the Image, and creates the history set.
 * SetCharacter takes the sprite from the narrative database, records the character and marks the
 * slot active. ChangeFocus tints and scales the image, and ChangePosition slides it between the
 * serialized off-screen position and the cached on-screen one. Only the shown code touches the
 * history, and it never removes entries, so isInHistory reports every character this slot has
 * shown.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NarrativesSystem
{
    public class NarrativePortrait : MonoBehaviour
    {
        [SerializeField] private Vector2 _outScreenPos;
        private RectTransform _rectTransform;
        protected Image _imageComponent;
        /// <summary>
        /// Read in Awake, so ChangePosition relies on Awake having run before any slide.
        /// </summary>
        private Vector2 _inScreenPos;
        public const float c_animTime = 0.3f;
        [HideInInspector] public bool IsActive;

        /// <summary>
        /// Characters this slot has shown. The scene controller uses it to send a returning
        /// character back to the same slot.
        /// </summary>
        private HashSet<ECharactersList> _charHistory;
        private ECharactersList _currentChar = ECharactersList.eNone;

        public ECharactersList CurrentChar
        {
            get
            {
                // Until SetCharacter runs for the first time, the slot reports eNone, which the
                // controller treats as a free slot.
                if (_charHistory.Count == 0)
                    return ECharactersList.eNone;

                // HashSet has no guaranteed order, so the most recently set character is tracked separately.
                return _currentChar;
            }
        }

        private void Awake()
        {
            _rectTransform = this.transform as RectTransform;
            _inScreenPos = _rectTransform.anchoredPosition;
            _imageComponent = this.GetComponent<Image>();

            _charHistory = new HashSet<ECharactersList>();
        }

        public void SetCharacter(CharacterDef def)
        {
            var sprite = Singleton<NarrativesManager>.Instance.MainDatabase.ImagesDatabase[def];
            _imageComponent.sprite = sprite;

            if (!_imageComponent.enabled)
                _imageComponent.enabled = true;

            _charHistory.Add(def.CharID);
            _currentChar = def.CharID;

            this.IsActive = true;
        }

        public virtual void ChangeFocus(bool onFocus)
        {
            if (onFocus)
            {
                _imageComponent.DOColor(Color.white, c_animTime);
                _imageComponent.transform.DOScale(1f, c_animTime);
            }
            else
            {
                _imageComponent.DOColor(Color.gray, c_animTime);
                _imageComponent.transform.DOScale(0.85f, c_animTime);
                // Losing focus also clears IsActive, so the controller no longer sees this slot as
                // the current speaker's.
                this.IsActive = false;
            }
        }

        public void ChangePosition(bool isEntering)
        {
            if (isEntering)
            {
                _rectTransform.DOAnchorPos(_inScreenPos, c_animTime)
                    .ChangeStartValue(_outScreenPos)
                    .SetEase(Ease.Linear);

                // Alpha is set to zero first so the fade-in always starts from transparent. Scale
                // is reset because an unfocused portrait was left at 0.85.
                _imageComponent.color = new Color(1f, 1f, 1f, 0f);
                _imageComponent.DOFade(1f, c_animTime)
                    .SetEase(Ease.OutBack);
                _imageComponent.transform.localScale = Vector3.one;
            }
            else
            {
                _rectTransform.DOAnchorPos(_outScreenPos, c_animTime)
                    .ChangeStartValue(_inScreenPos)
                    .SetEase(Ease.Linear);
                _imageComponent.DOFade(0f, c_animTime)
                    .SetEase(Ease.Linear);

                // Sliding out keeps the sprite and history, so CurrentChar still names the old
                // character until SetCharacter replaces it.
                this.IsActive = false;
            }
        }

        public bool isInHistory(ECharactersList c)
        {
            return _charHistory.Contains(c);
        }
    }
}
