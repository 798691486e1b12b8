/*
 * Plays sound effects and background music by looking up names in a table built from
 * SoundSettings; the string constants below are those names. Effects go to the first idle source
 * in a pool of 24 child AudioSources, and if the pool is full the request is dropped. Music uses
 * two sources so Play can cross-fade: one starts at volume zero and is marked FadingIn while the
 * other is marked FadingOut, and Update then steps both volumes each frame until they settle.
 * Looping tracks store their position on fade-out in timeState and resume from it. Until Awake
 * builds the table, Play, PlaySequence and ResetSequence do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Sound : MonoBehaviour {

	/// <summary>
	/// Each constant is a key matched exactly, case included, against a SoundSetting Name. A key
	/// with no entry makes Play and PlaySequence do nothing.
	/// </summary>
	public static readonly string UI_ButtonDown	= "Button Down";
	public static readonly string UI_ButtonClose	= "Button Close";
	public static readonly string UI_ButtonActivate = "Button Activate";
	public static readonly string UI_ButtonDeactivate = "Button Deactivate";
	public static readonly string UI_TabSelected	= "Tab Selected";

	public static readonly string UI_DefeatedMonsterClicked  = "Defeated Monster Clicked";
	public static readonly string UI_UndefeatedMonsterClicked = "Undefeated Monster Clicked";

	public static readonly string UI_CardShow = "Show Card";
	public static readonly string UI_CardHide = "Hide Card";
	public static readonly string UI_ChestButtonClicked = "Chest Clicked";
	public static readonly string UI_ChestOpened = "Chest Opened";
	public static readonly string UI_ChestPurchased = "Chest Purchased";
	public static readonly string UI_GemsPurchased = "Gems Purchased";

	public static readonly string UI_DailyEventClicked = "Daily Event Clicked";
	public static readonly string UI_SegmentedControlChanged = "Segmented Control Changed";

    public static readonly string UI_Resources_Appear = "Resources Appear";
    
    public static readonly string UI_Flying_Gold = "Coin Flying";
    public static readonly string UI_Flying_Diamond = "Gem Flying";
    public static readonly string UI_Flying_Card = "Card Flying";

	public static readonly string UI_Tower_Crumble = "Tower Crumble";
	public static readonly string UI_Tower_Unlock = "Tower Unlock";

	public static readonly string UI_Chest_Drop = "Drop Chest";
	public static readonly string UI_Chest_Drop_Quiet = "Drop Map";

	public static readonly string UI_SpinWheel_Start = "Spinner Start";
	public static readonly string UI_SpinWheel_Stop = "Spinner Stop";
	public static readonly string UI_SpinWheel_Win = "Spinner Win";
	public static readonly string UI_SpinWheel_Win_Double = "Spinner Double";

	public static readonly string UI_SpeechPopup = "Speech Popup";

	public static readonly string Action_UseHero	= "Hero Card Used";
	public static readonly string Action_UpgradeHero = "Hero Card Upgraded";
	public static readonly string Action_EquipItem  = "Item Equipped";
	public static readonly string Action_SwapItem   = "Item Swapped";
	public static readonly string Action_UpgradeItem = "Item Upgraded";

	// Hero Sounds
	public static readonly string Hero_Found        = "Hero Found";
	public static readonly string BlockedAttack     = "Blocked Attack";
	public static readonly string Hero_TakeDamage   = "Hero Took Damage";
	public static readonly string Hero_TakeHeal     = "Hero Took Heal";
	public static readonly string Hero_JustDied     = "Hero Just Died";
	public static readonly string Hero_Revive       = "Hero Revived";
	public static readonly string Hero_DeathBump    = "Hero Death Time Reduced";

	// Enemy Sounds
	public static readonly string Enemy_ProjectileShot = "Enemy Projectile Shot";
	public static readonly string Enemy_ProjectileHit  = "Enemy Projectile Hit";
	public static readonly string Enemy_TakeDamage     = "Enemy Took Damage";
	public static readonly string Enemy_JustDied       = "Enemy Just Died";
	public static readonly string Enemy_Ability			  = "Enemy Ability";
	public static readonly string Enemy_StoneCrush     = "Enemy Stone Crush";
	public static readonly string Enemy_Object_Throw	    = "Enemy Object Throw";
	public static readonly string Enemy_Object_Drop		= "Enemy Object Drop";

    // Special Dragons
    public static readonly string Dragon_Standard_Appear = "dragon_standard_appear";
    public static readonly string Dragon_Standard_Attack = "dragon_standard_attack";
    public static readonly string Dragon_Standard_Death = "dragon_standard_death";

	public static readonly string Game_StoneDestroyed   = "Destroy";
	public static readonly string Game_StoneTapped	    = "Tap";
	public static readonly string Game_StoneSelected    = "Select";
	public static readonly string Game_StoneDeselected  = "Deselect";
	public static readonly string Game_StoneSpecialLand = "Special Stone Land";

	public static readonly string Game_AmmoStacked   = "FlyIn";
	public static readonly string Game_ProjectileShot= "Fire";
	public static readonly string Game_ProjectileHit = "Hit";
	public static readonly string Game_ProjectileCrit = "Crit";
	/// <summary>
	/// Holds a {0} placeholder, so it only matches a table entry after being formatted with
	/// string.Format.
	/// </summary>
	public static readonly string Game_SpecialAbility = "Special Ability {0}";
	public static readonly string Game_SpecialDeselect = "Special Deselect";
	public static readonly string Game_ConverterStone = "Special Convert Stone";
	public static readonly string Game_StunStone = "Special Stun";

	public static readonly string Game_Bomb_Around = "Special Bomb Around";
	public static readonly string Game_Bomb_Horizontal = "Special Bomb Horizontal";
	public static readonly string Game_Bomb_Vertical = "Special Bomb Vertical";

	public static readonly string Game_Combo_Epic = "Combo Epic";
    public static readonly string Game_Combo_Legendary = "Combo Legendary";
	
	public static readonly string Game_WallBreak = "Wall Break";
	public static readonly string Game_BoxBreak = "Box Break";
    public static readonly string Game_BoxBreak_Metal = "Metal Box Break";
	public static readonly string Game_BoxBreak_Egg = "Egg Break";

	public static readonly string Game_StoneDestroyed_Blue   = "Destroy Blue";
	public static readonly string Game_StoneTapped_Blue	    = "Tap Blue";
	public static readonly string Game_StoneSelected_Blue    = "Select Blue";
	public static readonly string Game_StoneDeselected_Blue  = "Deselect Blue";
	public static readonly string Game_AmmoStacked_Blue   	= "FlyIn Blue";
	public static readonly string Game_ProjectileShot_Blue	= "Fire Blue";
	public static readonly string Game_ProjectileHit_Blue 	= "Hit Blue";
	public static readonly string Game_ProjectileCrit_Blue 	= "Crit Blue";

	public static readonly string Game_StoneDestroyed_Green   = "Destroy Green";
	public static readonly string Game_StoneTapped_Green	    = "Tap Green";
	public static readonly string Game_StoneSelected_Green    = "Select Green";
	public static readonly string Game_StoneDeselected_Green  = "Deselect Green";
	public static readonly string Game_AmmoStacked_Green  	= "FlyIn Green";
	public static readonly string Game_ProjectileShot_Green	= "Fire Green";
	public static readonly string Game_ProjectileHit_Green 	= "Hit Green";
	public static readonly string Game_ProjectileCrit_Green 	= "Crit Green";

	public static readonly string Game_StoneDestroyed_Red   = "Destroy Red";
	public static readonly string Game_StoneTapped_Red	    = "Tap Red";
	public static readonly string Game_StoneSelected_Red    = "Select Red";
	public static readonly string Game_StoneDeselected_Red  = "Deselect Red";
	public static readonly string Game_AmmoStacked_Red  	= "FlyIn Red";
	public static readonly string Game_ProjectileShot_Red	= "Fire Red";
	public static readonly string Game_ProjectileHit_Red 	= "Hit Red";
	public static readonly string Game_ProjectileCrit_Red 	= "Crit Red";

	public static readonly string Game_StoneDestroyed_Yellow   = "Destroy Yellow";
	public static readonly string Game_StoneTapped_Yellow	    = "Tap Yellow";
	public static readonly string Game_StoneSelected_Yellow    = "Select Yellow";
	public static readonly string Game_StoneDeselected_Yellow  = "Deselect Yellow";
	public static readonly string Game_AmmoStacked_Yellow   	= "FlyIn Yellow";
	public static readonly string Game_ProjectileShot_Yellow	= "Fire Yellow";
	public static readonly string Game_ProjectileHit_Yellow 	= "Hit Yellow";
	public static readonly string Game_ProjectileCrit_Yellow 	= "Crit Yellow";

	public static readonly string Game_StoneDestroyed_Purple   = "Destroy Purple";
	public static readonly string Game_StoneTapped_Purple	    = "Tap Purple";
	public static readonly string Game_StoneSelected_Purple    = "Select Purple";
	public static readonly string Game_StoneDeselected_Purple  = "Deselect Purple";
	public static readonly string Game_AmmoStacked_Purple   	= "FlyIn Purple";
	public static readonly string Game_ProjectileShot_Purple	= "Fire Purple";
	public static readonly string Game_ProjectileHit_Purple 	= "Hit Purple";
	public static readonly string Game_ProjectileCrit_Purple 	= "Crit Purple";

	/// <summary>
	/// These Orange fields look up entries named with Turqoise, so renaming either side breaks the
	/// match.
	/// </summary>
	public static readonly string Game_StoneDestroyed_Orange   = "Destroy Turqoise";
	public static readonly string Game_StoneSelected_Orange    = "Select Turqoise";
	public static readonly string Game_StoneDeselected_Orange  = "Deselect Turqoise";
	public static readonly string Game_AmmoStacked_Orange   	= "FlyIn Turqoise";
	public static readonly string Game_ProjectileShot_Orange	= "Fire Turqoise";
	public static readonly string Game_ProjectileHit_Orange 	= "Hit Turqoise";
	public static readonly string Game_ProjectileCrit_Orange 	= "Crit Turqoise";

	public static readonly string Game_TurnBegan = "Turn Began";
	public static readonly string Game_TurnEnded = "Turn Ended";
	public static readonly string Game_Start = "Game Start";
	public static readonly string Game_Quit = "Game Quit";
	public static readonly string Game_Wave_Clear = "Wave Clear";
	public static readonly string Game_Wave_Next = "Wave Next";
	public static readonly string Game_Key_Earned = "Key Earned";
	public static readonly string Game_Coin_Earned = "Coin Earned";
	public static readonly string Game_Round_Lost = "Round Lost";
	public static readonly string Game_Round_Won = "Round Won";

	public static readonly string Connection_Small = "Finish Connection Small";
	public static readonly string Connection_Medium = "Finish Connection Medium";
	public static readonly string Connection_Large = "Finish Connection Large";

	public static readonly string Popup_Open = "Popup Open";
	public static readonly string Popup_Close = "Popup Close";
	public static readonly string Alert_Open = "Alert Open";
	public static readonly string Select_Special = "Select Special";

	public static readonly string Counter_Tick = "Counter Tick";
	public static readonly string Card_Tick = "Card Tick";
	public static readonly string XP_Tick = "XP Tick";
	public static readonly string Stat_Tick = "Stat Tick";

	public static readonly string Hint = "Hint";
	public static readonly string Shuffle = "Shuffle";

	public static readonly string Card_Obtained = "Card Obtained";

	public static readonly string Game_StoneBroken = "Stone Broken";

	public static readonly string Game_UnselectOne = "Deselect Gem";

	public static readonly string BG_Menu = "Background Menu";
	public static readonly string BG_Ingame = "Background Ingame";

	public static readonly string BG_Boss = "Background Ingame Boss";
	public static readonly string BG_Boss_Intro = "Background Ingame Boss Intro";

	public static readonly string BG_Win = "Background Win";
	public static readonly string BG_Lose = "Background Lose";

	public static readonly string BG_Win_Intro = "Background Win Intro";
	public static readonly string BG_Lose_Intro = "Background Lose Intro";

	/// <summary>
	/// Volume change per second while fading; going from 0 to 1 takes about 1 / 2.35 ≈ 0.43 s.
	/// </summary>
	public float FadeSpeed = 2.35f;
	/// <summary>
	/// A fading-out source is stopped once its volume is at or below this value, rather than
	/// waiting for exactly zero.
	/// </summary>
	public float FadeThreshold = 0.05f;

	private SoundSettings settings;
	/// <summary>
	/// Built in Awake from settings.Sounds, keyed by Name; if two settings share a Name, the later
	/// one wins.
	/// </summary>
	private Dictionary<string, SoundSetting> sounds;

	/// <summary>
	/// Pool of effect sources; a new effect takes the lowest-index source that is not playing.
	/// </summary>
	private AudioSource[] fx = new AudioSource[24];

	private AudioSource bg1;
	private AudioSource bg2;

	/// <summary>
	/// The music setting most recently started by FadeIn or SetPlaying. Play passes it to FadeOut
	/// so a looping track's position is saved.
	/// </summary>
	private SoundSetting currentBG;

	/// <summary>
	/// Seconds left before Update resumes fading. It is set from the incoming track's Delay and
	/// holds back both sources, including the one fading out.
	/// </summary>
	private float nextDelay;
	/// <summary>
	/// Single target volume for whichever source is fading in, shared by bg1 and bg2.
	/// </summary>
	private float nextVolume = 1f;

	private enum FadingState
	{
		None,
		FadingIn,
		FadingOut
	}

	/// <summary>
	/// st1 tracks bg1 and st2 tracks bg2; Update advances each with FadingLogic.
	/// </summary>
	private FadingState st1;
	private FadingState st2;

	/// <summary>
	/// -1 means not yet read. The getters then load 1 or 0 from GamePrefs and cache it, and
	/// assigning -1 makes them read GamePrefs again.
	/// </summary>
	private float _fxVolume = -1;
	private float _bgVolume = -1;

	/// <summary>
	/// Saved playback time per looping music name, written by FadeOut and read by FadeIn and
	/// SetPlaying.
	/// </summary>
	private Dictionary<string, float> timeState;

	public float FXVolume
	{
		set { _fxVolume = value; }
		get
		{
			if (_fxVolume == -1) {
				_fxVolume = GamePrefs.SoundEnabled ? 1 : 0;
			}


			return _fxVolume;
		}
	}

	public float BGVolume
	{
		// Applies at once to the playing source, checking bg1 first: if bg1 plays only bg1
		// changes, otherwise bg2 does. The new volume is the track's own Volume times value, e.g.
		// 0.8 × 0.5 = 0.4. Nothing changes when no music has been started. nextVolume is left
		// alone, so a fade in progress still heads for its old target.
		set { 
			_bgVolume = value;
			if (bg1.isPlaying) {
				if (currentBG != null)
					bg1.volume = currentBG.Volume * value;
			} else {
				if (currentBG != null)
					bg2.volume = currentBG.Volume * value;
			}
		}
		get 
		{
			if (_bgVolume == -1) {
				_bgVolume = GamePrefs.MusicEnabled ? 1 : 0;
			}

			return _bgVolume;
		}
	}

	void Awake()
	{
		settings = SoundSettings.Get ();

		sounds = new Dictionary<string, SoundSetting> ();
		int i = 0;
		int l = settings.Sounds.Count;
		for (;i < l;i ++){
			sounds[settings.Sounds[i].Name] = settings.Sounds[i];
		}

		// Creates the sources as child objects named bg1, bg2 and fx1 to fx24.
		bg1 = InitSource ("bg1");
		bg2 = InitSource ("bg2");

		i = 0;
		l = fx.Length;
		for (;i < l;i ++)
			fx [i] = InitSource (String.Format ("fx{0}", i + 1));

		st1 = FadingState.None;
		st2 = FadingState.None;

		timeState = new Dictionary<string, float> ();
	}

	AudioSource InitSource(String name)
	{
		GameObject source  = new GameObject (name);
		source.transform.SetParent (gameObject.transform);

		AudioSource src = source.AddComponent<AudioSource>();

		// A spatialBlend of 0 makes the source fully 2D, so the listener's position does not
		// change its volume or panning.
		src.spatialBlend = 0;

		return src;
	}

	/// <summary>
	/// With idx -1, plays the clip at the setting's CurrentSequence and then advances it, stopping
	/// at the last clip; with 3 clips, repeated calls play 0, 1, 2, 2, 2 until ResetSequence. The
	/// advance happens even when every fx source is busy and nothing plays. An explicit idx above
	/// the last index is clamped to it, and an idx below -1 reaches PlayFX, which then plays
	/// nothing.
	/// </summary>
	public void PlaySequence(string clip, int idx = -1)
	{
		if (sounds == null)
			return;
		
		SoundSetting setting;

		if (!sounds.TryGetValue (clip, out setting))
			return;

		// Only music is refused; any other type goes through the fx pool.
		if (setting.Type == SoundSetting.SoundType.Music) {
			Log.w ("PlaySequence not supported for Backgrounds");
			return;
		}

		if (idx == -1) {
			idx = setting.CurrentSequence;
			if (idx < setting.Sounds.Count - 1)
				setting.CurrentSequence++;
		} else {
			if (idx >= setting.Sounds.Count - 1)
				idx = setting.Sounds.Count - 1;
		}

		int i = 0, l = fx.Length;

		// Takes the first idle source; if all 24 are busy, nothing plays.
		for (;i < l;i ++)
		{
			AudioSource src = fx [i];

			if (src.isPlaying)
				continue;

			PlayFX (src, setting, idx);

			break;
		}
	}

	public void ResetSequence(string clip)
	{
		if (sounds == null)
			return;
		
		SoundSetting setting;

		if (!sounds.TryGetValue (clip, out setting))
			return;

		setting.CurrentSequence = 0;
	}

	/// <summary>
	/// For effects, plays through the fx pool and always returns null. For music, sfx picks
	/// cross-fading when true and an immediate switch when false, and the method returns the chosen
	/// clip, or null if the setting has no clips. An empty name returns null; a null name throws,
	/// since Length is read first.
	/// </summary>
	public AudioClip Play(string clip, bool sfx = true)
	{
		if (clip.Length == 0)
			return null;
		SoundSetting setting;

		if (sounds == null || !sounds.TryGetValue (clip, out setting))
			return (null);

		if (setting.Type == SoundSetting.SoundType.Sfx) {
			int i = 0, l = fx.Length;

			for (;i < l;i ++)
			{
				AudioSource src = fx [i];

				if (src.isPlaying)
					continue;

				PlayFX (src, setting);

				break;
			}
			return null;
		}

		AudioClip selectedClip;

		// Captured before FadeIn runs, because FadeIn replaces currentBG with the new track and
		// FadeOut needs the outgoing one to save its position.
		SoundSetting prevBackground = null;
		if (currentBG != null) {
			prevBackground = currentBG;
		}

		if (sfx) {
			// Neither source is playing: bg1 fades in and st2 is left as it was.
			if (!bg1.isPlaying && !bg2.isPlaying) {
				st1 = FadeIn (this.bg1, setting, out selectedClip);
			} else if (!bg1.isPlaying) {
				// Only bg2 is playing, so bg1 takes the new track and bg2 fades out.
				st1 = FadeIn (this.bg1, setting, out selectedClip);
				st2 = FadeOut (bg2, prevBackground);

			} else  {
				// bg1 is playing, possibly alongside bg2, so bg1 fades out and bg2 takes the new
				// track; a bg2 still fading out is restarted with the new clip.
				st1 = FadeOut (bg1, prevBackground);
				st2 = FadeIn (this.bg2, setting, out selectedClip);
			}
			return selectedClip;
		} else {
			// Without fading, bg1 always becomes current; st1 and st2 are cleared.
			bg1.Stop ();
			bg2.Stop ();
			st1 = FadingState.None;
			st2 = FadingState.None;
			// Returns the clip now on bg1, or null if the setting has no clips.
			return SetPlaying (bg1, setting);
		}
	}

	/// <summary>
	/// Starts a random clip of the setting on src at once. Looping tracks resume from their saved
	/// time in timeState, others start from 0. Volume is 1 or 0 from GamePrefs alone, without the
	/// setting's Volume or BGVolume.
	/// </summary>
	AudioClip SetPlaying(AudioSource src, SoundSetting sound)
	{
		float time = 0;
		int l = sound.Sounds.Count;
		// Random.Range with ints excludes the upper bound, so idx lies in 0..l-1; when l is 0 the
		// result goes unused because of the check below.
		var idx = UnityEngine.Random.Range (0, l);

        if (l == 0)
        {
            return null;
        }
            
		if (sound.Loop)
            timeState.TryGetValue (sound.Name, out time);

		src.clip = sound.Sounds[idx];
		src.pitch = sound.Pitch;
        src.loop = sound.Loop;

		if (sound.Type == SoundSetting.SoundType.Sfx) {
				src.volume = GamePrefs.SoundEnabled ? 1.0f : 0;
		} else {
			src.volume =  GamePrefs.MusicEnabled ? 1.0f : 0;
		}

		src.time = time;
		src.Play ();
		// Recorded as the current music so a later Play can fade it out and save its position.
		currentBG = sound;

		return src.clip;
	}

	/// <summary>
	/// Starts src at volume 0 from the saved time (looping tracks) and hands the ramp to Update.
	/// The target becomes the setting's Volume times BGVolume, e.g. 0.8 × 1 = 0.8, reached after
	/// about 0.8 / 2.35 ≈ 0.34 s of fading, with the setting's Delay holding all fading back first.
	/// With no clips it starts nothing and returns None.
	/// </summary>
	FadingState FadeIn(AudioSource src, SoundSetting sound, out AudioClip clip)
	{
		float time = 0;
		int l = sound.Sounds.Count;
		var idx = UnityEngine.Random.Range (0, l);

        if (l == 0)
        {
            clip = null;
            return FadingState.None;
        }

		if (sound.Loop)
			timeState.TryGetValue (sound.Name, out time);

		clip = sound.Sounds[idx];
		src.clip = sound.Sounds[idx];
		src.pitch = sound.Pitch;
		src.loop = sound.Loop;
		src.volume = 0;
		src.time = time;
		src.Play ();
		currentBG = sound;

		nextVolume = sound.Volume * BGVolume;

		nextDelay = sound.Delay;		

		return FadingState.FadingIn;
	}

	/// <summary>
	/// Only saves the position of a looping track and reports FadingOut; the volume ramp and the
	/// Stop happen later in FadingLogic.
	/// </summary>
	FadingState FadeOut(AudioSource src, SoundSetting sound)
	{
		if (sound.Loop)
			timeState[sound.Name] = src.time;

		return FadingState.FadingOut; 
	} 

	/// <summary>
	/// idx -1 picks a random clip, and an index past the end is clamped to the last clip with a
	/// warning. Anything below -1, or a setting with no clips, plays nothing.
	/// </summary>
	void PlayFX(AudioSource src, SoundSetting sound, int idx = -1)
	{
		int l = sound.Sounds.Count;

		if (idx < -1 || l == 0)
			return;
		if (idx == -1)
			idx = UnityEngine.Random.Range (0, l);
		 
		if (idx >= l) {
			idx = l - 1;
			Log.w ("Index out of Range");
		}

		src.clip = sound.Sounds[idx];
		// Effect volume is the setting's Volume scaled by FXVolume, so a disabled sound preference
		// gives 0.
		src.volume = sound.Volume * FXVolume;
		src.pitch = sound.Pitch;
		src.loop = sound.Loop;

		// A positive Delay schedules playback on the source instead of starting it now.
		if (sound.Delay > 0)
			src.PlayDelayed (sound.Delay);
		else
			src.Play ();
	}

	void Update()
	{
		// While a track's Delay is counting down, neither source fades, so the outgoing music
		// keeps its volume too.
		if (nextDelay > 0) {
			nextDelay -= Time.deltaTime;
			return;
		}

		st1 = FadingLogic (st1, bg1, nextVolume);
		st2 = FadingLogic (st2, bg2, nextVolume);
	}

	/// <summary>
	/// Moves one source a step of FadeSpeed × deltaTime toward its target and returns its next
	/// state; at 60 fps a step is about 2.35 × 0.0167 ≈ 0.039. Fading out stops the source once its
	/// volume reaches FadeThreshold or less. Fading in snaps to nextVol once it is reached, so a
	/// target of 0 ends at once. None is returned unchanged.
	/// </summary>
	FadingState FadingLogic(FadingState st, AudioSource src, float nextVol)
	{
		if (st == FadingState.FadingOut) {
			if (src.volume > FadeThreshold) {
				src.volume -= FadeSpeed * Time.deltaTime;
			} else {
				src.volume = 0;
				src.Stop ();

				return FadingState.None;
			}
		} else if(st == FadingState.FadingIn) {
			if (src.volume < nextVol) {
				src.volume += FadeSpeed * Time.deltaTime;
			} else {
				src.volume = nextVol;
				return FadingState.None;
			}
		}
		return st;
	}
}
