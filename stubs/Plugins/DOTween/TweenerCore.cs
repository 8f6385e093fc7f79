// Replacement for DOTween (DG.Tweening): the generic tweener that reads a start value and writes interpolated values.
using System;

namespace DG.Tweening
{
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly Func<T, T, float> _distance;
        T _startValue;
        T _endValue;
        bool _hasStartValue;

        /// <param name="lerp">Value between start and end for an eased progress (may leave 0..1 for overshooting eases).</param>
        /// <param name="distance">How far start is from end, for speed-based tweens.</param>
        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, float> distance)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _lerp = lerp;
            _distance = distance;
            this.duration = duration;
        }

        internal override void Startup()
        {
            if (!_hasStartValue)
            {
                _startValue = _getter();
                _hasStartValue = true;
            }

            if (speedBased)
            {
                // The duration given was a speed in units (or characters) per second.
                float distance = _distance != null ? _distance(_startValue, _endValue) : 0f;
                duration = duration > 0f ? distance / duration : 0f;
                speedBased = false;
            }
        }

        internal override void ApplyLoopTime(float time, int loopIndex, bool withCallbacks)
        {
            float linear = duration > 0f ? time / duration : 1f;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                linear = 1f - linear;
            }
            _setter(_lerp(_startValue, _endValue, EaseCurves.Evaluate(ease, linear)));
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1)
        {
            _startValue = newStartValue is T typed ? typed : (T)Convert.ChangeType(newStartValue, typeof(T));
            _hasStartValue = true;
            if (newDuration > 0f)
            {
                duration = newDuration;
            }
            position = 0f;
            completedLoops = 0;
            return this;
        }
    }
}
