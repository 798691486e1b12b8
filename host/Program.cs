using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
        /// Runs the commands, one a line: step [N]; show; click NAME; choose NAME N; type NAME TEXT; touch P; drag P P...;
        /// key NAME; pause; resume; quit. NAME is an active control's object name, the end of its path ("popup/button") or
        /// its label as show prints it ("..." when it has spaces), with #N for the Nth of several in show's order (else
        /// the last); P is "x,y" in screen pixels or "@column,row" on the board. The end of the commands quits as quit does.
        /// </summary>
        public static int Run(TextReader commands)
        {
            Boot();
            for (string line; !Engine.QuitRequested && (line = commands.ReadLine()) != null;)
                if (!Command(line))
                    break;
            Engine.Quit();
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
            {
                Engine.Quit();
                return false;
            }
            Action command;
            try
            {
                command = Parse(w, string.Join(" ", w.Skip(1)));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException || e is ArgumentException)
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

        static Action Parse(string[] w, string args)
        {
            switch (w[0])
            {
                case "step":
                    int frames = w.Length > 1 ? int.Parse(w[1]) : 1;
                    return () => Engine.Step(frames);
                case "show":
                    return Show.Print;
                case "click":
                    // As the event system does, every click handler on the control's object hears the click.
                    IPointerClickHandler[] targets = Control<Selectable>(args, c => c is Button || c is Toggle, out _).GetComponents<IPointerClickHandler>();
                    return () => Array.ForEach(targets, t => t.OnPointerClick(new PointerEventData(EventSystem.current)));
                case "choose":
                    Dropdown dropdown = Control<Dropdown>(args, null, out string option);
                    int entry = int.Parse(option);
                    return () => dropdown.value = entry;
                case "type":
                    InputField input = Control<InputField>(args, null, out string text);
                    return () => input.text = text;
                case "touch":
                case "drag":
                    Vector3[] points = w.Skip(1).Select(Point).ToArray();
                    return () => Press(points);
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(w[1]);
                    return () =>
                    {
                        Engine.SetKey(key, true);
                        Engine.Step();
                        Engine.SetKey(key, false);
                        Engine.Step();
                    };
                case "pause":
                    // As a phone going to the background: focus lost, then paused; coming back the other way round.
                    return () =>
                    {
                        Engine.SendApplicationFocus(false);
                        Engine.SendApplicationPause(true);
                    };
                case "resume":
                    return () =>
                    {
                        Engine.SendApplicationPause(false);
                        Engine.SendApplicationFocus(true);
                    };
                default:
                    throw new FormatException("unknown command " + w[0]);
            }
        }

        /// <summary>
        /// Presses at the first point, moves through the others (a frame each) and lets go. As the event system does for
        /// the topmost UI under the first point, its pointer-down/up handler hears the press and release, and its drag
        /// handler (a scroll view) the moves.
        /// </summary>
        static void Press(Vector3[] points)
        {
            var data = new PointerEventData(EventSystem.current);
            Transform pressed = Handler<IPointerDownHandler>(points[0]), dragged = Handler<IDragHandler>(points[0]);
            Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            Vector3 last = points[0];
            foreach (Vector3 p in points)
            {
                if (dragged != null && p != last)
                {
                    data.delta = p - last;
                    if (!data.dragging)
                        Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
                    data.dragging = true;
                    Send<IDragHandler>(dragged, h => h.OnDrag(data));
                }
                last = p;
                Engine.SetMouse(p, true);
                Engine.Step();
            }
            Engine.SetMouse(last, false);
            Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (data.dragging)
                Send<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            Engine.Step();
        }

        /// <summary>
        /// The topmost (last in show's order) active UI object under the screen point that has a handler of the kind; none
        /// on a tile of the board, which takes the touch first (the UI's placeholder rects stretch over the whole screen).
        /// </summary>
        static Transform Handler<T>(Vector3 point) where T : class =>
            Camera.main is Camera cam && Physics2D.OverlapPoint(cam.ScreenToWorldPoint(point), 1 << LayerMask.NameToLayer("Tiles")) ? null
            : Show.Shown().LastOrDefault(t => t is RectTransform rect && t.GetComponents<T>().Length > 0 && !Blocked(t)
                && RectTransformUtility.RectangleContainsScreenPoint(rect, point, Camera.main));

        static bool Blocked(Transform t) => t != null && (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts) || Blocked(t.parent));

        static void Send<T>(Transform target, Action<T> call) where T : class
        {
            if (target != null)
                Array.ForEach(target.GetComponents<T>(), call);
        }

        static readonly Regex Target = new Regex(@"^(""(?<name>[^""]*)""|(?<name>[^\s#]+))(#(?<n>\d+))?\s*(?<rest>.*)$");

        /// <summary>The control of show's list that the name (with #N the Nth match, else the last of the kind) points to; rest is what follows it.</summary>
        static T Control<T>(string args, Func<T, bool> kind, out string rest) where T : Selectable
        {
            Match m = Target.Match(args);
            string name = m.Groups["name"].Value;
            rest = m.Groups["rest"].Value;
            List<Selectable> found = Show.Controls().Where(c => Path(c.transform).EndsWith("/" + name) || Show.Label(c) == name).ToList();
            Selectable pick = m.Groups["n"].Success ? found.ElementAtOrDefault(int.Parse(m.Groups["n"].Value) - 1)
                : found.LastOrDefault(c => c is T t && (kind == null || kind(t)));
            return pick is T control && (kind == null || kind(control)) ? control : throw new KeyNotFoundException("no active control " + args);
        }

        static string Path(Transform t) => t == null ? "" : Path(t.parent) + "/" + t.name.Replace("(Clone)", "");

        static Vector3 Point(string text)
        {
            float[] xy = text.TrimStart('@').Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (!text.StartsWith("@"))
                return new Vector3(xy[0], xy[1]);
            Tile tile = GameManager.LevelState?.board.GetTile((int)xy[0], (int)xy[1]) ?? throw new KeyNotFoundException("no tile " + text);
            return Show.ScreenPoint(tile.transform.position);
        }

        /// <summary>Prints the game's log lines (Log.d/w/e go through UberLogger).</summary>
        sealed class ConsoleLog : ILogger
        {
            public void Log(LogInfo info) => (info.Severity == LogSeverity.Message ? Console.Out : Console.Error)
                .WriteLine(info.Severity == LogSeverity.Message ? info.Message : info.Severity + ": " + info.Message);
        }
    }
}
