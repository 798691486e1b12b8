/*
 * Language keeps one language's key/value pairs and builds a dictionary from them on first use; a
 * lookup of a missing key returns the key itself. LocalizationRequest and LanguageRequest are
 * plain serializable shapes holding keys and named value lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable] public class Language {
    public string      name;
    public string      systemName;
    public LocalizedString[] values;

    private Dictionary<string, string> dictionary;

    public string this[string key] {
        get {
            if (Dictionary == null) PopulateDictionary();

            string value;
            bool success = Dictionary.TryGetValue(key, out value);
            return success ? value : key;
        }
    }

    public Dictionary<string, string> Dictionary {
        get {
            if (dictionary == null) PopulateDictionary();
            return dictionary;
        }
    }

    private void PopulateDictionary () {
        dictionary = new Dictionary<string, string>();
        for (int i =0, cnt = values.Length; i < cnt; i++) {
            // A duplicate key keeps its first value and later entries are skipped instead of
            // throwing.
            if (!dictionary.ContainsKey(values[i].key))
				dictionary.Add(values[i].key, values[i].value);
        }
	}
}

[Serializable] public class LocalizationRequest {
    public string[]          keys;
    public LanguageRequest[] languages;
}

[Serializable] public class LanguageRequest {
    public string    name;
    public string[]  values;
}
