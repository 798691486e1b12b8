/*
 * Holds the active language from a LocalizationData asset and serves localized strings by key.
 * Awake picks the language saved in GamePrefs if it still exists in the data. Otherwise it takes
 * the one whose systemName matches Unity's system language, and otherwise the first in the list.
 * Setting SelectedLanguage saves its name and raises the static LanguageChanged event the text
 * components listen to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class Localization : MonoBehaviour {
    public delegate void OnLanguageChange(Language language);
    public static event OnLanguageChange LanguageChanged;

    private const string emptyString = "-";

    private Language defaultLanguage;
    private Language selectedLanguage;
    public Language SelectedLanguage {
        get { return selectedLanguage; }
        // Assigning the field directly, as Awake does for a saved language, neither saves nor
        // raises the event.
        set {
            selectedLanguage = value;
            GamePrefs.Language = SelectedLanguage.name;
            if (LanguageChanged != null) LanguageChanged(selectedLanguage);
        }
    }

	public LocalizationData data;

    public void Awake() {
        if (!data) {
            Log.e("LocalizationData null");
            return;
        }
        if (data.languages.Count == 0) {
            Log.e("LocalizationData has 0 languages");
            return;
        }
        defaultLanguage = data.languages[0];

        if (GamePrefs.IsLanguageSet()) {
            string savedLanguage = GamePrefs.Language;
            selectedLanguage = data.languages.Find((l) => { return l.name == savedLanguage; });
        }
        
        // Auto select local system langauge or revert to default
        if (selectedLanguage == null) {
            // The first language is set, and saved, before the search so one is chosen when
            // nothing matches; a match replaces it and raises the event again.
            SelectedLanguage = data.languages[0];
			Log.d("Localization | Application.systemLanguage: %@", Application.systemLanguage);
            for (int i = 0, cnt = data.languages.Count; i < cnt; i++) {
                // The comparison ignores case, so a systemName of "english" matches
                // SystemLanguage.English.
                if (string.Compare(Application.systemLanguage.ToString(), data.languages[i].systemName, true) == 0) {
                    SelectedLanguage = data.languages[i];
                    break;
                }
            }
        }

        Log.d("Localization | SelectedLanguage: %@ / %@", SelectedLanguage.name, SelectedLanguage.systemName);
    }

    // Shortcuts

    public bool ContainsKey (string key) {
        return selectedLanguage.Dictionary.ContainsKey(key);
    }

    public string this [string key] {
        get {
            // With no selected language the key itself is returned.
            return selectedLanguage == null ? key : selectedLanguage[key];
        }
    }

    public string EnglishString (string key) {
        // Reads from the first language in the data, which Awake stores as the default.
        return defaultLanguage[key];
    }



    public void ToggleLanguage () {
		// Cycles with wrap-around: with three languages, index 2 moves to (2+1)%3 = 0.
		SelectedLanguage = data.languages[(data.languages.IndexOf(selectedLanguage) + 1) % data.languages.Count];
	}
}
