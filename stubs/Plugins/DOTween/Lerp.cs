// Replacement for DOTween (DG.Tweening): unclamped interpolation and distances for the value types tweens animate.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class Lerp
    {
        public static float Float(float a, float b, float p)
        {
            return a + (b - a) * p;
        }

        public static float FloatDistance(float a, float b)
        {
            return Math.Abs(b - a);
        }

        public static Vector2 V2(Vector2 a, Vector2 b, float p)
        {
            return new Vector2(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p);
        }

        public static float V2Distance(Vector2 a, Vector2 b)
        {
            return (b - a).magnitude;
        }

        public static Vector3 V3(Vector3 a, Vector3 b, float p)
        {
            return new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p);
        }

        public static float V3Distance(Vector3 a, Vector3 b)
        {
            return (b - a).magnitude;
        }

        public static Color Col(Color a, Color b, float p)
        {
            return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
        }

        public static float ColDistance(Color a, Color b)
        {
            return Math.Max(Math.Max(Math.Abs(b.r - a.r), Math.Abs(b.g - a.g)), Math.Max(Math.Abs(b.b - a.b), Math.Abs(b.a - a.a)));
        }

        public static Vector2 Snap(Vector2 v, bool snapping)
        {
            return snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
        }

        public static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        public static float Snap(float f, bool snapping)
        {
            return snapping ? (float)Math.Round(f) : f;
        }
    }
}
