using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A game started through the host's own scenes in a fresh data folder, for the job tests: a new player past the
/// age gate in the Game scene. Dispose resets the engine and deletes the folder.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));

    public Play(string commands = "step 10\nchoose _MonthDropDown 3\nchoose _YearDropDown 20\nclick TitlePopupButton\nstep 30")
    {
        Engine.Reset();
        Engine.PersistentDataPath = Dir;
        Host.Program.Boot();
        Run(commands);
    }

    /// <summary>Host commands, one a line (step N, click NAME, touch P, drag P P ...).</summary>
    public void Run(string commands)
    {
        foreach (string line in commands.Split('\n'))
            Host.Program.Command(line);
    }

    public string Log => File.ReadAllText(Path.Combine(Dir, "game.log"));

    /// <summary>What the show command prints.</summary>
    public string Show()
    {
        TextWriter console = Console.Out;
        var screen = new StringWriter();
        Console.SetOut(screen);
        try
        {
            Run("show");
        }
        finally
        {
            Console.SetOut(console);
        }
        return screen.ToString();
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(Dir))
            Directory.Delete(Dir, true);
    }
}
