// Stand-in for the Unity engine: Time, read from EngineLoop's virtual clock.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return EngineLoop.DeltaTime; } }
        /// <summary>
        /// This is the same as deltaTime because this stub has no timeScale. In Unity, deltaTime is
        /// scaled and this value is not.
        /// </summary>
        public static float unscaledDeltaTime { get { return EngineLoop.DeltaTime; } }
        public static float time { get { return (float)EngineLoop.Now; } }
        public static float unscaledTime { get { return (float)EngineLoop.Now; } }
        public static float timeSinceLevelLoad { get { return (float)(EngineLoop.Now - EngineLoop.LevelLoadTime); } }
        public static int frameCount { get { return EngineLoop.FrameCount; } }
    }
}
