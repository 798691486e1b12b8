/*
 * Shows the string for a localization key on a TextMeshPro component in the scene. The key comes
 * from the serialized field or the Key setter. Awake, Start and OnEnable each refresh the text,
 * and while enabled the component follows LanguageChanged events. An optional formatter can
 * rewrite the localized string before display.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class LocalTextMesh : ILocalText {

    public override string Key {
        set {
			if (!textComponent) {
				textComponent = GetComponent<TextMeshPro>();
			}
            // Unity's object check fails for a missing or destroyed Localization; an unknown key
            // is then shown verbatim and the key cleared, so later language changes leave that
            // text alone.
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

    private TextMeshPro textComponent;

    /// <summary>
    /// Unity runs Awake before OnEnable and Start, so the component is assigned before their
    /// refreshes.
    /// </summary>
    public void Awake() {
        textComponent = GetComponent<TextMeshPro>();
        UpdateText();
    }

    public void Start() {
        UpdateText();
    }

    public void OnEnable() {
        // Subscribes only while enabled, so inactive objects do not update until enabled again.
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
        if (GameManager.Localization != null && GameManager.Localization.ContainsKey(key)) {
            if (textFormatter != null) {
				textComponent.text = textFormatter(GameManager.Localization[key]);
            } else {
				textComponent.text = GameManager.Localization[key];
            }
		} else {
			// A key unknown to the selected language is displayed as the raw key.
			textComponent.text = key;
		}
	}
}
