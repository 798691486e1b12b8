using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Drives a Unity UI Text from a localization key.
/// </summary>
[RequireComponent(typeof(Text))]
public class LocalText : ILocalText {

    public override string Key {
        set {
			if (!textComponent) {
				textComponent = GetComponent<Text>();
			}
            // Only keys known to the current language are stored; anything else is shown as
            // literal text and the stored key is cleared.
            if (GameManager.Localization && GameManager.Localization.ContainsKey(value)) {
				key = value;
				UpdateText();
			} else {
				key = string.Empty;
				textComponent.text = value;
			}
        }
    }

    public FormatText textFormatter = null;

    private Text textComponent;

    public void Awake() {
        textComponent = GetComponent<Text>();
        // Refreshed in both Awake and Start, since localization may only be ready by Start.
        UpdateText();
    }

    public void Start() {
        UpdateText();
    }

    public void OnEnable() {
        // Subscribes only while enabled, so hidden objects skip updates; a language change made
        // meanwhile is picked up by the refresh on enable.
        Localization.LanguageChanged += LanguageChanged;
        UpdateText();
    }

    public void OnDisable() {
        Localization.LanguageChanged -= LanguageChanged;
    }

    private void LanguageChanged (Language language) {
        UpdateText();
    }

    public override void UpdateText () {

        // Loc key not set?
        if (key == string.Empty) return;

		var localization = GameManager.Localization;
		if (localization != null && localization.ContainsKey(key)) {
			// Turns literal backslash-n sequences in the translations into real line breaks.
			var localized = localization[key].Replace("\\n", "\n");
            if (textFormatter != null) {
				textComponent.text = textFormatter(localized);
            } else {
				textComponent.text = localized;
            }
		} else {
			textComponent.text = key;
		}
	}
}
