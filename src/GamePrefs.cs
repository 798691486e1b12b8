/*
 * Stores sound, music and language settings in Unity PlayerPrefs under fixed keys. Sound and music
 * are written as 1 or 0 and default to enabled when nothing was saved. IsLanguageSet tells whether
 * a language was ever stored.
 */
using UnityEngine;

public class GamePrefs
{
	const string SoundEnabledKey = "SoundEnabled";
	const string MusicEnabledKey = "MusicEnabled";
	const string LanguageKey = "Language";
	static public bool SoundEnabled
	{
		get
		{
			return PlayerPrefs.GetInt(SoundEnabledKey, 1) != 0;
		}
		
		set
		{
			PlayerPrefs.SetInt(SoundEnabledKey, value ? 1 : 0);
		}
	}

	static public bool MusicEnabled
	{
		get
		{
			return PlayerPrefs.GetInt(MusicEnabledKey, 1) != 0;
		}
		
		set
		{
			PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
		}
	} 
	
	static public string Language
	{
		get { return PlayerPrefs.GetString(LanguageKey); }
		set {  PlayerPrefs.SetString(LanguageKey, value); }
	}

	static public bool IsLanguageSet()
	{
		return PlayerPrefs.HasKey(LanguageKey);
	}
}
