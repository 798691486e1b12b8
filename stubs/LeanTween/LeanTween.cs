// Stand-in for LeanTween (LeanTween, LTDescr, LeanTweenType): its tweens run on the same frame-driven engine as the DOTween stand-in.
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Only three of LeanTween's ease types exist here, where LeanTween defines many more; setEase maps
/// easeOutSine and easeInBack to their own eases and every other value to OutBack.
/// </summary>
public enum LeanTweenType
{
    easeOutSine,
    easeInBack,
    easeOutBack
}

public class LTDescr
{
    internal readonly Tweener tween;
    Vector3 from, to;
    internal object onCompleteParam;

    internal LTDescr(Tweener tween, Vector3 from, Vector3 to)
    {
        this.tween = tween;
        this.from = from;
        this.to = to;
        tween.ease = Ease.Linear;
    }

    LTDescr Use(Ease ease, Func<float, float> curve = null)
    {
        tween.ease = ease;
        tween.easeCurve = curve;
        return this;
    }

    public LTDescr setEaseOutCubic() => Use(Ease.OutCubic);
    public LTDescr setEaseOutQuint() => Use(Ease.Linear, t => 1f - (float)Math.Pow(1f - t, 5));
    public LTDescr setEaseInOutQuad() => Use(Ease.InOutQuad);
    public LTDescr setEaseInOutSine() => Use(Ease.InOutSine);

    public LTDescr setEase(LeanTweenType type)
        => Use(type == LeanTweenType.easeOutSine ? Ease.OutSine : type == LeanTweenType.easeInBack ? Ease.InBack : Ease.OutBack);

    // The overshoot scales how far the back eases swing past their ends.
    public LTDescr setOvershoot(float overshoot)
    {
        tween.easeOvershootOrAmplitude = 1.70158f * overshoot;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        tween.delay = delay;
        return this;
    }

    // With a speed the time is the distance to cover divided by it.
    public LTDescr setSpeed(float speed)
    {
        if (speed > 0f)
            tween.duration = (to - from).magnitude / speed;
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        tween.loops = -1;
        tween.yoyo = true;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        tween.onComplete = () => onComplete();
        return this;
    }

    public LTDescr setOnCompleteParam(object onCompleteParam)
    {
        this.onCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        tween.onUpdate = () => onUpdate(tween.Evaluate(tween.duration > 0f ? tween.loopTime / tween.duration : 1f));
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector2> onUpdate)
    {
        tween.onUpdate = () => onUpdate(Vector3.Lerp(from, to, tween.Evaluate(tween.duration > 0f ? tween.loopTime / tween.duration : 1f)));
        return this;
    }
}

// The callback that takes the completion parameter is an extension, so that a parameterless
// anonymous method (delegate { ... }) binds to the instance overload taking an Action.
public static class LTDescrCompletion
{
    public static LTDescr setOnComplete(this LTDescr descr, Action<object> onComplete)
    {
        descr.tween.onComplete = () => onComplete(descr.onCompleteParam);
        return descr;
    }
}

public class LeanTween
{
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => new LTDescr(Tweener.Make(gameObject, time, () => from, callOnUpdate, a => to, ShortcutExtensions.Lerp), new Vector3(from, 0f), new Vector3(to, 0f));

    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
        => new LTDescr(ShortcutExtensions.V3(gameObject, time, () => from, v => callOnUpdate(v), a => to), from, to);

    // A value tween with nothing to write: its setOnUpdate callback receives the values.
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
        => new LTDescr(ShortcutExtensions.V3(gameObject, time, () => from, v => { }, a => to), from, to);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Scale(gameObject.transform, to, time);

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) => Scale(rectTransform, to, time);

    static LTDescr Scale(Transform t, Vector3 to, float time)
        => new LTDescr(ShortcutExtensions.V3(t.gameObject, time, () => t.localScale, v => t.localScale = v, a => to), t.localScale, to);

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return new LTDescr(ShortcutExtensions.V3(gameObject, time, () => t.position, v => t.position = v, a => to), t.position, to);
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform t = gameObject.transform;
        return Turn(gameObject, time, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v), axis.normalized * add);
    }

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform t = gameObject.transform;
        return Turn(gameObject, time, () => t.localRotation.eulerAngles, v => t.localRotation = Quaternion.Euler(v), axis.normalized * add);
    }

    static LTDescr Turn(GameObject gameObject, float time, Func<Vector3> get, Action<Vector3> set, Vector3 turn)
        => new LTDescr(ShortcutExtensions.V3(gameObject, time, get, set, a => a + turn), Vector3.zero, turn);

    public static LTDescr delayedCall(float delayTime, Action callback)
        => new LTDescr(Tweener.Make<float>(null, 0f, () => 0f, v => { }, a => a, ShortcutExtensions.Lerp), Vector3.zero, Vector3.zero).setDelay(delayTime).setOnComplete(callback);

    // Stops the object's tweens where they are, without their completion callbacks.
    public static void cancel(GameObject gameObject) => DOTween.Kill(gameObject);

    public static bool isTweening(GameObject gameObject = null)
    {
        foreach (var t in TweenRunner.tweens)
            if (t.active && !t.sequenced && !t.complete && (gameObject == null || ReferenceEquals(t.target, gameObject)))
                return true;
        return false;
    }
}
