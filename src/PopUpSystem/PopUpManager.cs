/*
 * Keeps a stack of open popups and shows or closes them one at a time. ShowPopUp starts a
 * coroutine that waits for any load in progress, then loads the scene named after model.popUpIndex
 * additively and merges it into the active scene. While that scene loads, its controller registers
 * itself through SetPopUpController, which clears _isLoading; the coroutine then calls Init.
 * Closing pops the top controller, destroys its object and makes the next one current. Input is
 * turned off while a popup loads and turned back on when the last one closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using InputSystem;
using ApplangaSDK.Unity;

namespace PopUpSystem
{
    public class PopUpManager : Singleton<PopUpManager>
    {
		[SerializeField, Tooltip("Base Sort Order to use for the normal popups (1 will be addde for each one in the stack)")]
		private int _popUpSortOrderBase = 20;
		[SerializeField, Tooltip("Sort Order used for priority popups (1 will be addde for each one in the stack)")]
		private int _errorPopUpSortOrderBase = 45;
        /// <summary>
        /// _isLoading is set when a scene load starts and cleared by SetPopUpController;
        /// _isPopUpInitialized stays false from a load start until Init has finished.
        /// </summary>
        bool _isLoading;
        bool _isClosingPopUp;
        bool _isPopUpInitialized;

        /// <summary>
        /// This is a non-generic stack of PopUpController instances, so entries are cast back with
        /// as.
        /// </summary>
        Stack _popUpDisplayedStack = new Stack();
        PopUpController _currentPopUp;
        PopUpSceneIndex _currentPopUpScene;

        public PopUpController CurrentPopUpController
        {
            get
            {
                return _currentPopUp;
            }
        }

        public void ShowPopUp(PopUpModel model)
        {
            StartCoroutine(AddPopUpAsync(model));
        }

        #region Internal Methods

        IEnumerator AddPopUpAsync(PopUpModel model)
        {
            // This serializes loads: a second ShowPopUp waits here until the previous popup's
            // controller has registered.
            while (_isLoading)
            {
                yield return null;
            }

            Singleton<InputManager>.Instance.DeactivateInput();

            _currentPopUpScene = model.popUpIndex;
            // The enum value's name is used as the scene name, so each PopUpSceneIndex value shown
            // must match a scene in the build.
            AsyncOperation loadPopUpOperation = SceneManager.LoadSceneAsync(_currentPopUpScene.ToString(), LoadSceneMode.Additive);
            _isLoading = true;
            _isPopUpInitialized = false;
            // When this returns, the controller's Awake has run and set _currentPopUp, which the
            // Init call below needs.
            yield return StartCoroutine(WaitingForAdditiveOperation(loadPopUpOperation,_currentPopUpScene.ToString()));

            _currentPopUp.Init(model);

            // Input is switched back on and then DeactivateInput(true) is called, the same call
            // SetPopUpController makes.
            Singleton<InputManager>.Instance.ActivateInput();
            Singleton<InputManager>.Instance.DeactivateInput(true);
            _isPopUpInitialized = true;
        }

        IEnumerator WaitingForAdditiveOperation(AsyncOperation loadSceneOperation, string popUpName)
        {
            while (loadSceneOperation.isDone == false)
            {
                yield return null;
            }
            // If the controller has already registered, this waits one more frame before merging.
            if (_isLoading == false)
            {
                yield return null;
            }
            Scene popUpScene = SceneManager.GetSceneByName(popUpName);
            if (!string.IsNullOrEmpty(popUpScene.name))
            {
                // Merging moves the popup's objects into the active scene, so a later close
                // destroys the controller's object instead of unloading a scene.
                SceneManager.MergeScenes(popUpScene, SceneManager.GetActiveScene());
            }
        }

        public void CloseCurrentPopUp()
        {
            CloseCurrentPopUp(false);
        }

        public void CloseCurrentPopUp(bool fromBackTransition)
        {
            StartCoroutine(ClosePopUpRoutine(fromBackTransition));
        }

        IEnumerator ClosePopUpRoutine(bool fromBackTransition)
        {
            if (_currentPopUp == null)
            {
                yield break;
            }
            // Each of these waits lasts one frame; they are not loops.
            if (_isLoading == false)
            {
                yield return null;
            }
            if (_isPopUpInitialized == false)
            {
                yield return null;
            }
            // Closes from a back transition are ignored for popups that disallow them.
            if (fromBackTransition && !_currentPopUp.CanCloseFromBackTransition)
            {
                yield break;
            }
            if (_currentPopUp.OnForcedClose())
            {
                yield break;
            }
            // This acts as a single check: if a close is already in progress, this request ends
            // without doing anything.
            while (_isClosingPopUp)
            {
                yield break;
            }
            _isClosingPopUp = true;
            if (_popUpDisplayedStack.Count > 0)
            {
                _popUpDisplayedStack.Pop();
                Destroy(_currentPopUp.gameObject);
                // The next popup down becomes current; when none remain, input is turned back on
                // if it is off.
                if (_popUpDisplayedStack.Count > 0)
                {
                    _currentPopUp = _popUpDisplayedStack.Peek() as PopUpController;
                    _currentPopUpScene = _currentPopUp.popUpIndex;
                }
                else
                {
                    if(!Singleton<InputManager>.Instance.IsInputActive())
                        Singleton<InputManager>.Instance.ActivateInput();
                }
            }
            _isClosingPopUp = false;
        }

        public void SetPopUpController(PopUpController controller, bool setAsHighPriority = false)
        {
            _currentPopUp = controller;
            SetPopUpSortOrder(setAsHighPriority);
            _popUpDisplayedStack.Push(controller);
            if (Singleton<InputManager>.Instance.IsInputActive())
            {
                Singleton<InputManager>.Instance.DeactivateInput(true);
            }
            _isLoading = false;
        }

        public void SetPopUpSortOrder(bool isError)
        {
            // The offset is the stack size at the time of the call. SetPopUpController calls this
            // before pushing, so with the default bases the first normal popup gets 20 + 0 = 20
            // and a second one gets 21. A call made after the push, as SmallPopUpController makes,
            // counts the popup itself: the first error popup gets 45 + 1 = 46.
            _currentPopUp.ConfigureCanvasSortOrder((isError ? _errorPopUpSortOrderBase : _popUpSortOrderBase) + _popUpDisplayedStack.Count);
        }

        public bool IsAnyActivePopUp()
        {
            return _popUpDisplayedStack.Count > 0;
        }


        #endregion
    }
}
