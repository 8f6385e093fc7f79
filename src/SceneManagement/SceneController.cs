using System.Collections;
using UnityEngine;

namespace SceneManagement
{
    /// <summary>
    /// The controller of one scene. SceneTransitionManager finds it in a scene it has loaded and
    /// runs InitSequence with the scene's model, then OnPostLoading; OnDispose runs before the
    /// scene goes away, and OnFocus when the scene is on top again after the scene above it
    /// closed.
    /// </summary>
    public class SceneController : MonoBehaviour
    {
        [Tooltip("Lights of this scene, switched off while another scene covers it")]
        public GameObject SceneLights;

        protected bool _isInitialized;
        protected SceneModel _sceneModel;

        public virtual IEnumerator InitSequence(SceneModel model)
        {
            _sceneModel = model;
            _isInitialized = true;

            yield break;
        }

        public virtual IEnumerator OnPostLoading()
        {
            yield break;
        }

        public virtual IEnumerator OnDispose()
        {
            yield break;
        }

        /// <summary>
        /// Back (the device's back button) closes this scene when it was added on top of another
        /// and no transition is running. The main scene stays.
        /// </summary>
        public virtual void OnBackTransition()
        {
            if (_isInitialized && SceneTransitionManager.Instance.IsAvailableForTransition())
            {
                SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_sceneModel);
            }
        }

        public virtual void OnFocus()
        {
        }

        /// <summary>
        /// Nothing to do for a plain scene; controllers override it for their per-frame work and
        /// may stop calling it (for example after OnDispose).
        /// </summary>
        public virtual void Update()
        {
        }

        public virtual SceneModel GetSceneModel()
        {
            return _sceneModel;
        }
    }
}
