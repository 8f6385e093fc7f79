// Stand-in for the Unity engine: ScriptableObject (data assets; loaded from JSON by Resources and asset bundles).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.InitSerializedDefaults(so, 0);
            return so;
        }
    }
}
