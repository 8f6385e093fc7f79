/*
 * Click handler that loads the configured scene, either replacing the current ones in Single mode
 * or added on top, with its index wrapped in a window model or a plain SceneModel. Nothing happens
 * when no scene is set. An FTUEBlocker on the same object that refuses the click also stops the
 * load, and may show its narrative first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SceneManagement
{
    public class LoadSceneOnClick : MonoBehaviour
    {
        [SerializeField]
        LoadSceneMode _loadMode;
        [SerializeField]
        [Tooltip("Is this new scene a Window?")]
        bool _isWindow = false;
        [SerializeField]
        [EnumSearch(typeof(SceneIndexEnum))]
        SceneIndexEnum _sceneToLoad = SceneIndexEnum.None;
        [SerializeField]
        [Tooltip("Display the FTUE block narrative when the FTUE blocker is active")]
        bool _displayFTUEBlockerNarrative = true;

		/// <summary>
		/// Virtual so that subclasses can check their own conditions first and then call this base
		/// method to do the load.
		/// </summary>
		public virtual void LoadScene()
        {
            if(_sceneToLoad == SceneIndexEnum.None)
            {
                return;
            }

            FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
            if (ftueBlocker != null && ftueBlocker.CanClick() == false)
            {
                if(_displayFTUEBlockerNarrative == true)
                {
                    Singleton<FTUEManager>.Instance.ShowBlockNarrative();
                }

                return;
            }

            SceneModel model = _isWindow ? new BaseWindowSceneModel() : new SceneModel();
            model.sceneIndex = _sceneToLoad;
            if (_loadMode == LoadSceneMode.Single)
            {
                SceneTransitionManager.Instance.LoadScene(_sceneToLoad, model);
            }
            else
            {
                SceneTransitionManager.Instance.AddScene(_sceneToLoad, model, false, false, true);
            }
        }
    }
}
