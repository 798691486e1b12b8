/*
 * Asset holding the languages Localization loads, plus spreadsheet source identifiers.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationData : ScriptableObject {
    public string url;
    public string spreadsheetId;
    public string sheetId;
    public string[] keys;
    public List<Language> languages;
}
