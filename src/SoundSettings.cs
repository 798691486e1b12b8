/*
 * Asset holding the list of sound settings, loaded from Resources; Sounds creates the list on
 * first access when none was serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SoundSettings : ScriptableObject
{
    [SerializeField]
    public List<SoundSetting> _sounds;

    public List<SoundSetting> Sounds
    {
        get
        {
            if (_sounds == null)
            {
                _sounds = new List<SoundSetting>();
            }
            return _sounds;
        }
    }

    public static SoundSettings Get()
    {
        // Loads on each call and returns null if no asset is at that path.
        return Resources.Load<SoundSettings>("Settings/SoundSettings");
    }

    public bool HasSound(string name)
    {
        // Reads _sounds directly, not through Sounds, and compares names exactly.
        for (int i = 0, c = _sounds.Count; i < c; i++)
        {
            if (_sounds[i].Name == name)
            {
                return true;
            }
        }

        return false;
    }
}
