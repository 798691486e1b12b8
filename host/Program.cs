using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UberLogger;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The start outside the engine: loads "LoadingPreload", then steps frames and feeds the player's typed commands
    /// (from a file named on the command line, else standard input) to the game, printing its log.
    /// Options: --data DIR (Application.persistentDataPath; else GAME_PERSISTENT_DATA_PATH), --debug (a debug build).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data")
                    Engine.PersistentDataPath = args[++i];
                else if (args[i] == "--debug")
                    Engine.DebugBuild = true;
                else
                    file = args[i];
            }
            using (TextReader commands = file != null ? File.OpenText(file) : Console.In)
                return Run(commands);
        }

        /// <summary>
        /// Runs the commands, one a line: step [N]; click NAME; choose NAME N; type NAME TEXT; touch P; drag P P...; quit.
        /// NAME is an active control's object name or the end of its path ("popup/button"); P is "x,y" in screen pixels
        /// or "@column,row" on the board. The end of the commands quits as quit does.
        /// </summary>
        public static int Run(TextReader commands)
        {
            Boot();
            for (string line; !Engine.QuitRequested && (line = commands.ReadLine()) != null;)
                if (!Command(line))
                    break;
            if (!Engine.QuitRequested)
                Engine.SendApplicationQuit();
            return 0;
        }

        /// <summary>Loads the first scene; the commands then drive the game.</summary>
        public static void Boot()
        {
            UberLogger.Logger.AddLogger(new ConsoleLog(), false);
            // GameManager's references stay null in its prefab: InitInScene fills them.
            Engine.AutoWire = f => f.DeclaringType != typeof(GameManager);
            Engine.SceneBuilder = Scenes.Build;
            SceneManager.LoadScene("LoadingPreload");
            Engine.Step();
        }

        /// <summary>Runs one command line; false for quit.</summary>
        public static bool Command(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
                return true;
            Console.WriteLine("> " + line);
            if (w[0] == "quit")
                return false;
            Action command;
            try
            {
                command = Parse(w);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException)
            {
                Console.WriteLine("? " + e.Message);
                return true;
            }
            try
            {
                command();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        static Action Parse(string[] w)
        {
            switch (w[0])
            {
                case "step":
                    int frames = w.Length > 1 ? int.Parse(w[1]) : 1;
                    return () => Engine.Step(frames);
                case "click":
                    // As the event system does, every click handler on the control's object hears the click.
                    IPointerClickHandler[] targets = Control<Selectable>(w[1], c => c is Button || c is Toggle).GetComponents<IPointerClickHandler>();
                    return () => Array.ForEach(targets, t => t.OnPointerClick(new PointerEventData(EventSystem.current)));
                case "choose":
                    Dropdown dropdown = Control<Dropdown>(w[1]);
                    int entry = int.Parse(w[2]);
                    return () => dropdown.value = entry;
                case "type":
                    InputField input = Control<InputField>(w[1]);
                    return () => input.text = string.Join(" ", w.Skip(2));
                case "touch":
                case "drag":
                    Vector3[] points = w.Skip(1).Select(Point).ToArray();
                    Vector3 end = points[points.Length - 1];
                    return () =>
                    {
                        foreach (Vector3 p in points)
                        {
                            Engine.SetMouse(p, true);
                            Engine.Step();
                        }
                        Engine.SetMouse(end, false);
                        Engine.Step();
                    };
                default:
                    throw new FormatException("unknown command " + w[0]);
            }
        }

        /// <summary>The last made active control of the type whose name or path ends with the name.</summary>
        static T Control<T>(string name, Func<T, bool> kind = null) where T : Selectable
        {
            T found = Object.FindObjectsOfType<T>().LastOrDefault(c => c.isActiveAndEnabled && (kind == null || kind(c)) && Path(c.transform).EndsWith("/" + name));
            return found ?? throw new KeyNotFoundException("no active " + typeof(T).Name + " " + name);
        }

        static string Path(Transform t) => t == null ? "" : Path(t.parent) + "/" + t.name.Replace("(Clone)", "");

        static Vector3 Point(string text)
        {
            float[] xy = text.TrimStart('@').Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (!text.StartsWith("@"))
                return new Vector3(xy[0], xy[1]);
            Tile tile = GameManager.LevelState?.board.GetTile((int)xy[0], (int)xy[1]) ?? throw new KeyNotFoundException("no tile " + text);
            Camera cam = Camera.main;
            Vector3 local = cam.transform.InverseTransformPoint(tile.transform.position);
            float halfH = cam.orthographicSize, halfW = halfH * cam.pixelWidth / cam.pixelHeight;
            return new Vector3((local.x / halfW + 1f) / 2f * cam.pixelWidth, (local.y / halfH + 1f) / 2f * cam.pixelHeight);
        }

        /// <summary>Prints the game's log lines (Log.d/w/e go through UberLogger).</summary>
        sealed class ConsoleLog : ILogger
        {
            public void Log(LogInfo info) => (info.Severity == LogSeverity.Message ? Console.Out : Console.Error)
                .WriteLine(info.Severity == LogSeverity.Message ? info.Message : info.Severity + ": " + info.Message);
        }
    }
}
