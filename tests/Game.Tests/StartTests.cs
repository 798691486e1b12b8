using System;
using System.IO;
using Game.Model;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests that drive it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    // The start through the host's own scenes: a new player answers the age gate, reaches the Game scene with the
    // first tutorial step (the story) begun, the event logger's session started with no pause (Start's resume goes
    // straight to the session's first event), and is saved; a second run loads that player and counts one more start.
    [Fact]
    public void NewPlayerIsSavedAndLoadedBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
        try
        {
            Engine.Reset();
            Engine.PersistentDataPath = dir;
            Assert.Equal(0, Host.Program.Run(new StringReader("step 10\nchoose _MonthDropDown 3\nchoose _YearDropDown 20\nclick TitlePopupButton\nstep 30\nquit\n")));
            Assert.Equal(1, Saved(dir).Starts);
            Assert.Equal(0, Saved(dir).TutsPlayed);
            Assert.Contains("StartTutorialStep | step = 0", File.ReadAllText(Path.Combine(dir, "game.log")));
            Assert.DoesNotContain("[EXCEPTION]", File.ReadAllText(Path.Combine(dir, "game.log")));
            Assert.Matches("OnResume\r?\n[^\n]*id:\"SessionEventStart\"", File.ReadAllText(Path.Combine(dir, "game.log")));

            Engine.Reset();
            Engine.PersistentDataPath = dir;
            Host.Program.Run(new StringReader("step 40\n"));
            Assert.Equal(2, Saved(dir).Starts);
        }
        finally
        {
            Engine.Reset();
            Directory.Delete(dir, true);
        }
    }

    static Player Saved(string dir) => Model.PlayerFromBytes(File.ReadAllBytes(Path.Combine(dir, "player.sav")));
}
