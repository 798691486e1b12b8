/*
 * Shows the string for a localization key on a TextMeshProUGUI component. Unlike the other text
 * components, Awake only caches the component, and the text refreshes in OnEnable, on the Key
 * setter and on LanguageChanged events. Escaped line breaks become real ones before the optional
 * formatter runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalTextMeshUGUI : ILocalText {

    public TextMeshProUGUI TextComponent {
        get { return textComponent; }
    }

    public override string Key {
        set {
			// The setter can run before Awake, for example on an object that has never been
			// active, so it fetches the component itself.
			if (!textComponent) {
				textComponent = GetComponent<TextMeshProUGUI>();
			}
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

    private TextMeshProUGUI textComponent;
    private Language lastLanguage;

    public void Awake() {
        textComponent = GetComponent<TextMeshProUGUI>();
    }

    public void OnEnable() {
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
        if (key == string.Empty) {
            return;
        }

        if (GameManager.Localization != null && GameManager.Localization.ContainsKey(key)) {
            // A backslash followed by n in the stored text becomes a real line break, so "A\nB"
            // shows on two lines.
            var localized = GameManager.Localization[key].Replace("\\n", "\n");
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
