/*
 * Inspector-editable description of one named sound: its clips and playback settings, with
 * NonSerialized fields for runtime state such as the playing AudioSource and the current position
 * in a sequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundSetting
{
    public enum SoundType
    {
        FX,
        /// <summary>
        /// Sfx has the same value as FX, so the two names are interchangeable.
        /// </summary>
        Sfx = FX,
        Music
    }

    public string Name;
    public List<AudioClip> Sounds;
    public float Volume;
    public float Pitch;
    public SoundType Type;
    public bool Loop;
    public float Delay;
    public bool Sequence;
    [NonSerialized] public bool SettingsOpen;
    [NonSerialized] public bool CurrentlySelected;
    [NonSerialized] public AudioSource Source;
    [NonSerialized] public int CurrentSequence;

    public SoundSetting(string name)
    {
        Name = name;
        Sounds = new List<AudioClip>();
        Volume = 1;
        Pitch = 1;
        Type = SoundType.FX;
        Loop = false;
        Delay = 0;
        Sequence = false;
        Source = null;
        SettingsOpen = true;
        CurrentlySelected = false;
        CurrentSequence = 0;
    }

    public void AddClip(AudioClip clip)
    {
        Sounds.Add(clip);
    }

    public void RemoveClipAt(int i)
    {
        // Throws ArgumentOutOfRangeException for an index outside the list.
        Sounds.RemoveAt(i);
    }
}
