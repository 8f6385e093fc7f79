// Replacement for DOTween (DG.Tweening): Tween and Tweener, with the timing, loop and callback logic they share.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A running animation. Top-level tweens are advanced once a frame by <see cref="DOTween"/>;
    /// tweens inside a <see cref="Sequence"/> are driven by that sequence.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;          // one loop, in seconds (a speed until startup when speedBased)
        internal float delay;
        internal int loops = 1;           // -1 loops forever
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool speedBased;
        internal TweenCallback onComplete;
        internal TweenCallback onStepComplete;
        internal TweenCallback onUpdate;

        internal bool active = true;      // false once killed
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool isSequenced;
        internal bool startedUp;
        internal float delayElapsed;
        internal float position;          // time into the current loop
        internal int completedLoops;

        internal Tween()
        {
        }

        /// <summary>Captures start values; runs once, when the tween first moves.</summary>
        internal abstract void Startup();

        /// <summary>Sets the animated value for time <paramref name="time"/> into loop <paramref name="loopIndex"/>.</summary>
        internal abstract void ApplyLoopTime(float time, int loopIndex, bool withCallbacks);

        internal virtual void OnLoopRestart()
        {
        }

        /// <summary>Length inside a sequence: delay plus every loop (an endless loop counts once).</summary>
        internal float NestedLength
        {
            get { return delay + duration * Math.Max(1, loops); }
        }

        internal bool TargetIsGone()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return target != null && unityTarget == null;
        }

        /// <summary>One frame for a top-level tween.</summary>
        internal void Tick(float deltaTime)
        {
            if (!active || !isPlaying || isComplete)
            {
                return;
            }

            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay)
                {
                    return;
                }
                deltaTime = delayElapsed - delay;
            }

            Advance(deltaTime, true);
        }

        /// <summary>Moves a tween held by a sequence to <paramref name="localTime"/> after its insertion point.</summary>
        internal void GotoNested(float localTime, bool withCallbacks)
        {
            if (!active || isComplete)
            {
                return;
            }

            float time = localTime - delay;
            if (time < 0f)
            {
                return;
            }

            float current = startedUp ? completedLoops * duration + position : 0f;
            Advance(Math.Max(0f, time - current), withCallbacks);
        }

        /// <summary>Back to the start of the first loop, for a sequence that restarts.</summary>
        internal void RewindNested()
        {
            if (!active || !startedUp)
            {
                return;
            }

            completedLoops = 0;
            position = 0f;
            isComplete = false;
            OnLoopRestart();
            ApplySafely(0f, 0, false);
        }

        internal void Advance(float deltaTime, bool withCallbacks)
        {
            if (!startedUp)
            {
                startedUp = true;
                if (!StartupSafely())
                {
                    return;
                }
            }

            float time = position + deltaTime;
            while (active)
            {
                if (time < duration)
                {
                    position = time;
                    if (ApplySafely(position, completedLoops, withCallbacks) && withCallbacks)
                    {
                        Invoke(onUpdate);
                    }
                    return;
                }

                // The end of the current loop is reached or passed.
                if (!ApplySafely(duration, completedLoops, withCallbacks))
                {
                    return;
                }
                time -= duration;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    position = duration;
                    isComplete = true;
                    if (withCallbacks)
                    {
                        Invoke(onUpdate);
                        Invoke(onStepComplete);
                        Invoke(onComplete);
                    }
                    if (!isSequenced)
                    {
                        Kill(false);
                    }
                    return;
                }

                if (withCallbacks)
                {
                    Invoke(onUpdate);
                    Invoke(onStepComplete);
                }
                position = 0f;
                OnLoopRestart();
                if (duration <= 0f)
                {
                    return; // an endless zero-length loop steps once a frame
                }
            }
        }

        /// <summary>Jumps to the end; endless loops are left alone, as DOTween does.</summary>
        internal void DoComplete(bool withCallbacks)
        {
            if (!active || isComplete || loops < 0)
            {
                return;
            }

            if (!startedUp)
            {
                startedUp = true;
                if (!StartupSafely())
                {
                    return;
                }
            }

            delayElapsed = delay;
            completedLoops = loops - 1;
            if (!ApplySafely(duration, completedLoops, withCallbacks))
            {
                return;
            }
            completedLoops = loops;
            position = duration;
            isComplete = true;
            Invoke(onStepComplete);
            Invoke(onComplete);
            if (!isSequenced)
            {
                Kill(false);
            }
        }

        internal virtual void Kill(bool complete)
        {
            if (!active)
            {
                return;
            }

            if (complete)
            {
                DoComplete(true);
            }
            active = false;
            isPlaying = false;
        }

        bool StartupSafely()
        {
            if (TargetIsGone())
            {
                Kill(false);
                return false;
            }

            try
            {
                Startup();
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's target could not be read, the tween is killed: " + e.Message);
                Kill(false);
                return false;
            }
        }

        /// <summary>Applies the value; a tween whose target is gone or whose setter throws is killed without callbacks.</summary>
        bool ApplySafely(float time, int loopIndex, bool withCallbacks)
        {
            if (TargetIsGone())
            {
                Kill(false);
                return false;
            }

            try
            {
                ApplyLoopTime(time, loopIndex, withCallbacks);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's target could not be set, the tween is killed: " + e.Message);
                Kill(false);
                return false;
            }
            return active;
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween callback threw: " + e);
            }
        }
    }

    /// <summary>A tween of one value from a start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }

        /// <summary>Sets the value the tween starts from (and optionally a new duration) and rewinds it.</summary>
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1);
    }
}
