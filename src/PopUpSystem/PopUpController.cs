/*
 * Drives one popup's UI. On Awake the instance registers itself with the PopUpManager singleton,
 * which then calls Init with a PopUpModel to fill in the localized texts and store the callbacks.
 * The button handlers and an outside tap run those stored callbacks. Accept and outside tap also
 * ask the manager to close the popup, while decline and pass leave closing to their callbacks.
 * Derived controllers can override Init, the handlers and Localize.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using ApplangaSDK.Unity;

namespace PopUpSystem
{
    public class PopUpController : MonoBehaviour
    {
        [SerializeField]
        Canvas _mainCanvas;
        [SerializeField]
        protected Text _titleText;
        [SerializeField]
        protected Text _descriptionText;
        [SerializeField]
        protected GameObject[] _buttonObjects;
        [SerializeField]
        protected Text[] _buttonTextLabels;

        [HideInInspector]
        public PopUpSceneIndex popUpIndex;

        /// <summary>
        /// Init fills these from the model, and a null field means no handler.
        /// </summary>
        protected Action _onAcceptAction = null;
        protected Action _onDeclineAction = null;
        protected Action _onPassAction = null;
        protected Action _onCloseAction = null;
        protected Action _onForceCloseAction = null;

        /// <summary>
        /// The manager checks this when a close comes from a back transition, and false makes such
        /// closes do nothing; the field is protected so derived controllers can change it.
        /// </summary>
        protected bool _canCloseFromBackTransition = true;

        public bool CanCloseFromBackTransition
        {
            get
            {
                return _canCloseFromBackTransition;
            }
        }


        protected virtual void Awake()
        {
            // The popup scene is loaded additively, and this call is how the manager gets the new
            // controller; the manager also pushes it on its display stack and sets its sort order
            // here.
            Singleton<PopUpManager>.Instance.SetPopUpController(this);
        }

        public virtual void Init(PopUpModel model)
        {
            #region indices and titles , descriptions

            popUpIndex = model.popUpIndex;

            // The base Localize returns the key unchanged, so without an override the keys
            // themselves are shown.
            _titleText.text = Localize(model.titleTextKey);
            if (_descriptionText != null)
            {
                _descriptionText.text = Localize(model.descriptionTextKey);
            }
            // Labels are indexed by casting PopUpButtonsEnum, so _buttonTextLabels and
            // _buttonObjects must be ordered to match the enum values.
            _buttonTextLabels[(int)PopUpButtonsEnum.Accept].text = Localize(model.buttonAcceptTextKey);
            _buttonTextLabels[(int)PopUpButtonsEnum.Decline].text = Localize(model.buttonDeniedTextKey);
            _buttonTextLabels[(int)PopUpButtonsEnum.Pass].text = Localize(model.buttonPassTextKey);

            #endregion

            #region Actions
            // Accept is always assigned, even to null, and its button is never hidden; the other
            // callbacks are only overwritten when the model supplies one, otherwise the field
            // keeps its earlier value.
            _onAcceptAction = model.onAcceptAction;
            if (model.onDeclineAction != null)
            {
                _onDeclineAction = model.onDeclineAction;
            }
            else
            {
                // A null decline or pass callback hides that button.
                _buttonObjects[(int)PopUpButtonsEnum.Decline].SetActive(false);
            }
            if (model.onPassAction != null)
            {
                _onPassAction = model.onPassAction;
            }
            else
            {
                _buttonObjects[(int)PopUpButtonsEnum.Pass].SetActive(false);
            }
            if (model.onCloseAction != null)
            {
                _onCloseAction = model.onCloseAction;
            }
            if (model.onForceCloseAction != null)
            {
                _onForceCloseAction = model.onForceCloseAction;
            }

            #endregion
        }

        public void ConfigureCanvasSortOrder(int sortOrder)
        {
            // A popup without a canvas reference keeps whatever sort order its canvas already has.
            if(_mainCanvas != null)
            {
                _mainCanvas.sortingOrder = sortOrder;
            }
        }

        /// <summary>
        /// Only one of the two callbacks runs, accept before close, and then the popup is closed.
        /// </summary>
        public virtual void OnAcceptButton()
        {
            if (_onAcceptAction != null)
            {
                _onAcceptAction();
            }
            else if (_onCloseAction != null)
            {
                _onCloseAction();
            }
            Singleton<PopUpManager>.Instance.CloseCurrentPopUp();
        }

        /// <summary>
        /// Unlike accept, this does not close the popup, so the callback must do it.
        /// </summary>
        public virtual void OnDeclineButton()
        {
            if (_onDeclineAction != null)
            {
                _onDeclineAction();
            }
        }

        public virtual void OnPassButton()
        {
            if (_onPassAction != null)
            {
                _onPassAction();
            }
        }

        /// <summary>
        /// A decline callback takes precedence and the popup stays open. Otherwise both the accept
        /// and close callbacks run, not just one as in OnAcceptButton, and the popup closes.
        /// </summary>
        public virtual void OnOutsideTap()
        {
            if (_onDeclineAction != null)
            {
                _onDeclineAction();
                return;
            }
            if (_onAcceptAction != null) {
                _onAcceptAction();
            }
            if (_onCloseAction != null)
            {
                _onCloseAction();
            }
            Singleton<PopUpManager>.Instance.CloseCurrentPopUp();
        }

        /// <summary>
        /// The manager calls this before each close, and a true return cancels that close; the base
        /// version runs the force-close callback and always returns false, so the close goes on.
        /// </summary>
        public virtual bool OnForcedClose()
        {
            if (_onForceCloseAction != null)
            {
                _onForceCloseAction();
            }
            return false;
        }

        protected virtual string Localize(string key)
        {
            return key;
        }
    }
}
