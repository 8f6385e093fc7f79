// Stand-in for the Unity engine: Component and Behaviour, with the per-component lifecycle state.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal bool _enableCalled;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject != null ? _gameObject._transform : null; } }

        internal override string GetName() { return _gameObject != null ? _gameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (_gameObject != null) _gameObject.name = value; else base.SetName(value); }

        internal virtual bool IsEnabled { get { return true; } }

        /// <summary>Awake once, then OnEnable when enabled (the object is active).</summary>
        internal void Activate()
        {
            if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy) return;
            if (!_awoken)
            {
                _awoken = true;
                Lifecycle.Call(this, Lifecycle.Awake);
            }
            if (IsEnabled && !_enableCalled && !_destroyed && _gameObject.activeInHierarchy)
            {
                _enableCalled = true;
                Lifecycle.Call(this, Lifecycle.OnEnable);
            }
        }

        /// <summary>OnDisable when OnEnable ran; coroutines stop.</summary>
        internal void Deactivate()
        {
            if (_enableCalled)
            {
                _enableCalled = false;
                Lifecycle.Call(this, Lifecycle.OnDisable);
            }
            MonoBehaviour mb = this as MonoBehaviour;
            if ((object)mb != null) mb.StopAllCoroutines();
        }

        internal void DestroyComponent()
        {
            if (_destroyed || _gameObject == null) return;
            Deactivate();
            if (_awoken) Lifecycle.Call(this, Lifecycle.OnDestroy);
            _gameObject._components.RemoveAll(c => ReferenceEquals(c, this));
            _destroyed = true;
        }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy || !_awoken) return;
                if (value && !_enableCalled)
                {
                    _enableCalled = true;
                    Lifecycle.Call(this, Lifecycle.OnEnable);
                }
                else if (!value && _enableCalled)
                {
                    _enableCalled = false;
                    Lifecycle.Call(this, Lifecycle.OnDisable);
                }
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }

        internal override bool IsEnabled { get { return _enabled; } }
    }
}
