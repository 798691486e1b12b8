/*
 * Abstract base for components showing localized text: subclasses resolve the serialized key and
 * refresh through UpdateText.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public abstract class ILocalText : MonoBehaviour {
    public string key;

    public abstract string Key { set; }
    public abstract void UpdateText();

    public delegate string FormatText(string text);
}
