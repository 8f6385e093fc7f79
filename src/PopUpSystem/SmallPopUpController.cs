/*
 * Extends the popup controller with a secondary title, warning icons and an error priority, all
 * read from a SmallPopUpModel.
 */
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

namespace PopUpSystem
{
    public class SmallPopUpController : PopUpController
    {
        [SerializeField]
        Text _secondaryTitleLabel;
        [SerializeField]
        GameObject _warningIconsContainer;

        SmallPopUpModel _smallPopUpModel;

        public override void Init(PopUpModel model)
        {
            base.Init(model);
            // The model must be a SmallPopUpModel; otherwise the as cast gives null and the next
            // line throws a NullReferenceException.
            _smallPopUpModel = model as SmallPopUpModel;
            // This re-sorts the popup after registration, using the error base when isError is
            // set.
            Singleton<PopUpManager>.Instance.SetPopUpSortOrder(_smallPopUpModel.isError);
            _secondaryTitleLabel.text = Localize(_smallPopUpModel.secondaryTitleKey);
            if(_smallPopUpModel.showWarningIcons == false)
            {
                _warningIconsContainer.SetActive(false);
            }
            // The label text is set even when the key is empty, and the label is then hidden.
            if(string.IsNullOrEmpty(_smallPopUpModel.secondaryTitleKey))
            {
                _secondaryTitleLabel.gameObject.SetActive(false);
            }
        }
    }
}
