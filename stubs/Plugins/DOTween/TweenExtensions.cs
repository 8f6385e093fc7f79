// Replacement for DOTween (DG.Tweening): controlling a running tween (kill, complete, pause, play, wait).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.Kill(complete);
            }
        }

        /// <summary>Jumps to the end and fires OnComplete; <paramref name="withCallbacks"/> also fires a sequence's inner callbacks.</summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null)
            {
                t.DoComplete(withCallbacks);
            }
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isSequenced)
            {
                t.isPlaying = false;
            }
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isSequenced && !t.isComplete)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying && !t.isComplete;
        }

        /// <summary>Yield it in a coroutine to wait until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenCompletionWait(t);
        }

        sealed class TweenCompletionWait : CustomYieldInstruction
        {
            readonly Tween _tween;

            public TweenCompletionWait(Tween tween)
            {
                _tween = tween;
            }

            public override bool keepWaiting
            {
                get { return _tween != null && _tween.active && !_tween.isComplete; }
            }
        }
    }
}
