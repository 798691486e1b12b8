// Stand-in for DOTween's tweens (DG.Tweening Tween, Tweener, Sequence): they run on the engine stand-in's frames, set their values and fire their callbacks in time order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only some of DOTween's eases are here, numbered from zero. DOTween's own enum has more
    /// members and opens with Unset before Linear, so a stored or cast number names a different
    /// ease here, and default(Ease) is Linear instead of Unset.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InExpo,
        OutExpo,
        InBack,
        OutBack,
        OutBounce,
        InOutElastic
    }

    /// <summary>
    /// DOTween also has WorldAxisAdd between FastBeyond360 and LocalAxisAdd, so LocalAxisAdd is 2
    /// here instead of 3.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        LocalAxisAdd
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public float easeOvershootOrAmplitude = 1.70158f;

        internal object id, target;
        internal float delay, duration;
        internal int loops = 1;
        internal bool yoyo, autoKill = true;
        internal Ease ease = Ease.OutQuad;
        internal Func<float, float> easeCurve;
        internal TweenCallback onComplete, onUpdate;

        internal bool active = true, playing = true, started, complete, sequenced, backwards, rewound;
        internal float elapsed, played, loopTime;
        internal int completedLoops;

        internal Tween()
        {
            TweenRunner.Add(this);
        }

        // A nested tween with infinite loops plays once inside its sequence.
        internal int Loops => loops < 0 && sequenced ? 1 : loops;
        internal float Span => Loops < 0 ? float.PositiveInfinity : delay + duration * Loops;

        // DOTween's safe mode (on by default): an error inside a callback is logged and the tween goes on.
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("An error inside a tween callback was taken care of: " + e);
            }
        }

        internal virtual void Startup() { }
        internal abstract void Render(float time);
        internal virtual void LoopRestart() { }

        // Plays forward to the given time since the tween began (delay included), firing the
        // callbacks met on the way.
        internal void MoveTo(float to)
        {
            if (!active || complete)
                return;
            elapsed = to;
            if (elapsed < delay)
                return;
            if (!started)
            {
                started = true;
                Startup();
            }
            // Reaching the end of the span finishes every loop left, whatever the rounding.
            float dt = to >= Span ? float.PositiveInfinity : elapsed - delay - played;
            if (dt < 0f)
                return;
            played += dt;
            while (true)
            {
                float left = duration - loopTime;
                if (dt < left)
                {
                    loopTime += dt;
                    Render(loopTime);
                    break;
                }
                dt -= left;
                loopTime = duration;
                Render(duration);
                completedLoops++;
                if (Loops >= 0 && completedLoops >= Loops)
                {
                    Call(onUpdate);
                    Finish();
                    return;
                }
                loopTime = 0f;
                LoopRestart();
                if (duration <= 0f)
                    break;
            }
            Call(onUpdate);
        }

        void Finish()
        {
            complete = true;
            playing = false;
            Call(onComplete);
            if (autoKill && !sequenced)
                Kill();
        }

        internal void Step(float dt)
        {
            if (target is UnityEngine.Object o && !o)
            {
                Kill();
                return;
            }
            dt *= timeScale;
            if (!backwards)
            {
                MoveTo(elapsed + dt);
                return;
            }
            played = loopTime = Math.Max(0f, played - dt);
            elapsed = delay + played;
            Render(loopTime);
            if (played <= 0f)
            {
                playing = false;
                rewound = true;
            }
        }

        internal void Complete()
        {
            if (active && !complete && Loops >= 0)
                MoveTo(Span);
        }

        internal virtual void Kill()
        {
            active = false;
            playing = false;
        }

        internal virtual void Rewind()
        {
            elapsed = played = loopTime = 0f;
            completedLoops = 0;
            complete = rewound = backwards = false;
        }

        internal void Goto(float to, bool andPlay)
        {
            if (!active)
                return;
            if (!started)
            {
                started = true;
                Startup();
            }
            // Goto here stays inside the first loop by clamping to one duration, and the delay is
            // added back on top. DOTween counts the position across all loops and sends the tween
            // to its end when the position is past them.
            played = loopTime = Math.Min(to, duration);
            elapsed = delay + played;
            complete = false;
            Render(loopTime);
            playing = andPlay;
        }

        internal float Evaluate(float t) => easeCurve != null ? easeCurve(t) : EaseValue(ease, easeOvershootOrAmplitude, t);

        internal static float EaseValue(Ease ease, float s, float t)
        {
            if (t <= 0f || t >= 1f)
                return t <= 0f ? 0f : 1f;
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return 0.5f * (1f - (float)Math.Cos(t * Math.PI));
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.InOutElastic:
                    double w = 2 * Math.PI / 0.45, u = 2 * t - 1;
                    return t < 0.5f ? (float)(-0.5 * Math.Pow(2, 10 * u) * Math.Sin((u - 0.1125) * w))
                                    : (float)(0.5 * Math.Pow(2, -10 * u) * Math.Sin((u - 0.1125) * w) + 1);
                default: return t;
            }
        }
    }

    public class Tweener : Tween
    {
        internal Action startup, from;
        internal Action<float> apply;

        internal Tweener(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
        }

        internal override void Startup() => startup?.Invoke();

        internal override void Render(float time)
        {
            float t = duration > 0f ? time / duration : 1f;
            if (yoyo && completedLoops % 2 == 1)
                t = 1f - t;
            if (!(target is UnityEngine.Object o) || o)
                apply(Evaluate(t));
        }

        // A tween of a value read with get and written with set; endFor gives the end value from
        // the start value, and lerp mixes start and end by the eased fraction.
        internal static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, Func<T, T> endFor, Func<T, T, float, T> lerp)
        {
            var tw = new Tweener(target, duration);
            T a = default(T), b = default(T);
            bool isFrom = false;
            tw.startup = () =>
            {
                if (isFrom)
                    return;
                a = get();
                b = endFor(a);
            };
            tw.apply = e => set(lerp(a, b, e));
            tw.from = () =>
            {
                isFrom = true;
                b = get();
                a = endFor(b);
                set(a);
            };
            return tw;
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            internal float start, end;
            internal Tween tween;
            internal TweenCallback callback;
            internal int state;
        }

        readonly List<Item> items = new List<Item>();
        internal float lastStart;
        float time;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal Sequence Insert(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
                tween.sequenced = true;
            var item = new Item { start = at, end = at + (tween != null ? tween.Span : 0f), tween = tween, callback = callback };
            items.Add(item);
            duration = Math.Max(duration, item.end);
            return this;
        }

        internal Sequence Prepend(float interval)
        {
            foreach (var item in items)
            {
                item.start += interval;
                item.end += interval;
            }
            lastStart += interval;
            duration += interval;
            return this;
        }

        // Walks the events up to the given time in order: a nested tween ending comes before a
        // nested tween starting or a callback at the same moment, and equal events go in the
        // order they were added. Then the running tweens are brought to that time.
        internal override void Render(float to)
        {
            // In this stub, a sequence sent to an earlier time leaves its nested tweens and fired
            // callbacks where they are, whether it gets there by playing backwards or by Goto.
            // DOTween moves them back; here only Rewind or a new loop resets them.
            if (to < time)
                return;
            while (true)
            {
                Item next = null;
                float at = 0f;
                bool ending = false;
                foreach (var item in items)
                {
                    if (item.state == 2)
                        continue;
                    bool isEnd = item.state == 1;
                    float t = isEnd ? item.end : item.start;
                    if (t <= to && (next == null || t < at || t == at && isEnd && !ending))
                    {
                        next = item;
                        at = t;
                        ending = isEnd;
                    }
                }
                if (next == null)
                    break;
                time = at;
                if (next.tween == null)
                {
                    next.state = 2;
                    Call(next.callback);
                }
                else if (next.state == 0)
                {
                    next.state = 1;
                    next.tween.MoveTo(0f);
                }
                else
                {
                    next.state = 2;
                    next.tween.MoveTo(next.end - next.start);
                }
            }
            time = to;
            foreach (var item in items)
                if (item.state == 1)
                    item.tween.MoveTo(to - item.start);
        }

        /// <summary>
        /// In this stub each loop of a sequence starts over from its beginning, even with yoyo set,
        /// because only Tweener.Render looks at yoyo. DOTween plays the odd loops of a yoyo
        /// sequence backwards.
        /// </summary>
        internal override void LoopRestart()
        {
            time = 0f;
            foreach (var item in items)
            {
                item.state = 0;
                item.tween?.Rewind();
            }
        }

        internal override void Rewind()
        {
            base.Rewind();
            LoopRestart();
        }

        internal override void Kill()
        {
            base.Kill();
            foreach (var item in items)
                item.tween?.Kill();
        }
    }

    // Drives every live tween from the engine stand-in's frame loop; a reset of the engine drops them.
    static class TweenRunner
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked)
                return;
            s_Hooked = true;
            Engine.FrameUpdate += Update;
            Engine.Resetting += tweens.Clear;
        }

        internal static void Add(Tween tween)
        {
            Hook();
            tweens.Add(tween);
        }

        static void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.active || tween.sequenced || !tween.playing)
                    continue;
                try
                {
                    tween.Step(Time.deltaTime);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode does, a tween whose target fails is dropped with a
                    // warning instead of stopping the others.
                    Debug.LogWarning("A tween was killed after an error: " + e);
                    tween.Kill();
                }
            }
            tweens.RemoveAll(t => !t.active || t.sequenced);
        }
    }
}
