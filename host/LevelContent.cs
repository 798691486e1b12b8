using System;
using System.Collections.Generic;
using System.Linq;
using Game.Container;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The catalogue entries a level asks for (island assets, backgrounds, tiles, stones, heroes, monsters, battle parts):
    /// each a prefab named as the code asks, carrying the component its caller takes from it; Engine.AutoWire fills
    /// their references with blanks. Children are added only where the code looks them up by name or index.
    /// </summary>
    public static class LevelContent
    {
        static ContentManager content;

        public static void Add(ContentManager to)
        {
            content = to;
            // A wall's sprite is its side's entry for its level (-1, unbreakable, up to 2).
            for (int island = 0; island <= Config.NumIslands; island++)
            {
                IslandAssets assets = Item<IslandAssets>(Config.AssetStringForIsland(island));
                assets.WallTopLevels = assets.WallRightLevels = assets.WallBottomLevels = assets.WallLeftLevels = new Sprite[4];
            }
            for (int island = 1; island <= Config.NumIslands; island++)
                Background("BGDefault" + island);

            Tile tile = Item<Tile>("EmptyTile", "Sprite", "AnimSprite");
            tile.emptySprites = new Sprite[2];
            tile.gameObject.AddComponent<Collider2D>().size = new Vector2(Config.TileSizeX, Config.TileSizeY);
            Item<Wall>("Wall", "Sprite", "AnimSprite");
            Item<LineRenderer>("Line");
            TileParticles particles = Item<TileParticles>("TileParticles", "aroundBomb");
            particles.aroundBomb = particles.transform.Find("aroundBomb").GetComponent<SpriteRenderer>();
            Child(particles.aroundBomb.gameObject, "PS").AddComponent<ParticleSystem>();

            // Blocks by their type's asset name; the type tells the battle a block from a stone.
            foreach (var block in new[] { (StoneType.NonDestroyableBlock, 0), (StoneType.Block, 1), (StoneType.DoubleBlock, 2), (StoneType.TripleBlock, 3) })
                Block<NonFallingBlock>(block.Item1).MatchesRequired = block.Item2;
            Block<FallingBlock>(StoneType.FallingBlock);
            Block<SpreadingBlock>(StoneType.SpreadingBlock);
            Block<HealthPotion>(StoneType.HealthPotion);

            // Stones by colour number 1..6; the hero specials also carry the hero's stone level (0..3) in their name.
            for (int c = 1; c <= 6; c++)
            {
                StoneColor color = StoneColorExt.FromInt(c);
                Stone(StoneType.Normal.ToAssetString(color), color, StoneType.Normal);
                foreach (var bomb in new[] { (StoneType.VerticalBomb, BombDirection.Vertical), (StoneType.HorizontalBomb, BombDirection.Horizontal), (StoneType.AroundBomb, BombDirection.Around) })
                    foreach (string level in new[] { "", "0", "1", "2", "3" })
                        Stone(bomb.Item1.ToAssetString(color) + level, color, bomb.Item1).gameObject.AddComponent<BombStone>().direction = bomb.Item2;
                Special<ConverterStone>(StoneType.Converter, color);
                Special<AuraStone>(StoneType.AuraStone, color);
                Special<SplashStone>(StoneType.SplashStone, color);
                Special<LeachStone>(StoneType.LeachStone, color);
                Special<ImmuneStone>(StoneType.ImmuneStone, color);
                Special<StunStone>(StoneType.StunStone, color);
                Special<ArmorStone>(StoneType.ArmorStone, color);
                Special<DotStone>(StoneType.DotStone, color);
            }
            // The colour stone, the whole-board bomb and the boosters (named as the booster table names them) join any colour.
            const StoneColor all = StoneColor.Blue | StoneColor.Green | StoneColor.Red | StoneColor.Yellow | StoneColor.Purple | StoneColor.Orange;
            Stone("ColorStone", all, StoneType.ColorStone).gameObject.AddComponent<ColorStone>();
            BombStone allBomb = Stone("AllBomb", all, StoneType.AllBomb).gameObject.AddComponent<BombStone>();
            allBomb.direction = BombDirection.Around;
            allBomb.width = 12;
            Stone("BoosterMegaGem", all, StoneType.BoosterMegaGem).gameObject.AddComponent<MegaGemBooster>();
            Stone("BoosterEarthquakeGem", all, StoneType.BoosterEarthquakeGem).gameObject.AddComponent<EarthquakeGemBooster>();
            Stone("BoosterDoubleRocket", all, StoneType.BoosterDoubleRocket).gameObject.AddComponent<DoubleRocketBooster>();

            // The first two tutorial levels' guided chains: three yellow stones on row 3, four blue ones on row 2.
            Tutorial(10000, "tutorial_pointer1", 3, (2, 3), (3, 3), (4, 3));
            Tutorial(10001, "tutorial_pointer2", 4, (1, 2), (2, 2), (3, 2), (4, 2));
            Item<BoardTutorialTile>("BoardTutorialTile");

            // The battle: heroes (three avatars, one per evolution), monsters, the top bar (a life a heart) and the effects.
            var data = Resources.Load<Game.Model.Database>("Database");
            foreach (Game.Model.HeroDefinition hero in data.heroList)
                Item<HeroBase>(hero.prefab).gameObject.AddComponent<Hero>().avatar = new Sprite[3];
            foreach (Game.Model.MonsterDefinition monster in data.monsterList)
                Item<Enemy>(monster.prefab);
            TopBar bar = Item<TopBar>("TopBar");
            bar.gameObject.AddComponent<Canvas>();
            bar.hearts = Enumerable.Range(0, 3).Select(i => Child(bar.gameObject, "Heart" + i).AddComponent<UnityEngine.UI.Image>()).ToArray();
            // Its booster menu: a presenter for each active booster, its object the button that selects it (BoosterButton).
            GameObject boosters = Child(bar.gameObject, "boostersMenu");
            boosters.AddComponent<RectTransform>();
            boosters.AddComponent<BoostersPresenter>().BoosterForLevel = Config.ActiveBoosters.Select(id => Child(boosters, "booster" + id).AddComponent<BoosterButton>().gameObject.AddComponent<BoosterPresenter>()).ToList();
            bar.boostersMenu = boosters.AddComponent<BoostersMenu>();
            // Its button, a square at the bar's left: a blank one would stretch over the screen and take every touch.
            var menuButton = Child(boosters, "button").AddComponent<RectTransform>();
            menuButton.sizeDelta = Vector2.one;
            menuButton.anchoredPosition = new Vector2(-2f, 4.5f);
            typeof(BoostersMenu).GetField("button", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(bar.boostersMenu, menuButton.gameObject.AddComponent<UnityEngine.UI.Button>());
            Item<Canvas>("HeroCanvas");
            Item<LootSpawner>("LootSpawner");
            Item<FloatingGold>("FloatingGold");
            Item<FloatingLabel>("FloatingLabel");
            foreach (string name in new[] { "Shield", "HeroDead", "HeartDead" })
                Item<SpriteRenderer>(name);
            Item<Transform>("BonusWaveEffect");

            foreach (string name in new[] { "StoneMaterial", "StoneMaterialDead", "ColorStoneMaterial" })
            {
                // The engine's Material constructors take a shader; the stand-in's blank one is internal.
                var material = (Material)Activator.CreateInstance(typeof(Material), true);
                material.name = name;
                content.materials.Add(material);
            }
        }

        /// <summary>
        /// The win and loss popups, each with its animation's events (the last shows the way on); the loss popup names the
        /// tips it picks from. The full-screen popups that hold them, and the characters' dialogs, are left only through
        /// their content.
        /// </summary>
        public static void Popups(PopupManager popups)
        {
            popups.winPopupPrefab = Engine.CreatePrefab("winPopupPrefab").AddComponent<WinPopupContentView>();
            Clip.Add(popups.winPopupPrefab, 2f, "PlaySoundWon", "PlayDust", "PlayConfetti", "PlaySoundDropChest", "ShowGoldBonus",
                "PlaySoundGoldBonus", "RemoveSortingLayerOverride", "ShowContinue");
            popups.losePopupPrefab = Engine.CreatePrefab("losePopupPrefab").AddComponent<LosePopupContentView>();
            popups.losePopupPrefab.tipsKeys = Enumerable.Range(0, 10).Select(i => "tip" + i).ToArray();
            Clip.Add(popups.losePopupPrefab, 1f, "PlaySoundLost", "ShowContinue");
            popups.fullScreenPopupView = FullScreen("fullScreenPopupView");
            popups.fullScreenLostPopupView = FullScreen("fullScreenLostPopupView");
            // The characters' dialogs: a tap on the dialog goes on.
            popups.darkenPopupView = FullScreen("darkenPopupView");
        }

        /// <summary>A full-screen popup: its close button is off, as it would close the popup past its content's callbacks.</summary>
        static PopupView FullScreen(string name)
        {
            GameObject go = Engine.CreatePrefab(name);
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            var view = go.AddComponent<PopupView>();
            view.CloseButton = Child(go, "CloseButton").AddComponent<UnityEngine.UI.Button>();
            view.CloseButton.gameObject.SetActive(false);
            return view;
        }

        /// <summary>The label manager carries the text animations the floating labels take from it.</summary>
        public static void Labels(GameObject manager)
        {
            manager.AddComponent<ScaleThroughAnimation>();
            manager.AddComponent<ScaleOutLabelAnimation>();
            manager.AddComponent<ScaleOutRandomAnimation>();
            manager.AddComponent<BarrageLabelAnimation>();
            manager.AddComponent<ShakingAnimation>();
            manager.AddComponent<ColorThroughAnimation>();
            manager.AddComponent<TextLabelAnimation>();
            manager.AddComponent<AlternateOffsetAnimation>();
        }

        static void Background(string name)
        {
            Background bg = Item<Background>(name);
            // Wave n stands on island n: as many islands as the longest level has waves.
            bg.islands = Enumerable.Range(0, 4).Select(i =>
            {
                GameObject island = Child(bg.gameObject, "Island" + i);
                island.AddComponent<Animator>();
                Child(island, "Props");
                return new BackgroundIsland
                {
                    Island = island,
                    SingleEnemy = Child(island, "SingleEnemy").transform,
                    MultipleEnemy1 = Child(island, "MultipleEnemy1").transform,
                    MultipleEnemy2 = Child(island, "MultipleEnemy2").transform,
                };
            }).ToArray();
        }

        static void Tutorial(int level, string key, int row, params (int x, int y)[] path)
        {
            BoardTutorial tutorial = Item<BoardTutorial>("Tutorial" + level);
            tutorial.LevelID = level;
            tutorial.TranslationKey = key;
            tutorial.TutorialTiles = path.Select(p => new IntPosition(p.x, p.y)).ToList();
            tutorial.AnchorTile = new IntPosition(3, row);
        }

        /// <summary>A special stone of the colour, also under each stone level a hero's special carries in its name.</summary>
        static void Special<T>(StoneType type, StoneColor color) where T : SpecialStone
        {
            foreach (string level in new[] { "", "0", "1", "2", "3" })
                Stone(type.ToAssetString(color) + level, color, type).gameObject.AddComponent<T>();
        }

        static T Block<T>(StoneType type) where T : SpecialBlock
        {
            T block = Item<T>(type.ToAssetString(StoneColor.Null), "Sprite", "AnimSprite");
            block.GetComponent<Block>().type = type;
            return block;
        }

        static Stone Stone(string name, StoneColor color, StoneType type)
        {
            Stone stone = Item<Stone>(name);
            stone.color = color;
            stone.type = type;
            return stone;
        }

        /// <summary>A prefab of the name with the component, in the catalogue; each named child carries a SpriteRenderer.</summary>
        static T Item<T>(string name, params string[] children) where T : Component
        {
            GameObject go = Engine.CreatePrefab(name);
            foreach (string child in children)
                Child(go, child).AddComponent<SpriteRenderer>();
            content.items.Add(new ContentItem(go, default));
            return go.AddComponent<T>();
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }

    /// <summary>The booster's button as its prefab wires it: a tap selects the booster (BoosterPresenter.OnSelect).</summary>
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public sealed class BoosterButton : MonoBehaviour
    {
        void Awake()
        {
            BoosterPresenter presenter = GetComponent<BoosterPresenter>();
            presenter.button.onClick.AddListener(presenter.OnSelect);
        }
    }

    /// <summary>
    /// The clip a prefab's Animator plays: once it has played its length (sooner as the Animator's speed rises), its
    /// animation events call the named methods of the object's components in order, as the engine's would.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public sealed class Clip : MonoBehaviour
    {
        public float length;
        public string[] events;
        float played;

        public static void Add(Component view, float length, params string[] events)
        {
            Clip clip = view.gameObject.AddComponent<Clip>();
            clip.length = length;
            clip.events = events;
        }

        void Update()
        {
            if (played >= length || (played += Time.deltaTime * GetComponent<Animator>().speed) < length)
                return;
            foreach (string name in events)
                foreach (MonoBehaviour target in GetComponents<MonoBehaviour>())
                    target.GetType().GetMethod(name)?.Invoke(target, null);
        }
    }
}
