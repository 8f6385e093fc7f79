// Stand-in for the Unity engine: UnityEngine.Rendering enums for scene lighting settings.
namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
}
