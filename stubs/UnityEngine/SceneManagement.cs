// Stand-in for the Unity engine: SceneManager and Scene; scenes are empty and load a frame later.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        static int s_next;
        internal readonly int Handle = ++s_next;
        internal string Name;
        internal bool Loaded;
    }

    public struct Scene
    {
        readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        internal SceneData Data { get { return _data; } }

        public string name { get { return _data == null ? null : _data.Name; } }
        public bool isLoaded { get { return _data != null && _data.Loaded; } }
        public int handle { get { return _data == null ? 0 : _data.Handle; } }
        public bool IsValid() { return _data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = _data;
            return EngineLoop.GameObjects.Where(g => !g._destroyed && g._scene == d && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a._data == b._data; }
        public static bool operator !=(Scene a, Scene b) { return a._data != b._data; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return handle; }
    }

    /// <summary>
    /// No scene content exists: a load completes on the next frame with an empty scene, Single mode
    /// first destroys every object not kept with DontDestroyOnLoad, then sceneLoaded fires. The first
    /// scene (where the start puts its objects) is named "Splash".
    /// </summary>
    public static class SceneManager
    {
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static SceneData s_active;
        internal static readonly SceneData DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager() { ResetScenes(); }

        internal static SceneData ActiveSceneData { get { return s_active; } }

        internal static void ResetScenes()
        {
            s_scenes.Clear();
            s_active = new SceneData { Name = "Splash", Loaded = true };
            s_scenes.Add(s_active);
        }

        public static Scene GetActiveScene() { return new Scene(s_active); }
        public static Scene GetSceneByName(string name)
        {
            return new Scene(s_scenes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !s_scenes.Contains(scene.Data)) return false;
            s_active = scene.Data;
            return true;
        }

        /// <summary>
        /// Any name loads here, as an empty scene. Unity only loads scenes added to the build
        /// settings; for any other name it logs an error and returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(sceneName, mode); }

        static AsyncOperation Load(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (SceneData old in s_scenes.ToArray()) Unload(old);
                    EngineLoop.LevelLoadTime = EngineLoop.Now;
                }
                var scene = new SceneData { Name = name, Loaded = true };
                s_scenes.Add(scene);
                if (mode == LoadSceneMode.Single) s_active = scene;
                op.Complete();
                if (sceneLoaded != null) sceneLoaded(new Scene(scene), mode);
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.Data == null || !s_scenes.Contains(scene.Data) || s_scenes.Count < 2) return null;
            var op = new AsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                Unload(scene.Data);
                if (s_active == scene.Data) s_active = s_scenes[0];
                op.Complete();
            });
            return op;
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject go in new Scene(scene).GetRootGameObjects()) Object.DestroyNow(go);
            scene.Loaded = false;
            s_scenes.Remove(scene);
            if (sceneUnloaded != null) sceneUnloaded(new Scene(scene));
        }

        /// <summary>Moves a root object (with its children) into scene, as a scene's own objects are.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null && scene.Data != null && go.transform.parent == null) go.MoveToScene(scene.Data);
        }

        /// <summary>Moves the roots of source into destination and unloads source.</summary>
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            if (sourceScene.Data == null || destinationScene.Data == null || sourceScene == destinationScene) return;
            foreach (GameObject go in sourceScene.GetRootGameObjects()) go.MoveToScene(destinationScene.Data);
            if (s_active == sourceScene.Data) s_active = destinationScene.Data;
            sourceScene.Data.Loaded = false;
            s_scenes.Remove(sourceScene.Data);
        }
    }
}
