// Stand-in for the Unity engine: MonoBehaviour and its coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Start(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartNamed(methodName, null, false); }

        /// <summary>Starts the named method (0 or 1 parameter) as a coroutine; StopCoroutine(string) stops it.</summary>
        public Coroutine StartCoroutine(string methodName, object value) { return StartNamed(methodName, value, true); }

        Coroutine StartNamed(string methodName, object value, bool hasValue)
        {
            MethodInfo m = Lifecycle.FindMessage(GetType(), methodName, value, hasValue);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try { routine = (IEnumerator)m.Invoke(this, Lifecycle.Args(m, value)); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            return Start(routine, methodName);
        }

        Coroutine Start(IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started because the routine is null."); return null; }
            if (_gameObject == null || !_gameObject.activeInHierarchy || _destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            _coroutines.Add(co);
            EngineLoop.Coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (co.Root == routine) co.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (co.MethodName == methodName) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray()) co.Stop();
        }
    }
}
