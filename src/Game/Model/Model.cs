/*
 * Keeps the single live player record for the game: it loads it from a binary save file at
 * startup, saves it on request, and keeps a set of rotating backup copies. Awake tries three
 * sources in order: the main save file, then the newest readable backup, then a brand-new player.
 * Every successful load ends in FinalizeLoadPlayer, which rebuilds the PlayerManager,
 * GameProductProvider and Store around the current player. Other components only reach those
 * through the properties. Each SavePlayer copies the previous save into the next backup slot
 * before writing, and it can start a cloud upload that runs after a short delay.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Game.Model
{
	/// <summary>
	/// Also serves sprites by name from the assigned SpriteHash through the SpriteProvider
	/// interface.
	/// </summary>
	public class Model : MonoBehaviour, SpriteProvider
	{
		public Definitions definitions;
		public SpriteHash SpriteHash;
		/// <summary>
		/// Backup slot that the next SavePlayer copies the old save into; it wraps around the
		/// backup path array.
		/// </summary>
		int SaveBakIndex = 0;
		/// <summary>
		/// Filled in InitSaveBakPaths; SavePlayer and the restore code treat null or empty as "no
		/// rotating backups".
		/// </summary>
		string[] SaveBakPaths = null;
		/// <summary>
		/// A single instance reused by every sync coroutine, so nothing new is allocated per
		/// scheduled sync.
		/// </summary>
		WaitForSeconds Wait250ms = new WaitForSeconds(0.25f);

		public Player player { get; private set; }
		public Store store { get; private set; }
		public PlayerManager playerManager { get; private set; }
		public GameProductProvider productProvider { get; private set; }

		/// <summary>
		/// Main save file; HasPlayerSave, LoadPlayer, SavePlayer and ResetPlayer all read or write
		/// this path.
		/// </summary>
		public string SavePath
		{
			get
			{
				return Application.persistentDataPath + "/player.sav";
			}
		}

		/// <summary>
		/// Start snapshot: LoadPlayer overwrites it with a copy of every main save it reads
		/// successfully, and it is the first candidate when restoring from backups.
		/// </summary>
		string SaveStartPath
		{
			get
			{
				return Application.persistentDataPath + "/player-000.sav";
			}
		}

		/// <summary>
		/// The backup paths must exist before any load path runs, because both SavePlayer and the
		/// backup restore depend on them.
		/// </summary>
		void Awake()
		{
			InitSaveBakPaths();
			if (definitions == null)
			{
				Log.e("Model definitions aren't set");
			}
			else
			{
				if (definitions.database.heroes == null)
					Log.e("Heroes Database is NULL");
				if (definitions.database.items == null)
					Log.e("Items Database is NULL");
				if (definitions.database.monsters == null)
					Log.e("Monsters Database is NULL");
				if (definitions.database.chests == null)
					Log.e("Chests Database is NULL");
				if (definitions.boosterDatabase.boosters == null)
					Log.e("Booster Database is NULL");
			}

			// Backups are only consulted here when the main file is missing; when the file exists
			// but is unreadable, LoadPlayer does its own fallback.
			if (HasPlayerSave())
				LoadPlayer();
			else
			{
				if (!LoadLocalBackupPlayer())
					CreatePlayer();
			}
		}

		void Update()
		{
		}

		/// <summary>
		/// Has no effect outside debug builds; otherwise grants 1000 cards of every hero in the
		/// database.
		/// </summary>
		public void UnlockAllHeroes()
		{
			if (Debug.isDebugBuild)
			{
				foreach (HeroDefinition hero in definitions.database.heroList)
					playerManager.AddHeroCard(hero, 1000);

				Log.d("Added set of hero cards");
			}
		}

		public void UnlockAllItems()
		{
			if (Debug.isDebugBuild)
			{
				foreach (ItemDefinition item in definitions.database.itemList)
					playerManager.AddItemCard(item, 1000);

				Log.d("Added set of item cards");
			}
		}

		/// <summary>
		/// Takes the incoming player as the base and copies the listed device-local fields onto it
		/// from the old player, such as start count, timed chests, wheel, daily event, energy state
		/// and daily login; it returns the incoming object itself.
		/// </summary>
		public static Player MergePlayer(Player oldPlayer, Player newPlayer)
		{
			Log.d("Model.MergePlayer(%@/%@/%@, %@/%@/%@)", oldPlayer?.GetHashCode() ?? 0, oldPlayer?.Starts ?? 0, oldPlayer?.LastUpdated.ToTimeStampString() ?? "(null)", newPlayer?.GetHashCode() ?? 0, newPlayer?.Starts ?? 0, newPlayer?.LastUpdated.ToTimeStampString() ?? "(null)");
			newPlayer.Starts = oldPlayer.Starts;
			newPlayer.TimeChests = oldPlayer.TimeChests;
			newPlayer.SpinWheel = oldPlayer.SpinWheel;
			newPlayer.DailyEvent = oldPlayer.DailyEvent;
			newPlayer.FreePouch = oldPlayer.FreePouch;
			newPlayer.InfiniteEnergyDone = oldPlayer.InfiniteEnergyDone;
			newPlayer.MissingEnergyStamp = oldPlayer.MissingEnergyStamp;
			newPlayer.DailyLogin = oldPlayer.DailyLogin;
			// Daily cards are not carried over: the expiry is set to the invalid marker instead.
			newPlayer.DailyCardsExpireTime = DateTimeExtensions.GetInvalid();
			return newPlayer;
		}

		/// <summary>
		/// Returns null for null or empty input and for any deserialization failure. The optional
		/// context is only appended to the logged message, for example a backup file path.
		/// </summary>
		public static Player PlayerFromBytes(Byte[] data, string context = null)
		{
			if (data == null || data.Length == 0)
				return null;
			try
			{
				var bf = new BinaryFormatter();
				using (var ms = new MemoryStream())
				{
					ms.Write(data, 0, data.Length);
					ms.Seek(0, SeekOrigin.Begin);
					return (Player)bf.Deserialize(ms);
				}
			}
			catch (Exception e)
			{
				Log.LogException("Deserialize Player" + (String.IsNullOrEmpty(context) ? String.Empty : " (" + context + ")"), e);
				return null;
			}
		}

		/// <summary>
		/// Returns null and logs if serialization throws.
		/// </summary>
		public static Byte[] BytesFromPlayer(Player player)
		{
			try
			{
				var bf = new BinaryFormatter();
				using (var ms = new MemoryStream())
				{
					bf.Serialize(ms, player);
					return ms.ToArray();
				}
			}
			catch (Exception e)
			{
				Log.LogException("Serialize Player", e);
				return null;
			}
		}

		/// <summary>
		/// Only the current player may be saved; any other instance is logged and ignored, so
		/// nothing is written.
		/// </summary>
		public void SavePlayer(Player playerToSave)
		{
			if (player != playerToSave)
			{
				Log.e("*** Model.SavePlayer() - Invalid playerToSave= %@/%@/%@ (Model.player= %@/%@/%@)", playerToSave?.GetHashCode() ?? 0, playerToSave?.Starts ?? 0, playerToSave?.LastUpdated.ToTimeStampString() ?? "(null)", player?.GetHashCode() ?? 0, player?.Starts ?? 0, player?.LastUpdated.ToTimeStampString() ?? "(null)");
				return;
			}
			// Rotation example: with 10 slots and SaveBakIndex 9, the existing save is copied to
			// the tenth slot and the index wraps to 0. The clamp keeps a stale index inside the
			// array. A failed copy is only logged by CopyFile.
			if (SaveBakPaths != null && SaveBakPaths.Length > 0)
			{
				CopyFile(SavePath, SaveBakPaths[Mathf.Clamp(SaveBakIndex, 0, SaveBakPaths.Length - 1)]);

				SaveBakIndex = (SaveBakIndex + 1) % SaveBakPaths.Length;
			}

			// The timestamp is set before writing, because backup restore picks the candidate with
			// the latest LastUpdated.
			player.LastUpdated = System.DateTime.UtcNow;

			Log.d("Save Player ... (Starts = %@; LastUpdated = %@)", player.Starts, player.LastUpdated.ToTimeStampString());
			// The upload coroutine waits 250 ms, so it runs after the file write below has
			// finished.
			if (GameManager.Social.IsSignedIn() && player.MaySync)
				ScheduleSync();

			try
			{
				var bf = new BinaryFormatter();
				var file = File.Create(SavePath);
				bf.Serialize(file, player);
				file.Close();
			}
			catch (Exception e)
			{
                Log.LogException("SavePlayer", e);
			}
		}

		/// <summary>
		/// The old file is deleted first, so CreatePlayer builds and saves a fresh player. Then the
		/// start counter is bumped and the player is saved a second time.
		/// </summary>
		public void ResetPlayer()
		{
			Log.d("Reset Player ...");
			System.IO.File.Delete(SavePath);
			CreatePlayer();
			player.Starts++;
			SavePlayer(player);
		}

		/// <summary>
		/// Keeps the device-local fields of the current player (see MergePlayer) and adopts the
		/// incoming player. Optionally it reloads the active scene so the views pick up the new
		/// data.
		/// </summary>
		public void SetPlayer(Player player, bool refresh = false)
		{
			this.player = MergePlayer(this.player, player);
			this.player.PostDeserialize(this);
			// The existing PlayerManager is repointed here; Store and GameProductProvider are not
			// rebuilt.
			playerManager.SetPlayer(this.player);
			SavePlayer(this.player);
			if (refresh)
				UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		/// <summary>
		/// Copies the birthdate and legal age only when the source birthdate is valid, and each
		/// consent status only when it is not Unknown. It saves only if at least one field changed,
		/// and a null source does nothing.
		/// </summary>
		public void MergePlayerPreloadData(Player playerFrom, bool mergeBirthdate, bool mergeGdpr)
		{
			if (playerFrom == null)
				return;

			bool modified = false;
			if (mergeBirthdate && playerFrom.Birthdate.IsValid())
			{
				Log.d("Merge Player birthdate: %@", playerFrom.Birthdate);
				Log.d("Merge Player legal age: %@", playerFrom.LegalAge);
				player.Birthdate = playerFrom.Birthdate;
				player.LegalAge = playerFrom.LegalAge;
				modified = true;
			}
			if (mergeGdpr)
			{
				if (playerFrom.GdprConsentAds != Game.Model.Player.GdprConsentStatus.Unknown)
				{
					Log.d("Merge Player GDPR-Ads: %@", playerFrom.GdprConsentAds);
					player.GdprConsentAds = playerFrom.GdprConsentAds;
					modified = true;
				}
				if (playerFrom.GdprConsentOffers != Game.Model.Player.GdprConsentStatus.Unknown)
				{
					Log.d("Merge Player GDPR-Offers: %@", playerFrom.GdprConsentOffers);
					player.GdprConsentOffers = playerFrom.GdprConsentOffers;
					modified = true;
				}
				if (playerFrom.GdprConsentOutsideAds != Game.Model.Player.GdprConsentStatus.Unknown)
				{
					Log.d("Merge Player GDPR-OutsideAds: %@", playerFrom.GdprConsentOutsideAds);
					player.GdprConsentOutsideAds = playerFrom.GdprConsentOutsideAds;
					modified = true;
				}
			}
			if (modified)
				SavePlayer(player);
		}

		bool HasPlayerSave()
		{
			return File.Exists(SavePath);
		}

		/// <summary>
		/// Construction order matters: the manager needs the player, and the store needs both the
		/// provider and the manager. The starting gold, diamonds and install date are set, one hero
		/// card with ID 4 is granted, and the result is saved right away.
		/// </summary>
		void CreatePlayer()
		{
			player = new Player(this, 0);
			playerManager = new PlayerManager(player);
			productProvider = new GameProductProvider(definitions, this);
			store = new Store(productProvider, playerManager);
			player.Gold = Config.StartGold;
			player.Diamonds = Config.StartDiamonds;
			player.Analytics.InstallDate = DateTime.Now;
			playerManager.AddHeroCard(definitions.HeroWithID(4), 1);

			SavePlayer(player);

			Log.d("Player successfully created!");
		}

		/// <summary>
		/// Returns the start index of the first match at or after from, or -1. Example: src
		/// {1,2,3}, find {2,3}: i=1 matches find[0], i=2 matches find[1], which is the last byte,
		/// so it returns 2-1=1.
		/// </summary>
		public int FindBytes(byte[] src, byte[] find, int from)
		{
			int index = -1;
			int matchIndex = 0;
			// handle the complete source array
			for (int i = from; i < src.Length; i++)
			{
				if (src[i] == find[matchIndex])
				{
					if (matchIndex == (find.Length - 1))
					{
						index = i - matchIndex;
						break;
					}
					matchIndex++;
				}
				else if (src[i] == find[0])
				{
					// A mismatching byte that equals the first pattern byte starts a new partial
					// match of length one.
					matchIndex = 1;
				}
				else
				{
					matchIndex = 0;
				}
			}
			return index;
		}

		void SearchAndReplace(Byte[] dst, Byte[] pattern, Byte[] target)
		{
			// Equal lengths let each match be overwritten in place without shifting the rest of
			// the buffer.
			if (pattern.Length != target.Length)
				throw new Exception("pattern length must match target length");

			int start = 0;
			int index;
			while ((index = FindBytes(dst, pattern, start++)) != -1)
			{
				Buffer.BlockCopy(target, 0, dst, index, target.Length);
				// The search resumes just past the replaced bytes, so replaced data is never
				// scanned again.
				start = index + pattern.Length;
			}
		}

		/// <summary>
		/// Reads the file, rewrites every occurrence of the first fixed byte sequence with the
		/// second one of the same length, and deserializes the result. It returns null on any
		/// failure.
		/// </summary>
		Player TryLoadingCorrupted(string path)
		{
			try {
				byte[] pattern = new Byte[] { 0x41, 0x73, 0x73, 0x65, 0x6d, 0x62, 0x6c, 0x79, 0x2d, 0x43, 0x53, 0x68, 0x61, 0x72, 0x70 }; // "Assembly-CSharp"
				byte[] target = new Byte[] { 0x44, 0x72, 0x61, 0x67, 0x6f, 0x6e, 0x73, 0x41, 0x73, 0x73, 0x65, 0x6d, 0x62, 0x6c, 0x79 }; // "DragonsAssembly"
				Byte[] data = System.IO.File.ReadAllBytes(path);
				SearchAndReplace(data, pattern, target);
				return PlayerFromBytes(data);
			}
			catch (Exception e)
			{
				Log.LogException("TryLoadingCorrupted", e);
				return null;
			}
		}

		/// <summary>
		/// Looks in the data folder for files whose names start with "corrupt". If the
		/// lexicographically last one can be repaired, the current save moves to
		/// new_corrupt_player.sav, that source is kept as old_corrupt_player.sav, every matched
		/// file is deleted, and the repaired player becomes the save.
		/// </summary>
		bool LookForCorruptedPlayer()
		{
			var files = System.IO.Directory.GetFiles(Application.persistentDataPath, "corrupt*");
			if (files.Length == 0)
				return false;
			System.Array.Sort(files);
			var corruptedPath = files[files.Length - 1];

			Player p = TryLoadingCorrupted(corruptedPath);
			if (p != null)
			{
				player = p;
				player.PostDeserialize(this);

				var filename = Application.persistentDataPath + "/new_corrupt_player.sav";
				if (System.IO.File.Exists(filename))
					System.IO.File.Delete(filename);
				System.IO.File.Copy(SavePath, filename);
				System.IO.File.Delete(SavePath);

				filename = Application.persistentDataPath + "/old_corrupt_player.sav";
				if (System.IO.File.Exists(filename))
					System.IO.File.Delete(filename);
				System.IO.File.Copy(corruptedPath, filename);
				for (int i = 0, cnt = files.Length; i < cnt; ++i)
				{
					if (System.IO.File.Exists(files[i]))
						System.IO.File.Delete(files[i]);
				}

				// SavePath was just deleted, so SavePlayer's backup copy fails and is only logged
				// before the new file is written.
				SavePlayer(p);
				return true;
			}

			return false;
		}

		void LoadPlayer()
		{
			Log.d("Load Player ...");
			// The corrupt-file recovery takes precedence over the normal save file.
			if (LookForCorruptedPlayer())
			{
				FinalizeLoadPlayer();
				return;
			}

			try
			{
				Log.d("PersistentDataPath: %@", Application.persistentDataPath);
				Log.d("SavePath: %@", SavePath);
				Log.d("File.Exists(SavePath): %@", File.Exists(SavePath));
				var bf = new BinaryFormatter();
				using (FileStream file = File.Open(SavePath, FileMode.Open))
				{
					player = (Player)bf.Deserialize(file);
				}
				// On a successful read, the file is kept as the start snapshot for later restores.
				CopyFile(SavePath, SaveStartPath, true);
				player.PostDeserialize(this);
			}
			catch (Exception e)
			{
				Log.e("Failed to deserialize save file: " + SavePath);
				Log.e("%@", e);

				// Fallback order: newest backup, then the byte rewrite of the main file. If both
				// fail, the unreadable file is moved aside under a UTC timestamp name, and a new
				// player is created, which itself saves and skips FinalizeLoadPlayer.
				Player p = TryLoadLocalBackupPlayer();
				if (p == null)
					p = TryLoadingCorrupted(SavePath);
				if (p == null)
				{
					string date = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
					string str = Application.persistentDataPath + "/new_corrupt" + date + ".sav";
					System.IO.File.Copy(SavePath, str);
					System.IO.File.Delete(SavePath);

					Log.e("Save file could not be serialized");
					Log.e("Moving to file: %@", str);
					Log.e("%@", e);

					CreatePlayer();
					return;
				}
				else
				{
					player = p;
					player.PostDeserialize(this);
				}
			}

			FinalizeLoadPlayer();
		}

		/// <summary>
		/// Must run after player is assigned and post-deserialized; it gives a loaded player a key
		/// chest if it has none.
		/// </summary>
		protected void FinalizeLoadPlayer()
		{
			Log.d("Player successfully loaded!");
			playerManager = new PlayerManager(player);
			productProvider = new GameProductProvider(definitions, this);
			store = new Store(productProvider, playerManager);

			if (player.KeyChest == null)
				playerManager.AddKeyChest();
		}

		/// <summary>
		/// Clears its own handle before uploading, so a later ScheduleSync does not try to stop a
		/// routine that has already fired.
		/// </summary>
		IEnumerator WillSyncRoutine()
		{
			yield return Wait250ms;
			syncRoutine = null;

			Log.d("Syncing ...");
			GameManager.Social.WriteSaveGame("player", this.player, (bool success) => {
				if (!success)
					Log.d("Error: Uploading SaveGame");
				else
					Log.d("Success: Uploading SaveGame");
			});
		}

		/// <summary>
		/// Debounces uploads: each call restarts the 250 ms wait, so a burst of saves produces a
		/// single upload of the latest player.
		/// </summary>
		void ScheduleSync()
		{
			Log.d("Schedule Sync ...");

			if (syncRoutine != null)
				StopCoroutine(syncRoutine);
			StartCoroutine(syncRoutine = WillSyncRoutine());
		}

		[NonSerialized] IEnumerator syncRoutine;

		/// <summary>
		/// Creates 10 slots numbered 001 to 010 with three-digit padding, so number 000 stays
		/// reserved for the start snapshot.
		/// </summary>
		protected void InitSaveBakPaths()
		{
			SaveBakPaths = new string[10];
			for (int i = 0; i < 10; ++i)
				SaveBakPaths[i] = Application.persistentDataPath + "/" + string.Format("player-{0:D3}.sav", i + 1);
		}

		/// <summary>
		/// Reports failure through the return value and the log instead of throwing.
		/// </summary>
		protected bool CopyFile(string srce, string dest, bool overwrite = true)
		{
			bool success = true;
			try
			{
				File.Copy(srce, dest, overwrite);
				Log.d("Copy file from \"%@\" to \"%@\"", srce, dest);
			}
			catch (Exception e)
			{
				success = false;
				Log.e("Failed to copy file from \"%@\" to \"%@\"", srce, dest);
				Log.e(e.Message);
			}
			return success;
		}

		/// <summary>
		/// Candidates are the start snapshot followed by the rotating slots. Missing or unreadable
		/// files are skipped, and the player with the greatest LastUpdated wins; on a tie the
		/// earlier candidate is kept because the comparison is strict.
		/// </summary>
		protected Player TryLoadLocalBackupPlayer()
		{
			Log.d("Try to restore savegame from backups...");

			var albk = new List<string>(1 + (SaveBakPaths != null ? SaveBakPaths.Length : 0));
			albk.Add(SaveStartPath);
			if (SaveBakPaths != null)
				albk.AddRange(SaveBakPaths);

			var lastupdated = DateTime.MinValue;
			Player pl = null;
			string src = null;
			foreach (var f in albk)
			{
				if (System.IO.File.Exists(f))
				{
					try
					{
						var bytes = File.ReadAllBytes(f);
						var pp = PlayerFromBytes(bytes, f);
						if (pp != null && pp.LastUpdated > lastupdated)
						{
							pl = pp;
							lastupdated = pp.LastUpdated;
							src = f;
						}
					}
					catch (Exception e)
					{
						Log.e("Failed to deserialize backup: " + f);
						Log.e(e.Message);
					}
				}
			}

			if (pl != null && !string.IsNullOrEmpty(src))
			{
				Log.d("Restore save from: " + src);
				if (SaveBakPaths != null)
				{
					// Example: restoring from the fourth slot (index 3) sets SaveBakIndex to 4, so
					// the next save copies into the fifth slot and leaves the restored copy alone.
					// The start snapshot is not in the array, so it leaves the index unchanged.
					var idx = Array.IndexOf(SaveBakPaths, src);
					if (idx >= 0)
						SaveBakIndex = (idx + 1) % SaveBakPaths.Length;
				}
			}

			return pl;
		}

		/// <summary>
		/// Returns false without touching state when no backup can be read.
		/// </summary>
		protected bool LoadLocalBackupPlayer()
		{
			Player pl = TryLoadLocalBackupPlayer();
			if (pl == null)
				return false;

			player = pl;
			player.PostDeserialize(this);

			FinalizeLoadPlayer();
			return true;
		}

		public Sprite SpriteForName(string spriteName)
		{
			return SpriteHash[spriteName];
		}

		/// <summary>
		/// Rewrites an assembly-name prefix before resolving the type. Type.GetType returns null
		/// when the combined name cannot be resolved.
		/// </summary>
		public class PlayerDeserializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Log.d("AssemblyName: %@", assemblyName);
				Log.d("TypeName: %@", typeName);
				if (assemblyName.StartsWith("Assembly-CSharp"))
					assemblyName = assemblyName.Replace("Assembly-CSharp", "Scripts");
				return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
			}
		}
	}

}
