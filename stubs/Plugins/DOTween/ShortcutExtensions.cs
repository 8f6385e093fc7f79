// Replacement for DOTween (DG.Tweening): shortcut tweens on Transform, Camera and Material, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        #region Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.position, v => target.position = Lerp.Snap(v, snapping),
                endValue, duration, Lerp.V3, Lerp.V3Distance);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.localPosition, v => target.localPosition = Lerp.Snap(v, snapping),
                endValue, duration, Lerp.V3, Lerp.V3Distance);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.localPosition.y, v =>
            {
                Vector3 local = target.localPosition;
                local.y = Lerp.Snap(v, snapping);
                target.localPosition = local;
            }, endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.localScale, v => target.localScale = v,
                endValue, duration, Lerp.V3, Lerp.V3Distance);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Rotates the local euler angles to <paramref name="endValue"/>, the shortest way round on each axis (RotateMode.Fast).</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 end = endValue;
            return DOTween.Shortcut(target, () =>
            {
                Vector3 start = target.localEulerAngles;
                end = new Vector3(start.x + DeltaAngle(start.x, endValue.x), start.y + DeltaAngle(start.y, endValue.y),
                    start.z + DeltaAngle(start.z, endValue.z));
                return start;
            }, v => target.localRotation = Quaternion.Euler(v), endValue, duration,
                (a, b, p) => Lerp.V3(a, end, p), (a, b) => Lerp.V3Distance(a, end));
        }

        /// <summary>Adds <paramref name="byValue"/> degrees to the local rotation a step at a time, so other rotations can run alongside.</summary>
        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 applied = Vector3.zero;
            return DOTween.Shortcut(target, () => Vector3.zero, v =>
            {
                Vector3 step = v - applied;
                applied = v;
                target.localRotation = target.localRotation * Quaternion.Euler(step);
            }, byValue, duration, Lerp.V3, Lerp.V3Distance);
        }

        /// <summary>Moves the local scale towards start + punch and back, vibrating <paramref name="vibrato"/> times and settling on the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 start = Vector3.zero;
            // Unlike DOTween, which tweens through an array of precomputed punch points, this stub
            // drives a linear 0-to-1 value through a sine of vibrato half-waves (at least one)
            // whose size falls linearly to zero, with the backward half-waves scaled by elasticity
            // clamped to 0..1; with vibrato 10, p = 0.05 gives sin(π/2) = 1 and a scale of start +
            // 0.95 × punch.
            Tweener tween = DOTween.Shortcut(target, () =>
            {
                start = target.localScale;
                return 0f;
            }, p =>
            {
                float wave = (float)Math.Sin(p * Math.PI * Math.Max(1, vibrato));
                if (wave < 0f)
                {
                    wave *= Mathf.Clamp01(elasticity);
                }
                target.localScale = start + punch * (wave * (1f - p));
            }, 1f, duration, Lerp.Float, Lerp.FloatDistance);
            return tween.SetEase(Ease.Linear);
        }

        /// <summary>Moves along the path that starts at the current position and runs through <paramref name="path"/>, at constant speed.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            TweenPath shape = null;
            // pathMode and gizmoColor are ignored by this stub, whereas DOTween draws the path in
            // gizmoColor while gizmos are on.
            return DOTween.Shortcut(target, () =>
            {
                shape = new TweenPath(target.position, path, pathType, resolution);
                return 0f;
            }, p => target.position = shape.Evaluate(p), 1f, duration, Lerp.Float, (a, b) => shape.Length);
        }

        #endregion

        #region Camera

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.fieldOfView, v => target.fieldOfView = v,
                endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.orthographicSize, v => target.orthographicSize = v,
                endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        #endregion

        #region Material

        /// <summary>Fades the alpha of the colour property <paramref name="property"/>.</summary>
        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Shortcut(target, () => target.GetColor(property).a, v =>
            {
                Color c = target.GetColor(property);
                c.a = v;
                target.SetColor(property, c);
            }, endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Shortcut(target, () => target.GetFloat(property), v => target.SetFloat(property, v),
                endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        #endregion

        #region Kill

        /// <summary>Kills the tweens that target this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }

        /// <summary>Kills the tweens that target this material; returns how many.</summary>
        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }

        #endregion

        static float DeltaAngle(float current, float target)
        {
            float delta = (target - current) % 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }
    }
}
