using UnityEngine;

public static class StringExtensions
{
    /// <summary>
    /// The text for this key in the selected language; the key itself before localisation is up.
    /// </summary>
    public static string LocalizedString(this string key)
    {
        Localization localization = GameManager.Localization;
        return localization != null ? localization[key] : key;
    }

    /// <summary>
    /// Wraps the text in a rich-text colour tag, e.g. "&lt;color=#6AC624FF&gt;text&lt;/color&gt;".
    /// </summary>
    public static string Colorize(this string s, Color color)
    {
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>", ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a), s);
    }

    private static int ToByte(float channel)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
    }
}
