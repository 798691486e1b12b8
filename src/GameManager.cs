/*
 * Acts as the app-wide singleton that owns shared services and runs the level lifecycle. Awake
 * keeps one persistent instance, fills static references to sibling components and service
 * singletons, and loads every LevelInfo asset into the game state; InitInScene then binds scene
 * objects such as the menu, canvases and camera. StartLevel and StopLevel drive coroutines that
 * build and tear down a GameRoot holding background, board and battle, kept in levelState. Pause
 * and resume callbacks open and close analytics sessions, reschedule local notifications and may
 * trigger a resync, while store and player events are forwarded to Facebook, Flurry, the event
 * logger and achievement progress.
 */
using Boomlagoon.JSON;
using DG.Tweening;
using Facebook.Unity;
using Firebase.Messaging;
using Game.Model;
using Game.Settings;
using Game.Utils;
using Kiloo.Common.Backend;
using Kiloo.Common.Backend.Notifications;
using Kiloo.Common.HTTP;
using Kiloo.Common.Plugins.DeviceUtility;
using Kiloo.Common.Plugins.Notifications;
using Newtonsoft.Json;
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UTNotifications;

using Game.Events;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake. Every static accessor that goes through Get dereferences it, so
    /// those accessors only work after that Awake has run.
    /// </summary>
    private static GameManager instance = null;
    /// <summary>
    /// These static service references are filled by Awake and InitInScene and then read through
    /// the static properties below. They are shared by all callers and stay null until those
    /// methods run.
    /// </summary>
    private static ContentManager content = null;
    private static Localization local = null;
    private static FloatingLabelManager floatingLabelManager = null;
    private static Model model = null;
    private static Sound sound = null;
    private static OnlineSettings<GeneralSettings> onlineSettings = null; 
    private static PopupManager popupManager = null;
    private static ObjectPool objectPool = null;
    private static AdManager adManager = null;
    private static BoosterManager boosterManager = null;
    private static StoryMode storyMode = null;
    private static DebugLog debugLog = null;
    private static GoWManager gow = null;
    private static FirebaseManager firebase = null;
    private static AppsFlyerManager appsflyer = null;

    private static Resolution deviceResolution;
    /// <summary>
    /// Defaults returned by Settings and Cfg until logging setup creates onlineSettings.
    /// </summary>
    private static GeneralSettings _settings = new GeneralSettings();

    /// <summary>
    /// Non-null only between StartLevelRoutine creating it and StopLevelRoutine or ResetLevelState
    /// clearing it. StopLevel treats null as no level running.
    /// </summary>
    private LevelState levelState;
    private GameState gameState;
    /// <summary>
    /// Opened in OnResume and closed and nulled in OnPause. OnPause skips all end-of-session
    /// tracking when this is null.
    /// </summary>
    [NonSerialized] SessionEvent currentSession;
    /// <summary>
    /// System uptime stamped by OnPause. The value -1 means no pause is recorded, and OnResume
    /// resets it to -1 after measuring a pause.
    /// </summary>
    long pauseUptime = -1;
    /// <summary>
    /// Set through SetMinimizePaused. While it is true, OnResume neither measures the pause nor
    /// resyncs, and OnResume clears it on every resume.
    /// </summary>
    bool pausedMinimize = false;
    /// <summary>
    /// Makes logging setup run once. OnResume clears it to force a rerun after an
    /// InvalidOperationException, and SubscribeToPush fails at once while it is false.
    /// </summary>
    bool kilooLoggingInitialized = false;
    /// <summary>
    /// Kept in step with Unity's scene events by OnSceneLoaded and OnSceneUnloaded.
    /// </summary>
    List<UnityEngine.SceneManagement.Scene> loadedScenes = new List<UnityEngine.SceneManagement.Scene>();
    /// <summary>
    /// Notification type that opened the app, written by OnNotificationClicked. It stays "App" when
    /// the click carries no string user data.
    /// </summary>
    public string openedByNotification = "App";

    private static FPSDisplay fpsDisplay;
    private static SocialManager social;

    private static PoolSystem<WhiteBoxOverlay> whiteBoxPool;

    public MainMenu mainMenu;
    public GameObject mainBG;
    public Canvas mainCanvas;
    public Canvas nonBlurCanvas;
    public GameCamera mainCamera;
    public EventSystem eventSystem;
    public NotificationSubscriptionServer kilooNotifications;

    protected GameManager() { }

    // Getters

    public static SessionEvent CurrentSession => Get.currentSession;

    public event UnityAction<bool> OnOnlineSettingsUpdated;
    public event UnityAction OnFacebookInitialized;

    // - //

    public LevelState GetLevelState() {
        return levelState;
    }

    public GameState GetGameState() {
        return gameState;
    }

    /// <summary>
    /// Most of these accessors dereference the singleton, levelState or model without null checks;
    /// only CurrentLevel and Player guard against null. Battle and Board therefore need a running
    /// level, and Team, PlayerManager and Store need a loaded model.
    /// </summary>
    public static LevelState LevelState => Get.levelState;
    public static GameState GameState => Get.gameState;
    public static Level CurrentLevel => Get.levelState == null ? null : Get.levelState.level;
    public static GameManager Get => instance;
    public static ContentManager GetContent => content;
    public static Localization Localization => local;
    public static FloatingLabelManager FloatingLabelManager => floatingLabelManager;
    public static GameCamera MainCamera => Get.mainCamera;
    public static Model Model => model;
    public static Sound Sound => sound;
    public static Player Player => model == null || model.playerManager == null ? null : model.playerManager.Player;
    public static PlayerManager PlayerManager => model.playerManager;

    public static MainMenu MainMenu => Get.mainMenu;
    public static EventLogger Logger => EventLogger.instance;
    /// <summary>
    /// Stays false until logging setup creates onlineSettings. After that it reports whatever that
    /// object's dataValid holds.
    /// </summary>
    public static bool SettingsValid => onlineSettings == null ? false : onlineSettings.dataValid;
    public static PopupManager PopupManager => popupManager;
    public static Canvas MainCanvas => Get.mainCanvas;
    public static Canvas PopupCanvas => Get.nonBlurCanvas;
    public static ObjectPool Pool => objectPool;
    public static PoolSystem<WhiteBoxOverlay> WhiteBoxPool => whiteBoxPool;
    public static Team Team => model.playerManager.Player.Team;
    public static AdManager AdManager => adManager;
    public static Battle Battle => Get.levelState.battle;
    public static Board Board => Get.levelState.board;
    public static Store Store => model.store;
    public static EventSystem EventSystem => Get.eventSystem;
    public static FPSDisplay FPS => fpsDisplay;
    public static SocialManager Social => social;
    public static List<UnityEngine.SceneManagement.Scene> LoadedScenes => Get.loadedScenes;
    public static string OpenByType => Get.openedByNotification;
    public static TutorialProgress Tutorial => Player.TutorialProgress;
    public static DebugLog DebugLog => debugLog;

    public static DateTime CurrentUTCTime => CalculateCurrentUTCTime();
    public static int SecondsTillUTCMidnight => CalculateSecondsTillUTCMidnight();
    public static BoosterManager BoosterManager => boosterManager;
    public static StoryMode StoryMode => storyMode;
    public static GoWManager GoW => gow;
    public static FirebaseManager Firebase => firebase;
    public static AppsFlyerManager AF => appsflyer;

    // * //

    public static float ScreenScale {
        get {
            return Player.Scale;
        }
        set {
            // Every assignment saves the player at once, so each write costs a save.
            Player.Scale = value;
            PlayerManager.Save();
        }
    }

    /// <summary>
    /// Both fall back to the built-in _settings defaults until onlineSettings exists. After that
    /// they read its data, so callers only see online values once logging setup has run.
    /// </summary>
    public static GeneralSettings Settings => onlineSettings != null ? onlineSettings.data : _settings;
    public static Game.Settings.Config Cfg => onlineSettings != null ? onlineSettings.data.cfg : _settings.cfg;

    /// <summary>
    /// Binds objects of the currently loaded scene. It must run after Awake, because the white box
    /// pool is built from a prefab held by content. The name lookups expect those objects to exist:
    /// GameObject.Find returns null when they don't, and the chained GetComponent calls would then
    /// fail.
    /// </summary>
    public void InitInScene() {
        sound = FindObjectOfType<Sound>();
        popupManager = FindObjectOfType<PopupManager>();
        boosterManager = FindObjectOfType<BoosterManager>();
        storyMode = FindObjectOfType<StoryMode>();

        mainMenu = FindObjectOfType<MainMenu>();
        mainBG = GameObject.Find("MainBackground");
        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        mainCamera = GameObject.Find("Main Camera").GetComponent<GameCamera>();
        eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        // The pooled overlays are parented under the popup manager's whiteBoxContainer, so
        // popupManager must be found before this line.
        whiteBoxPool = new PoolSystem<WhiteBoxOverlay>(content.GetPrefab<WhiteBoxOverlay>("WhiteBoxOverlay"), 5, popupManager.whiteBoxContainer);

        // The debug log exists only in debug builds. StartLevel and StopLevel check it for null
        // before using it.
        if (Debug.isDebugBuild) {
            debugLog = GetContent.GetItem<DebugLog>("DebugLog");
        }

        // Force UI refresh
        var scaler = mainCanvas.gameObject.GetComponent<CanvasScaler>();
        // Disabling and re-enabling the scaler in the same frame makes Unity run its OnDisable and
        // OnEnable again.
        scaler.enabled = false;
        scaler.enabled = true;

        GameObject popupCanvasGO;
        // The popup canvas is optional in a scene. When it is absent, nonBlurCanvas and
        // PopupCanvas are null.
        if ((popupCanvasGO = GameObject.Find("CanvasPopup")) != null) {
            nonBlurCanvas = popupCanvasGO.GetComponent<Canvas>();
        } else {
            nonBlurCanvas = null;
        }
    }

    // - //

    public void UpdateResolution() {
    }

    // - //

    public void StartLevel(int id, bool animated = true) {
        // Records the level in the combat log, the debug log and the player's session, then starts
        // the coroutine that builds the level. The build runs over later frames, so levelState is
        // not ready when this method returns.
        Log.d("Load Level %d", new object[] { id });

        CombatLog.StartGame(id);

        if (debugLog != null) {
            debugLog.StartLevel(id);
        }

        Player.LastLevelPlayedInSession = id;

        StartCoroutine(StartLevelRoutine(id, animated));
    }

    // - //

    public void StopLevel(bool success, bool animated = true) {
        // With no running level there is nothing to report or tear down.
        if (levelState == null) {
            return;
        }

        if (debugLog != null) {
            debugLog.StopLevel();
        }

        // The result is recorded from the current LevelInfo before the teardown coroutine nulls
        // levelState.
        PlayerManager.StopLevel(gameState.levels[levelState.levelID]);

        StartCoroutine(StopLevelRoutine(animated));
    }

    // - //

    public LevelInfo GetLevel(int id) {
        LevelInfo level;

        // Returns null instead of throwing when LoadLevels did not register this id.
        if (!gameState.levels.TryGetValue(id, out level)) {
            return null;
        }

        return level;
    }

    // - //

    public void StartTutorialStep() {
        Log.d("StartTutorialStep | step = %d", new object[] { PlayerManager.Player.TutsPlayed });

        // Step 0 plays the story frames, and steps 1 to 3 start fixed tutorial levels without a
        // transition. Any other value does nothing, so calling this after the tutorial has no
        // effect.
        int step = PlayerManager.Player.TutsPlayed;

        if (step == 0) {
            StoryFrame story = GetContent.GetItem<StoryFrame>("StoryFrames");
            // When the story ends, the step is advanced to 1 and this method calls itself, which
            // then starts the first tutorial level.
            story.SetDoneListener(delegate {
                IncrementTutorialStep();

                // Next step
                StartTutorialStep();
            });
            story.StartAtFrame(0);
        } else if (step == 1) {
            StartLevel(Config.TutorialMinLevel, false);
        } else if (step == 2) {
            StartLevel(10001, false);
        } else if (step == 3) {
            StartLevel(10002, false);
        }
    }

    // - //

    public int IncrementTutorialStep() {
        // The pre-increment makes tutstep the new step number, and it is saved before anything is
        // reported. Completion is tracked only on the call where the step equals MaxTutorialStep
        // exactly, so later increments do not repeat it.
        int tutstep = ++PlayerManager.Player.TutsPlayed;
        Model.SavePlayer(PlayerManager.Player);

        Log.d("Tutorial | Step %@", new object[] { GameManager.Player.TutsPlayed });

        if (tutstep == Config.MaxTutorialStep) {
            GameManager.Get.TrackGA("TutorialCompleted");

            GameManager.Social.UpdateAchievement(Achievement.FAST_LEARNER, 100);
        }

        Get.TrackFlurry("CompletedTutorial", new Dictionary<string, object> {
            { "Step", GameManager.Player.TutsPlayed.ToString() }
        });

        return tutstep;
    }

    // - //

    public int GetLastIsland() {
        // Takes the highest non-tutorial level id found by LoadLevels and adds one to that level's
        // GetIsland value.
        return GetLevel(gameState.lastLevel).GetIsland() + 1;
    }

    // * //

    public void SetUIEnabled(bool enabled) {
        // Hides or shows the main menu and its background together. StartLevelRoutine hides them
        // and StopLevelRoutine shows them again.
        mainMenu.gameObject.SetActive(enabled);
        mainBG.SetActive(enabled);
    }

    // * //

    public HeroDefinition HeroWithID(int heroId) {
        // These lookups go straight to the definition databases in the model, so the model must
        // already be loaded.
        return model.definitions.database.heroes.WithID(heroId);
    }

    public ItemDefinition ItemWithID(int itemId) {
        return model.definitions.database.items.WithID(itemId);
    }

    public MonsterDefinition MonsterWithID(int monsterId) {
        return model.definitions.database.monsters.WithID(monsterId);
    }

    public ChestDefinition ChestWithID(int chestId) {
        return model.definitions.database.chests.WithID(chestId);
    }

    public BoosterDefinition BoosterWithID(int boosterId) {
        return model.definitions.boosterDatabase.boosters.WithID(boosterId);
    }

    public BoosterProductPackDefinition[] AllBoosterProductPackDefinitions() {
        return model.definitions.boosterDatabase.boosterProductPackList;
    }

    public void SetAllInputEnabled(bool enabled) {
        Log.d("SetAllInputEnabled(%@)", new object[] { enabled });
        // Input is switched through Utils and also on the EventSystem. The EventSystem can be
        // missing before InitInScene runs, which is why it is checked for null.
        Utils.SetInputEnabled(enabled);

        if (eventSystem != null) {
            eventSystem.enabled = enabled;
        }
    }

    // - //

    public void ResetLevelState() {
        // Drops the reference without destroying any scene objects, unlike StopLevelRoutine.
        levelState = null;
    }

    // * //

    void Awake() {
        // INSTANTIATE

        if (instance == null) {
            // The first instance claims the singleton. Any later copy destroys its GameObject and
            // returns before it can overwrite the shared static references.
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
            return;
        }

        Log.init(log_verbosity.debug);
        Log.d("== Awake GameManager == ");

        // Keeps this object and its components alive across scene loads, so the static references
        // it fills stay valid.
        DontDestroyOnLoad(gameObject);

        deviceResolution = Screen.currentResolution;

        Log.d("Screen Resolution: %@", deviceResolution.ToString());

        // Creates the level dictionary, so it must run before LoadLevels below.
        InitGameState();
        Device.Init();
        CombatLog.Init();

        DOTween.Init();

        // With no callback, UpdateTime does nothing.
        UpdateTime();

        // firebase
        firebase = FirebaseManager.Instance;
        firebase.Init();

        gow = GoWManager.Instance;

        // appsflyer
        appsflyer = AppsFlyerManager.Instance;
        appsflyer.Init();

        // Subscribed once here. The handlers keep loadedScenes matching the scenes Unity reports.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;

        // ContentManager, Model, Localization and FPSDisplay must already sit on this GameObject.
        // ObjectPool, AdManager and SocialManager are added here at runtime.
        content = GetComponent<ContentManager>();
        model = GetComponent<Model>();
        local = GetComponent<Localization>();
        objectPool = gameObject.AddComponent<ObjectPool>();
        adManager = gameObject.AddComponent<AdManager>();
        social = gameObject.AddComponent<SocialManager>();
        floatingLabelManager = GetComponentInChildren<FloatingLabelManager>();
        fpsDisplay = GetComponent<FPSDisplay>();
        // The FPS counter starts hidden.
        fpsDisplay.enabled = false;

        LoadLevels();

        // Init mersenne-twister seed of csharp not existing in unity-pro
        var csprng = new RNGCryptoServiceProvider();
        byte[] randomNumber = new byte[4];
        csprng.GetBytes(randomNumber);
        // The four random bytes are combined little-endian into one int; for example, bytes 0x01,
        // 0x02, 0x03, 0x04 give 0x04030201. The last byte can set the sign bit, so the seed may be
        // negative.
        int seed = (int)randomNumber[0] | (int)randomNumber[1] << 8 | (int)randomNumber[2] << 16 | (int)randomNumber[3] << 24;
        MersenneTwister.seed(seed);
    } // ! //

    void Update() {
        // Reset every frame, so AndroidJNIHelper debug output stays off even if something else
        // turns it on.
        AndroidJNIHelper.debug = false;
    }

    void OnEnable() {
        Log.d("GameManager => OnEnable");
    }

    void OnDisable() {
        Log.d("GameManager => OnDisable");
    }

    void Start() {
        Log.d("GameManager => Start");
        UpdateTime();

        // Start runs after every Awake, so Model.store and PlayerManager exist by the time these
        // handlers are attached.
        Model.store.OnGoldPackPurchase += OnGoldPackPurchase;
        Model.store.OnChestPurchase += OnChestPurchase;
        Model.store.OnIAPPurchaseCompleted += OnIAPPurchase;
        Model.store.OnBoosterPurchase += OnBoosterPurchase;

        PlayerManager.OnIslandUnlocked += IslandUnlocked;
        RegisterAchievementListener();

        InitNotifications();

        // Runs the resume path once at startup, so a session is opened, Facebook is initialized
        // and old notifications are cleared.
        OnApplicationPause(false); // Init as resumed
    }

    void OnApplicationFocus(bool focused) {
        Log.d("OnApplicationFocus(%@)", new object[] { focused });

        UpdateTime();
    }

    void OnApplicationPause(bool paused) {
        Log.d("OnApplicationPause(%@)", new object[] { paused });

        if (paused) {
            OnPause();
        } else {
            OnResume();
        }
    }

    void OnDestroy() {
        Log.d("GameManager => OnDestroy");
        // Releases the combat log set up in Awake.
        CombatLog.Destroy();
    }

    void OnLowMemory() {
        Log.w("!!!! LOW MEMORY !!!!");
    }

    // * //

    void LoadLevels() {
        Log.d("Loading levels ...");

        // Loads every LevelInfo asset under Resources/Level. lastLevel starts at -1 and stays -1
        // if no level id lies below TutorialMinLevel.
        UnityEngine.Object[] levels = Resources.LoadAll("Level", typeof(LevelInfo));
        gameState.lastLevel = -1;

        for (int i = 0, count = levels.Length; i < count; i++) {
            LevelInfo info = (LevelInfo)levels[i];

            // Dictionary.Add throws on a repeated levelID. The first asset with that id is kept,
            // and the duplicate is only logged.
            try {
                gameState.levels.Add(info.levelID, info);
            } catch (Exception) {
                Log.w("Error: Duplicated level: %@", new object[] { info.levelID });
            }

            // Only ids below TutorialMinLevel count toward lastLevel. For example, with ids 3 and
            // 12 below it and any ids at or above it, lastLevel ends as 12.
            if (info.levelID < Config.TutorialMinLevel) {
                gameState.lastLevel = Mathf.Max(gameState.lastLevel, info.levelID);
            }
        }

        Log.d("Loaded %d levels", new object[] { levels.Length });
    }

    // * //

    void InitGameState(int startLevel = -1) {
        // Replaces the whole game state, including an empty level dictionary, so anything loaded
        // earlier is lost.
        gameState = new GameState();
        gameState.hasTouchScreen = Application.isMobilePlatform;

        gameState.levels = new Dictionary<int, LevelInfo>();

        gameState.startLevel = startLevel;
    }

    // * //

    IEnumerator StartLevelRoutine(int id, bool animated) {
        GameObject backgroundObject = null;
        // Throws KeyNotFoundException if LoadLevels did not load this id.
        LevelInfo levelInfo = gameState.levels[id];

        if (levelState != null) {
            Log.d("Reloaded SaveGame while playing!");
        }

        Sound.Play(Sound.Game_Start, true);
        // Input stays off while the transition plays and the level is built, and is turned back on
        // only at the end of this coroutine.
        eventSystem.enabled = false;

        if (animated) {
            TransitionEffects transition = mainCamera.UseTransitionEffects();
            // Waits for the camera transition to finish before the menu is hidden.
            yield return StartCoroutine(transition.PlayTransition());
        }

        SetUIEnabled(false);

        Sound.Play(Sound.BG_Ingame, true);
        levelState = new LevelState();

        levelState.levelID = id;

        // Reuses the player's existing records for this level and island, or creates new ones.
        levelState.level = PlayerManager.GetLevelOrNew(levelInfo);
        levelState.island = PlayerManager.GetIslandOrNew(levelInfo);

        // Tutorial levels always use island 0 assets, and other levels use their own island.
        int island = levelInfo.IsTutorial() ? 0 : levelInfo.GetIsland();
        string islandStr = Config.AssetStringForIsland(island);
        IslandAssets assets = GetContent.GetItem(islandStr).GetComponent<IslandAssets>();

        // Generate objects in scene

        GameObject rootObject = new GameObject("GameRoot");
        levelState.root = rootObject.AddComponent<GameRoot>();
        levelState.root.SetPosition();

        // - //

        if (id < Config.TutorialMinLevel) {
            backgroundObject = GetContent.GetItem("BGDefault" + GetLevel(id).GetIsland());
        }

        if (backgroundObject == null) {
            backgroundObject = GetContent.GetItem("BGDefault5");
        }

        // Parts are attached with worldPositionStays false, so they take local positions under
        // GameRoot and are destroyed along with it.
        backgroundObject.transform.SetParent(levelState.root.transform, false);

        levelState.background = backgroundObject.GetComponent<Background>();
        levelState.background.Assets = assets;
        levelState.background.SetInWorld(id);

        // - //

        Stone.LoadStoneMaterials();

        GameObject boardObject = new GameObject("Board");
        boardObject.transform.SetParent(levelState.root.transform, false);

        // The board is built before the battle, because CreateBattle receives the finished board.
        levelState.board = boardObject.AddComponent<Board>();
        levelState.board.Assets = assets;
        levelState.board.CreateLevel(levelInfo);

        // - //

        GameObject battleObject = new GameObject("Battle");
        battleObject.transform.SetParent(levelState.root.transform, false);

        levelState.battle = battleObject.AddComponent<Battle>();
        levelState.battle.CreateBattle(levelInfo, levelState.board);
        

        eventSystem.enabled = true;
    }

    // - //

    IEnumerator StopLevelRoutine(bool animated) {
        if (animated) {
            TransitionEffects transition = mainCamera.UseTransitionEffects();
            yield return StartCoroutine(transition.PlayTransition());
        }

        // Computed before levelState is cleared. If NumLevelPerIsland were 10, levels 21 to 30
        // give (id - 1) / 10 + 1 = 3 and level 31 gives 4.
        int island = (levelState.levelID - 1) / Config.NumLevelPerIsland + 1;

        levelState.level.LevelQuit();
        // The quest status array is read before the battle is destroyed. It is used after
        // levelState is cleared, to report completed quests.
        var qStatus = levelState.island.UnsubscribeAll();
        levelState.battle.DestroyBattle();

        // Each piece is destroyed on its own, including the island assets referenced by the
        // background, and the root last. Destroy takes effect at the end of the frame.
        Destroy(levelState.board.gameObject);
        Destroy(levelState.battle.gameObject);
        Destroy(levelState.background.Assets.gameObject);
        Destroy(levelState.background.gameObject);
        Destroy(levelState.root.gameObject);

        // Clearing levelState makes StopLevel do nothing until a new level starts.
        levelState = null;

        SetUIEnabled(true);
        TrackQuestStatus(island);

        // track quest complete for each island, if any are completed
        for (int i = 0, n = qStatus.Length; i < n; i++) {
            // Quest numbers are reported one-based, so index 0 is reported as quest 1.
            if (qStatus[i] == QuestDefinition.SubStatus.Complete) {
                QuestCompleteEvent ev = new QuestCompleteEvent(island, i + 1);
                ev.Init();
                Get.TrackEvent("LogQuestCompleteEvent", ev);
            }
        }

        // Players still in the tutorial get no profile created.
        if (!PlayerManager.IsInTutorial()) {
            CreateGoWProfile();
        }
    }

    // * //

    string JSONValueToString(JSONValue val) {
        // Converts a scalar to text for the flattened map. Objects and arrays give null, because
        // the flatten methods recurse into them instead of calling this.
        switch (val.Type) {
            case JSONValueType.OBJECT:
                return null;

            case JSONValueType.ARRAY:
                return null;

            case JSONValueType.BOOLEAN:
                return val.Boolean ? "true" : "false";

            case JSONValueType.NUMBER:
                return val.Number.ToString();

            case JSONValueType.STRING:
                return val.Str;

            case JSONValueType.NULL:
                return "null";

            default:
                return "null";
        }
    }

    void FlattenInternalArray(JSONArray arr, string name, Dictionary<string, string> dict) {
        // The index i counts every element, including skipped nulls, so keys keep each element's
        // real position. For example, [true, null, 5] under "c" gives c[0]=true and c[2]=5.
        int i = 0;
        foreach (var eleVal in arr) {
            string key = string.Format("{0}[{1}]", name, i);
            if (eleVal.Type == JSONValueType.OBJECT) {
                FlattenInternalObject(eleVal.Obj, key, dict);
            } else if (eleVal.Type == JSONValueType.ARRAY) {
                FlattenInternalArray(eleVal.Array, key, dict);
            } else if (eleVal.Type != JSONValueType.NULL) {
                dict[key] = JSONValueToString(eleVal);
            }
            i++;
        }
    }

    void FlattenInternalObject(JSONObject json, string name, Dictionary<string, string> dict) {
        foreach (KeyValuePair<string,JSONValue> kv in json) {
            // Nested keys are joined with dots, so {"a":{"b":1}} yields the key "a.b" with value
            // "1".
            var newName = string.Format("{0}.{1}", name, kv.Key);
            if (kv.Value.Type == JSONValueType.OBJECT) {
                FlattenInternalObject(kv.Value.Obj, newName, dict);
            } else if (kv.Value.Type == JSONValueType.ARRAY) {
                FlattenInternalArray(kv.Value.Array, newName, dict);
            } else if (kv.Value.Type != JSONValueType.NULL) {
                dict[newName] = JSONValueToString(kv.Value);
            }
        }
    }

    /// <summary>
    /// Serializes obj with Json.NET, parses the result again with Boomlagoon and flattens it into
    /// one level of string pairs for the event logger. Null-valued fields are left out, and a later
    /// duplicate key overwrites an earlier one.
    /// </summary>
    public Dictionary<string, string> FlattenJSON(object obj) {
        string jsonStr = JsonConvert.SerializeObject(obj);
        Dictionary<string, string> res = new Dictionary<string, string>();
        JSONObject json = JSONObject.Parse(jsonStr);

        foreach (KeyValuePair<string,JSONValue> kv in json) {
            string name = string.Format("{0}", kv.Key);
            if (kv.Value.Type == JSONValueType.OBJECT) {
                FlattenInternalObject(kv.Value.Obj, name, res);
            } else if (kv.Value.Type == JSONValueType.ARRAY) {
                FlattenInternalArray(kv.Value.Array, name, res);
            } else if (kv.Value.Type != JSONValueType.NULL) {
                res[name] = JSONValueToString(kv.Value);
            }
        }
        return res;
    }

    public void TrackFabric(string id, Dictionary<string, object> dict = null) {
        Log.d("[TrackFabric] id:\"%s\" dict:%@", new object[] { id, dict.ToLongString() });
    }

    public void TrackGA(string id) {
        Log.d("[TrackFB][TrackGA] id:\"%s\"", new object[] { id });
        try {
            // The event goes to Facebook with a "Game:" prefix. If the SDK has not finished
            // initializing, it is dropped with a warning.
            if (Facebook.Unity.FB.IsInitialized) {
                FB.LogAppEvent("Game:" + id);
            } else {
                Log.w("[TrackFB] FB not initialized; event \"%@\" not sent", id);
            }
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("FB.LogAppEvent", e);
        }
    }

    public void TrackGA(string id, float val) {
        Log.d("[TrackFB][TrackGA] id:\"%s\" val=%@", new object[] { id, val });
        try {
            // Sends the same Facebook event as the single-argument overload.
            if (Facebook.Unity.FB.IsInitialized) {
                FB.LogAppEvent("Game:" + id);
            } else {
                Log.w("[TrackFB] FB not initialized; event \"%@\" not sent", id);
            }
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("FB.LogAppEvent", e);
        }
    }

    public void TrackEvent(string id, object obj, bool facebook = true) {
        // An empty id or a null obj drops the event before it reaches either destination.
        if (string.IsNullOrEmpty(id) || obj == null) {
            return;
        }

        Log.d("%s[TrackKiloo] id:\"%s\"", new object[] { facebook ? "[TrackFB]" : string.Empty, id });
        // Event to FB
        try {
            if (facebook) {
                if (Facebook.Unity.FB.IsInitialized) {
                    FB.LogAppEvent(id);
                } else {
                    Log.w("[TrackFB] FB not initialized; event \"%@\" not sent", id);
                }
            }
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("FB.LogAppEvent", e);
        }

        // Event to CPM
        var dict = FlattenJSON(obj);

        Logger.LogEvent(id, dict, true);
    }

    public void TrackFB(string id, Dictionary<string, object> dict = null) {
        if (string.IsNullOrEmpty(id)) {
            return;
        }

        Log.d("[TrackFB] id:\"%@\" dict:%@", new object[] { id, dict.ToLongString() });
        // Debug builds stop after the local log line, so nothing is sent to Facebook from them.
        if (Debug.isDebugBuild) {
            return;
        }

        try {
            FB.LogAppEvent(id, null, dict);
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("FB.LogAppEvent", e);
        }
    }

    public void TrackFlurry(string id, Dictionary<string, object> dict = null, bool facebook = true) {
        if (string.IsNullOrEmpty(id)) {
            return;
        }

        Log.d("%s[TrackFlurry] id:\"%@\" dict:%@", new object[] { facebook ? "[TrackFB]" : string.Empty, id, dict.ToLongString() });
        // Debug builds skip both Flurry and Facebook.
        if (Debug.isDebugBuild) {
            return;
        }

        try {
            if (dict == null) {
                Flurry.Instance.LogEvent(id);
            } else {
                // Flurry takes string values, so each value goes through Convert.ToString, which
                // turns a null value into an empty string.
                Dictionary<string, string> stringDict = dict.ToDictionary(kvp => kvp.Key, kvp => Convert.ToString(kvp.Value));
                Flurry.Instance.LogEvent(id, stringDict);
            }
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("Flurry.LogEvent", e);
        }

        // A separate try block keeps a Flurry failure from blocking the Facebook event.
        try {
            if (facebook) {
                if (Facebook.Unity.FB.IsInitialized) {
                    FB.LogAppEvent(id, null, dict);
                } else {
                    Log.w("[TrackFB] FB not initialized; event \"%@\" not sent", id);
                }
            }
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("FB.LogAppEvent", e);
        }
    }

    public void TrackQuestStatus(int islandID) {
        // islandID is one-based. The star and kill lookups take a zero-based index, while
        // completion checks the island's last level; for example, with 10 levels per island,
        // island 3 checks level 30.
        int islandInx = islandID - 1;

        int qStars = PlayerManager.GetIslandStars(islandInx);
        int qKilledMonster = PlayerManager.GetEnemiesKilledOnIsland(islandInx);
        bool qFinished = PlayerManager.IsLevelCompleted(islandID * Config.NumLevelPerIsland);

        var evQuestStatus = new QuestStatusEvent(islandID, qStars, qKilledMonster, qFinished);
        evQuestStatus.Init();
        TrackEvent("LogQuestStatusEvent", evQuestStatus, true);
    }

    public void InitGA() {
    }

    // - //

    public void InitKilooLogging() {
        // Runs at most once, unless OnResume clears the flag after an InvalidOperationException.
        if (kilooLoggingInitialized) {
            return;
        }

        kilooLoggingInitialized = true;

        Log.d("InitKilooLogging()");

        DeviceUtility.Init();
        WebClient.timeout = 10f;
        WebClient.ClearCache(WebClient.ClearCacheFlags.EXPIRED | WebClient.ClearCacheFlags.ALL, Config.KilooClearCacheAfter);
        KilooWebClient.InitAutomatically(Config.KilooIdentifier);

        // onlineSettings is assigned before Settings is read below, so the logging URL comes from
        // onlineSettings.data and not from the _settings defaults.
        onlineSettings = new OnlineSettings<GeneralSettings>(new Uri(Config.KilooSettingsURL));
        onlineSettings.downloaded += SettingsDownloaded;

        string loggingURL = null;

        if (Debug.isDebugBuild) {
            loggingURL = Settings.urls.log_debug;
        } else {
            loggingURL = Settings.urls.log;
        }

        Logger.Init(new Uri(loggingURL), Application.persistentDataPath, SystemInfo.deviceUniqueIdentifier, 300, 2419200);

        Log.d("Initialized Kiloo Logger with %s", loggingURL);
        Logger.SendOnPause(false, 3f, 2f);

        // An age entered before logging was ready is reported once here. The flag is cleared
        // first, so the event is not sent again.
        if (Player.EnteredAge) {
            Player.EnteredAge = false;
            var evAge = new AgeGateEvent();
            evAge.Age = Player.Birthdate.ToString();
            TrackEvent("AgeGate", evAge);
        }
    }

    public void CreateGoWProfile() {
        if (gow == null)
            return;
        gow.CreateProfile();
    }

    public void SubscribeToPush(Action<bool> cb) {
        // Push subscription depends on logging setup having run. Otherwise the callback reports
        // failure at once.
        if (!kilooLoggingInitialized) {
            cb(false);
            return;
        }
        try {
            var uri = new Uri(Config.KilooNotificationsURL);
            kilooNotifications = new NotificationSubscriptionServer(uri);
            NotificationSubscription.Init(kilooNotifications);
            NotificationSubscription.minimumResendInterval = 86400;
            // The callback is answered either here, when an exception is caught, or later by the
            // coroutine.
            StartCoroutine(RegisterAndSubscribeRoutine(cb));
        } catch (Exception e) {
            Log.LogException("SubscribeToPush", e);
            cb(false);
        }
    }

    private IEnumerator RegisterAndSubscribeRoutine(Action<bool> cb) {
        // The notification singleton must already exist before Init is called. Each stage that
        // fails calls cb(false) and ends the coroutine.
        INotifications not = Notifications.instance;
        if (not == null) {
            Log.e("Error: Subscribing to notification service");
            cb(false);
            yield break;
        }
        not = Notifications.Init(true);
        if (not == null) {
            Log.e("Error: Initializing notification service");
            cb(false);
            yield break;
        }
        not.notificationReceived += NotificationReceived;
        // Registration is requested only when no id is known yet, and the id is checked again
        // after waiting.
        if (string.IsNullOrEmpty(not.registrationId)) {
            yield return not.RegisterForRemoteNotifications(null);
        }

        if (String.IsNullOrEmpty(not.registrationId)) {
            Log.e("Error: Registering to notification service");
            cb(false);
            yield break;
        }

        // Adds the DEFAULT type to the existing subscription flags instead of replacing them, then
        // marks push as enabled in the player's analytics.
        yield return NotificationSubscription.SetSubscriptionAndCommit(NotificationSubscription.subscription | NotificationTypes.DEFAULT, not.registrationId);
        Log.d("Successfully registered to notification service");
        Player.Analytics.EnabledPush = true;
        cb(true);

        yield break;
    }


    public void UpdateOnlineSettings() {
        try {
            // Needs onlineSettings to have been created by logging setup. Exceptions from the
            // download are logged, and the result arrives later through SettingsDownloaded.
            onlineSettings.Download();
        } catch (Exception e) {
            Log.e("Exception: %@", e);
            Log.LogException("GameManager.UpdateOnlineSettings:", e);
        }
        Log.d("OnlineSettings => Downloading!");
    }

    void SettingsDownloaded(bool success) {
        if (!success) {
            Log.w("OnlineSettings => Download FAILED");
        } else {
            Log.d("OnlineSettings => Download SUCCESS");
        }

        // Listeners receive the success flag whether the download worked or not.
        if (OnOnlineSettingsUpdated != null)
            OnOnlineSettingsUpdated(success);
    }

    void OnResume() {
        Log.d("GameManager => OnResume");

        // A pause longer than 60 uptime units starts a resync; for example, paused at 1000 and
        // resumed at 1090 gives 90. Pauses flagged by SetMinimizePaused are neither measured nor
        // reset here.
        if (pauseUptime != -1 && !pausedMinimize) {
            long pausedTime = Native.SystemUptime - pauseUptime;
            Log.d("Paused for %@ seconds", pausedTime);
            pauseUptime = -1;
            
            if (pausedTime > 60) {
                Log.d("GameManager => SYNC");
                StartCoroutine(StartResyncing());
            }
        }

        pausedMinimize = false;

        // Once the model exists, the badge count and pending notifications are cleared on every
        // resume.
        PlayerManager playerManager = model != null ? model.playerManager : null;
        if (playerManager != null) {
            PlayerManager.SetBadgeNumber(0);
            PlayerManager.CancelAllNotifications();
        }

        // The first resume initializes Facebook, and later resumes only report app activation.
        try {
            if (!FB.IsInitialized) {
                FB.Init(FBInitCallback, FBOnHide);
            } else {
                FB.ActivateApp();
            }
        } catch (Exception e) {
            Log.LogException("FB.Init/ActivateApp", e);
        }
        try {
            Log.Start(this, Player.UUID);
        } catch (Exception e) {
            Log.LogException("Log.Start", e);
        }
        // If the logger throws InvalidOperationException, the flag is cleared so logging setup
        // runs again. Other exceptions call setup without clearing the flag, so it only runs if it
        // has never run before.
        try {
            Logger.StartOrResumeSession();
        } catch (InvalidOperationException) {
            Log.w("InvalidOperationException (logging initilized? %@)", kilooLoggingInitialized);
            kilooLoggingInitialized = false;
            InitKilooLogging();
        } catch (Exception) {
            InitKilooLogging();
        }
        // A new session object replaces any earlier one, and its start is tracked.
        currentSession = new SessionEvent();
        currentSession.Init();
        currentSession.UpdateAll();
        TrackEvent("SessionEventStart", currentSession);

        if (Debug.isDebugBuild) {
            FlurryAndroid.SetLogEnabled(true);
            FlurryIOS.SetDebugLogEnabled(true);
        }

        Flurry.Instance.StartSession(Config.FlurryKeyIOS, Config.FlurryKeyAndroid);
        Log.d("Started Kiloo Logger Session");
    }

    // - //

    void OnPause() {
        Log.d("GameManager => OnPause");

        // The uptime is stamped first, so OnResume can measure the pause even if the rest of this
        // method returns early.
        pauseUptime = Native.SystemUptime;

        // Pending notifications are replaced by a fresh set computed from the current state.
        if (PlayerManager.NotificationsInitialized()) {
            PlayerManager.SetBadgeNumber(0);
            PlayerManager.CancelAllNotifications();

            CreateNotifications();
        }

        // The session is kept in a local, because the field is nulled before the SessionEnded
        // dictionary reads its ad counters.
        var sessionEvent = currentSession;
        // Without an open session, neither the session end, the logger flush nor the Facebook
        // summary is sent.
        if (currentSession == null) {
            return;
        }
        currentSession.UpdateAll();
        TrackEvent("SessionEventEnd", currentSession, false);
        currentSession = null;
        Log.d("Ending Kiloo Logger Session");
        Logger.StopSession("Aborted");
        Logger.Send(3f, 2f);

        int level = 0;
        if (PlayerManager.LastLevel() != null) {
            level = PlayerManager.LastLevel().ID;
        }
        TrackFB("SessionEnded", new Dictionary<string, object> {
            { "LevelsCompleted", Player.Analytics.TotalBattlesWon.ToString() },
            { "IAPsMade", Player.Analytics.TotalDollarAmountIAP },
            { "MaxTowerLevel", level.ToString() },
            { "TestInstance", Debug.isDebugBuild.ToString() },
            { "InterstitialsWatched", sessionEvent.InterstitialsWatchedInSession.ToString() },
            { "InterstitialsClicked", sessionEvent.InterstitialsClickedInSession.ToString() },
            { "VideosWatched", sessionEvent.VideosWatchedInSession.ToString() },
            { "VideosClicked", sessionEvent.VideosClickedInSession.ToString() },
            { "SessionCount", Player.Analytics.AppSessions.ToString() }
        });

        CreateGoWProfile();
    }

    void FBInitCallback() {
        // Listeners are notified only when Init actually succeeded.
        if (FB.IsInitialized) {
            FB.ActivateApp();
            if (OnFacebookInitialized != null)
                OnFacebookInitialized();
        }
    }

    void FBOnHide(bool isGameShown) {
    }

    // * //

    void OnGoldPackPurchase(Store store, GoldPack goldPack) {
        // Level 0 stands for no completed level in the shop reports.
        Level lastLevel = PlayerManager.LastLevel();
        int level = lastLevel != null ? lastLevel.ID : 0;

        string product = string.Format("GoldPack {0}", goldPack.EarnedGold);

        // Fabric
        ShopEvent evFabric = new ShopEvent();
        evFabric.Init();

        evFabric.Product = product;
        evFabric.CoinsBeforePurchase = GameManager.Player.Gold;
        // The reported gem count before purchase is the current balance plus the pack's cost.
        evFabric.GemsBeforePurchase = GameManager.Player.Diamonds + goldPack.DiamondCost;
        evFabric.MaxTowerLevelCompleted = level;

        TrackEvent("ShopPurchases", evFabric);

        // Flurry
        TrackFlurry("SoftCurrencyPurchases", new Dictionary<string, object> {
            { "MaxTowerLevelCompleted", level.ToString() },
            { "Product", product }
        });

        // The purchase is reported to GoW only when that manager exists.
        if (GoW != null)
            GoW.PurchaseWithGem(goldPack.DiamondCost, GoWResource.Gold, goldPack.EarnedGold, GoWPlace.Shop);

    }

    // - //

    void OnChestPurchase(Store store, ChestProduct chestProduct) {
        Level lastLevel = PlayerManager.LastLevel();
        int level = lastLevel != null ? lastLevel.ID : 0;

        string product = string.Format("Chest {0}", chestProduct.Definition.Identifier);

        ShopEvent evFabric = new ShopEvent();
        evFabric.Init();

        evFabric.Product = product;
        evFabric.CoinsBeforePurchase = GameManager.Player.Gold;
        evFabric.GemsBeforePurchase = GameManager.Player.Diamonds + chestProduct.DiamondCost;
        evFabric.MaxTowerLevelCompleted = level;

        TrackEvent("ShopPurchases", evFabric);

        TrackFlurry("SoftCurrencyPurchases", new Dictionary<string, object> {
            { "MaxTowerLevelCompleted", level.ToString() },
            { "Product", product }
        });
    }

    // - //

    void OnIAPPurchase(Store store, Store.StoreArgs args) {
        Level lastLevel = PlayerManager.LastLevel();
        int level = lastLevel != null ? lastLevel.ID : 0;

        string product;
        // Special packs are named by product id and other packs by diamond amount; for example,
        // 500 original diamonds gives "DiamondPack 500".
        if (args.IsSpecial) {
            product = string.Format("SpecialPack {0}", args.ProductDefinition.id);
        } else {
            product = string.Format("DiamondPack {0}", args.DiamondPack.OriginalEarnedDiamonds);
        }

        IAPEvent ev = new IAPEvent();
        ev.Init();
        ev.Product = product;
        ev.CostInUSD = args.ProductDefinition.cost;
        ev.MaxTowerLevelCompleted = level;

        // Real-money purchases leave out Facebook in both calls.
        TrackEvent("IAPEvent", ev, false);

        TrackFlurry("IAPEvent", new Dictionary<string, object> {
            { "MaxTowerLevelCompleted", level },
            { "Product", product }
        }, false);

        if (AF != null)
            AF.TrackPurchase(args);
    }

    void OnBoosterPurchase(Store store, BoosterProduct boosterProduct) {
        Level lastLevel = PlayerManager.LastLevel();
        int level = lastLevel != null ? lastLevel.ID : 0;

        // The product name is the part after the last underscore. A name ending in "_name" instead
        // uses the part between the first and last underscores: "booster_fire_name" gives
        // "BoosterInGame 'fire'", while "booster_fire" gives "BoosterPack 'fire'". A name with no
        // underscore is used whole.
        string productName = boosterProduct.Definition.Name.Substring(boosterProduct.Definition.Name.LastIndexOf("_") + 1);
        string product = string.Format("BoosterPack '{0}'", productName);
        if (productName == "name") {
            var start = boosterProduct.Definition.Name.IndexOf("_") + 1;
            productName = boosterProduct.Definition.Name.Substring(start, boosterProduct.Definition.Name.LastIndexOf("_") - start);
            product = string.Format("BoosterInGame '{0}'", productName);
        }

        ShopEvent evFabric = new ShopEvent();
        evFabric.Init();

        evFabric.Product = product;
        evFabric.CoinsBeforePurchase = GameManager.Player.Gold;
        evFabric.GemsBeforePurchase = GameManager.Player.Diamonds + boosterProduct.DiamondCost;
        evFabric.MaxTowerLevelCompleted = level;

        TrackEvent("ShopPurchases", evFabric);

        TrackFlurry("SoftCurrencyPurchases", new Dictionary<string, object> {
            { "MaxTowerLevelCompleted", level.ToString() },
            { "Product", product }
        });

        // Packs with an Amount above 1 are reported as bought from DMenu, and single ones as
        // InGame.
        if (GoW != null)
            GoW.PurchaseWithGem(boosterProduct.DiamondCost, GoWResource.Booster, boosterProduct.Definition.TotalAmount, (boosterProduct.Definition.Amount > 1 ? (GoWPlace.DMenu) : GoWPlace.InGame));

    }

    void IslandUnlocked(Island island) {
        TrackQuestStatus(island.id - 1);
    }

    public void RegisterAchievementListener() {
        PlayerManager.OnDiamondAmountChanged += DiamondsChanged;
        PlayerManager.OnHeroLevelChanged += HeroUpgraded;
        PlayerManager.OnItemLevelChanged += ItemUpgraded;
        PlayerManager.OnChestOpening += ChestOpened;
        PlayerManager.OnHeroListChanged += HeroListChanged;
    }

    void DiamondsChanged(Game.Model.Player player, int diamonds) {
        // Granted on the first positive diamond change. Once an achievement record exists, no
        // further updates are sent.
        if (diamonds > 0) {
            if (PlayerManager.GetAchievement(Achievement.RAINING_GEMS) != null)
                return;
            GameManager.Social.UpdateAchievement(Achievement.RAINING_GEMS, 100);
        }
    }

    void HeroUpgraded(Game.Model.Player player, Game.Model.Hero hero) {
        // Each upgrade adds 20 to the stored progress until it reads exactly 100; for example,
        // progress 60 becomes 80.
        double status = PlayerManager.GetAchievementProgress(Achievement.UPGRADE_CHIEF);
        if (status == 100)
            return;

        status += 20.0; // 5 Times (100 / 5 = 20)

        GameManager.Social.UpdateAchievement(Achievement.UPGRADE_CHIEF, status);
    }

    void ItemUpgraded(Game.Model.Player player, Game.Model.Item item) {
        // Progress 50 becomes 100 on the second upgrade, after which the guard stops further
        // updates.
        double status = PlayerManager.GetAchievementProgress(Achievement.ITEM_OBSESSED);
        if (status == 100)
            return;

        status += 50.0; // 2 Times (100 / 2 = 50)

        GameManager.Social.UpdateAchievement(Achievement.ITEM_OBSESSED, status);
    }

    void ChestOpened(Game.Model.Player player, ChestDefinition definition) {
        // Progress that already reads exactly 100 is left alone, so opening more chests sends
        // nothing.
        double status = PlayerManager.GetAchievementProgress(Achievement.CHEST_BREAKER);
        if (status == 100)
            return;

        status += 20.0; // 5 Times (100 / 5 = 20)

        GameManager.Social.UpdateAchievement(Achievement.CHEST_BREAKER, status);
    }

    void HeroListChanged(Game.Model.Player player) {
        // Progress is recomputed from the hero count instead of added up; for example, 7 heroes
        // give 70, and more than 10 heroes give a value above 100.
        double status = (Player.Heroes.Count * 10);
        GameManager.Social.UpdateAchievement(Achievement.LORD_OF_HUNTERS, status);
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode) {
        Log.d("SceneManager: Scene loaded: %@ (%@)", scene.name, mode);

        // Additive loads add to the list. A Single load replaces the list and turns all input back
        // on, which also undoes the input switch-off in StartResyncing.
        if (mode == LoadSceneMode.Additive) {
            loadedScenes.Add(scene);
        } else if (mode == LoadSceneMode.Single) {
            loadedScenes.Clear();
            loadedScenes.Add(scene);
            SetAllInputEnabled(true);
        }
    }

    void OnSceneUnloaded(UnityEngine.SceneManagement.Scene scene) {
        Log.d("SceneManager: Scene unloaded: %@", scene.name);

        loadedScenes.Remove(scene);
    }

    public IEnumerator StartResyncing(bool force = false) {
        // No resync happens while the player may not sync or while the spin wheel is open.
        if (!PlayerManager.Player.MaySync) {
            yield break;
        }
        if (PlayerManager.Player.IsInSpinWheel) {
            yield break;
        }

        Log.d(" == START SYNCING == ");

        // The loading background covers the game while the LoadingPreload scene loads. The popup
        // canvas and input stay off after this coroutine ends.
        PopupManager.HideAllWhiteBoxes();

        MainCamera.loadingScreenBackground.SetActive(true);
        nonBlurCanvas.gameObject.SetActive(false);
        MainCamera.nonBlurCamera.enabled = false;
        Utils.SetInputEnabled(false);

        if (force) {
            // A forced resync resets the player's Starts counter to 0 and saves it before loading.
            PlayerManager.Player.Starts = 0;
            PlayerManager.Save();
        }

        AsyncOperation loadPreload = SceneManager.LoadSceneAsync("LoadingPreload", LoadSceneMode.Additive);
        yield return loadPreload;

        MainCamera.loadingScreenBackground.SetActive(false);
    }

    public void SetMinimizePaused(bool paused) {
        pausedMinimize = paused;
    }

    private void OnNotificationClicked(ReceivedNotification notification) {
        // User data that is not a string dictionary counts as a plain app open. Otherwise its
        // "type" entry becomes the recorded source.
        Dictionary<string, string> userData = notification.userData as Dictionary<string, string>;
        if (userData == null) {
            openedByNotification = "App";
            return;
        }

        openedByNotification = userData["type"];
    }

    // Local/Push Notification STUFF

    public void InitNotifications() {
        Manager UTNmanager = Manager.Instance;

        // The click handler is attached before Initialize, and the saved enabled flag and
        // notification id come from the player.
        UTNmanager.OnNotificationClicked += OnNotificationClicked;
        UTNmanager.SetNotificationsEnabled(Player.NotificationsEnabled);
        UTNmanager.Initialize(true, Player.NotificationId, true);
    }

    public void RegisterForLocalNotifications(bool enabled)
    {
        Log.d(" !REGISTER FOR LOCAL PUSH! ");

        // The choice is saved before the notification manager is told about it.
        Player.NotificationsEnabled = enabled;
        Player.Analytics.EnabledPush = true;
        
        PlayerManager.Save();

        Manager UTNmanager = Manager.Instance;
        UTNmanager.SetNotificationsEnabled(Player.NotificationsEnabled);
    }

    private void CreateNotifications() {
        Player player = Player;
        PlayerManager playerManager = PlayerManager;

        // Nothing is scheduled when the player has turned notifications off, and OnPause has
        // already cancelled the earlier ones.
        if (!player.NotificationsEnabled) {
            return;
        }

        string titleStr = "D&D".LocalizedString();
        string textStr;

        textStr = "not_energy_refilled".LocalizedString();
        // The energy notice is scheduled only when more than 3 stamps are missing. The delay is
        // 600 for each stamp after the first plus the remaining time of the stamp returned by
        // Peek; for example, 5 stamps with 120 remaining give 600*4 + 120 = 2520.
        if (player.MissingEnergyStamp.Count > 3) {
            int lastTime = 600 * (player.MissingEnergyStamp.Count - 1);
            lastTime += player.MissingEnergyStamp.Peek().RemainingTime();
            playerManager.ScheduleNotification(titleStr, textStr, lastTime, Game.Model.PlayerManager.Profile.BackToBattle, "EnergyRefilled");
        }

        textStr = "not_after72h".LocalizedString();
        // The "72Hours" reminder is scheduled on every pause while notifications are enabled.
        playerManager.ScheduleNotification(titleStr, textStr, 259200, Game.Model.PlayerManager.Profile.BackToBattle, "72Hours");

        // The daily gift reminder needs the daily login to have been introduced and a countdown
        // above zero.
        if (Tutorial.DailyLoginIntroduced) {
            int dailyGiftSeconds = Player.DailyLogin.SecondsTillOpening;
            if (dailyGiftSeconds > 0) {
                textStr = "not_daily_gift".LocalizedString();
                playerManager.ScheduleNotification(titleStr, textStr, dailyGiftSeconds, Game.Model.PlayerManager.Profile.ChestUnlocked, "DailyGift");
            }
        }
    }

    private void NotificationReceived() {
        // Receiving any notification clears all displayed notifications.
        Notifications.instance.ClearNotifications();
    }

    /// SPECIAL $$$

    static DateTime CalculateCurrentUTCTime() {
        return DateTime.UtcNow;
    }

    static int CalculateSecondsTillUTCMidnight() {
        DateTime currentTime = CalculateCurrentUTCTime();

        // Returns -1 when the time is reported as invalid. Otherwise it returns the whole seconds
        // until GetNextDayMidnight, truncated; for example, 23:00:00.5 with midnight at 00:00
        // gives 3599.
        if (!currentTime.IsValid()) {
            return -1;
        }

        DateTime midnight = currentTime.GetNextDayMidnight();
        return (int)(midnight - currentTime).TotalSeconds;
    }

    public static void UpdateTime(Action<DateTime> cb = null) {
        // Passes the current UTC time to the callback synchronously. Without a callback, nothing
        // happens.
        if (cb != null)
            cb(DateTime.UtcNow);
    }
}
