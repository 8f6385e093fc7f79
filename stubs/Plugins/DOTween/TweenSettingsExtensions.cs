// Replacement for DOTween (DG.Tweening): the chained settings (ease, loops, delay, callbacks) and Sequence building.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
            }
            return t;
        }

        /// <summary>-1 loops forever; the loop type stays as it is.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t == null ? null : t.SetLoops(loops, t.loopType);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.startedUp)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>The object DOKill finds the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null)
            {
                t.target = target;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.startedUp)
            {
                t.delay = delay;
            }
            return t;
        }

        /// <summary>The duration given to the tween becomes a speed (units or characters a second).</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (t != null && !t.startedUp)
            {
                t.speedBased = isSpeedBased;
            }
            return t;
        }

        /// <summary>
        /// The callback is stored even when the tween is no longer active, and OnStepComplete and
        /// OnUpdate below do the same. DOTween leaves an inactive (killed) tween unchanged by these
        /// calls.
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onStepComplete = action;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onUpdate = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && !s.startedUp)
            {
                s.Insert(s.End, t, false);
            }
            return s;
        }

        /// <summary>Starts <paramref name="t"/> together with the last thing added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && !s.startedUp)
            {
                s.Insert(s.LastStart, t, true);
            }
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && !s.startedUp)
            {
                s.AddInterval(interval);
            }
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && !s.startedUp && callback != null)
            {
                s.InsertCallback(s.End, callback, false);
            }
            return s;
        }

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && !s.startedUp && callback != null)
            {
                s.InsertCallback(0f, callback, true);
            }
            return s;
        }
    }
}
