/*
 * Wraps the Google Play Games plugin for sign-in, achievements and one cloud save file. Awake
 * configures the platform with saved games enabled and activates it, and most public calls first
 * check IsSignedIn and report failure through their callback. The open save's metadata is kept in
 * saveGame, which reading and writing share: ReadSaveGame and WriteSaveGame open the named file
 * when no open handle exists, then read it into a Player or commit the serialized Player.
 * Achievement progress is stored on the player before upload, and it stays flagged Uploading on
 * failure so that UpdateAllAchievements can resend it after the next sign-in.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Game.Model;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class SocialManager : MonoBehaviour
{
    private GooglePlayGames.PlayGamesPlatform playGames;
    private ISavedGameMetadata saveGame;

    public SocialManager()
    {
    }

    void Awake()
    {
        Log.d("SocialManager Created");
        PlayGamesClientConfiguration cfg = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();
        PlayGamesPlatform.InitializeInstance(cfg);
        if (Debug.isDebugBuild)
        {
            GooglePlayGames.OurUtils.Logger.DebugLogEnabled = true;
            GooglePlayGames.OurUtils.Logger.WarningLogEnabled = true;
        }
        playGames = PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Logs the formatted error, runs cb if one is given and returns false, so a caller can report
    /// a failed precondition in one return statement.
    /// </summary>
    private bool ShowError(string err, System.Action cb, params object[] args)
    {
        string msg = Log.sprintf(err, args);
        Log.e("Error: SocialManager: %@", msg);
        cb?.Invoke();
        return false;
    }

    public bool IsSignedIn()
    {
        Log.d("Authenticated: %@", Social.localUser.authenticated);
        Log.d("PlayGames != null: %@ (%@)", playGames != null, playGames);
        // Being signed in requires both that Awake activated the platform and that
        // Social.localUser is authenticated.
        return playGames != null && Social.localUser.authenticated;
    }

    public void SignOut()
    {
        Log.d("SocialManager::SignOut");
        // The local WasSignedIn flag is cleared and saved even when no session is active; only an
        // active session is signed out of Play Games.
        GameManager.Player.WasSignedIn = false;
        GameManager.PlayerManager.Save();
        if (IsSignedIn() == true)
        {
            this.playGames.SignOut();
        }
    }
    
    public void Authenticate(System.Action<bool> cb)
    {
        Log.d("SocialManager::Authenticate");
        // When a session already exists, cb gets true at once and no new authentication starts.
        if (IsSignedIn() == true)
        {
            cb(true);
            return;
        }
        GameManager.Get.SetMinimizePaused(true);
        Log.d("Start social authentication ...");
        Social.localUser.Authenticate(delegate (bool success, string err)
        {
            if (success)
            {
                Log.i("Social Authentication Successful!");
                // After a successful sign-in, any achievements still flagged Uploading are resent.
                this.UpdateAllAchievements();
                cb(true);
            }
            else
            {
                Log.w("Social Authentication failed ...");
                Log.w("Error: %@", err);
                cb(false);
            }
        });
    }

    public void UpdateAchievement(string id, double progress = 100)
    {
        Log.d("SocialManager::UpdateAchievement");
        if (this.IsSignedIn() == false)
        {
            Log.d("Failed updating achievement %s: Not authenticated", id);
            return;
        }
        // A missing record is created and added to the player's achievements, so the progress is
        // kept until an upload succeeds.
        Acm acm = GameManager.PlayerManager.GetAchievement(id);
        if (acm == null)
        {
            acm = new Acm(id);
            GameManager.Player.Achievements.Add(id, acm);
        }
        if ((acm.flags & Acm.Flags.Uploaded) > 0) { return; }
        // Uploading is set before the request and cleared only on success, which leaves failed
        // uploads for UpdateAllAchievements to retry.
        acm.flags |= Acm.Flags.Uploading;
        acm.progress = progress;
        Social.ReportProgress(id, progress, delegate (bool success) {
            if (success)
            {
                acm.flags &= ~Acm.Flags.Uploading;
                // Only progress of exactly 100 sets Completed; partial progress such as 50 only
                // clears Uploading.
                if (progress == 100)
                {
                    acm.flags |= Acm.Flags.Completed;
                }
                Log.d("Uploaded achievement %s (%@)", acm.id, acm.progress);
            }
            else
            {
                Log.w("Failed uploading achievement %s", acm.id);
            }
        });
    }

    // Save game handling
    public bool InitSaveGame(string fileName, Action<bool> cb)
    {
        // Returns false only when a precondition fails. True means the result comes later through
        // cb, which gets true only when the open status is Success.
        Log.d("InitSaveGame: %@", fileName);
        if (this.IsSignedIn() == false)
        {
            return this.ShowError("InitSaveGame: Not authenticated", delegate () { cb?.Invoke(false); });
        }
        if (this.playGames == null)
        {
            return this.ShowError("InitSaveGame: Play Games not initialized", delegate () { cb?.Invoke(false); });
        }

        // The expression saveGame != null == false reads as saveGame == null, so the file is
        // opened when no metadata is held or the held handle is closed; otherwise cb gets true at
        // once.
        if (this.saveGame != null == false || this.saveGame.IsOpen == false)
        {
            // The file is read from the network only, and on a conflict the plugin keeps the save
            // with the longest play time.
            this.playGames.SavedGame.OpenWithAutomaticConflictResolution(
                fileName,
                DataSource.ReadNetworkOnly,
                ConflictResolutionStrategy.UseLongestPlaytime,
                (status, metadata) => {
                    Log.d("SocialManager: InitSaveGame open completed: status=%@ metadata=%@", status, metadata != null ? metadata.TotalTimePlayed.ToString() : "(null)");
                    // No read callback is passed, so this only stores the returned metadata in
                    // saveGame.
                    this.SaveGameOpened(status, metadata, null);
                    cb?.Invoke(status == SavedGameRequestStatus.Success);
                });
        }
        else
        {
            cb?.Invoke(true);
        }
        return true;
    }

    public bool ReadSaveGame(string fileName, System.Action<Player> cb)
    {
        Log.d("ReadSaveGame: %@", fileName);
        if (this.IsSignedIn() == false)
        {
            return this.ShowError("ReadSaveGame: Not authenticated", delegate () { cb?.Invoke(null); });
        }
        if (this.playGames == null)
        {
            return this.ShowError("ReadSaveGame: Play Games not initialized", delegate () { cb?.Invoke(null); });
        }

        // The try covers only exceptions thrown while the request is started. Failures reported
        // later reach cb as null through SaveGameOpened and GetPlayer.
        try
        {
            if (this.saveGame != null == false || this.saveGame.IsOpen == false)
            {
                this.playGames.SavedGame.OpenWithAutomaticConflictResolution(
                    fileName,
                    DataSource.ReadNetworkOnly,
                    ConflictResolutionStrategy.UseLongestPlaytime,
                    (status, metadata) => {
                        Log.d("SocialManager: ReadSaveGame open completed: status=%@ metadata=%@", status, metadata != null ? metadata.TotalTimePlayed.ToString() : "(null)");
                        this.SaveGameOpened(status, metadata, cb);
                    });
            }
            else
            {
                // With a handle already open, the data is read straight from it and the file is
                // not reopened.
                this.GetPlayer(this.saveGame, cb);
            }
        }
        catch (Exception)
        {
            return this.ShowError("ReadSaveGame: Exception:", delegate () { cb?.Invoke(null); });
        }
        return true;
    }

    public bool WriteSaveGame(string fileName, Player player, System.Action<bool> cb)
    {
        Log.d("WriteSaveGame: %@", fileName);
        if (this.IsSignedIn() == false)
        {
            return this.ShowError("WriteSaveGame: Not authenticated", delegate () { cb?.Invoke(false); });
        }
        if (this.playGames == null)
        {
            return this.ShowError("WriteSaveGame: Play Games not initialized", delegate () { cb?.Invoke(false); });
        }

        // With no open handle, the file is opened first and the write retried once that succeeds.
        // If the open fails, cb receives false.
        if (this.saveGame == null || this.saveGame.IsOpen == false)
        {
            InitSaveGame(fileName, delegate (bool success)
            {
                if (success)
                {
                    WriteSaveGame(fileName, player, cb);
                }
                else
                {
                    cb?.Invoke(false);
                }
            });
            return true;
        }

        // The Player is serialized with Model.BytesFromPlayer and committed to the open handle.
        byte[] data = Model.BytesFromPlayer(player);

        // Played time is the span from the install date, converted to UTC, to LastUpdated. For
        // example, an install ten hours before the last update commits ten hours, and this is the
        // value the longest-play-time conflict rule compares.
        var timeSpan = player.LastUpdated - player.Analytics.InstallDate.ToUniversalTime();
        SavedGameMetadataUpdate updateParams = new SavedGameMetadataUpdate.Builder()
            .WithUpdatedPlayedTime(timeSpan)
            .Build();

        // SaveGameUploaded gives cb true only when the status is Success and metadata came back.
        this.playGames.SavedGame.CommitUpdate(
            this.saveGame, updateParams, data,
            (status, metadata) => { this.SaveGameUploaded(status, metadata, cb); });

        return true;
    }

    public bool DeleteAllSaveGames(System.Action<bool> cb)
    {
        Log.d("DeleteAllSaveGames");
        if (this.IsSignedIn() == false)
        {
            return this.ShowError("DeleteAllSaveGames: Not authenticated", delegate () { cb?.Invoke(false); });
        }
        if (this.playGames == null)
        {
            return this.ShowError("WriteSaveGame: Play Games not initialized", delegate () { cb?.Invoke(false); });
        }

        // ReadCacheOrNetwork lets the plugin answer from its local cache instead of the network.
        this.playGames.SavedGame.FetchAllSavedGames(DataSource.ReadCacheOrNetwork,
            (status, list) =>
            {
                if (status == SavedGameRequestStatus.Success)
                {
                    for (int i = 0, n = list.Count; i < n; i++)
                    {
                        // Delete takes no callback, so cb gets true once every delete has been
                        // issued, not when they have finished.
                        this.playGames.SavedGame.Delete(list[i]);
                    }
                    cb?.Invoke(true);
                }
                else
                {
                    this.ShowError("DeleteAllSaveGames: Fetching failed: %@", delegate () { cb?.Invoke(false); }, status);
                }
            });
        return true;
    }

    public bool OpenSavedGamesUI(bool allowCreation, bool allowDeletion)
    {
        if (this.IsSignedIn() == false)
        {
            return this.ShowError("OpenSaveGamesUI: Not authenticated", null);
        }
        // The selection dialog lists at most three saves, and a selected save's metadata replaces
        // saveGame through SaveGameSelected.
        this.playGames.SavedGame.ShowSelectSavedGameUI(
            "Select Save Game",
            3,
            allowCreation,
            allowDeletion,
            SaveGameSelected);
        return true;
    }

    public string GetAuthCode()
    {
        return "INVALID";
    }

    public void UpdateAllAchievements()
    {
        if (this.IsSignedIn() == false)
        {
            return;
        }
        // Only records still flagged Uploading are resent; records flagged Uploaded, or with no
        // pending upload, are skipped.
        foreach (var def in GameManager.Player.Achievements)
        {
            Acm element = def.Value;
            if ((element.flags & Acm.Flags.Uploaded) > 0) { continue; }
            if ((element.flags & Acm.Flags.Uploading) > 0)
            {
                // Each callback closes over its own element, because foreach gives every iteration
                // a fresh variable.
                Social.ReportProgress(element.id, element.progress, delegate (bool success) {
                    if (success)
                    {
                        element.flags &= ~Acm.Flags.Uploading;
                        if (element.progress == 100)
                        {
                            element.flags |= Acm.Flags.Completed;
                        }
                        Log.d("Uploaded achievement %s (%@)", element.id, element.progress);
                    }
                    else
                    {
                        Log.d("Failed uploading achievement %s", element.id);
                    }
                });
            }
        }
    }

    // -----------------------------------------------------------------------------

    private void ConflictResolver(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        // The save with more TotalTimePlayed is chosen, and the original wins when the two are
        // equal.
        ISavedGameMetadata choosenMetadata = original.TotalTimePlayed >= unmerged.TotalTimePlayed ? original : unmerged;
        Log.d("SocialManager: Comparing two savegames: %@ and %@", original.TotalTimePlayed, unmerged.TotalTimePlayed);
        resolver.ChooseMetadata(choosenMetadata);
        Log.d("SocialManager: resolver.ChooseMetadata: %@", choosenMetadata.TotalTimePlayed);
    }

    private void SaveGameOpened(SavedGameRequestStatus status, ISavedGameMetadata metadata, Action<Player> cb)
    {
        // The metadata is stored whatever the status. When it is null, a following GetPlayer
        // reports that no save is open and passes null to cb.
        this.saveGame = metadata;
        if (cb != null)
        {
            this.GetPlayer(this.saveGame, cb);
        }
    }

    private void SaveGameUploaded(SavedGameRequestStatus status, ISavedGameMetadata metadata, Action<bool> cb)
    {
        if (metadata != null && status == SavedGameRequestStatus.Success)
        {
            cb(true);
        }
        else
        {
            this.ShowError("SaveGameUploaded: Failed: %@", delegate () { cb?.Invoke(false); }, status);
        }
    }

    private void SaveGameSelected(SelectUIStatus status, ISavedGameMetadata metadata)
    {
        if (status == SelectUIStatus.SavedGameSelected)
        {
            Log.i("SocialManager: Selected Save Game: %@", metadata);
            this.saveGame = metadata;
        }
        else
        {
            this.ShowError("SaveGameSelected: Failed: %@", null, status);
        }
    }

    private bool GetPlayer(ISavedGameMetadata metadata, Action<Player> cb)
    {
        // The check is on the stored saveGame rather than the metadata argument; both callers pass
        // that same field.
        if (this.saveGame == null)
        {
            return this.ShowError("SaveGameOpened: No opened savegame", delegate () { cb?.Invoke(null); });
        }

        this.playGames.SavedGame.ReadBinaryData(metadata, (status, data) =>
        {
            if (status != SavedGameRequestStatus.Success)
            {
                Log.w("SocialManager: ReadBinaryData: Failed with status: %@", status);
                cb?.Invoke(null);
                return;
            }
            // The bytes are turned back into a Player with Model.PlayerFromBytes, the counterpart
            // of the serialization in WriteSaveGame.
            cb?.Invoke(Model.PlayerFromBytes(data));
        });

        return true;
    }

    private struct SaveGameDate
    {
        public System.IntPtr SaveGame;

        public int Date;
    }
}
