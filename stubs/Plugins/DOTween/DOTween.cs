// Replacement for DOTween (DG.Tweening): the DOTween entry point and the frame loop that advances every tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Creates tweens and advances them once a frame on <see cref="EngineLoop.PluginUpdate"/> by
    /// <see cref="Time.deltaTime"/>.
    /// </summary>
    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static bool s_hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineLoop.PluginUpdate += Update;
                EngineLoop.AfterReset += Clear;
            }
            s_tweens.Add(tween);
            return tween;
        }

        static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (!tween.isSequenced)
                {
                    tween.Tick(deltaTime);
                }
            }
            s_tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        /// <summary>After the engine's Reset every tween is dropped, without callbacks.</summary>
        static void Clear()
        {
            foreach (Tween tween in s_tweens)
            {
                tween.active = false;
                tween.isPlaying = false;
            }
            s_tweens.Clear();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(getter, setter, endValue, duration, Lerp.Float, Lerp.FloatDistance));
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return Add(new TweenerCore<double>(getter, setter, endValue, duration,
                (a, b, p) => a + (b - a) * p, (a, b) => (float)System.Math.Abs(b - a)));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add(new TweenerCore<int>(getter, setter, endValue, duration,
                (a, b, p) => (int)System.Math.Round(a + (b - a) * (double)p), (a, b) => System.Math.Abs(b - a)));
        }

        /// <summary>A tween created by a shortcut: it belongs to <paramref name="target"/> (DOKill finds it) and stops when that target is destroyed.</summary>
        internal static Tweener Shortcut<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            System.Func<T, T, float, T> lerp, System.Func<T, T, float> distance)
        {
            TweenerCore<T> tween = new TweenerCore<T>(getter, setter, endValue, duration, lerp, distance);
            tween.target = target;
            return Add(tween);
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        /// <summary>Kills every tween; returns how many were killed.</summary>
        public static int KillAll(bool complete = false)
        {
            int killed = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.active && !tween.isSequenced)
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            s_tweens.RemoveAll(t => !t.active);
            return killed;
        }

        /// <summary>Kills the top-level tweens whose target is <paramref name="target"/>.</summary>
        internal static int KillTarget(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.active && !tween.isSequenced && ReferenceEquals(tween.target, target))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }
    }
}
