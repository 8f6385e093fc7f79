// Stand-in for the Unity engine: GameObject, its components, activation and scene membership.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _isAsset;
        [NonSerialized] internal SceneData _scene;

        /// <summary>
        /// A plain field here that keeps any int, while Unity's layer setter accepts only 0 to 31
        /// and logs an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { }
        public GameObject(string name, params Type[] components) : this(name, false, false)
        {
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool asset)
        {
            this.name = name;
            _isAsset = asset;
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
            if (!asset)
            {
                _scene = SceneManager.ActiveSceneData;
                EngineLoop.GameObjects.Add(this);
            }
        }

        /// <summary>Stand-in only: a prefab-like object that is in no scene and runs no lifecycle
        /// until it is instantiated (what Resources and asset bundles hand out for prefabs).</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name, false, true);
            if (components != null)
                foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return !_isAsset && !_destroyed && ActiveInTree; } }

        internal bool ActiveInTree
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parent)
                    if (!t.gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this returns quietly, where Unity throws a
            // MissingReferenceException.
            if (_activeSelf == value || _destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) PropagateActive(value);
        }

        internal void PropagateActive(bool active)
        {
            if (active) ActivateTree();
            else DeactivateTree();
        }

        /// <summary>Runs Awake/OnEnable on every active component of this subtree that still needs it.</summary>
        internal void ActivateTree()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in _components.ToArray())
            {
                if (!activeInHierarchy) return;
                c.Activate();
            }
            foreach (Transform child in _transform.Children.ToArray())
                if (child.gameObject._activeSelf && child.parent == _transform) child.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (Component c in _components.ToArray()) c.Deactivate();
            foreach (Transform child in _transform.Children.ToArray())
                if (child.gameObject._activeSelf) child.gameObject.DeactivateTree();
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (!_isAsset) EngineLoop.Components.Add(c);
        }

        internal void MoveToScene(SceneData scene)
        {
            _scene = scene;
            foreach (Transform child in _transform.Children) child.gameObject.MoveToScene(scene);
        }

        internal void DestroyTree()
        {
            var nodes = new List<GameObject>();
            Collect(nodes);
            foreach (GameObject go in nodes)
                foreach (Component c in go._components.ToArray()) c.Deactivate();
            foreach (GameObject go in nodes)
                foreach (Component c in go._components.ToArray())
                    if (c._awoken) Lifecycle.Call(c, Lifecycle.OnDestroy);
            if (_transform.parent != null) _transform.parent.RemoveChild(_transform);
            EngineLoop.GameObjects.RemoveAll(g => nodes.Exists(n => ReferenceEquals(n, g)));
            foreach (GameObject go in nodes)
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
        }

        void Collect(List<GameObject> nodes)
        {
            if (_destroyed) return;
            nodes.Add(this);
            foreach (Transform child in _transform.Children) child.gameObject.Collect(nodes);
        }

        #region Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform) || NeedsRectTransform(componentType))
            {
                if (!(_transform is RectTransform)) ConvertToRectTransform();
                if (componentType == typeof(RectTransform)) return _transform;
            }
            // Only RequireComponent is read here; DisallowMultipleComponent is ignored, so a
            // second copy of such a type is added where Unity refuses it.
            foreach (object a in componentType.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "RequireComponent" && a.GetType().Name != "RequireComponentAttribute") continue;
                foreach (FieldInfo f in a.GetType().GetFields())
                {
                    Type req = f.GetValue(a) as Type;
                    if (req != null && req != componentType && GetComponent(req) == null) AddComponent(req);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.InitSerializedDefaults(c, 0);
            Attach(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        static bool NeedsRectTransform(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.FullName == "UnityEngine.UI.Graphic") return true;
            return false;
        }

        void ConvertToRectTransform()
        {
            Transform old = _transform;
            RectTransform rt = new RectTransform();
            rt._gameObject = this;
            rt.CopyLocalFrom(old);
            rt.TakeLinksFrom(old);
            _components[_components.FindIndex(c => ReferenceEquals(c, old))] = rt;
            int i = EngineLoop.Components.FindIndex(c => ReferenceEquals(c, old));
            if (i >= 0) EngineLoop.Components[i] = rt;
            _transform = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return Cast<T>(Find(typeof(T), false, false, false)); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> l = Find(type, true, includeInactive, true);
            return l.Count > 0 ? l[0] : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Find(type: typeof(T), children: true, includeInactive: includeInactive, firstOnly: false)); }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.ActiveInTree) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        List<Component> Find(Type type, bool children, bool includeInactive, bool firstOnly)
        {
            var result = new List<Component>();
            Walk(this, type, children, includeInactive, firstOnly, result);
            return result;
        }

        static void Walk(GameObject go, Type type, bool children, bool includeInactive, bool firstOnly, List<Component> result)
        {
            if (go._destroyed && children) return;
            if (!children || includeInactive || go.ActiveInTree)
            {
                foreach (Component c in go._components)
                {
                    if (!type.IsInstanceOfType(c)) continue;
                    result.Add(c);
                    if (firstOnly) return;
                }
            }
            if (!children) return;
            foreach (Transform child in go._transform.Children)
            {
                Walk(child.gameObject, type, true, includeInactive, firstOnly, result);
                if (firstOnly && result.Count > 0) return;
            }
        }

        static T[] Cast<T>(List<Component> list)
        {
            T[] a = new T[list.Count];
            for (int i = 0; i < a.Length; i++) a[i] = (T)(object)list[i];
            return a;
        }
        #endregion

        #region SendMessage
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, true); }

        void SendMessage(string methodName, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo m = Lifecycle.FindMessage(c.GetType(), methodName, value, hasValue);
                if (m == null) continue;
                received = true;
                Lifecycle.Invoke(c, m, Lifecycle.Args(m, value));
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        #endregion
    }
}
