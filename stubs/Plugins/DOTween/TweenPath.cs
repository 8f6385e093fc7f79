// Replacement for DOTween (DG.Tweening): the path a DOPath tween follows (straight segments or a Catmull-Rom curve), walked at constant speed.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class TweenPath
    {
        readonly List<Vector3> _points = new List<Vector3>();
        readonly List<float> _distances = new List<float>();

        public float Length { get; private set; }

        public TweenPath(Vector3 start, Vector3[] waypoints, PathType pathType, int resolution)
        {
            List<Vector3> knots = new List<Vector3> { start };
            if (waypoints != null)
            {
                knots.AddRange(waypoints);
            }

            int steps = pathType == PathType.CatmullRom ? System.Math.Max(1, resolution) : 1;
            _points.Add(knots[0]);
            for (int i = 0; i < knots.Count - 1; i++)
            {
                Vector3 p0 = knots[System.Math.Max(0, i - 1)];
                Vector3 p1 = knots[i];
                Vector3 p2 = knots[i + 1];
                Vector3 p3 = knots[System.Math.Min(knots.Count - 1, i + 2)];
                for (int s = 1; s <= steps; s++)
                {
                    float t = (float)s / steps;
                    _points.Add(pathType == PathType.CatmullRom ? CatmullRom(p0, p1, p2, p3, t) : Lerp.V3(p1, p2, t));
                }
            }

            _distances.Add(0f);
            for (int i = 1; i < _points.Count; i++)
            {
                Length += (_points[i] - _points[i - 1]).magnitude;
                _distances.Add(Length);
            }
        }

        /// <summary>The point at <paramref name="progress"/> (0..1) of the path's length.</summary>
        public Vector3 Evaluate(float progress)
        {
            if (_points.Count == 1 || Length <= 0f)
            {
                return _points[_points.Count - 1];
            }

            float wanted = Mathf.Clamp01(progress) * Length;
            for (int i = 1; i < _points.Count; i++)
            {
                if (_distances[i] >= wanted)
                {
                    float segment = _distances[i] - _distances[i - 1];
                    float t = segment > 0f ? (wanted - _distances[i - 1]) / segment : 1f;
                    // Between the sampled points the position follows straight chords. A
                    // Catmull-Rom path is therefore on the curve only at its samples, and it
                    // rounds corners only as finely as resolution allows. DOTween instead
                    // evaluates the curve itself at a constant-speed percentage.
                    return Lerp.V3(_points[i - 1], _points[i], t);
                }
            }
            return _points[_points.Count - 1];
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }
    }
}
