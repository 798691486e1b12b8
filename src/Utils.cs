using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Input that reads touches when there are any and the mouse otherwise, coroutine dispatch,
/// countdown formatting and small maths helpers. While game input is off, touches, clicks and key
/// presses read as absent; positions are still reported.
/// </summary>
public static class Utils
{
    public static readonly Color ClearWhite = new Color(1f, 1f, 1f, 0f);

    private static bool inputEnabled = true;

    // Input

    public static void SetInputEnabled(bool enabled)
    {
        inputEnabled = enabled;
    }

    public static bool GetTouchDown()
    {
        if (!inputEnabled)
            return false;
        return Input.touchCount > 0 ? Input.GetTouch(0).phase == TouchPhase.Began : Input.GetMouseButtonDown(0);
    }

    public static bool GetTouchUp()
    {
        if (!inputEnabled)
            return false;
        if (Input.touchCount > 0)
        {
            TouchPhase phase = Input.GetTouch(0).phase;
            return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
        }
        return Input.GetMouseButtonUp(0);
    }

    public static Vector2 GetTouchPosition()
    {
        return Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
    }

    public static int GetTouchCount()
    {
        return inputEnabled ? Input.touchCount : 0;
    }

    public static Touch GetTouch(int index)
    {
        return Input.GetTouch(index);
    }

    public static Vector3 GetMousePosition()
    {
        return Input.mousePosition;
    }

    public static bool GetMouseButton(int button)
    {
        return inputEnabled && Input.GetMouseButton(button);
    }

    public static bool GetKeyUp(KeyCode key)
    {
        return inputEnabled && Input.GetKeyUp(key);
    }

    public static GameObject SelectedGameObject()
    {
        return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
    }

    // Coroutines

    /// <summary>
    /// Runs the action on the owner after the delay in seconds. The returned routine can be
    /// passed to StopCoroutine to cancel it.
    /// </summary>
    public static IEnumerator DispatchAfter0(MonoBehaviour owner, Action action, float delay)
    {
        IEnumerator routine = AfterSeconds(action, delay);
        owner.StartCoroutine(routine);
        return routine;
    }

    public static void DispatchAfterFrame(MonoBehaviour owner, Action action, int frames)
    {
        owner.StartCoroutine(AfterFrames(action, frames));
    }

    internal static IEnumerator AfterSeconds(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    private static IEnumerator AfterFrames(Action action, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        action();
    }

    // Formatting; negative times count as zero.

    /// <summary>
    /// Largest two units, e.g. 5400 gives "1h 30m", 75 gives "1m 15s" and 9 gives "9s".
    /// </summary>
    public static string FormatCountdownTime(long seconds)
    {
        TimeSpan t = Span(seconds);
        if (t.TotalHours >= 1)
            return string.Format("{0}h {1:D2}m", (int)t.TotalHours, t.Minutes);
        if (t.TotalMinutes >= 1)
            return string.Format("{0}m {1:D2}s", t.Minutes, t.Seconds);
        return string.Format("{0}s", t.Seconds);
    }

    /// <summary>
    /// Hours, minutes and seconds, e.g. 3725 gives "01:02:05".
    /// </summary>
    public static string FormatCountdownFullTime(int seconds)
    {
        TimeSpan t = Span(seconds);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);
    }

    /// <summary>
    /// Minutes and seconds, e.g. 299 gives "04:59".
    /// </summary>
    public static string FormatShortCountdownTime(int seconds)
    {
        TimeSpan t = Span(seconds);
        return string.Format("{0:D2}:{1:D2}", (int)t.TotalMinutes, t.Seconds);
    }

    /// <summary>
    /// Hours without padding, e.g. 7199 gives "1:59:59".
    /// </summary>
    public static string FormatInfiniteCountdownTime(int seconds)
    {
        TimeSpan t = Span(seconds);
        return string.Format("{0}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);
    }

    /// <summary>
    /// Days and hours while a day or more is left, e.g. "6d 23h"; otherwise the full time.
    /// </summary>
    public static string FormatCountdownDaily(int seconds)
    {
        TimeSpan t = Span(seconds);
        return t.TotalDays >= 1 ? string.Format("{0}d {1}h", (int)t.TotalDays, t.Hours) : FormatCountdownFullTime(seconds);
    }

    /// <summary>
    /// A chest's unlock duration, e.g. 14400 gives "4h", 5400 gives "1h 30m" and 900 gives "15m".
    /// </summary>
    public static string FormatChestTime(int seconds)
    {
        TimeSpan t = Span(seconds);
        if (t.TotalHours < 1)
            return string.Format("{0}m", t.Minutes);
        return t.Minutes == 0 ? string.Format("{0}h", (int)t.TotalHours) : string.Format("{0}h {1}m", (int)t.TotalHours, t.Minutes);
    }

    private static TimeSpan Span(long seconds)
    {
        return TimeSpan.FromSeconds(Math.Max(0, seconds));
    }

    /// <summary>
    /// The bonus part of a multiplier in percent, e.g. 1.25 gives "25".
    /// </summary>
    public static string BonusMultiplierToPercent(float multiplier)
    {
        return Mathf.RoundToInt((multiplier - 1f) * 100f).ToString();
    }

    public static string ToCommaSeparatedList<T>(T[] values)
    {
        return string.Join(",", values);
    }

    // Maths and arrays

    /// <summary>
    /// Rounds to the nearest multiple of step, e.g. 312.5 with step 10 gives 310.
    /// </summary>
    public static int RoundTo(float value, int step)
    {
        return Mathf.RoundToInt(value / step) * step;
    }

    public static Vector2 Abs(Vector2 v)
    {
        return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
    }

    public static Vector2 QuadraticBezier(Vector2 p0, Vector2 p1, Vector2 p2, float t)
    {
        float u = 1f - t;
        return u * u * p0 + 2f * u * t * p1 + t * t * p2;
    }

    public static void Swap<T>(T[] array, int i, int j)
    {
        T tmp = array[i];
        array[i] = array[j];
        array[j] = tmp;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place.
    /// </summary>
    public static void Shuffle<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            Swap(array, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    /// <summary>
    /// The sound of that name for a stone colour: "Select" and red give "Select Red", and a name
    /// with {0} takes the colour there. Orange stones use the "Turqoise" sounds.
    /// </summary>
    public static string GetColoredSound(string sound, StoneColor color)
    {
        string name = color == StoneColor.Orange ? "Turqoise" : color.ToString();
        return sound.Contains("{0}") ? string.Format(sound, name) : sound + " " + name;
    }
}
