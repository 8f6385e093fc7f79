/*
 * Data passed to PopUpController.Init: localization keys for the title, the description and three
 * button labels, the callbacks the buttons run, and the popup scene to load. SmallPopUpModel adds
 * an error flag, a secondary title and a warning-icon option, and points at the small popup scene
 * by default.
 */
using System;

namespace PopUpSystem
{
    public class SmallPopUpModel : PopUpModel
    {
        public bool isError;
        public string secondaryTitleKey = string.Empty;
        public bool showWarningIcons = true;

        public SmallPopUpModel()
        {
            popUpIndex = PopUpSceneIndex.BaseSmallPopUp;
        }
    }

    public class PopUpModel
    {
        /// <summary>
        /// Defaults to Max; the manager loads the scene named after this value.
        /// </summary>
        public PopUpSceneIndex popUpIndex = PopUpSceneIndex.Max;

        public string titleTextKey = string.Empty;

        public string descriptionTextKey = string.Empty;

        public string buttonAcceptTextKey = string.Empty;
        /// <summary>
        /// This key sets the text of the Decline button.
        /// </summary>
        public string buttonDeniedTextKey = string.Empty;
        public string buttonPassTextKey = string.Empty;


        public Action onAcceptAction;
        public Action onDeclineAction;
        public Action onPassAction;
        public Action onCloseAction;
        public Action onForceCloseAction;

        public PopUpModel()
        {
        }

        /// <summary>
        /// Only the fields declared on this class are copied, so a SmallPopUpModel argument's extra
        /// options are not carried over; callbacks are copied by reference.
        /// </summary>
        public PopUpModel(PopUpModel model)
        {
            this.popUpIndex = model.popUpIndex;
            this.titleTextKey = model.titleTextKey;
            this.descriptionTextKey = model.descriptionTextKey;
            this.buttonAcceptTextKey = model.buttonAcceptTextKey;
            this.buttonDeniedTextKey = model.buttonDeniedTextKey;
            this.buttonPassTextKey = model.buttonPassTextKey;

            this.onAcceptAction = model.onAcceptAction;
            this.onDeclineAction = model.onDeclineAction;
            this.onPassAction = model.onPassAction;
            this.onCloseAction = model.onCloseAction;
            this.onForceCloseAction = model.onForceCloseAction;
        }
    }
}
