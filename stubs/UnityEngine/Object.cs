// Stand-in for the Unity engine: UnityEngine.Object with Unity's "fake null", Destroy, Find and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        [NonSerialized] string _name;
        [NonSerialized] internal int _instanceId;
        [NonSerialized] internal bool _destroyed;

        public Object() { _instanceId = NextId(); }
        internal static int NextId() { return ++s_nextId; }

        /// <summary>
        /// A destroyed object's name can still be read and set here, where Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return _name ?? string.Empty; }
        internal virtual void SetName(string value) { _name = value; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return _instanceId; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && _destroyed; }

        static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        #region Destroy
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Marks the object; it goes away at the end of the frame (or after t seconds of virtual time).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null) go.DestroyTree();
            else if (comp != null) comp.DestroyComponent();
            else obj._destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).gameObject;
            if (IsNull(go) || go._isAsset) return;
            // Given a child, Unity only logs that DontDestroyOnLoad works for root objects and
            // leaves it in place; here the child's whole root hierarchy is moved.
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }
        #endregion

        #region Find
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in EngineLoop.GameObjects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        #endregion

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays);
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            if ((object)srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
            if ((object)srcGo == null)
            {
                Object copy = (Object)Cloner.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Cloner.CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            if (parent != null) root.transform.SetParentNoNotify(parent, worldPositionStays);
            root.ActivateTree();
            return (Object)map[original];
        }
        #endregion
    }

    /// <summary>Copies objects for Instantiate with Unity's rules: serialized fields of game types
    /// (public or [SerializeField]), every field of engine types; references into the cloned
    /// hierarchy are remapped, lists and arrays copied, UnityEvents come back without runtime listeners.</summary>
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly Engine = typeof(Object).Assembly;

        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneNodes(src, null, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
            foreach (var p in pairs) AfterDeserialize(p.Value);
            return root;
        }

        static GameObject CloneNodes(GameObject src, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform, false);
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            if (parent != null) go.transform.SetParentNoNotify(parent.transform, false);
            foreach (Transform child in src.transform.Children.ToArray())
                if (!child.gameObject._destroyed) CloneNodes(child.gameObject, go, map, pairs);
            return go;
        }

        internal static object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject && original.GetType().Assembly != Engine)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, copy, null, 0);
                AfterDeserialize(copy);
            }
            else
            {
                copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy._instanceId = Object.NextId();
                copy._destroyed = false;
                foreach (FieldInfo f in AllFields(copy.GetType()))
                {
                    object v = f.GetValue(copy);
                    if (v is Array) f.SetValue(copy, ((Array)v).Clone());
                    else if (v != null && IsCollection(v.GetType())) f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                }
            }
            return copy;
        }

        static void AfterDeserialize(object o)
        {
            ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver;
            if (r == null) return;
            try { r.OnAfterDeserialize(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>As Unity's serializer leaves them on a new component or asset: serialized strings
        /// are "", lists and arrays empty, [Serializable] classes created (engine references stay null).</summary>
        internal static void InitSerializedDefaults(object o, int depth)
        {
            foreach (FieldInfo f in AllFields(o.GetType()))
            {
                if (f.DeclaringType.Assembly == Engine || !IsUnitySerialized(f) || f.GetValue(o) != null) continue;
                Type t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = string.Empty;
                else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (depth < 7 && t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                    && (t.Namespace == null || !t.Namespace.StartsWith("System")) && t.IsDefined(typeof(SerializableAttribute), false)
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    v = Activator.CreateInstance(t, true);
                    InitSerializedDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }

        static bool IsCollection(Type t)
        {
            if (!t.IsGenericType) return false;
            Type d = t.GetGenericTypeDefinition();
            return d == typeof(List<>) || d == typeof(Dictionary<,>) || d == typeof(HashSet<>);
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static bool HasSerializeField(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(true))
            {
                string n = a.GetType().Name;
                if (n == "SerializeField" || n == "SerializeFieldAttribute") return true;
            }
            return false;
        }

        /// <summary>Unity's serialization rule for a field of game code.</summary>
        internal static bool IsUnitySerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return (f.IsPublic && !f.IsInitOnly) || HasSerializeField(f);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in AllFields(src.GetType()))
            {
                bool engine = f.DeclaringType.Assembly == Engine;
                if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!engine && !IsUnitySerialized(f)) continue;
                object v = CloneValue(f.GetValue(src), map, engine, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            if (v == null) return null;
            if (v is Object)
            {
                object m;
                return map != null && map.TryGetValue(v, out m) ? m : v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Array)
            {
                Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CloneValue(a.GetValue(i), map, engine, depth + 1);
                    n.SetValue(e == Skip ? null : e, i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    object c = CloneValue(e, map, engine, depth + 1);
                    n.Add(c == Skip ? null : c);
                }
                return n;
            }
            for (Type b = t; b != null; b = b.BaseType)
                if (b.FullName == "UnityEngine.Events.UnityEventBase") return Activator.CreateInstance(t, true);
            if (v is Delegate) return engine ? v : Skip;
            if (engine) return IsCollection(t) ? Activator.CreateInstance(t, v) : v;
            if (depth > 8 || (t.Namespace != null && t.Namespace.StartsWith("System")) || !t.IsDefined(typeof(SerializableAttribute), false))
                return Skip;
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
