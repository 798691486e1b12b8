using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods on engine, framework and own types.
/// </summary>
public static class Extensions
{
    private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    public static void SetVisible(this CanvasGroup group, bool visible)
    {
        group.alpha = visible ? 1f : 0f;
        group.interactable = visible;
        group.blocksRaycasts = visible;
    }

    public static void SetNormalColor(this Button button, Color color)
    {
        ColorBlock colors = button.colors;
        colors.normalColor = color;
        button.colors = colors;
    }

    /// <summary>
    /// Runs the action on this behaviour after the delay in seconds.
    /// </summary>
    public static void DispatchAfter(this MonoBehaviour owner, Action action, float delay)
    {
        owner.StartCoroutine(Utils.AfterSeconds(action, delay));
    }

    /// <summary>
    /// Marks a value as read on purpose.
    /// </summary>
    public static void UseMe(this int value)
    {
        _ = value;
    }

    /// <summary>
    /// A deep copy: nested objects, arrays and collections are copied too, while strings and
    /// engine objects (sprites, prefabs) are shared.
    /// </summary>
    public static T Copy<T>(this T obj) where T : class
    {
        return (T)DeepCopy(obj);
    }

    private static object DeepCopy(object obj)
    {
        if (obj == null || obj is string || obj is UnityEngine.Object || obj.GetType().IsPrimitive || obj.GetType().IsEnum)
        {
            return obj;
        }
        if (obj is Array array)
        {
            Array copy = (Array)array.Clone();
            for (int i = 0; i < array.Length; i++)
            {
                copy.SetValue(DeepCopy(array.GetValue(i)), i);
            }
            return copy;
        }
        object clone = memberwiseClone.Invoke(obj, null);
        for (Type type = obj.GetType(); type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                field.SetValue(clone, DeepCopy(field.GetValue(obj)));
            }
        }
        return clone;
    }

    /// <summary>
    /// One-line dump for logs, e.g. "{Gems: 10, Coins: 500}"; a null dictionary gives "null".
    /// </summary>
    public static string ToLongString<K, V>(this Dictionary<K, V> dictionary)
    {
        if (dictionary == null)
        {
            return "null";
        }
        var sb = new StringBuilder();
        foreach (KeyValuePair<K, V> kv in dictionary)
        {
            sb.AppendCommaSeparated(kv.Key + ": " + kv.Value, ", ");
        }
        return "{" + sb + "}";
    }

    /// <summary>
    /// Appends the value, preceded by the separator unless the builder is empty.
    /// </summary>
    public static void AppendCommaSeparated(this StringBuilder sb, object value, string separator = ",")
    {
        if (sb.Length > 0)
        {
            sb.Append(separator);
        }
        sb.Append(value);
    }
}
