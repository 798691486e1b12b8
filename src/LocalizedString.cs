/*
 * Holds one serializable pair of key and value strings.
 */
using System;

[Serializable]
public struct LocalizedString
{
    public string key;
    public string value;

    /// <summary>
    /// Stores both arguments unchanged, including nulls.
    /// </summary>
    public LocalizedString(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
