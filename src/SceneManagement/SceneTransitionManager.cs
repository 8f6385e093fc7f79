using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SceneManagement
{
    /// <summary>
    /// Moves between scenes. A scene is loaded by the name of its SceneIndexEnum value: LoadScene
    /// replaces every open scene, AddScene opens one on top of them. The open scenes are kept as
    /// a stack with their models; each scene's SceneController gets InitSequence(model) and then
    /// OnPostLoading once it has loaded, and OnDispose before it goes. A scene without a
    /// controller is logged and kept in the stack all the same.
    /// </summary>
    public class SceneTransitionManager : Singleton<SceneTransitionManager>
    {
        /// <summary>
        /// One open scene: the main one or one of the added ones.
        /// </summary>
        private class OpenScene
        {
            public SceneIndexEnum SceneIndex;
            public SceneModel Model;
            public Scene Scene;
            public SceneController Controller;
            public bool IsLoaded;
            public bool IsClosed;
            public OpenScene CoveredScene;
            public int CoverCount;
        }

        /// <summary>
        /// Raised when a scene is loaded, added or closed.
        /// </summary>
        public Action OnSceneChange;
        /// <summary>
        /// Shown while LoadScene replaces the scenes; set by whoever draws the loading screen.
        /// </summary>
        public Action ShowLoadingCallback = delegate { };
        public Action HideLoadingCallback = delegate { };

        private OpenScene _mainScene;
        private readonly List<OpenScene> _additiveScenes = new List<OpenScene>();
        private readonly Dictionary<string, Scene> _loadedScenes = new Dictionary<string, Scene>();
        private bool _isChangingMainScene;
        private int _loadsInProgress;
        private int _closesInProgress;

        #region Properties

        /// <summary>
        /// Controller of the main scene (the one LoadScene loaded); null while it has none.
        /// </summary>
        public SceneController CurrentSceneController
        {
            get { return _mainScene != null ? _mainScene.Controller : null; }
        }

        /// <summary>
        /// True from a LoadScene or AddScene call until the scene's OnPostLoading has finished.
        /// </summary>
        public bool IsLoading
        {
            get { return _loadsInProgress > 0; }
        }

        #endregion

        #region Singleton

        protected override void onAwake()
        {
            // The manager runs the transitions, so it outlives every scene it replaces.
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected override void SingletonOnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Disposes every open scene and loads sceneIndex in their place, with model as its scene
        /// model. A second call waits until the first scene has loaded.
        /// </summary>
        public void LoadScene(SceneIndexEnum sceneIndex, SceneModel model)
        {
            StartCoroutine(LoadSceneRoutine(sceneIndex, model));
        }

        /// <summary>
        /// Loads sceneIndex on top of the open scenes, with model as its scene model; the returned
        /// coroutine ends once the scene's OnPostLoading has run. With onTopOfCurrent the scene is
        /// an overlay and the scene below stays lit; otherwise it covers the scene below, whose
        /// SceneLights are off until it is uncovered. shouldAnimateIn and
        /// shouldTransitionInstantly choose how the scene's own canvas comes in; nothing is drawn
        /// in this build, so they only appear in the log.
        /// </summary>
        public Coroutine AddScene(SceneIndexEnum sceneIndex, SceneModel model, bool shouldAnimateIn = true, bool shouldTransitionInstantly = false, bool onTopOfCurrent = false)
        {
            OpenScene scene = new OpenScene { SceneIndex = sceneIndex, Model = model };
            // The scene is on the stack from now on, so IsAnyAdditiveSceneActive and the close
            // methods see it while it loads.
            _additiveScenes.Add(scene);

            Debug.Log(string.Format("[SceneTransitionManager] AddScene {0} (animateIn: {1}, instant: {2}, onTopOfCurrent: {3})",
                sceneIndex, shouldAnimateIn, shouldTransitionInstantly, onTopOfCurrent));

            return StartCoroutine(AddSceneRoutine(scene, onTopOfCurrent));
        }

        /// <summary>
        /// Closes the added scene on top that has loaded: a scene asked for meanwhile (a popup's
        /// callback opening the next window) is not current yet. Does nothing when no scene was added.
        /// </summary>
        public void CloseCurrentAdditiveScene()
        {
            if (_additiveScenes.Count == 0)
            {
                Debug.Log("[SceneTransitionManager] No added scene to close");
                return;
            }

            Close(_additiveScenes.FindLast(s => s.IsLoaded) ?? _additiveScenes[_additiveScenes.Count - 1]);
        }

        /// <summary>
        /// Closes the added scene opened with model, wherever it is in the stack. A model that
        /// is not open (already closed, or the main scene's) is ignored.
        /// </summary>
        public void CloseAdditiveSceneBySceneModel(SceneModel model)
        {
            OpenScene scene = _additiveScenes.FindLast(s => s.Model == model);
            if (scene != null)
            {
                Close(scene);
            }
        }

        public void CloseAdditiveSceneBySceneModel(List<SceneModel> models)
        {
            foreach (SceneModel model in models)
            {
                CloseAdditiveSceneBySceneModel(model);
            }
        }

        /// <summary>
        /// Controller of the scene on top: the last added scene, or the main scene when none was
        /// added. Null while that scene has no controller (yet).
        /// </summary>
        public SceneController GetLastSceneControllerOnScreen()
        {
            if (_additiveScenes.Count > 0)
            {
                return _additiveScenes[_additiveScenes.Count - 1].Controller;
            }

            return CurrentSceneController;
        }

        /// <summary>
        /// False while a scene is loading or closing.
        /// </summary>
        public bool IsAvailableForTransition()
        {
            return _loadsInProgress == 0 && _closesInProgress == 0;
        }

        public bool IsAnyAdditiveSceneActive()
        {
            return _additiveScenes.Count > 0;
        }

        /// <summary>
        /// Loads the main scene again with its model.
        /// </summary>
        public void ReloadCurrentScene()
        {
            if (_mainScene != null)
            {
                LoadScene(_mainScene.SceneIndex, _mainScene.Model);
            }
        }

        #endregion

        #region Transitions

        private IEnumerator LoadSceneRoutine(SceneIndexEnum sceneIndex, SceneModel model)
        {
            _loadsInProgress++;
            try
            {
                while (_isChangingMainScene)
                {
                    yield return null;
                }

                _isChangingMainScene = true;
                Debug.Log("[SceneTransitionManager] LoadScene " + sceneIndex);

                Raise(ShowLoadingCallback);
                Raise(OnSceneChange);

                // Every open scene is disposed, the top one first; the load then unloads them.
                List<OpenScene> closing = new List<OpenScene>(_additiveScenes);
                _additiveScenes.Clear();
                for (int i = closing.Count - 1; i >= 0; i--)
                {
                    closing[i].IsClosed = true;
                    if (closing[i].Controller != null)
                    {
                        yield return Guarded(closing[i].Controller.OnDispose());
                    }
                }

                if (_mainScene != null && _mainScene.Controller != null)
                {
                    yield return Guarded(_mainScene.Controller.OnDispose());
                }

                OpenScene scene = new OpenScene { SceneIndex = sceneIndex, Model = model };
                _mainScene = scene;

                string sceneName = sceneIndex.ToString();
                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
                scene.Scene = TakeLoadedScene(sceneName);
                scene.IsLoaded = true;

                // Scenes may be added from here on, also by this scene's own InitSequence.
                _isChangingMainScene = false;

                yield return StartScene(scene);

                Raise(HideLoadingCallback);
            }
            finally
            {
                _isChangingMainScene = false;
                _loadsInProgress--;
            }
        }

        private IEnumerator AddSceneRoutine(OpenScene scene, bool onTopOfCurrent)
        {
            _loadsInProgress++;
            try
            {
                // A scene asked for while the main scene is being replaced comes after it.
                while (_isChangingMainScene)
                {
                    yield return null;
                }

                if (scene.IsClosed)
                {
                    yield break;
                }

                Raise(OnSceneChange);

                string sceneName = scene.SceneIndex.ToString();
                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                scene.Scene = TakeLoadedScene(sceneName);
                scene.IsLoaded = true;

                // Closed while it was loading: it goes again at once.
                if (scene.IsClosed)
                {
                    yield return UnloadScene(scene);
                    yield break;
                }

                if (!onTopOfCurrent)
                {
                    Cover(scene);
                }

                yield return StartScene(scene);
            }
            finally
            {
                _loadsInProgress--;
            }
        }

        private void Close(OpenScene scene)
        {
            bool wasOnTop = _additiveScenes.Count > 0 && _additiveScenes[_additiveScenes.Count - 1] == scene;

            // Off the stack at once, so code that runs right after the call sees it closed.
            _additiveScenes.Remove(scene);
            scene.IsClosed = true;
            Debug.Log("[SceneTransitionManager] Close scene " + scene.SceneIndex);
            Raise(OnSceneChange);

            // A scene still loading is unloaded by its own AddScene routine.
            if (scene.IsLoaded)
            {
                StartCoroutine(CloseRoutine(scene, wasOnTop));
            }
        }

        private IEnumerator CloseRoutine(OpenScene scene, bool wasOnTop)
        {
            _closesInProgress++;
            try
            {
                if (scene.Controller != null)
                {
                    yield return Guarded(scene.Controller.OnDispose());
                }

                yield return UnloadScene(scene);

                Uncover(scene);

                if (wasOnTop)
                {
                    SceneController top = GetLastSceneControllerOnScreen();
                    if (top != null)
                    {
                        Raise(top.OnFocus);
                    }
                }
            }
            finally
            {
                _closesInProgress--;
            }
        }

        /// <summary>
        /// Finds the scene's controller and runs InitSequence, then OnPostLoading.
        /// </summary>
        private IEnumerator StartScene(OpenScene scene)
        {
            scene.Controller = FindController(scene.Scene);
            if (scene.Controller == null)
            {
                Debug.Log("[SceneTransitionManager] Scene " + scene.SceneIndex + " has no SceneController; its model is kept");
                yield break;
            }

            yield return Guarded(scene.Controller.InitSequence(scene.Model));
            yield return Guarded(scene.Controller.OnPostLoading());
        }

        private IEnumerator UnloadScene(OpenScene scene)
        {
            if (!scene.Scene.IsValid() || !scene.Scene.isLoaded)
            {
                yield break;
            }

            AsyncOperation unload = SceneManager.UnloadSceneAsync(scene.Scene);
            if (unload != null)
            {
                yield return unload;
            }
        }

        #endregion

        #region Helpers

        private static SceneController FindController(Scene scene)
        {
            if (!scene.IsValid())
            {
                return null;
            }

            foreach (GameObject root in scene.GetRootGameObjects())
            {
                SceneController controller = root.GetComponentInChildren<SceneController>(true);
                if (controller != null)
                {
                    return controller;
                }
            }

            return null;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _loadedScenes[scene.name] = scene;
        }

        /// <summary>
        /// The scene that the last load of sceneName brought in.
        /// </summary>
        private Scene TakeLoadedScene(string sceneName)
        {
            Scene scene;
            if (_loadedScenes.TryGetValue(sceneName, out scene))
            {
                _loadedScenes.Remove(sceneName);
                return scene;
            }

            return SceneManager.GetSceneByName(sceneName);
        }

        /// <summary>
        /// The scene below the added one (the next added scene down, or the main scene) is
        /// covered and its lights go off.
        /// </summary>
        private void Cover(OpenScene scene)
        {
            int index = _additiveScenes.IndexOf(scene);
            OpenScene below = index > 0 ? _additiveScenes[index - 1] : _mainScene;
            if (below == null)
            {
                return;
            }

            scene.CoveredScene = below;
            below.CoverCount++;
            SetLights(below, false);
        }

        private void Uncover(OpenScene scene)
        {
            OpenScene below = scene.CoveredScene;
            if (below == null)
            {
                return;
            }

            scene.CoveredScene = null;
            below.CoverCount--;
            if (below.CoverCount == 0 && !below.IsClosed)
            {
                SetLights(below, true);
            }
        }

        private static void SetLights(OpenScene scene, bool on)
        {
            if (scene.Controller != null && scene.Controller.SceneLights != null)
            {
                scene.Controller.SceneLights.SetActive(on);
            }
        }

        /// <summary>
        /// Calls a callback; an exception is logged and the transition goes on.
        /// </summary>
        private static void Raise(Action callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs a controller's coroutine, nested ones included; an exception is logged and ends
        /// that coroutine, and the transition goes on.
        /// </summary>
        private static IEnumerator Guarded(IEnumerator routine)
        {
            while (routine != null)
            {
                object current;
                try
                {
                    if (!routine.MoveNext())
                    {
                        yield break;
                    }

                    current = routine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    yield break;
                }

                IEnumerator nested = current as IEnumerator;
                yield return nested != null ? Guarded(nested) : current;
            }
        }

        #endregion
    }
}
