using System.Linq;
using System.Reflection;
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Host
{
    /// <summary>
    /// What each scene holds: the project's own components the code expects there. Everything else a scene or prefab
    /// would have wired is left to Engine.AutoWire; only the data the start reads is set here.
    /// </summary>
    public static class Scenes
    {
        static GameObject gameManagerPrefab;

        public static void Build(string scene)
        {
            switch (scene)
            {
                case "LoadingPreload":
                    var preload = Add<LoadingScreenPreload>(new GameObject("LoadingScreenPreload"));
                    preload.locale = Add<Localization>(Child(preload.gameObject, "locale"));
                    preload.locale.data = Resources.Load<LocalizationData>("Localization");
                    break;
                case "Loading":
                    Add<LoadingScreen>(new GameObject("LoadingScreen")).gameManagerPrefab = GameManagerPrefab();
                    Popups(Canvas("LoadingCanvas"));
                    break;
                case "Game":
                    Add<EarlyInit>(new GameObject("EarlyInit")).gameManagerPrefab = GameManagerPrefab();
                    var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                    Add<Camera>(camera);
                    Add<GameCamera>(camera);
                    Add<StandaloneInputModule>(Add<EventSystem>(new GameObject("EventSystem")).gameObject);
                    new GameObject("MainBackground");
                    Add<BoardOverlay>(new GameObject("BoardOverlay"));
                    // Sound wakes before the main menu, whose OnEnable starts the menu music.
                    Add<Sound>(new GameObject("Sound"));
                    GameObject canvas = Canvas("Canvas");
                    Add<CanvasScaler>(canvas);
                    var menu = Add<MainMenu>(Child(canvas, "MainMenu"));
                    menu.MenuList = new[] { Page<StoreView>("store"), Page<MapMenu>("map"), Page<HeroMenu>("heroes"), Page<RectTransform>("log") };
                    // The store page's product presenters: gold and gem packs, chests and booster packs.
                    var store = menu.MenuList[0].menuPrefab.GetComponent<StoreView>();
                    store.goldPresenters = Presenters(store, "gold", 3);
                    store.diamondPresenters = Presenters(store, "gems", 3);
                    store.chestPresenters = Presenters(store, "chest", 3);
                    store.boosterPresenters = Presenters(store, "booster", 4);
                    MapContent.Add(menu.MenuList[1].menuPrefab.GetComponent<MapMenu>());
                    // The team view shakes the cards of the hero menu's team grid.
                    var heroMenu = menu.MenuList[2].menuPrefab.GetComponent<HeroMenu>();
                    heroMenu.teamView = Add<TeamView>(Child(heroMenu.gameObject, "teamView"));
                    heroMenu.teamView.heroTeamGridView = heroMenu.teamCardGridView = Add<GridView>(Child(heroMenu.gameObject, "teamCardGridView"));
                    // Each new-card count sits in its bubble, which the menu hides at a count of 0.
                    heroMenu.heroNewBadgeImage = Add<Image>(Child(heroMenu.gameObject, "heroNewBadgeImage"));
                    heroMenu.heroNewBadgeCountLabel = Add<TextMeshProUGUI>(Child(heroMenu.heroNewBadgeImage.gameObject, "heroNewBadgeCountLabel"));
                    heroMenu.itemNewBadgeImage = Add<Image>(Child(heroMenu.gameObject, "itemNewBadgeImage"));
                    heroMenu.itemNewBadgeCountLabel = Add<TextMeshProUGUI>(Child(heroMenu.itemNewBadgeImage.gameObject, "itemNewBadgeCountLabel"));
                    // The hero details show the unequip button on the equipped item, which hides without an item.
                    var details = Prefab<HeroDetailsPopupContentView>("heroDetailPopupContentViewPrefab");
                    heroMenu.GetComponent<HeroMenuPopupPresenter>().heroDetailPopupContentViewPrefab = details;
                    details.equippedItemPresenter = Add<ItemPresenter>(Child(details.gameObject, "equippedItemPresenter"));
                    details.equippedItemPresenter.containerGameObject = Child(details.equippedItemPresenter.gameObject, "containerGameObject");
                    details.unequipButton = Add<Button>(Child(details.equippedItemPresenter.containerGameObject, "unequipButton"));
                    // A quest row's claim button sits in the content that a claim makes non-interactable.
                    var quests = Add<QuestAreaMenu>(Child(menu.MenuList[3].menuPrefab, "questArea"));
                    quests.questSlots = 3;
                    var row = Prefab<QuestAreaView>("questAreaItemPrefab");
                    row.claimButton = Contained(row, "contentContainer", "claimButton", out row.contentContainer);
                    quests.questAreaItemPrefab = row.gameObject;
                    // The dragon log's defeated card: a button with two row backgrounds and the dragon's attributes.
                    GameObject card = Prefab<MonsterPresenter>("DefeatedMonsterCard").gameObject;
                    Add<Button>(card);
                    Add<BackgroundPresenter>(card).sprites = new[] { new Sprite(), new Sprite() };
                    Add<AttributePresenter>(Child(card, "Attributes"));
                    // The log reloads its grids as it turns on: it sits a level below them, so they wake first (the stand-in wakes by levels).
                    var log = Add<LogView>(Child(Child(menu.MenuList[3].menuPrefab, "content"), "LogView"));
                    log.nextGridView = Add<GridView>(Child(menu.MenuList[3].menuPrefab, "nextGridView"));
                    log.defeatedGridView = Add<GridView>(Child(menu.MenuList[3].menuPrefab, "defeatedGridView"));
                    log.defeatedMonsterCardPrefab = card;
                    // Its next-dragon card: a button showing the dragon.
                    log.nextMonsterCardPrefab = Prefab<MonsterPresenter>("NextMonsterCard").gameObject;
                    Add<Button>(log.nextMonsterCardPrefab);
                    // The debug menu: its entries' container, and its text entry (a label, an input field and an OK button, found by name).
                    var debugMenu = Prefab<DebugMenuPopoverContentView>("DebugMenu");
                    debugMenu.ContentView = (RectTransform)Child(debugMenu.gameObject, "ContentView").transform;
                    GameObject entry = debugMenu.GenericTextEntryPrefab = Engine.CreatePrefab("TextEntry");
                    Add<Text>(Child(entry, "EntryLabel"));
                    Add<InputField>(Child(entry, "EntryInputField"));
                    Add<Button>(Child(entry, "EntryButton"));
                    menu.DebugMenuPopoverContentViewPrefab = debugMenu;
                    // The settings hide the containers of the consent and sign-in buttons from an underage player.
                    var settings = menu.SettingsPopupContentViewPrefab = Prefab<SettingsPopupContentView>("SettingsPopupContentViewPrefab");
                    settings.ConsentButton = Contained(settings, "ConsentContainer", "ConsentButton", out settings.ConsentContainer);
                    settings.FacebookButton = Contained(settings, "FacebookContainer", "FacebookButton", out settings.FacebookContainer);
                    settings.GooglePlayButton = Contained(settings, "GooglePlayContainer", "GooglePlayButton", out settings.GooglePlayContainer);
                    // Their labels on the buttons, inside the containers.
                    settings.ConsentButtonLabel = Add<LocalTextMeshUGUI>(Child(settings.ConsentButton.gameObject, "ConsentButtonLabel"));
                    settings.FacebookButtonLabelLocal = Add<LocalTextMeshUGUI>(Child(settings.FacebookButton.gameObject, "FacebookButtonLabelLocal"));
                    settings.GooglePlayButtonLabel = Add<LocalTextMeshUGUI>(Child(settings.GooglePlayButton.gameObject, "GooglePlayButtonLabel"));
                    Popups(Canvas("CanvasPopup"));
                    Add<BoosterManager>(new GameObject("BoosterManager"));
                    typeof(StoryMode).GetField("database", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(Add<StoryMode>(new GameObject("StoryMode")), Resources.Load<StoryModeDatabase>("StoryModeDatabase"));
                    Add<LateInit>(new GameObject("LateInit"));
                    break;
            }
        }

        /// <summary>The GameManager prefab: GameManager, then Localization, before Model (their Awakes run in this order).</summary>
        static GameObject GameManagerPrefab()
        {
            if (gameManagerPrefab)
                return gameManagerPrefab;
            GameObject go = gameManagerPrefab = Engine.CreatePrefab("GameManager");
            Add<GameManager>(go);
            var content = Add<ContentManager>(go);
            content.items.Add(new ContentItem(Prefab<WhiteBoxOverlay>("WhiteBoxOverlay").gameObject, default));
            // The debug console: its closed view holds the buttons that open it and the debug menu, its open view the log's
            // and the message's scroll views (the log rows and the message their content) and the buttons on them.
            DebugLog console = Prefab<DebugLog>("DebugLog");
            content.items.Add(new ContentItem(console.gameObject, default));
            console.InactiveView = Child(console.gameObject, "InactiveView");
            console.ShowButton = Add<Button>(Child(console.InactiveView, "ShowButton"));
            console.DebugButton = Add<Button>(Child(console.InactiveView, "DebugButton"));
            console.ActiveView = Child(console.gameObject, "ActiveView");
            console.CloseButton = Add<Button>(Child(console.ActiveView, "CloseButton"));
            console.ClearButton = Add<Button>(Child(console.ActiveView, "ClearButton"));
            console.CopyButton = Add<Button>(Child(console.ActiveView, "CopyButton"));
            console.LogScrollRect = Add<ScrollRect>(Child(console.ActiveView, "LogScrollRect"));
            console.LogViewContentView = Child(console.LogScrollRect.gameObject, "LogViewContentView");
            console.LogScrollRect.content = (RectTransform)console.LogViewContentView.transform;
            console.MessageScrollRect = Add<ScrollRect>(Child(console.ActiveView, "MessageScrollRect"));
            console.MessageViewText = Add<TextMeshProUGUI>(Child(console.MessageScrollRect.gameObject, "MessageViewText"));
            console.MessageScrollRect.content = (RectTransform)console.MessageViewText.transform;
            console.MessageButton = Add<Button>(Child(console.MessageScrollRect.gameObject, "MessageButton"));
            StoryFrame frames = Prefab<StoryFrame>("StoryFrames");
            content.items.Add(new ContentItem(frames.gameObject, default));
            frames.frames = new Sprite[3];
            frames.storyFrames = new[] { "story_1", "story_2", "story_3" }.Select(key => new StoryFrame.StoryFramePanel { textKey = key }).ToArray();
            frames.AutoPlayDelay = 4f;
            LevelContent.Add(content);
            MapContent.Overlays(content);
            content.sprites.AddRange(new[] { "menu-update-bubble", "menu-update-bubble-green" }.Select(name => new Sprite { name = name }));
            Add<Localization>(go).data = Resources.Load<LocalizationData>("Localization");
            var database = Resources.Load<Database>("Database");
            // The monsters' icons: blank art under their names.
            content.sprites.AddRange(database.monsterList.Select(monster => new Sprite { name = monster.iconName }));
            Add<Model>(go).definitions = new Definitions { database = database, boosterDatabase = Resources.Load<BoosterDatabase>("BoosterDatabase") };
            Add<FPSDisplay>(go);
            LevelContent.Labels(Add<FloatingLabelManager>(Child(go, "FloatingLabelManager")).gameObject);
            return go;
        }

        /// <summary>A popup manager; its title button prefab carries the Button it names (the age gate's OK turns on with it).</summary>
        static void Popups(GameObject canvas)
        {
            TitlePopupButton ok = Prefab<TitlePopupButton>("TitlePopupButton");
            ok.button = Add<Button>(ok.gameObject);
            var popups = Add<PopupManager>(Child(canvas, "PopupManager"));
            popups.titlePopupButtonPrefab = ok;
            // The select-level popup's play button for each level of the win streak.
            popups._winStreakButtonPrefabs = Enumerable.Range(1, Config.WinStreakMaxLevel).Select(level =>
            {
                NewTitlePopupButton play = Prefab<NewTitlePopupButton>("_winStreakButtonPrefab" + level);
                Add<Button>(play.gameObject);
                return play;
            }).ToArray();
            LevelContent.Popups(popups);
            // Besides its popups it holds Config.StaticChildren children: the white box container and the currency bar.
            popups.whiteBoxContainer = Child(popups.gameObject, "whiteBoxContainer").transform;
            popups.currencyContainer = Child(popups.gameObject, "currencyContainer");
            popups.goldAmountLabel = Add<TextMeshProUGUI>(Child(popups.currencyContainer, "goldAmountLabel"));
            popups.diamondAmountLabel = Add<TextMeshProUGUI>(Child(popups.currencyContainer, "diamondAmountLabel"));
            GameObject parts = Child(canvas, "PopupParts");
            popups.mainCamera = Add<Camera>(parts);
            popups.blur = Add<BlurOptimized>(parts);
            popups.questNotifier = Add<QuestNotifier>(Child(parts, "questNotifier"));
            // The wheel's six slots and its spin curve.
            var wheel = popups.spinWheelPopupContentView = Prefab<SpinWheelPopupContentView>("SpinWheel");
            wheel.rewardPresenters = Enumerable.Range(0, 6).Select(i => Add<SpinWheelRewardPresenter>(Child(wheel.gameObject, "slot" + i))).ToArray();
            wheel.spinAnimationCurves = new[] { new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) };
            // The rate-us popup's title and question, by their keys.
            var rate = popups.rateUSPopup = Prefab<RateusPopupContentView>("rateUSPopup");
            rate._TitleLabel = Keyed(rate.gameObject, "_TitleLabel", "rate_us");
            rate._DescriptionLabel = Keyed(rate.gameObject, "_DescriptionLabel", "rate_us_d");
            var daily = popups.dailyLoginPopupContentView = Prefab<DailyLoginPopupContentView>("DailyLogin");
            daily.teethImages = Enumerable.Range(0, 3).Select(i => Add<Image>(Child(daily.gameObject, "tooth" + i))).ToArray();
        }

        static LocalTextMeshUGUI Keyed(GameObject parent, string name, string key)
        {
            GameObject go = Child(parent, name);
            Add<TextMeshProUGUI>(go);
            LocalTextMeshUGUI text = Add<LocalTextMeshUGUI>(go);
            text.key = key;
            return text;
        }

        static TabBarController.Menu Page<T>(string name) where T : Component
        {
            T page = Prefab<T>(name);
            page.gameObject.AddComponent<CanvasGroup>();
            return new TabBarController.Menu { menuName = name, menuPrefab = page.gameObject };
        }

        /// <summary>A button of the view inside a container of the view (a canvas group).</summary>
        static Button Contained(Component view, string containerName, string buttonName, out CanvasGroup container)
        {
            container = Add<CanvasGroup>(Child(view.gameObject, containerName));
            return Add<Button>(Child(container.gameObject, buttonName));
        }

        static ProductPresenter[] Presenters(Component page, string name, int count) =>
            Enumerable.Range(0, count).Select(i => Add<ProductPresenter>(Child(page.gameObject, name + i))).ToArray();

        static T Prefab<T>(string name) where T : Component
        {
            GameObject go = Engine.CreatePrefab(name);
            go.AddComponent<RectTransform>();
            return go.AddComponent<T>();
        }

        static GameObject Canvas(string name)
        {
            var go = new GameObject(name);
            // A screen-space canvas: the screen's size, scaled to the camera's view (orthographic size 5).
            RectTransform rect = Add<RectTransform>(go);
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.localScale = Vector3.one * 10f / Screen.height;
            Add<Canvas>(go);
            Add<GraphicRaycaster>(go);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            if (parent.transform is RectTransform)
                Engine.Fill(go.AddComponent<RectTransform>());
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();
    }
}
