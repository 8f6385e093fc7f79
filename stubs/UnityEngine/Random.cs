// Stand-in for the Unity engine: Random, one seeded generator so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>Seed used at start and after every EngineLoop.Reset; InitState reseeds until the next Reset.</summary>
        const int StartSeed = 12345;

        static System.Random _generator = new System.Random(StartSeed);

        /// <summary>EngineLoop.Reset restarts the sequence from StartSeed, so every test sees the same numbers.</summary>
        static Random() { EngineLoop.AfterReset += () => InitState(StartSeed); }

        public static void InitState(int seed) { _generator = new System.Random(seed); }

        /// <summary>Float in [0, 1], both ends included.</summary>
        public static float value { get { return (float)(_generator.Next(0, 16777217) / 16777216.0); } }

        /// <summary>Int in [min, max); returns min when max &lt;= min.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _generator.Next(min, max); }

        /// <summary>Float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }
}
