using System;
using System.IO;
using System.Linq;
using Game.Model;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The meta jobs: profile, age gate, cloud save, online settings, session, dragon log, settings, language, sound,
/// notifications, achievements, analytics, debug menu, crash report, quit.
/// </summary>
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

    // The new player is saved, loads back on the next start with what it won (kept as player-000.sav, the copy of the
    // start), and a reset makes a new one.
    [Fact]
    public void ProfileIsSavedLoadedAndReset()
    {
        using (var play = new Play())
        {
            GameManager.PlayerManager.AddGold(250);
            Restart(play);
            Assert.Equal(Config.StartGold + 250, GameManager.Player.Gold);
            Assert.Equal(2, GameManager.Player.Starts);
            Assert.Equal(Config.StartGold + 250, SavedPlayer(Path.Combine(play.Dir, "player-000.sav")).Gold);

            GameManager.Model.ResetPlayer();
            Assert.Equal(Config.StartGold, GameManager.Player.Gold);
            Assert.Equal(1, GameManager.Player.Starts);
            Assert.Equal(Config.StartGold, SavedPlayer(GameManager.Model.SavePath).Gold);
        }
    }

    // Each save first copies the last save to the next of ten backups; the eleventh save wraps to the first.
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

    // An unreadable player.sav is replaced by the newest good backup; with no backup left it is kept aside and a new
    // player starts.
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

    // A player saved by an older version runs the migrations after it on load (v14 moves the birthdate on a year).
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

    // OK stays off until month and year are chosen; the birthdate is kept with the country's legal age, and marked
    // for the age report.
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
            Assert.True(GameManager.Player.EnteredAge);
            Assert.Equal(1, GameManager.Player.Starts);
        }
    }

    // Sign-in answers "not signed in": the start skips the cloud save, the local player stays and saves schedule no
    // upload.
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

    // The start reads the online settings file into Cfg; an unreadable file keeps the in-code defaults.
    [Fact]
    public void OnlineSettingsFileSetsCfgAndABadFileKeepsDefaults()
    {
        string file = new Uri(Config.KilooSettingsURL).LocalPath;
        string original = File.ReadAllText(file);
        try
        {
            File.WriteAllText(file, "{\"cfg\":{\"CritFactor\":2.5,\"SpinWheelTimer\":300}}");
            using (new Play())
            {
                Assert.True(GameManager.SettingsValid);
                Assert.Equal(2.5f, GameManager.Cfg.CritFactor);
                Assert.Equal(300, GameManager.Cfg.SpinWheelTimer);
            }
            File.WriteAllText(file, "{ not json");
            using (new Play())
            {
                Assert.False(GameManager.SettingsValid);
                Assert.Equal(new Game.Settings.Config().CritFactor, GameManager.Cfg.CritFactor);
                Assert.Equal(1, GameManager.Player.Starts);
            }
        }
        finally
        {
            File.WriteAllText(file, original);
        }
    }

    // A pause ends the session and a resume starts the next; a pause over a minute loads the start scenes again
    // (the screen shows meanwhile).
    [Fact]
    public void PauseEndsTheSessionAndALongPauseResyncs()
    {
        using (var play = InMenu())
        {
            play.Run("pause");
            Assert.Null(GameManager.CurrentSession);
            Assert.Contains("id:\"SessionEventEnd\"", play.Log);
            play.Run("resume");
            Assert.NotNull(GameManager.CurrentSession);
            play.Run("step 30");
            Assert.Equal(2, GameManager.Player.Starts);

            int sessions = GameManager.Player.Analytics.AppSessions, exceptions = CardsTests.Exceptions(play);
            play.Run("pause\nstep " + (int)(61 / Engine.FrameTime) + "\nresume\nshow\nstep 60");
            Assert.Equal(exceptions, CardsTests.Exceptions(play));
            Assert.Equal(sessions + 1, GameManager.Player.Analytics.AppSessions);
            Assert.Equal(3, GameManager.Player.Starts);
        }
    }

    // The Log tab lists the next dragons, from island 1's (a tap on one says where it waits); once level 8 is won
    // its dragon is the defeated one and island 2's is next; tapping the defeated one opens its details and clears its
    // "new" mark.
    [Fact]
    public void DragonLogListsNextAndDefeatedDragons()
    {
        using (var play = InMenu())
        {
            play.Run("click Log\nstep 10");
            Assert.Contains("button NextMonsterCard#1 \"Meadow Dragon\"", play.Show());
            play.Run("click NextMonsterCard#1\nstep 10");
            Assert.Contains(Object.FindObjectsOfType<FloatingLabel>(), label => label.text.text == "next_dragons_label".LocalizedString());
            play.Run("click Map\nstep 10");
            LevelTests.Won(7);
            LevelTests.Start(play, 8);
            LevelTests.Win(play);
            LevelTests.Continue(play);
            play.Run("click Log\nstep 10");
            string shown = play.Show();
            Assert.Contains("button NextMonsterCard \"Mist Dragon\"", shown);
            Assert.Contains("button DefeatedMonsterCard", shown);
            Monster dragon = GameManager.Player.DefeatedMonsters.Single();
            Assert.True(dragon.IsNew);
            play.Run("click DefeatedMonsterCard\nstep 30");
            Assert.False(dragon.IsNew);
            Assert.NotNull(Object.FindObjectOfType<MonsterDetailsPopupContentView>().transform.parent);
        }
    }

    // The settings popup's music and sound buttons switch the volumes off and on, and are kept for the next start.
    [Fact]
    public void SettingsTogglesPersistAcrossARestart()
    {
        using (var play = InMenu())
        {
            play.Run("click SettingsButton\nstep 30\nclick MusicButton\nclick SoundButton\nstep 5");
            Assert.False(GamePrefs.MusicEnabled);
            Assert.False(GamePrefs.SoundEnabled);
            Assert.Equal(0f, GameManager.Sound.BGVolume);
            Assert.Equal(0f, GameManager.Sound.FXVolume);
            play.Run("quit");
            Restart(play);
            Assert.False(GamePrefs.MusicEnabled);
            Assert.Equal(0f, GameManager.Sound.FXVolume);
            play.Run("click SettingsButton\nstep 30\nclick MusicButton\nstep 5");
            Assert.True(GamePrefs.MusicEnabled);
            Assert.Equal(1f, GameManager.Sound.BGVolume);
        }
    }

    // Rule: for an underage player the settings hide the containers of the consent and sign-in buttons, labels
    // and all. The player ID button says the ID is copied.
    [Fact]
    public void UnderageSettingsHideConsentAndSignIn()
    {
        using (var play = InMenu("step 10\nchoose _MonthDropDown 3\nchoose _YearDropDown 8\nclick TitlePopupButton\nstep 30"))
        {
            play.Run("click SettingsButton\nstep 30");
            Assert.True(Object.FindObjectOfType<SettingsPopupContentView>().MusicButton.isActiveAndEnabled);
            Assert.DoesNotContain(Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.isActiveAndEnabled && new[] { "ConsentButton", "FacebookButton", "GooglePlayButton" }.Contains(b.name));
            play.Run("click UUIDButton\nstep 5");
            Assert.DoesNotContain("connect".LocalizedString(), play.Show());
            Assert.Contains("player_id_copied".LocalizedString(), play.Show());
        }
    }

    // With no saved language the system's is picked over the first; a saved one is picked at the start, and a key it
    // lacks shows as the key; the settings' language button moves to the next language, saves it, and the labels follow.
    [Fact]
    public void LanguageIsPickedAndToggled()
    {
        using (var play = InMenu())
        {
            var german = new Language { name = "Deutsch", systemName = "German", values = new[] { new LocalizedString { key = "on", value = "Ein" } } };
            Restart(play, () =>
            {
                Resources.Load<LocalizationData>("Localization").languages.Insert(0, german);
                File.Delete(Path.Combine(play.Dir, "PlayerPrefs.json"));
            });
            Assert.Equal("English", GameManager.Localization.SelectedLanguage.name);
            Restart(play, () =>
            {
                Resources.Load<LocalizationData>("Localization").languages.Insert(0, german);
                PlayerPrefs.SetString("Language", "Deutsch");
            });
            Assert.Equal("Deutsch", GameManager.Localization.SelectedLanguage.name);
            Assert.Equal("off", "off".LocalizedString());
            play.Run("click SettingsButton\nstep 30");
            TMPro.TextMeshProUGUI label = Object.FindObjectOfType<SettingsPopupContentView>().MusicButtonLabelLocal.TextComponent;
            Assert.Equal("Ein", label.text);
            play.Run("click LanguageButton\nstep 1");
            Assert.Equal("English", GameManager.Localization.SelectedLanguage.name);
            Assert.Equal("English", PlayerPrefs.GetString("Language"));
            Assert.Equal("On", label.text);
        }
    }

    // A named effect plays its clip on a free effect source at its volume, up to 24 at once; a name the settings
    // lack plays nothing; the menu music fades in on a background source from the start and loops; music started
    // without a fade right after a faded change plays on.
    [Fact]
    public void SoundPlaysNamedSounds()
    {
        using (var play = new Play())
        {
            Sound sound = GameManager.Sound;
            AudioSource[] fx = sound.gameObject.GetComponentsInChildren<AudioSource>().Where(s => s.name.StartsWith("fx")).ToArray();
            play.Run("step 30");
            Assert.DoesNotContain(fx, s => s.isPlaying);
            sound.Play("No Such Sound");
            Assert.DoesNotContain(fx, s => s.isPlaying);

            sound.Play(Sound.UI_ButtonDown);
            AudioSource played = Assert.Single(fx, s => s.isPlaying);
            Assert.Equal("Effect", played.clip.name);
            Assert.Equal(sound.FXVolume, played.volume);
            for (int i = 0; i < 30; i++)
                sound.Play(Sound.Enemy_TakeDamage);
            Assert.Equal(24, fx.Count(s => s.isPlaying));

            // The main menu's music has played since the start.
            AudioSource bg = Assert.Single(sound.gameObject.GetComponentsInChildren<AudioSource>(), s => s.name.StartsWith("bg") && s.isPlaying);
            Assert.Contains(bg.clip, SoundSettings.Get().Sounds.Single(s => s.Name == Sound.BG_Menu).Sounds);
            Assert.True(bg.loop);
            Assert.Equal(sound.BGVolume, bg.volume);

            sound.Play(Sound.BG_Lose);
            sound.Play(Sound.BG_Win, false);
            play.Run("step 30");
            Assert.Single(sound.gameObject.GetComponentsInChildren<AudioSource>(), s => s.name.StartsWith("bg") && s.isPlaying);
        }
    }

    // With notifications allowed, a pause schedules the 72-hour reminder, and the energy one only when more than
    // three energy are missing; a resume cancels them.
    [Fact]
    public void PauseSchedulesNotifications()
    {
        using (var play = new Play())
        {
            GameManager.Get.RegisterForLocalNotifications(true);
            GameManager.PlayerManager.SubtractEnergy(3);
            play.Run("pause");
            Assert.Single(GameManager.Player.Notifications);
            play.Run("resume");
            Assert.Empty(GameManager.Player.Notifications);
            GameManager.PlayerManager.SubtractEnergy(1);
            play.Run("pause");
            Assert.Equal(2, GameManager.Player.Notifications.Count);
        }
    }

    // Gems and the last tutorial step report their achievements; not signed in, nothing is uploaded or kept.
    [Fact]
    public void AchievementsStayUnsentWhenNotSignedIn()
    {
        using (var play = new Play())
        {
            GameManager.PlayerManager.AddDiamonds(10);
            Set(GameManager.Player, "TutsPlayed", Config.MaxTutorialStep - 1);
            Assert.Equal(Config.MaxTutorialStep, GameManager.Get.IncrementTutorialStep());
            Assert.Contains("Failed updating achievement " + Achievement.RAINING_GEMS + ": Not authenticated", play.Log);
            Assert.Contains("Failed updating achievement " + Achievement.FAST_LEARNER + ": Not authenticated", play.Log);
            Assert.Empty(GameManager.Player.Achievements);
        }
    }

    // A tracked event is flattened to string pairs for the event logger: nested names joined with dots and
    // indexes, JSON names kept, nulls left out; a level start goes to the combat log file, written out when the game
    // manager goes; with the file held by another program the level still starts.
    [Fact]
    public void TrackedEventsAreFlattened()
    {
        using (var play = new Play())
        {
            GameManager.Get.TrackQuestStatus(1);
            Assert.Contains("[TrackKiloo] id:\"LogQuestStatusEvent\"", play.Log);

            var match = new Game.Events.MatchEvent { CoinsGems = 5, LevelIndex = 3 };
            match.Init();
            var flat = GameManager.Get.FlattenJSON(match);
            Assert.Equal("5", flat["Coins_gems"]);
            Assert.Equal("3", flat["LevelIndex"]);
            Assert.Equal(GameManager.Player.UUID, flat["Name"]);
            Assert.False(flat.ContainsKey("RewardIDs"));

            flat = GameManager.Get.FlattenJSON(new { a = new { b = 1 }, x = new object[] { true, null, new { y = "z" } } });
            Assert.Equal(new[] { "a.b=1", "x[0]=true", "x[2].y=z" }, flat.Select(p => p.Key + "=" + p.Value).OrderBy(p => p));

            play.Run(LevelTests.CloseStory + "\nstep 50\nquit");
            Assert.Contains($"Level {Config.TutorialMinLevel} started", File.ReadAllText(Path.Combine(play.Dir, "CombatLog.txt")));
            using (File.Open(Path.Combine(play.Dir, "CombatLog.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
                Restart(play, null, "step 40\n" + LevelTests.CloseStory + "\nstep 50");
            Assert.NotNull(GameManager.LevelState);
        }
    }

    // Debug build: the settings' DEBUG button opens the debug menu; its gold entry adds gold and "Unlock all levels"
    // completes the levels, beats the dragons and reloads the scene.
    [Fact]
    public void DebugMenuAddsGoldAndUnlocksAllLevels() => InDebugMenu(play =>
    {
        int gold = GameManager.Player.Gold;
        play.Run("type \"Gold amount\" 500\nclick EntryButton#4");
        Assert.Equal(gold + 500, GameManager.Player.Gold);

        play.Run("click \"Unlock all levels\"\nstep 30");
        Assert.True(GameManager.PlayerManager.IsLevelCompleted(8));
        Assert.Equal(2, GameManager.Player.DefeatedMonsters.Count);
        Assert.Equal(gold + 500, SavedPlayer(GameManager.Model.SavePath).Gold);
    });

    // Debug build: the debug menu's "Show Rate Us" opens the rate-us popup, which asks for a rating; its yes
    // opens the rate address and records, saved, that the player was asked.
    [Fact]
    public void RateUsYesOpensTheRateAddress() => InDebugMenu(play =>
    {
        play.Run("click \"Show Rate Us\"\nstep 30");
        Assert.Contains("_DescriptionLabel: " + "rate_us_d".LocalizedString(), play.Show());
        var lines = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (line, stack, type) => lines.Add(line);
        Application.logMessageReceived += log;
        play.Run("click TitlePopupButton\nstep 30");
        Application.logMessageReceived -= log;
        Assert.Contains("OpenURL: " + Config.RateURL, lines);
        object asked = typeof(TutorialProgress).GetField("Progress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(SavedPlayer(GameManager.Model.SavePath).TutorialProgress);
        Assert.Contains("RateUsIntroduced", asked.ToString());
    });

    /// <summary>A debug build's player past the tutorial, with the debug menu opened by the settings' DEBUG button.</summary>
    static void InDebugMenu(Action<Play> test)
    {
        Engine.DebugBuild = true;
        try
        {
            using (var play = InMenu())
            {
                play.Run("click SettingsButton\nstep 30\nclick DEBUG\nstep 30");
                test(play);
            }
        }
        finally
        {
            Engine.DebugBuild = false;
        }
    }

    // Debug build: an exception captures a screenshot, asks for a note in the crash popup and posts the report
    // (screenshot, log, note) to the bug report address on this machine.
    [Fact]
    public void CrashReportIsPostedWithTheNote()
    {
        using (var listener = new System.Net.HttpListener())
        {
            listener.Prefixes.Add(Config.BugReportURL + "/");
            listener.Start();
            var bodies = new System.Collections.Concurrent.ConcurrentQueue<string>();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    bodies.Enqueue(new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.Close();
                }
            });
            Engine.DebugBuild = true;
            try
            {
                using (var play = new Play())
                {
                    // A launch starts with no report in progress (an earlier test's may be left waiting on its popup).
                    typeof(Log).GetField("m_CurrentlySendingBugReport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
                    Debug.LogException(new InvalidOperationException("boom"));
                    play.Run("step 40\ntype textField it broke\nclick TitlePopupButton\nstep 5");
                    Assert.True(File.Exists(Path.Combine(play.Dir, "screenshot.png")));
                    Assert.Contains(bodies, b => b.Contains("name=note") && b.Contains("it broke") && b.Contains("filename=game.log") && b.Contains("boom"));
                    Assert.Contains("Success sending bug report!", play.Log);
                }
            }
            finally
            {
                Engine.DebugBuild = false;
            }
        }
    }

    // Escape on the main menu asks (not while a popup is open: it closes the settings alone); no closes the
    // question, yes quits the app. E asks nothing in a release build.
    [Fact]
    public void EscapeAsksAndQuits()
    {
        using (var play = InMenu())
        {
            play.Run("click SettingsButton\nstep 30\nkey Escape\nstep 30");
            Assert.DoesNotContain("Quit the game?", play.Show());
            play.Run("key Escape\nstep 30\nclick No\nstep 30");
            Assert.False(GameManager.PopupManager.IsPopupOpen());
            Assert.False(Engine.QuitRequested);
            // E asks to reset the boosters in a debug build alone.
            play.Run("key E\nstep 30");
            Assert.False(GameManager.PopupManager.IsPopupOpen());
            play.Run("key Escape\nstep 30\nclick Yes\nstep 1");
            Assert.True(Engine.QuitRequested);
        }
    }

    /// <summary>A player past the tutorial, started again on the main menu.</summary>
    static Play InMenu(string ageGate = null)
    {
        var play = ageGate == null ? new Play() : new Play(ageGate);
        Set(GameManager.Player, "TutsPlayed", Config.MaxTutorialStep);
        GameManager.PlayerManager.Save();
        Restart(play);
        return play;
    }
}
