/*
 * A portrait variant whose focus also moves the image to the last sibling, so the current speaker
 * draws above the other portraits. Unfocusing matches the base: grey, 0.85 scale, inactive.
 */
using DG.Tweening;
using UnityEngine;

namespace NarrativesSystem
{
    public class PopupNarrativePortrait : NarrativePortrait
    {
        public override void ChangeFocus(bool onFocus)
        {
            if (onFocus)
            {
                _imageComponent.DOColor(Color.white, c_animTime);
                _imageComponent.transform.DOScale(1, c_animTime);
                _imageComponent.transform.SetAsLastSibling();
            }
            else
            {
                _imageComponent.DOColor(Color.gray, c_animTime);
                _imageComponent.transform.DOScale(0.85f,c_animTime);
                this.IsActive = false;
            }
        }
    }
}
