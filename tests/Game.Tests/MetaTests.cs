using System;
using System.IO;
using System.Linq;
using Game.Model;
using UnityEngine;
using Xunit;

/// <summary>The meta jobs: profile, age gate, cloud save, online settings, session, settings, language, sound, notifications, achievements, analytics, crash report, quit.</summary>
public class MetaTests
{
    /// <summary>Starts the game again on the same data folder, as the next launch would.</summary>
    static void Restart(Play play, Action beforeBoot = null, string commands = "step 40")
    {
        Engine.Reset();
        Engine.PersistentDataPath = play.Dir;
        beforeBoot?.Invoke();
        Host.Program.Boot();
        play.Run(commands);
    }

    static void Set(Player player, string property, object value) => typeof(Player).GetProperty(property).SetValue(player, value);

    static Player SavedPlayer(string file) => Model.PlayerFromBytes(File.ReadAllBytes(file));

    // J2: the new player is saved, loads back on the next start with what it won, and a reset makes a new one.
    [Fact]
    public void ProfileIsSavedLoadedAndReset()
    {
        using (var play = new Play())
        {
            GameManager.PlayerManager.AddGold(250);
            Restart(play);
            Assert.Equal(Config.StartGold + 250, GameManager.Player.Gold);
            Assert.Equal(2, GameManager.Player.Starts);

            GameManager.Model.ResetPlayer();
            Assert.Equal(Config.StartGold, GameManager.Player.Gold);
            Assert.Equal(1, GameManager.Player.Starts);
            Assert.Equal(Config.StartGold, SavedPlayer(GameManager.Model.SavePath).Gold);
        }
    }

    // J2: each save first copies the last save to the next of ten backups; the eleventh save wraps to the first.
    [Fact]
    public void BackupsRotateThroughTenFiles()
    {
        using (var play = new Play())
        {
            for (int i = 0; i < 12; i++)
            {
                Set(GameManager.Player, "Gold", 1000 + i);
                GameManager.PlayerManager.Save();
            }
            string[] backups = Directory.GetFiles(play.Dir, "player-0*.sav").Select(Path.GetFileName).Where(f => f != "player-000.sav").OrderBy(f => f).ToArray();
            Assert.Equal(Enumerable.Range(1, 10).Select(i => $"player-{i:D3}.sav"), backups);
            Assert.Equal(Enumerable.Range(1001, 10), backups.Select(f => SavedPlayer(Path.Combine(play.Dir, f)).Gold).OrderBy(g => g));
        }
    }

    // J2: an unreadable player.sav is replaced by the newest good backup; with no backup left it is kept aside and a new player starts.
    [Fact]
    public void CorruptSaveIsRecoveredFromTheNewestBackup()
    {
        using (var play = new Play())
        {
            Set(GameManager.Player, "Gold", 777);
            GameManager.PlayerManager.Save();
            Set(GameManager.Player, "Gold", 778);
            GameManager.PlayerManager.Save();
            File.WriteAllText(GameManager.Model.SavePath, "not a save");
            Restart(play);
            Assert.Equal(777, GameManager.Player.Gold);

            foreach (string f in Directory.GetFiles(play.Dir, "player*.sav"))
                File.Delete(f);
            File.WriteAllText(Path.Combine(play.Dir, "player.sav"), "not a save");
            Restart(play);
            Assert.Equal(Config.StartGold, GameManager.Player.Gold);
            Assert.Single(Directory.GetFiles(play.Dir, "new_corrupt*.sav"));
        }
    }

    // J2: a player saved by an older version runs the migrations after it on load (v14 moves the birthdate on a year).
    [Fact]
    public void OlderSaveRunsTheMigrations()
    {
        using (var play = new Play())
        {
            DateTime birthdate = GameManager.Player.Birthdate;
            Set(GameManager.Player, "Version", 13);
            GameManager.PlayerManager.Save();
            Restart(play);
            Assert.Equal(14, GameManager.Player.Version);
            Assert.Equal(new DateTime(birthdate.Year + 1, birthdate.Month, 1), GameManager.Player.Birthdate);
        }
    }

    // J3: OK stays off until month and year are chosen; the birthdate is kept with the country's legal age, and the age
    // is reported once.
    [Fact]
    public void AgeGateSetsBirthdateAndLegalAge()
    {
        using (var play = new Play("step 10\nchoose _MonthDropDown 5\nclick TitlePopupButton\nstep 30"))
        {
            Assert.False(GameManager.Player.Birthdate.IsValid());
            play.Run("choose _YearDropDown 8\nclick TitlePopupButton\nstep 30");
            Assert.Equal(new DateTime(DateTime.Now.Year - 8, 5, 1), GameManager.Player.Birthdate);
            int coppaAge = Config.CoppaAge.TryGetValue(Native.DeviceCountry, out int age) ? age : 13;
            Assert.Equal(coppaAge * 365, GameManager.Player.LegalAge);
            Assert.True(GameManager.Player.IsUnderage);
            Assert.False(GameManager.Player.EnteredAge);
            Assert.Contains("id:\"AgeGate\"", play.Log);
            Assert.Equal(1, GameManager.Player.Starts);
        }
    }

    // J5: sign-in answers "not signed in": the start skips the cloud save, the local player stays and saves schedule no upload.
    [Fact]
    public void CloudSyncIsSkippedWhenNotSignedIn()
    {
        using (var play = new Play())
        {
            Player local = GameManager.Player;
            bool? signedIn = null;
            GameManager.Social.Authenticate(ok => signedIn = ok);
            play.Run("step 5");
            Assert.False(signedIn);
            GameManager.PlayerManager.Save();
            play.Run("step 30");
            Assert.Same(local, GameManager.Player);
            Assert.True(local.MaySync);
            Assert.False(local.WasSignedIn);
            Assert.Contains("LoadingScreen: NoSync", play.Log);
            Assert.DoesNotContain("Syncing ...", play.Log);
        }
    }

    // J45: Escape on the main menu asks, and yes quits the app.
    [Fact]
    public void EscapeAsksAndQuits()
    {
        using (var play = InMenu())
        {
            Engine.SetKey(KeyCode.Escape, true);
            play.Run("step 1");
            Engine.SetKey(KeyCode.Escape, false);
            play.Run("step 30\nclick TitlePopupButton\nstep 1");
            Assert.True(Engine.QuitRequested);
        }
    }

    /// <summary>A player past the tutorial, started again on the main menu.</summary>
    static Play InMenu()
    {
        var play = new Play();
        Set(GameManager.Player, "TutsPlayed", Config.MaxTutorialStep);
        GameManager.PlayerManager.Save();
        Restart(play);
        return play;
    }
}
