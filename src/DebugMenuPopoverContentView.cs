/*
 * Builds a scrollable developer menu at runtime by instantiating pooled label, button and
 * text-entry prefabs under one content transform, and wiring each button to a lambda that changes
 * game, player or device state. Awake picks between two entry sets: an in-battle list when a level
 * state and a battle both exist, and otherwise a long out-of-battle list grouped under label
 * headings. Many actions change the player model, call Save and then reload the active scene, so
 * every view is rebuilt from the changed data. CompleteAllTutorials is shared by both lists. The
 * six daily-login slot buttons are kept in fields so UpdateSlotButtons can toggle them after later
 * clicks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Heyzap;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

using Random = System.Random;

public class DebugMenuPopoverContentView : MonoBehaviour
{
	/// <summary>
	/// Parent for every generated entry; each Add*Entry method attaches its instance here with the
	/// prefab's local layout values kept.
	/// </summary>
	public RectTransform ContentView;
	/// <summary>
	/// Popup hosting this menu; the Win and Play Level actions dismiss it after acting.
	/// </summary>
	public PopupView popupView;
	
	/// <summary>
	/// Prefabs are instantiated through GameManager.Pool; the text-entry prefab must contain
	/// children named EntryLabel, EntryInputField and EntryButton, which AddInputEntry looks up by
	/// name.
	/// </summary>
	[Space(20)]
	public GameObject GenericLabelPrefab;
	public GameObject GenericButtonPrefab;
	public GameObject GenericTextEntryPrefab;


	/// <summary>
	/// Entries are built once here, so the list reflects state at the moment the menu object
	/// awakes; labels chosen from state, such as the notifications toggle, do not change until the
	/// menu is built again.
	/// </summary>
	private void Awake()
	{
		Log.d("DebugMenu -> Awake");

		//Determine if we should redirect the passed in debug view to something with gameplay stuff
		if ( GameManager.Get.GetLevelState() != null && GameManager.Battle != null )
		{
			// Both a level state and a battle are required; with either missing, the general menu
			// is shown instead.
			DebugGameplay();
		}
		else
		{
			DebugMenu();
		}
	}


	private void DebugGameplay()
	{
		AddLabelEntry("==== Gameplay Options ====");
		// Triples simulation speed by setting the global Time.timeScale; nothing in this menu sets
		// it back.
		AddButtonEntry("FASTER! FASTER!", (() => Time.timeScale = 3.0f));

		AddButtonEntry("Win", () =>
		{
			// Ends the battle as a win, then closes the popup with an empty completion callback.
			GameManager.Battle.GameWon();
			popupView.Dismiss(true, () => {});
		});

		AddButtonEntry("Kill Enemy Wave", () =>
		{
			GameManager.Battle.ForceKillWave();
		});
		
		AddButtonEntry("Lose", () =>
		{
			GameManager.Battle.GameLost();
		});

		AddButtonEntry("No More Hearts", () =>
		{
			GameManager.Battle.SetEmptyLives();
		});
		
		AddButtonEntry("Complete All Quests", () =>
		{
			// Forces every quest of the current level complete, regardless of its progress.
			for ( int i = 0, iMax = GameManager.CurrentLevel.Quests.Length; i < iMax; i++ )
			{
				GameManager.CurrentLevel.Quests[i].ForceComplete();
			}
		});
		
		AddButtonEntry("Shuffle Board", () =>
		{
			GameManager.Board.ShuffleTiles(GameManager.Board.Tiles);
		});
		
		AddButtonEntry("Switch Yellow Hero", () =>
		{
			PlayerManager pm = GameManager.PlayerManager;
			Game.Model.Player player = GameManager.Player;
			Team team = GameManager.Team;
			
			// Picks the team slot holding a yellow hero, then any other owned yellow hero; the
			// swap is only made when CanUseHeroOnHeroEquip allows that hero on that slot.
			HeroEquip he = Array.Find(team.MemberHeroes, h => h.Hero.Definition.color == StoneColor.Yellow);
			Game.Model.Hero newHero = player.Heroes.Find(h => h.Definition.color == StoneColor.Yellow && h != he.Hero);
			
			if(!pm.CanUseHeroOnHeroEquip(newHero, he)) return;
			
			pm.UseHeroOnHeroEquip(newHero, he, true);
		});

		// Offered only while the tutorial counter is below its maximum; the action resets the
		// player to a minimal fresh state with tutorials marked done.
		if (GameManager.Player.TutsPlayed < Config.MaxTutorialStep)
		{
			AddButtonEntry("Skip tutorial", () =>
			{
				Game.Model.Player player = GameManager.Player;
				GameManager gm = GameManager.Get;

				// Tutorials are marked complete before the inventory is cleared, so the hero loop
				// inside CompleteAllTutorials only sees heroes owned at this moment.
				CompleteAllTutorials();

				//clear inventory and monsters 
				player.Heroes.Clear();
				player.Items.Clear();
				player.Monsters.Clear();
				player.TimeChests.Clear();
				player.KeyChest = null;

				//drop team 
				player.Team = new Team(string.Empty);
				player.DailyEvent = new DailyEvent();
				player.Progress = new ProgressDict();
				player.SpinWheel = new SpinWheel();

				//add level 1,2 and 3 hero cards
				GameManager.PlayerManager.AddHeroCard(gm.HeroWithID(1), 1);
				GameManager.PlayerManager.AddHeroCard(gm.HeroWithID(4), 1);
				GameManager.PlayerManager.AddHeroCard(gm.HeroWithID(11), 1);
				//add 1 key chests
				GameManager.PlayerManager.AddKeyChest();

				//reload scene entirely
				Scene currScene = SceneManager.GetActiveScene();
				// Reloading the active scene by name rebuilds all scene objects from the reset
				// player data.
				SceneManager.LoadScene(currScene.name);
			});
		}
	}


	private void DebugMenu()
	{
		// Shared content type for the integer fields below, so those inputs accept whole numbers
		// only.
		InputField.ContentType integerNumber = InputField.ContentType.IntegerNumber;

		AddLabelEntry("==== Energy ====");
		AddButtonEntry("Refresh Energy", () =>
		{
			GameManager.PlayerManager.RefundAllEnergy();
		});
		AddButtonEntry("Infinite Energy", () =>
		{
			GameManager.PlayerManager.StartInfiniteEnergy();
		});
		AddInputEntry("Subtract Energy", "1", integerNumber, input =>
		{
			int amount;
			// Input that does not parse as an int is ignored; on success, the menu's energy
			// display is refreshed right after the subtraction.
			if (!int.TryParse(input, out amount))
			{
				return;
			}

			GameManager.PlayerManager.SubtractEnergy(amount);
			GameManager.MainMenu.UpdateEnergy();
		});
		
		AddLabelEntry("==== Unlocking ====");
		AddButtonEntry("Unlock all levels", () =>
		{
			Scene curScene = SceneManager.GetActiveScene();

			//loop through each island .. map
			var levels = GameManager.GameState.levels;
			// Levels are copied out of the dictionary and sorted by ID, so they are processed in
			// ascending order and the last one handled has the highest ID.
			List<LevelInfo> sortedLevels = new List<LevelInfo>(levels.Values);
			sortedLevels.Sort((LevelInfo x, LevelInfo y) =>	x.levelID.CompareTo(y.levelID));

			// Stays 0 when no level is below TutorialMinLevel, which then puts the player on
			// island 0.
			int lastCompleteLvl = 0;
			
			foreach (var info in sortedLevels)
			{
				// Only level IDs below Config.TutorialMinLevel are completed.
				if(info.levelID >= Config.TutorialMinLevel) continue;

				//complete the level with all quests complete
				Level level = GameManager.PlayerManager.GetLevelOrNew(info, false);
				// Each level is completed, all its quests are forced complete, and boss levels
				// also award their dragon kill; unlike Unlock to level, no quest rewards are
				// claimed here.
				level.LevelCompleted(true, true);

				for ( int i = 0, iMax = level.Quests.Length; i < iMax; i++ )
				{
					level.Quests[i].ForceComplete();
				}

				lastCompleteLvl = level.ID;

				if( info.IsBossLevel() )
				{
					GameManager.PlayerManager.AwardDragonKill(info);
				}
			}

			CompleteAllTutorials();
			// Integer division maps the highest completed ID to an island index; if
			// NumLevelPerIsland were 8, ID 20 would give 20 / 8 = 2.
			GameManager.Player.Island = lastCompleteLvl / Config.NumLevelPerIsland;
			// Saved before the reload so the reloaded scene reads the new progress.
			GameManager.PlayerManager.Save();

			SceneManager.LoadScene(curScene.name);
		});

		AddInputEntry("Unlock to level", "1", integerNumber, input =>
		{
			int unlockToLevel;
			// Invalid input is logged and nothing else happens.
			if (!int.TryParse(input, out unlockToLevel))
			{
				Log.e("Error: Parsing '%@'", input);
				return;
			}
			
			Scene curScene = SceneManager.GetActiveScene();
			
			//loop through each island .. map
			var levels = GameManager.GameState.levels;
			List<LevelInfo> sortedLevels = new List<LevelInfo>(levels.Values);
			sortedLevels.Sort((LevelInfo x, LevelInfo y) =>	x.levelID.CompareTo(y.levelID));

			foreach (var info in sortedLevels)
			{
				// Both limits apply: levels above the requested ID and levels at or past
				// TutorialMinLevel are skipped.
				if (info.levelID > unlockToLevel) continue;
				if (info.levelID >= Config.TutorialMinLevel) continue;

				//complete the level with all quests complete
				Level level = GameManager.PlayerManager.GetLevelOrNew(info, false);

				// Levels whose reward was already claimed are skipped entirely, so running this
				// twice does not pay the same quest keys again.
				if (level.ClaimedReward) continue;
				
				level.LevelCompleted(true, true);

				for ( int i = 0, iMax = level.Quests.Length; i < iMax; i++ )
				{
					level.Quests[i].ForceComplete();
				}

				//auto claim any rewards
				int rewardAmount = 0;

				// Every completed, unclaimed quest is marked claimed and its Reward summed; for
				// three quests with rewards 1, 2 and 3, this adds 6 keys in one AddKeys call,
				// which still runs with 0 when nothing is unclaimed.
				for ( int i = 0, iMax = level.Quests.Length; i < iMax; i++ )
				{
					if ( level.Quests[i].Completed && !level.Quests[i].RewardClaimed )
					{
						level.Quests[i].RewardClaimed = true;

						rewardAmount += level.Quests[i].Reward;
					}
				}

				GameManager.PlayerManager.AddKeys(rewardAmount);

				//auto award slain dragon when level == dragon fight
				if( info.IsBossLevel() )
				{
					GameManager.PlayerManager.AwardDragonKill(info);
				}
			}

			CompleteAllTutorials();
			// The island is the requested level divided by 8, rounded up: 16 gives 2, 17 gives 3
			// (17 / 8 = 2.125), and 0 gives 0.
			GameManager.Player.Island = Mathf.CeilToInt(unlockToLevel / 8f);
			GameManager.PlayerManager.Save();

			SceneManager.LoadScene(curScene.name);
		});
		
		AddButtonEntry("Unlock Heroes", () =>
		{
			GameManager.Model.UnlockAllHeroes();
		});
		
		AddButtonEntry("Unlock Items", () =>
		{
			GameManager.Model.UnlockAllItems();
		});

		AddLabelEntry("==== Log ====");
		AddButtonEntry("Copy log to clipboard", () =>
		{
			// Copies the full log text to the device clipboard and confirms with a floating label.
			Native.Clipboard = Log.get_all();				//put whole log in the clipboard
			GameManager.FloatingLabelManager.ShowMessage("Log copied to clipboard", true);
		});
		
		AddLabelEntry("==== Play Level ====");
		AddInputEntry("Level:", "Level ID", integerNumber, input =>
		{
			int lvlId = 0;
			if (!int.TryParse(input, out lvlId))
			{
				Log.e("Error: Parsing '%@'", input);
				return;
			}

			// Starts the entered level ID, then dismisses the popup with no completion callback.
			GameManager.Get.StartLevel(lvlId, true);
			popupView.Dismiss(true, null);
		});

		AddLabelEntry ("==== GOLD ====");
		AddInputEntry("Add gold:", "Gold amount", integerNumber, input =>
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			int amount = 0;
			// TryParse writes 0 when the text does not parse, so empty or invalid input adds 0
			// gold.
			int.TryParse(input, out amount);
			gm.playerManager.AddGold (amount);
			
			Log.d("Debug -> Add Gold");
		});
		
		AddButtonEntry("<color=red>Remove all gold</color>", () => 
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			// Subtracts the player's whole current gold balance, leaving it at zero.
			gm.playerManager.SubtractGold(gm.player.Gold);
		});


		AddLabelEntry ("\n==== DIAMONDS ====");
		AddInputEntry("Add diamonds:", "Diamond amount", integerNumber, input =>
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			int amount = 0;
			int.TryParse(input, out amount);
			gm.playerManager.AddDiamonds(amount);
			
			Log.d("Debug -> Add Diamonds");
		});

		AddLabelEntry("==== XP ====");
		AddInputEntry("Add XP:", "XP amount", integerNumber, input =>
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			int amount = 0;
			int.TryParse(input, out amount);
			gm.playerManager.GiveTeamExperience(amount);
			
			Log.d("Debug -> Add XP");
		});
		
		AddButtonEntry("Add 10 Keys", () =>
		{
			GameManager.PlayerManager.AddKeys(10);
		});

		AddButtonEntry("<color=red>Remove all gold</color>", () => 
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			gm.playerManager.SubtractGold(gm.player.Gold);
		});

		AddButtonEntry("<color=red>Remove all diamonds</color>", () => 
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			gm.playerManager.SubtractDiamonds(gm.player.Diamonds);
		});

		AddLabelEntry ("\n==== WIN STREAK ====");
		// The prompt shows the allowed range from Config.WinStreakMaxLevel, and the placeholder
		// shows the current win streak level.
		AddInputEntry(String.Format("Level (0-{0}):", Config.WinStreakMaxLevel), GameManager.PlayerManager.WinStreakLevel().ToString(), integerNumber, input => 
		{
			int level = GameManager.PlayerManager.Player.WinStreakLevel;
			int.TryParse (input, out level);
			GameManager.PlayerManager.DebugSetWinStreakLevel (level);

			// The map menu's win-streak display is refreshed so the new level shows without a
			// reload.
			GameManager.MainMenu.MapMenu.RefreshWinStreak (); // Refresh map main menu

			Log.d("Debug -> Set Win Streak Level");
		});

		AddButtonEntry ("Win Streak Expiration", () => 
		{
			GameManager.PlayerManager.DebugWinStreakExpiration ();
			Log.d ("Debug -> Win Streak Expiration");
		});
		
		AddLabelEntry("\n==== BOOSTERS ====");
		AddInputEntry("Add MegaGem:", "Booster amount", integerNumber, input =>
		{
			// Each booster entry looks up its definition by stone type and adds the parsed amount,
			// which is 0 for unparsable text.
			BoosterDefinition boosterDef = GameManager.BoosterManager.GetBoosterDefinition(StoneType.BoosterMegaGem);

			int amount = 0;
			int.TryParse(input, out amount);
			GameManager.PlayerManager.AddBooster(boosterDef, amount);
			
			Log.d("Debug -> Add Booster MegaGem");
		});

		AddInputEntry("Add EarthquakeGem:", "Booster amount", integerNumber, input =>
		{
			BoosterDefinition boosterDef = GameManager.BoosterManager.GetBoosterDefinition(StoneType.BoosterEarthquakeGem);

			int amount = 0;
			int.TryParse(input, out amount);
			GameManager.PlayerManager.AddBooster(boosterDef, amount);
			
			Log.d("Debug -> Add Booster EarthquakeGem");
		});

        AddInputEntry("Add DoubleRocket:", "Booster amount", integerNumber, input =>
        {
            BoosterDefinition boosterDef = GameManager.BoosterManager.GetBoosterDefinition(StoneType.BoosterDoubleRocket);

            int amount = 0;
            int.TryParse(input, out amount);
            GameManager.PlayerManager.AddBooster(boosterDef, amount);

            Log.d("Debug -> Add Booster DoubleRocket");
        });

        AddButtonEntry("<color=red>Remove all boosters</color>", () => 
		{
			GameManager.PlayerManager.ResetBoosters();
		});
		
		AddLabelEntry("\n==== HEROES ====");
		AddInputEntry("Add hero card:", "Hero ID", integerNumber, input =>
		{
			Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();
			
			int heroID = 0;
			int.TryParse(input, out heroID);
			// Unknown IDs yield no definition and nothing is added, though the debug line is still
			// logged.
			HeroDefinition hero = gm.definitions.HeroWithID(heroID);
			if (hero != null)
			{
				gm.playerManager.AddHeroCard(hero, 1);
			}
			Log.d("Debug -> Add Hero");
		});

        AddLabelEntry("\n==== ITEMS ====");
        AddInputEntry("Add item card:", "Item ID", integerNumber, input =>
        {
            Game.Model.Model gm = FindObjectOfType<Game.Model.Model>();

            int itemID = 0;
            int.TryParse(input, out itemID);
            ItemDefinition item = gm.definitions.ItemWithID(itemID);
            if (item != null)
            {
                gm.playerManager.AddItemCard(item, 1);
            }
            Log.d("Debug -> Add Item");
        });

        AddLabelEntry("\n==== CHESTS ====");
		AddInputEntry("Add chest:", "Chest ID", integerNumber, input =>
		{
			int chestID = 0;
			int.TryParse(input, out chestID);
			// A found chest is opened at once through OpenChestNow; its out definition is not used
			// further here.
			ChestDefinition chest = GameManager.Get.ChestWithID(chestID);
			if (chest != null)
			{
				ChestDefinition d;
				GameManager.PlayerManager.OpenChestNow(chest, out d, 1f, null, null);
			}
			Log.d("Debug -> Add Chests");
		});

		AddLabelEntry("\n==== SCROLL ====");

		// One scroll rect is read only to show its current values as placeholders; the callbacks
		// look up all scroll rects again at click time, so each one present then is updated.
		MobileScrollRect msr = FindObjectOfType<MobileScrollRect>();

		AddInputEntry("Set speedup factor:", msr.speedupFactor.ToString(), InputField.ContentType.DecimalNumber, input =>
		{
			var scrollRects = FindObjectsOfType<MobileScrollRect>();

			float numVal = 0;
			// Unparsable input gives 0, which is then applied to every scroll rect.
			float.TryParse(input, out numVal);

			foreach( var scrollRect in scrollRects )
			{
				scrollRect.speedupFactor = numVal;
			}
		});

		AddInputEntry("Set decceleration rate:", msr.decelerationRate.ToString(), InputField.ContentType.DecimalNumber, input =>
		{
			var scrollRects = FindObjectsOfType<MobileScrollRect>();

			float numVal = 0;
			float.TryParse(input, out numVal);

			foreach( var scrollRect in scrollRects )
			{
				scrollRect.decelerationRate = numVal;
			}
		});

		// An ad request is made as soon as the menu is built, ahead of any Watch Ad press.
		GameManager.AdManager.RequestAd(null);
		AddLabelEntry("==== Ads ====");
		AddButtonEntry("Watch Ad", () => 
		{
			GameManager.AdManager.PlayAd(null);
		});		

		AddButtonEntry("Reset Spinwheel Timer", () =>
		{
			Type spinWheelType = typeof(SpinWheel);
			// The open time is private, so it is reached by reflection and set to the invalid date
			// value; if the field is not found, nothing changes.
			FieldInfo m_OpenTime = spinWheelType.GetField("m_OpenTime", BindingFlags.Instance | BindingFlags.NonPublic);

			if ( m_OpenTime != null )
				m_OpenTime.SetValue( GameManager.Player.SpinWheel, DateTimeExtensions.GetInvalid() );
		});
		
		AddButtonEntry("Heyzap/Fairbid Mediation Test Suite", () => 
		{
			// open and present the mediation test suite
			HeyzapAds.ShowMediationTestSuite();
		});
		
		AddLabelEntry("==== KLS ====");
		AddButtonEntry("Send Analytics", () => 
		{
			Seltalio.Common.Backend.EventLogger.instance.Send(3f, 2f);
		});
		
		AddLabelEntry("==== Perf ====");
		// The resolution text is captured when the menu is built.
		AddLabelEntry("Current Resolution: " + Screen.currentResolution);

		AddInputEntry("Scale:", GameManager.ScreenScale.ToString(), InputField.ContentType.DecimalNumber, input =>
		{
			float scale;
			if (float.TryParse(input, out scale))
			{
				// The scale is clamped to 0.25–2, so 3 becomes 2 and 0.1 becomes 0.25; unparsable
				// input changes nothing and skips the reload.
				scale = Mathf.Clamp(scale, 0.25f, 2f);
				GameManager.ScreenScale = scale;

				// redraw the entire scene for the clamps
				Scene scene = SceneManager.GetActiveScene();
				SceneManager.LoadScene (scene.name);
			}
		});

		AddLabelEntry("==== FPS ====");
		AddButtonEntry("Toggle FPS", () =>
		{
			GameManager.FPS.enabled = !GameManager.FPS.enabled;
		});

        AddLabelEntry("==== Fabric ====");
        AddButtonEntry("Crash", () =>
        {
            Log.d("We're now crashing!!!");
            Log.MakeMeCrashHard.GetLevel(1);
        });
        AddButtonEntry("Soft Crash", () =>
        {
            Log.d("We're now crashing!!!");
            Log.MakeMeCrashHard.GetLevel(1);
        });

        AddLabelEntry("==== Store Offer ====");
		AddButtonEntry("Get 2 Minute Offer", () =>
		{
			// Grants a special offer and saves at once so it persists.
			GameManager.PlayerManager.GiveSpecialOffer(120, StoreOfferReason.TeamExperience, 1f);
			GameManager.PlayerManager.Save();
		});

		AddButtonEntry("Refresh Free Pouch", () =>
		{
			Type pouchType = typeof(FreePouch);
			// Sets the pouch's private open time to the current UTC time by reflection; a missing
			// field leaves it unchanged.
			FieldInfo m_OpenTime = pouchType.GetField("m_OpenTime", BindingFlags.Instance | BindingFlags.NonPublic);
			
			if ( m_OpenTime != null )
				m_OpenTime.SetValue( GameManager.Player.FreePouch, DateTime.UtcNow );
		});

		AddButtonEntry("Claim Free Pouch", () =>
		{
			// When the pouch can be opened, Claim returns a chest ID that is resolved and opened;
			// otherwise only the remaining seconds are logged.
			if ( GameManager.Player.FreePouch.CanBeOpened )
			{
				int pouch = GameManager.Player.FreePouch.Claim();
				ChestDefinition chestDef = GameManager.Get.ChestWithID( pouch );
				GameManager.PlayerManager.OpenChest( chestDef, null, false, 1f );
			}
			else
			{
				Log.d("Unlocking in %d", GameManager.Player.FreePouch.SecondsTillOpening);
			}
		});

		AddButtonEntry("Refresh Card Packs", () =>
		{
			// After the packs are reset, both the store's card packs and the first CardPacksView
			// found are reloaded and re-animated, so the change shows immediately.
			GameManager.PlayerManager.ResetCardPacks();

			//reach into the store to reload the cards
			StoreView storeView = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();
			storeView.ReloadCardPacks();

			CardPacksView cardView = (CardPacksView)FindObjectOfType(typeof(CardPacksView));
			cardView.ReloadData();
			cardView.AnimateCardsIntroduction();
		});

        AddLabelEntry("==== User Consents ====");
        AddButtonEntry("Reset COPPA (Age Check)", () =>
        {
			// Clears the birthdate to the invalid value and sets LegalAge to int.MaxValue, then
			// saves.
			GameManager.Player.Birthdate = DateTimeExtensions.GetInvalid();
			GameManager.Player.LegalAge = int.MaxValue;
			GameManager.PlayerManager.Save();
		});

		AddButtonEntry("Reset GDPR Consent (Ads)", () =>
		{
			// Each consent reset sets its status back to NotAsked and saves straight away.
			GameManager.Player.GdprConsentAds = Game.Model.Player.GdprConsentStatus.NotAsked;
			GameManager.PlayerManager.Save();
		});

		AddButtonEntry("Reset GDPR Consent (Offers)", () =>
		{
			GameManager.Player.GdprConsentOffers = Game.Model.Player.GdprConsentStatus.NotAsked;
			GameManager.PlayerManager.Save();
		});

		AddButtonEntry("Reset GDPR Consent (Outside Ads)", () =>
		{
			GameManager.Player.GdprConsentOutsideAds = Game.Model.Player.GdprConsentStatus.NotAsked;
			GameManager.PlayerManager.Save();
		});

		AddLabelEntry("==== Local Savegame ====");
		AddButtonEntry("Corrupt Savegame", () =>
		{
			try
			{
				// OpenOrCreate creates the file when it is missing; the first 1024 bytes are then
				// overwritten with zeros from the start, a shorter file grows to 1024 bytes, and
				// any bytes after that stay as they were.
				using ( System.IO.FileStream fs = System.IO.File.Open( GameManager.Model.SavePath, System.IO.FileMode.OpenOrCreate ) )
				{
					System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
					
					bw.Seek(0, System.IO.SeekOrigin.Begin);
					byte[] tmp = new byte[1024];
					bw.Write(tmp);
					bw.Flush();
				}
			}
			catch( Exception e )
			{
				// Any I/O failure is logged instead of propagating out of the click handler.
				Log.LogException("Corrupt Savegame", e);
			}
		});

		AddButtonEntry("Delete Savegame", () =>
		{
			try
			{
				// Deletes only when the file exists; failures are logged.
				if ( System.IO.File.Exists( GameManager.Model.SavePath ) )
				{
					System.IO.File.Delete( GameManager.Model.SavePath );
				}
			}
			catch( Exception e )
			{
				Log.LogException("Delete Savegame", e);
			}
		});
		
		AddLabelEntry("==== Play Games ====");
		AddLabelEntry("Both Upload & Download will not work unless setup was completed!");
		AddButtonEntry("Open Picker", () =>
		{
			GameManager.Social.OpenSavedGamesUI(true, true);
		});

		AddButtonEntry("Download & Discard", () =>
		{
			// Reads the remote save named "player" and only logs whether a player came back; local
			// data is left as is.
			GameManager.Social.ReadSaveGame("player", (player) =>
			{
				if ( null == player )
					Log.w( "Error: Downloading savegame!" );
				else
					Log.i( "Success: Downloading savegame" );
			});
		});

		AddButtonEntry("Upload Player", () =>
		{
			// Saves locally first, then uploads the current player object under the same "player"
			// name and logs the result.
			GameManager.PlayerManager.Save();
			Game.Model.Player player = GameManager.Player;

			GameManager.Social.WriteSaveGame("player", player, (success) =>
			{
				if ( !success )
					Log.w( "Error: Uploading savegame!" );
				else
					Log.i( "Success: Uploading savegame" );
			});
		});

		AddButtonEntry("Download Player", () =>
		{
			GameManager.Social.ReadSaveGame("player", (player) =>
			{
				if ( null != player )
				{
					Log.i( "Success: Downloading savegame" );
					// A downloaded player replaces the current one through SetPlayer; a null
					// result only logs a warning.
					GameManager.Model.SetPlayer( player, false );
				}
				else
					Log.w( "Error: Downloading savegame!" );
			});
		});

		AddButtonEntry("DELETE ALL SAVEGAMES", () =>
		{
			GameManager.Social.DeleteAllSaveGames( (success) =>
			{
				if ( !success )
					Log.w( "Error: Deleting savegame!" );
				else
					Log.i( "Success: Deleting savegames" );
			});
		});

		AddLabelEntry("==== Notifications ====");
		AddButtonEntry("Schedule 30s Notification", () =>
		{
			// Schedules a local notification 30 seconds out with the back-to-battle profile.
			GameManager.PlayerManager.ScheduleNotification("D&D", "Test Notification", 30, PlayerManager.Profile.BackToBattle, null);
		});

		AddButtonEntry("Request Permission", () =>
		{
			GameManager.Get.RegisterForLocalNotifications(true);
		});

		// The label is chosen from the current setting when the menu is built and is not updated
		// by the click; the action flips the setting and saves.
		string toggleButtonLabel = GameManager.Player.NotificationsEnabled ? "Disable Notifications" : "Enable Notifications";
		AddButtonEntry(toggleButtonLabel, () =>
		{
			GameManager.Player.NotificationsEnabled = !GameManager.Player.NotificationsEnabled;
			GameManager.PlayerManager.Save();
		});

		AddLabelEntry("==== Push Notifications ====");
		AddButtonEntry("Register with Seltalio Service", () =>
		{
			// Subscribes for push messages and reports the outcome as a floating label.
			GameManager.Get.SubscribeToPush((success) =>
			{
				if ( success )
				{
					GameManager.FloatingLabelManager.ShowMessage("Push Success", true);
				}
				else
				{
					GameManager.FloatingLabelManager.ShowMessage("Push FAIL", true);
				}
			});
		});
		
		AddButtonEntry("Vibrate", () =>
		{
			// Vibration is prepared, played and released in that order.
			Native.PrepareVibration();
			Native.PlayVibration();
			Native.ReleaseVibration();
		});

		
		AddLabelEntry("==== Modifier ====");
		AddButtonEntry("Reset Modifier", () =>
		{
			GameManager.Player.DamageModifier = 1.0f;
			GameManager.PlayerManager.Save();
		});

		
		AddLabelEntry("==== Rate Use ====");
		AddButtonEntry("Show Rate Us", () =>
		{
			// Uses the native rate prompt when the platform has one; otherwise shows the in-game
			// popup, whose callback opens Config.RateURL.
			if(Native.HasRateUsPopup())
				Native.ShowRateUsPopup();
			else
			{
				GameManager.PopupManager.PresentRateUsPopup(() =>
				{
					Application.OpenURL(Config.RateURL);
				});
			}
		});
		
		AddLabelEntry("==== Age Gate (Doesn't change the initial value) ====");
		AddButtonEntry("Show Age Gate", () =>
		{
			// The age gate is shown with an empty callback, so its result is discarded.
			GameManager.PopupManager.PresentAgeGatePopup((dt) =>
			{
				
			});
		});

		AddLabelEntry("==== Daily Login ====");
		// The Show entry is offered only until the daily login has been introduced; it marks it
		// introduced, refreshes the map and saves.
		if ( !GameManager.Tutorial.DailyLoginIntroduced )
		{
			AddButtonEntry("Show", () =>
			{
				GameManager.Tutorial.SetDailyLoginIntroduced();
				GameManager.MainMenu.MapMenu.RefreshDailyLogin();
				GameManager.PlayerManager.Save();
			});
		}
		AddButtonEntry("Reset", () =>
		{
			DailyLogin dailyLogin = GameManager.Player.DailyLogin;
			dailyLogin.Reset(false);
			GameManager.PlayerManager.Save();
		});

		AddButtonEntry("Status", () => { UpdateSlotButtons(); } );
		AddButtonEntry("Unlock Next", () =>
		{
			// Sets the next gift date to now, so the next gift is due at once, then saves.
			GameManager.Player.DailyLogin.NextGiftDate = DateTime.UtcNow;
			GameManager.PlayerManager.Save();
		});
		// The returned buttons are kept in fields; they must be assigned before the
		// UpdateSlotButtons call below, which reads all six.
		slot1 = AddButtonEntry("Slot 1", () => { OpenGift(0); });
		slot2 = AddButtonEntry("Slot 2", () => { OpenGift(1); });
		slot3 = AddButtonEntry("Slot 3", () => { OpenGift(2); });
		slot4 = AddButtonEntry("Slot 4", () => { OpenGift(3); });
		slot5 = AddButtonEntry("Slot 5", () => { OpenGift(4); });
		slot6 = AddButtonEntry("Slot 6", () => { OpenGift(5); });
		UpdateSlotButtons();
	}

	/// <summary>
	/// Daily-login slot buttons, matching slot indices 0 to 5 in OpenGift; they are set only on the
	/// out-of-battle path.
	/// </summary>
	Button slot1,slot2,slot3,slot4,slot5,slot6;

	/// <summary>
	/// A slot button is enabled only when a gift can be opened and its slot value is not -1; the
	/// login state is then logged, including each slot value.
	/// </summary>
	void UpdateSlotButtons()
	{
		DailyLogin login = GameManager.Player.DailyLogin;
		slot1.enabled = login.CanBeOpened && login.Slots[0] != -1;
		slot2.enabled = login.CanBeOpened && login.Slots[1] != -1;
		slot3.enabled = login.CanBeOpened && login.Slots[2] != -1;
		slot4.enabled = login.CanBeOpened && login.Slots[3] != -1;
		slot5.enabled = login.CanBeOpened && login.Slots[4] != -1;
		slot6.enabled = login.CanBeOpened && login.Slots[5] != -1;
		Log.d("CanBeOpened? %@", login.CanBeOpened);
		Log.d("SecondsTillOpening? %@", login.SecondsTillOpening);
		Log.d("Countdown? %@", Utils.FormatCountdownTime(login.SecondsTillOpening));
		Log.d("TeethCollected? %@", login.TeethCollected);

		for ( int i = 0, iMax = login.Slots.Length ; i < iMax ; i++ )
		{
			Log.d("Slots[%@] = %@", i, login.Slots[i]);
		}
	}

	/// <summary>
	/// Opens the gift in the given slot with an empty callback, discards the reward and teeth
	/// results, and refreshes the slot buttons.
	/// </summary>
	void OpenGift( int slot )
	{
		DailyLogin login = GameManager.Player.DailyLogin;
		DailyLogin.Reward reward;
		bool teethRolled;
		login.OpenNextGift(slot, () => { }, out reward,out teethRolled);
		UpdateSlotButtons();
	}

	/// <summary>
	/// Marks every tutorial as done: counters are set to their final steps, the private progress
	/// bitmask is filled, card packs are reset, and every owned hero plus each monster with blocks
	/// is marked introduced.
	/// </summary>
	void CompleteAllTutorials()
	{
		//mark tutorials played
		Game.Model.Player player = GameManager.Player;
		player.TutsPlayed = Config.MaxTutorialStep;
		player.Tuts2Played = Config.LevelTutorialSteps;
		player.Tuts3Played = 2;
		player.TutsQuest = 1;

		//mark IntroductionView tutorials, via bitflag
		Type type = typeof( TutorialProgress ).GetNestedType( "ProgressFlags", BindingFlags.NonPublic );
		// Enum.GetValues returns values sorted by magnitude, so the last entry is the highest
		// flag.
		Array values = Enum.GetValues( type );
		int maxValue = (int) values.GetValue( values.Length - 1 );
		// Shifting the highest flag left and subtracting 1 sets that bit and all lower ones; with
		// flags 1, 2, 4 and 8, this gives 16 - 1 = 15.
		maxValue = ( maxValue << 1 ) - 1;
		
		//set tutorial progress through its private field
		Type propType = typeof(TutorialProgress);
		// The private Progress field is set by reflection on the shared tutorial object, so the
		// field name must match exactly.
		FieldInfo progressField = propType.GetField("Progress", BindingFlags.Instance | BindingFlags.NonPublic);
		progressField.SetValue(GameManager.Tutorial, maxValue);
		
		//refresh card packs, removes tutorial cardpack 
		GameManager.PlayerManager.ResetCardPacks();

		for (int i = 0; i < player.Heroes.Count; i++)
		{
			Game.Model.Hero hero = player.Heroes[i];
			if (!player.TutorialProgress.IsHeroSpecialIntroduced(hero.HeroIdentifier))
			{
				player.TutorialProgress.SetHeroSpecialIntroduced(hero.HeroIdentifier);
			}
		}

		//set enemies tuts introduced
		MonsterDefinition[] monsterDefs = GameManager.Model.definitions.database.monsterList;
		for (int i = 0; i < monsterDefs.Length; i++)
		{
			// Only monsters whose blocks array is non-empty are marked as introduced.
			if ( monsterDefs[i].blocks.Length>0)
			if (!player.TutorialProgress.IsEnemySpecialIntroduced(monsterDefs[i].Identifier))
			{
				player.TutorialProgress.SetEnemySpecialIntroduced(monsterDefs[i].Identifier);
			}
		}
	}


	public void AddLabelEntry( string text )
	{
		// Each entry is taken from GameManager.Pool and parented with worldPositionStays false, so
		// the prefab's local layout is kept under the content view.
		GameObject prefabInstance = (GameObject) GameManager.Pool.Instantiate( GenericLabelPrefab );
		prefabInstance.transform.SetParent( ContentView, false );
		Text textEntry = prefabInstance.GetComponent<Text>();
		textEntry.text = text;
	}
	
	/// <summary>
	/// Returns the Button so callers can hold it and change its state later.
	/// </summary>
	public Button AddButtonEntry( string text, UnityEngine.Events.UnityAction onClickAction )
	{
		GameObject prefabInstance = (GameObject) GameManager.Pool.Instantiate( GenericButtonPrefab );
		prefabInstance.transform.SetParent( ContentView, false );
		Button bttnComponent = prefabInstance.GetComponent<Button>();
		Text bttnTextComponent = prefabInstance.GetComponentInChildren<Text>();

		bttnComponent.onClick.AddListener( onClickAction );
		bttnTextComponent.text = text;

		return bttnComponent;
	}
	
	public void AddInputEntry( string labelText, string placeholder, InputField.ContentType contentType, UnityEngine.Events.UnityAction<string> onOkButtonAction )
	{
		GameObject prefabInstance = (GameObject) GameManager.Pool.Instantiate( GenericTextEntryPrefab );
		prefabInstance.transform.SetParent( ContentView, false );
		
		// The children are found by name, so the prefab must contain EntryLabel, EntryInputField
		// and EntryButton.
		Text labelTextComponent = prefabInstance.transform.Find("EntryLabel").GetComponent<Text>();
		InputField inputFieldComponent = prefabInstance.transform.Find("EntryInputField").GetComponent<InputField>();
		Text placeholderComponent = inputFieldComponent.placeholder.GetComponent<Text>();
		Button buttonComponent = prefabInstance.transform.Find("EntryButton").GetComponent<Button>();
		
		labelTextComponent.text = labelText;
		placeholderComponent.text = placeholder;
		// The field starts empty so the placeholder text shows.
		inputFieldComponent.text = string.Empty;
		inputFieldComponent.contentType = contentType;
		// The listener reads the field's text at click time, not when the entry is built, and
		// passes it to the callback.
		buttonComponent.onClick.AddListener( () => onOkButtonAction(inputFieldComponent.text) );
	}
}
