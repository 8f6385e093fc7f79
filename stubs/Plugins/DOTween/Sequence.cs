// Replacement for DOTween (DG.Tweening): Sequence, a timeline of tweens, intervals and callbacks.
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float Start;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }

        readonly List<Item> _items = new List<Item>();
        List<Item> _ordered;
        float _lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Insert(float at, Tween tween, bool isJoin)
        {
            if (tween == null || tween.isSequenced || !tween.active)
            {
                return;
            }

            tween.isSequenced = true;
            tween.isPlaying = true;
            _items.Add(new Item { Start = at, Tween = tween });
            _ordered = null;
            if (!isJoin)
            {
                _lastStart = at;
            }
            if (at + tween.NestedLength > duration)
            {
                duration = at + tween.NestedLength;
            }
        }

        internal float End
        {
            get { return duration; }
        }

        internal float LastStart
        {
            get { return _lastStart; }
        }

        internal void InsertCallback(float at, TweenCallback callback, bool prepend)
        {
            Item item = new Item { Start = at, Callback = callback };
            if (prepend)
            {
                _items.Insert(0, item);
            }
            else
            {
                _items.Add(item);
            }
            _ordered = null;
            _lastStart = at;
            if (at > duration)
            {
                duration = at;
            }
        }

        internal void AddInterval(float interval)
        {
            _lastStart = duration;
            duration += interval;
        }

        internal override void Startup()
        {
        }

        /// <summary>
        /// The sequence's own ease and the loop index are not read here: each item gets the raw
        /// timeline time, so a Yoyo loop replays forward and an ease set on the sequence has no
        /// effect, whereas DOTween eases the whole sequence timeline and plays Yoyo loops
        /// backwards.
        /// </summary>
        internal override void ApplyLoopTime(float time, int loopIndex, bool withCallbacks)
        {
            if (_ordered == null)
            {
                _ordered = _items.OrderBy(i => i.Start).ToList(); // stable: insertion order among equal starts
            }

            foreach (Item item in _ordered)
            {
                if (!active)
                {
                    return;
                }
                if (item.Start > time)
                {
                    continue;
                }

                if (item.Tween == null)
                {
                    if (!item.Fired)
                    {
                        item.Fired = true;
                        if (withCallbacks)
                        {
                            Invoke(item.Callback);
                        }
                    }
                }
                else
                {
                    item.Tween.GotoNested(time - item.Start, withCallbacks);
                }
            }
        }

        internal override void OnLoopRestart()
        {
            // Rewound last to first, so the earliest tween's start value is the one left on a shared target.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                _items[i].Fired = false;
                if (_items[i].Tween != null)
                {
                    _items[i].Tween.RewindNested();
                }
            }
        }

        internal override void Kill(bool complete)
        {
            base.Kill(complete);
            foreach (Item item in _items)
            {
                if (item.Tween != null)
                {
                    item.Tween.Kill(false);
                }
            }
        }
    }
}
