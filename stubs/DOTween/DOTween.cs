// Stand-in for DOTween's entry points and tween settings (DG.Tweening DOTween, DOVirtual, TweenSettingsExtensions, TweenExtensions).
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// Init takes no settings and returns nothing in this stub, while DOTween's Init takes
        /// optional recycling, safe-mode and log settings and returns an object for setting tween
        /// capacity.
        /// </summary>
        public static void Init() => TweenRunner.Hook();

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Tweener.Make(null, duration, () => getter(), v => setter(v), a => endValue, ShortcutExtensions.Lerp);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => Tweener.Make(null, duration, () => startValue, v => setter(v), a => endValue, ShortcutExtensions.Lerp);

        // Kills the running tweens whose id or target is the given object, completing them first
        // when asked; returns how many were killed.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (var t in TweenRunner.tweens.ToArray())
            {
                if (!t.active || t.sequenced || !(Same(t.id, targetOrId) || Same(t.target, targetOrId)))
                    continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Ids other than strings match here only by reference, so a number passed to SetId is not
        /// found by Kill with the same number, while DOTween matches such ids by value.
        /// </summary>
        static bool Same(object a, object b) => ReferenceEquals(a, b) || a is string && a.Equals(b);
    }

    public static class DOVirtual
    {
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
            => from + (to - from) * Tween.EaseValue(easeType, 1.70158f, lifetimePercentage);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.easeOvershootOrAmplitude = overshoot;
            return t.SetEase(ease);
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve.Evaluate;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        // Sets the target to the given value at once and tweens it back to where it was.
        public static T From<T>(this T t) where T : Tweener
        {
            t.from?.Invoke();
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.lastStart = s.duration;
            return s.Insert(s.duration, t, null);
        }

        public static Sequence Join(this Sequence s, Tween t) => s.Insert(s.lastStart, t, null);

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval) => s.Prepend(interval);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Insert(s.duration, null, callback);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
                return;
            if (complete)
                t.Complete();
            t.Kill();
        }

        public static void Complete(this Tween t) => t.Complete();

        public static bool IsPlaying(this Tween t) => t.active && t.playing && !t.complete;

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.complete)
                t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static void Restart(this Tween t)
        {
            if (!t.active)
                return;
            t.Rewind();
            t.playing = true;
        }

        public static void Goto(this Tween t, float to, bool andPlay = false) => t.Goto(to, andPlay);

        public static void PlayBackwards(this Tween t)
        {
            if (!t.active)
                return;
            t.backwards = true;
            t.complete = t.rewound = false;
            t.playing = true;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
            => !includeLoops ? t.duration : t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;

        public static float Elapsed(this Tween t, bool includeLoops = true) => includeLoops ? t.played : t.loopTime;

        // Yielded in a coroutine, these hold it until the tween is complete (or rewound) or killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => t.active && !t.complete);

        public static CustomYieldInstruction WaitForRewind(this Tween t) => new WaitWhile(() => t.active && !t.rewound);
    }
}
