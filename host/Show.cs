using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The screen as text (the show command): the active controls and texts of the UI and the floating messages in the
    /// order of the scene's tree (menu pages other than the one shown left out), the board and the battle during a level,
    /// the level nodes on the map (while the main camera is on). Controls() is the list that click, choose and type pick from.
    /// </summary>
    public static class Show
    {
        public static void Print()
        {
            List<Selectable> controls = Controls().ToList();
            var labels = new HashSet<Transform>(controls.Select(LabelText).Where(t => t != null));
            foreach (Transform t in Shown())
            {
                Selectable c = Control(t);
                if (c != null)
                    Console.WriteLine($"{Kind(c)} {Name(c, controls)} \"{Label(c)}\"{State(c)}");
                else if (!labels.Contains(t) && !string.IsNullOrWhiteSpace(Text(t)))
                    Console.WriteLine($"{Clean(t.name)}: {Text(t).Replace('\n', ' ')}");
                else if (t.GetComponents<Image>().FirstOrDefault(i => i.enabled)?.sprite is Sprite art && !string.IsNullOrEmpty(art.name))
                    Console.WriteLine($"{Clean(t.name)}: image {art.name}");
            }
            LevelState level = GameManager.Get != null ? GameManager.LevelState : null;
            if (level?.board != null && level.board.isActiveAndEnabled)
                Level(level);
            MapView map = Object.FindObjectOfType<MapView>();
            if (map != null && Camera.main != null && GameManager.MainMenu.TabBarController.SelectedIndex == (int)MainMenuView.Tab.Island)
                foreach (LevelView node in Object.FindObjectsOfType<LevelView>().Where(v => v.level != null))
                {
                    Vector3 p = ScreenPoint(node.level.transform.position + Vector3.down * 0.75f);
                    if (p.x >= 0 && p.x <= UnityEngine.Screen.width && p.y >= 0 && p.y <= UnityEngine.Screen.height)
                        Console.WriteLine($"level {node.index}: {p.x:0},{p.y:0}");
                }
        }

        /// <summary>The active buttons, toggles, dropdowns and input fields on the screen, in show's order.</summary>
        public static IEnumerable<Selectable> Controls() => Shown().Select(Control).Where(c => c != null);

        /// <summary>A control's label: the first text on it or under it.</summary>
        public static string Label(Selectable c) => LabelText(c) is Transform t ? Text(t).Replace('\n', ' ') : "";

        /// <summary>Where a world point is on the screen (pixels), through the main camera.</summary>
        public static Vector3 ScreenPoint(Vector3 world)
        {
            Camera cam = Camera.main;
            Vector3 local = cam.transform.InverseTransformPoint(world);
            float halfH = cam.orthographicSize, halfW = halfH * cam.pixelWidth / cam.pixelHeight;
            return new Vector3((local.x / halfW + 1f) / 2f * cam.pixelWidth, (local.y / halfH + 1f) / 2f * cam.pixelHeight);
        }

        /// <summary>The active objects, depth first from the scene's roots, without the menu pages not shown.</summary>
        public static IEnumerable<Transform> Shown()
        {
            MainMenu menu = GameManager.Get != null ? GameManager.MainMenu : null;
            var hidden = new HashSet<GameObject>();
            if (menu != null && menu.TabBarController != null)
                for (int i = 0; i < menu.MenuList.Length; i++)
                    if (i != menu.TabBarController.SelectedIndex && menu.ContentAtIndex(i) is GameObject page)
                        hidden.Add(page);
            return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => Tree(t, hidden));
        }

        static IEnumerable<Transform> Tree(Transform t, HashSet<GameObject> hidden)
        {
            if (!t.gameObject.activeSelf || hidden.Contains(t.gameObject))
                yield break;
            yield return t;
            for (int i = 0; i < t.childCount; i++)
                foreach (Transform c in Tree(t.GetChild(i), hidden))
                    yield return c;
        }

        static Selectable Control(Transform t) =>
            t.GetComponents<Selectable>().FirstOrDefault(c => c.isActiveAndEnabled && (c is Button || c is Toggle || c is Dropdown || c is InputField));

        static string Kind(Selectable c) => c is Toggle ? "toggle" : c is Dropdown ? "dropdown" : c is InputField ? "input" : "button";

        static string Clean(string name) => name.Replace("(Clone)", "");

        /// <summary>The control's object name, with #N when several shown controls have it.</summary>
        static string Name(Selectable c, List<Selectable> controls)
        {
            string name = Clean(c.name);
            List<Selectable> same = controls.Where(o => Clean(o.name) == name).ToList();
            return same.Count > 1 ? name + "#" + (same.IndexOf(c) + 1) : name;
        }

        static string State(Selectable c)
        {
            string state = c is Toggle toggle ? (toggle.isOn ? " on" : " off") : c is InputField input ? $" = \"{input.text}\"" : "";
            bool blocked = false;
            for (Transform t = c.transform; t != null; t = t.parent)
                blocked |= t.GetComponents<CanvasGroup>().Any(g => g.enabled && (!g.interactable || !g.blocksRaycasts));
            return state + (!c.interactable || blocked ? " (disabled)" : "");
        }

        static Transform LabelText(Selectable c) => Tree(c.transform, new HashSet<GameObject>()).FirstOrDefault(t => !string.IsNullOrWhiteSpace(Text(t)));

        /// <summary>The text of a UI text or a floating message (a world text, while not faded out) on the object, rich-text tags left out (GetComponents: GetComponent would give a blank the part).</summary>
        static string Text(Transform t)
        {
            string text = t.GetComponents<Text>().FirstOrDefault(x => x.enabled)?.text
                ?? t.GetComponents<TMP_Text>().FirstOrDefault(x => x.enabled && (x is TextMeshProUGUI || x.color.a > 0f && t.parent != null && t.parent.GetComponents<FloatingLabel>().Any()))?.text;
            return text == null ? null : Regex.Replace(text, "<[^>]*>", "");
        }

        /// <summary>The board, a row a line from the top, and the heroes and the monsters of the wave.</summary>
        static void Level(LevelState level)
        {
            Board board = level.board;
            Console.WriteLine("board (@column,row; row 0 at the bottom; # block, * special, | and -- walls):");
            var specials = new List<string>();
            for (int y = board.height - 1; y >= 0; y--)
            {
                string row = $"{y,2} ", under = "   ";
                for (int x = 0; x < board.width; x++)
                {
                    Tile tile = board.GetTile(x, y);
                    TileSide walls = board.IsWalled(x, y);
                    row += Cell(tile) + ((walls & TileSide.Right) != 0 ? "|" : " ");
                    under += (walls & TileSide.Bottom) != 0 ? "-- " : "   ";
                    if (tile != null && tile.stone && tile.stone.type != StoneType.Normal)
                        specials.Add($"@{x},{y} {tile.stone.type}");
                }
                Console.WriteLine(row.TrimEnd());
                if (y > 0 && under.Trim() != "")
                    Console.WriteLine(under.TrimEnd());
            }
            Console.WriteLine("   " + string.Concat(Enumerable.Range(0, board.width).Select(x => $"{x,-3}")).TrimEnd());
            if (specials.Count > 0)
                Console.WriteLine("specials: " + string.Join(", ", specials));
            Battle battle = level.battle;
            if (battle?.enemies == null)
                return;
            foreach (Hero hero in battle.heroes.Where(h => h != null))
                Console.WriteLine($"hero {hero.CurrentID} {hero.color}: health {hero.CurrentHealth}/{hero.Health}, charge {hero.Charge:0.#}" +
                    (hero.IsDead() ? $", dead {hero.CurrentDeathCount} turns" : ""));
            if (battle.currentWave < battle.enemies.Length)
                foreach (Enemy enemy in battle.enemies[battle.currentWave].Where(e => e && !e.IsDead()))
                    Console.WriteLine($"monster {enemy.Definition.name} (wave {battle.currentWave + 1}/{battle.enemies.Length}): health {enemy.CurrentHealth}/{enemy.Health}, turns {enemy.CurrentTurn}");
        }

        /// <summary>Two characters: the stone's colour (a letter; * for several) or # for a block with its hits, and a mark for a special stone.</summary>
        static string Cell(Tile tile)
        {
            if (tile == null)
                return "  ";
            BoardObject stone = tile.stone;
            if (!stone)
                return ". ";
            if (tile.HasBlock())
                return "#" + ((uint)(stone.Flags & BOFlags.Level) >> (int)BOFlags.LevelShift);
            StoneColor color = tile.GetColor();
            string letter = Enum.IsDefined(typeof(StoneColor), color) && color != StoneColor.Null ? color.ToString().Substring(0, 1) : "*";
            return letter + (stone.type == StoneType.Normal ? " " : "*");
        }
    }
}
