/*
 * Wraps an AudioSource to cross-fade between clips by volume. Fade queues the next clip. If a clip
 * is playing, Update lowers the volume each frame until it reaches the threshold, then swaps clips
 * and raises the volume to the target. Enabling or disabling the component does the same to the
 * source, and while the source is disabled a swap happens at once and playback starts on
 * re-enable.
 */
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class FadingAudioSource : MonoBehaviour
{
	public enum FadeState
	{
		None,
		FadingOut,
		FadingIn
	}

	public float FadeOutThreshold = 0.05f;
	public float FadeSpeed = 2;
	
	private AudioSource audioSource;
	private FadeState fadeState;
	
	public AudioClip clip 
	{
		get { return audioSource.clip; } 
		set { audioSource.clip = value; }
	}

	public bool isPlaying { get { return audioSource.isPlaying; } }

	public bool loop
	{
		get { return audioSource.loop;  } 
		set { audioSource.loop = value; } 
	}

	public float volume 
	{
		get { return audioSource.volume;  } 
		set { audioSource.volume = value; } 
	}

	public float pitch 
	{
		get { return audioSource.pitch;  } 
		set { audioSource.pitch = value; } 
	}

	private AudioClip nextClip;
	private bool nextClipLoop;
	private float nextClipVolume;

	public void Fade(AudioClip clip, float volume, bool loop)
	{
		// A null clip or the clip already set is ignored, together with its volume and loop
		// values.
		if (clip == null || clip == audioSource.clip)
			return;
		
		nextClip = clip;
		nextClipVolume = volume;
		nextClipLoop = loop;
		
		if (audioSource.enabled)
		{
			if (isPlaying)
				fadeState = FadeState.FadingOut;
			else
				FadeToNextClip();
		}
		else
		{
			// Swap right away if deactivated
			FadeToNextClip();
		}
	}
	
	public void Play()
	{
        fadeState = FadeState.FadingIn;
        audioSource.Play();
	}
	
	public void Stop()
	{
		audioSource.Stop();
		fadeState = FadeState.None;
	}
	
	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		// Starts silent so the first fade-in ramps up from zero.
		audioSource.volume = 0;
	}
	
	void FadeToNextClip()
	{
		audioSource.clip = nextClip;
		audioSource.loop = nextClipLoop;
		fadeState = FadeState.FadingIn;
		
		if (audioSource.enabled)
			audioSource.Play();
	}
	
	void OnDisable()
	{
		// Kind of fix OnEnable/OnDisable conflict
		audioSource.enabled = false;
		Stop();
	}
	
	void OnEnable()
	{
		// Kind of fix OnEnable/OnDisable conflict
		audioSource.enabled = true;
		Play();
	}
	
	void Update()
	{
		if (!audioSource.enabled)
			return;

		if (fadeState == FadeState.FadingOut)
		{
			// At FadeSpeed 2, a volume of 1 takes about 0.48 seconds to fall below 0.05.
			if (audioSource.volume > FadeOutThreshold)
			{
				audioSource.volume -= FadeSpeed * Time.deltaTime;
			}
			else
			{
				FadeToNextClip();
			}
		}
		else if (fadeState == FadeState.FadingIn)
		{
			// Fading in starts from wherever fade-out stopped and can pass the target by one
			// frame's step. Without a previous Fade the target is 0, so the fade ends at once.
			if (audioSource.volume < nextClipVolume)
			{
				audioSource.volume += FadeSpeed * Time.deltaTime;
			}
			else
			{
				fadeState = FadeState.None;
			}
		}
	}
}
