/*
 * Runs one level's turn-based fight between the player's heroes and waves of enemies, driven by
 * board events. CreateBattle builds the heroes and every wave's enemies, hooks the board's
 * selection and stone events, and sets up the top-bar UI. DestroyBattle unhooks the listeners it
 * added on external managers. A finished selection leads to HeroTurn, either at once or after
 * every stone queued for destruction has been destroyed; then come EnemyTurn, TickDots and
 * NextTurn, which unpauses the board. NextWave moves currentWave on once a wave is empty. A
 * cleared last wave leads to WaveWon and GameWon, while all heroes dead leads to AskRevive or
 * GameLost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

using Game.Model;
using Game.Events;
using TMPro;

using Facebook.Unity;

public class Battle : MonoBehaviour {

    public Battle() {}

    /// <summary>
    /// Milestone events. OnWaveCompleted receives the cleared wave index from WaveWon,
    /// OnLevelCompleted receives true from GameWon or false from GameLost, OnComboEnded receives
    /// the tile count of the finished selection, and OnBattleCreated fires as the last step of
    /// CreateBattle. EnemyDefeated is subscribed to OnEnemyDefeated only outside the tutorial.
    /// </summary>
    public WaveCompletedAction OnWaveCompleted;
    public EnemyDefeatedAction OnEnemyDefeated;
    public LevelCompletedAction OnLevelCompleted;
    public HeroAttackedAction OnHeroAttacked;
    public HeroDiedAction OnHeroDied;
    public BattleCreatedAction OnBattleCreated;
    public ComboEndedAction OnComboEnded;

    /// <summary>
    /// Heroes in team order, one per Player.Team.MemberHeroes entry. TeamMembersChanged compares
    /// and replaces heroes by index, so heroes[i] must stay paired with MemberHeroes[i]. Lookups by
    /// color return the first hero whose color matches.
    /// </summary>
    public Hero[] heroes;

    /// <summary>
    /// Cached waits, shared by every Battle instance and reused on each yield instead of creating a
    /// new WaitForSeconds. Their lengths run from 0.075 to 2 seconds, as given in each constructor,
    /// whatever the field names say.
    /// </summary>
    private static readonly WaitForSeconds ShotDelay = new WaitForSeconds(0.075f);
    private static readonly WaitForSeconds Delay25ms = new WaitForSeconds(0.25f);
    private static readonly WaitForSeconds Delay50ms = new WaitForSeconds(0.5f);
    private static readonly WaitForSeconds Delay75ms = new WaitForSeconds(0.75f);
    private static readonly WaitForSeconds Delay100ms = new WaitForSeconds(1f);
    private static readonly WaitForSeconds Delay150ms = new WaitForSeconds(1.5f);
    private static readonly WaitForSeconds Delay200ms = new WaitForSeconds(2f);

    /// <summary>
    /// World-space y that SetupHero gives every hero after converting its screen column to world
    /// space, so the hero row height does not depend on screen size.
    /// </summary>
    private const float HERO_OFFSET = 1.8f;

    /// <summary>
    /// Index into both enemies and levelInfo.waves. CreateBattle sets it to -1 and SetupWaves then
    /// sets it to 0. CheckWin and CheckLoss return false while it is -1. SetupWave reads the old
    /// value before overwriting it, to find which islands to advance.
    /// </summary>
    public int currentWave;
    /// <summary>
    /// enemies[w][i] is the enemy in slot i of wave w. SetupWaves creates all waves up front. Dead
    /// enemies stay in the array, and GetCurrentEnemy skips them to find the first living one.
    /// </summary>
    public Enemy[][] enemies;
    private LevelInfo levelInfo;
    private Board board;
    /// <summary>
    /// Counts stones announced by StoneToBeDestroyed that have not yet reported StoneWasDestroyed.
    /// For example, a three-stone chain raises it to 3, each destroyed stone lowers it by one, and
    /// the third destruction brings it to 0 and starts HeroTurn. Blocks never lower it.
    /// </summary>
    private int destroyStoneCount;
    /// <summary>
    /// Color of the tile that started the current selection. It is kept after the selection stops,
    /// so EnemyTurn can aim at the hero of that color.
    /// </summary>
    private StoneColor selectedColor;
    /// <summary>
    /// Pointer-following feedback sprites. Update makes them visible during a selection, and
    /// SelectionStopped hides them again, by setting the color to clear or, for the warning sprite,
    /// by deactivating it.
    /// </summary>
    private SpriteRenderer shieldSprite;
    private SpriteRenderer heroDeadSprite;
    private SpriteRenderer heroDeadWarningSprite;
    private Sequence immunityPulse;

    /// <summary>
    /// True between SelectionStarted and SelectionStopped; Update only shows pointer feedback while
    /// it is set.
    /// </summary>
    private bool selectionActive;
    /// <summary>
    /// Number of non-clawed tiles in the current selection. It drives the combo display and the
    /// index of the pitched selection sound. TileDeselected decrements it and SelectionStopped
    /// resets it to 0.
    /// </summary>
    private int selectedCount;

    /// <summary>
    /// Lives for reviving single heroes during this battle. It starts at 3, and CanBeRevived spends
    /// one per hero revival. ReviveAllHeroes sets it to 1. BattlePlayed receives 3 - currentLives
    /// as the number of lives used.
    /// </summary>
    public int currentLives;

    private TopBar topBar;
    /// <summary>
    /// Non-null while a revive or loss popup opened by AskRevive is showing, so repeated AskRevive
    /// calls do not stack popups. The popup's action sets it back to null.
    /// </summary>
    private PopupView revivePopup;
    public int isReviving;

    [HideInInspector]
    public World WorldActor;

    /// <summary>
    /// CreateBattle fills floatingGoldPool with this many inactive instances. AddFloatingGold
    /// dequeues one per call, and the animation callback enqueues it back, so at most this many can
    /// animate at once.
    /// </summary>
    private static readonly int FloatingGoldPoolSize = 15;
    private int extraCoins;
    private Queue<FloatingGold> floatingGoldPool;
    private LootSpawner lootSpawner;

    private Canvas heroesCanvas;

    /// <summary>
    /// Set on touch-down when the collider under the finger carries a HeroBase. A later touch-up
    /// opens hero stats only if it is set.
    /// </summary>
    private bool touched;
    /// <summary>
    /// True while hero stats are shown. The next touch-up that does not land on a UI element hides
    /// them.
    /// </summary>
    private bool showingStats;

    /// <summary>
    /// Incremented once per accepted move made while any hero is dead, and reported in the match
    /// event.
    /// </summary>
    public int movesWithDeadHero;

    public DateTime levelStartDate;
    /// <summary>
    /// Running sum of board.CurrentlyFreeGems() taken after each accepted move, reported as
    /// CntGemsAvailable.
    /// </summary>
    private int gemsAvailable;
    /// <summary>
    /// Number of bought revives. ReviveAllHeroes increments it. It multiplies the next revive cost
    /// in AskRevive and is reported as BoughtRevive.
    /// </summary>
    private int failCount;
    /// <summary>
    /// goldCount is all gold earned this battle, from enemy rewards plus every AddFloatingGold
    /// call, and GameWon may scale it by the win-streak multiplier. goldGems and goldOverkill only
    /// split part of that gold for tracking: special-tile gold in the bonus wave, and enemy rewards
    /// plus hero-charge gold in the bonus wave.
    /// </summary>
    private int goldCount = 0;
    private int goldGems = 0;
    private int goldOverkill = 0;
    /// <summary>
    /// Quest state captured in CreateBattle, before any quest can complete in this battle, so it
    /// can be compared with the end state in the match event.
    /// </summary>
    private string questStart;
    /// <summary>
    /// Set by GameWon and GameLost. After that, TeamMembersChanged stops swapping heroes.
    /// </summary>
    private bool gameEnded;

    // Tutorial
    public BoardTutorialTile currentTutorial;
    /// <summary>
    /// Board tutorials shown one at a time. The head item stays queued while it is presented and is
    /// removed only in its Present callback, which then starts the next one.
    /// </summary>
    private Queue<BoardTutorialTile> boardTutorials;

    /// <summary>
    /// Counts quest-button taps that actually opened the quests popup, meaning taps made while the
    /// board was not paused.
    /// </summary>
    private int m_TappedQuests;
    /// <summary>
    /// startBoosters is the per-booster starting count captured in CreateBattle. usedBoosters maps
    /// a booster id to how many times it spawned on the board.
    /// </summary>
    private string startBoosters;
    private Dictionary<int, int> usedBoosters;

    /// <summary>
    /// Each frame while a selection is active, places feedback sprites at the pointer in world
    /// space. The shield appears if the selected color is one the current enemy is immune to. The
    /// dead sprite appears if that color's hero is dead. The warning heart appears if the coming
    /// enemy attacks would kill that hero. The frame then handles Escape and touch input.
    /// </summary>
    private void Update() {
        Enemy currentEnemy = GetCurrentEnemy();
        if(selectionActive) {
            // Immunity is a bit mask of StoneColor flags, so any shared bit means the current
            // enemy ignores this color.
            if(currentEnemy != null && (selectedColor & currentEnemy.Definition.immunity) != 0) {
                Vector3 mousePos = UnityEngine.Camera.main.ScreenToWorldPoint(Utils.GetMousePosition());
                mousePos.z = 0f;
                shieldSprite.transform.position = mousePos;
                shieldSprite.color = Color.white;
                currentEnemy.SetImmunityPulse(true);
            }
            Hero currentHero = GetHeroByColor(selectedColor);
            if(currentHero != null) {
                if(currentHero.IsDead()) {
                    Vector3 mousePos = UnityEngine.Camera.main.ScreenToWorldPoint(Utils.GetMousePosition());
                    mousePos.z = 0f;
                    heroDeadSprite.transform.position = mousePos;
                    heroDeadSprite.color = Color.white;
                } else if(enemies != null && enemies[currentWave] != null && enemies[currentWave].Length > 0) {
                    // Sums the attack power of living enemies that can attack and whose
                    // CurrentTurn is 1. For example, two such enemies with 30 and 25 give 55
                    // against a hero with 40 health, 10 pending heal and 0 armor, so 55 >= 50
                    // shows the warning. Once shown, the warning stays until SelectionStopped
                    // hides it.
                    int dmg = 0;
                    for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
                        var en = enemies[currentWave][i];
                        if(!en.IsDead() && en.CanAttack() && en.CurrentTurn == 1) {
                            dmg += en.AttackPower;
                        }
                    }
                    if(dmg >= (currentHero.CurrentHealth + currentHero.HealSelected + currentHero.Armor)) {
                        Vector3 mousePos = UnityEngine.Camera.main.ScreenToWorldPoint(Utils.GetMousePosition());
                        mousePos.z = 0f;
                        heroDeadWarningSprite.transform.position = mousePos;
                        heroDeadWarningSprite.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Escape runs the close button's own click handler, so it goes through the same paused
        // check and quit popup as a tap.
        if(Utils.GetKeyUp(KeyCode.Escape)
            && topBar != null) {
            topBar.closeButton.onClick.Invoke();
        }

        HandleTouch();
    }

    /// <summary>
    /// Touch-down records whether a hero was pressed. Touch-up first closes the hero switch panel
    /// if the tap fell outside it. It then hides open stats when no UI element is selected.
    /// Otherwise, once at least one move has been made and the board is not paused, it opens stats
    /// when a hero was pressed and the release lands on any collider.
    /// </summary>
    private void HandleTouch() {
        if(Utils.GetTouchDown()) {
            Vector2 touchPos = Utils.GetTouchPosition();
            Vector2 wp = UnityEngine.Camera.main.ScreenToWorldPoint(touchPos);
            Collider2D touchedObject = Physics2D.OverlapPoint(wp);
            touched = (touchedObject != null
                && touchedObject.gameObject.GetComponent<HeroBase>() != null);
        } else if(Utils.GetTouchUp()) {
            if(topBar != null && topBar._HeroSwitchPanel.isActiveAndEnabled && topBar._HeroSwitchPanel._ContinueButton.isActiveAndEnabled) {
                Vector3 touchPos = Utils.GetTouchPosition();
                RectTransform rect = topBar._HeroSwitchPanel.transform as RectTransform;
                var result = RectTransformUtility.RectangleContainsScreenPoint(rect, touchPos, UnityEngine.Camera.main);
                if(!result) topBar._HeroSwitchPanel.ShowHunterSwitchPanel(false); //close when user taps anywhere but on panel
            }
            if(Utils.SelectedGameObject() == null && showingStats) {
                SetHeroStatsVisibility(false);
                touched = false;
                return;
            } else if(CombatLog.movesTaken == 0
                || board.IsPaused()) {
                return;
            }

            Vector2 touchPosInput = Utils.GetTouchPosition();
            Vector2 worldPointInput = UnityEngine.Camera.main.ScreenToWorldPoint(touchPosInput);
            Collider2D touchedObjectInput = Physics2D.OverlapPoint(worldPointInput);

            // The release only has to hit some collider, not the same hero that was pressed.
            if(board.BoardInputEnabled
                && touched
                && touchedObjectInput != null) {
                SetHeroStatsVisibility(true);
            }
        }
    }

    /// <summary>
    /// Deals each enemy in the current wave damage equal to its Health. The second hero is the
    /// source when there is more than one hero, otherwise the only one. NextWave then runs with
    /// no-op callbacks, so the next wave is set up or the game is won.
    /// </summary>
    public void ForceKillWave() {
        var hero = heroes.Length > 1 ? heroes[1] : heroes[0];
        Log.d("Kill all enemies in current wave. You cruel monster!");
        for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
            var e = enemies[currentWave][i];
            e.TakeDamage(hero, e.Health, 0);
        }

        StartCoroutine(NextWave(n => { }, e => { }));
    }

    /// <summary>
    /// Must run before the battle is used. It resets per-battle state, starts the level state,
    /// snapshots quest and booster counts, fills the gold pool, subscribes to board and team
    /// events, and creates the overlays and top bar. Heroes are built before waves because
    /// BalanceEnemyHealth averages hero attack power. It raises OnBattleCreated last.
    /// </summary>
    public void CreateBattle(LevelInfo levelInfo, Board board) {
        this.levelInfo = levelInfo;
        this.board = board;
        this.destroyStoneCount = 0; // if the battle didn't kill everything off, like when transferring from world
        this.selectedColor = StoneColor.Null;
        this.levelStartDate = System.DateTime.Now;
        this.WorldActor = gameObject.AddComponent<World>();
        this.currentLives = 3;

        // Tutorial
        this.boardTutorials = new Queue<BoardTutorialTile>();

        // Setup level states
        LevelState state = GameManager.LevelState;
        state.level.LevelStart(state);
        Log.d("DamageModifier: %@", GameManager.Player.DamageModifier);
        state.island.SubscribeAll();

        // Called while questStart is still null, so the -1 substitution for claimed quests in
        // GetQuestTrackingString does not apply to this snapshot.
        questStart = GetQuestTrackingString();

        // The starting booster counts include any free booster granted for this level.
        // TrackBoosterUsed counts each later spawn on the board.
        startBoosters = GetBoosterCountTrackingString();
        usedBoosters = new Dictionary<int, int>();
        GameManager.BoosterManager.eventBoosterSpawnedOnBoard.AddListener(TrackBoosterUsed);

        // Setup floating gold pool
        Transform holder = new GameObject("FloatingGold").transform;
        holder.SetParent(transform, false);

        floatingGoldPool = new Queue<FloatingGold>();
        GameObject goldGameObject = GameManager.GetContent.content["FloatingGold"];
        // Pool instances start inactive under one holder object parented to the battle.
        for(int i = 0, iEnd = FloatingGoldPoolSize; i < iEnd; ++i) {
            GameObject instanceObject = Instantiate(goldGameObject, holder);
            instanceObject.SetActive(false);
            floatingGoldPool.Enqueue(instanceObject.GetComponent<FloatingGold>());
        }

        board.OnStartedSelection += SelectionStarted;
        board.OnStoppedSelection += SelectionStopped;
        board.OnTileSelected += TileSelected;
        board.OnTileDeselected += TileDeselected;
        board.OnObjectDestroyed += StoneWasDestroyed;
        board.OnStoneToBeDestroyed += StoneToBeDestroyed;
        GameManager.PlayerManager.OnTeamMembersChanged += TeamMembersChanged;

        shieldSprite = GameManager.GetContent.GetItem<SpriteRenderer>("Shield");
        shieldSprite.gameObject.name = "Shield";
        shieldSprite.transform.SetParent(transform, false);
        shieldSprite.color = Color.clear;

        heroDeadSprite = GameManager.GetContent.GetItem<SpriteRenderer>("HeroDead");
        heroDeadSprite.gameObject.name = "HeroDead";
        heroDeadSprite.transform.SetParent(transform, false);
        heroDeadSprite.color = Color.clear;

        heroDeadWarningSprite = Instantiate(GameManager.GetContent.GetPrefab<SpriteRenderer>("HeartDead"));
        heroDeadWarningSprite.transform.SetParent(transform, false);
        heroDeadWarningSprite.gameObject.SetActive(false);

        // topBar, lootSpawner and the quest hooks exist only outside the tutorial. In the tutorial
        // topBar stays null, which is why several members check it before use.
        if(!GameManager.PlayerManager.IsInTutorial()) {
            topBar = GameManager.GetContent.GetItem<TopBar>("TopBar");
            if(ScreenFit.ThinDevice) {
                ScreenFit.SetMatchFactorOf(topBar.gameObject, ScreenFit.AspectRatio);
            }
            topBar.gameObject.name = "TopBar";
            topBar.gameObject.transform.SetParent(transform, false);
            topBar.goldCount.text = string.Empty;

            lootSpawner = GameManager.GetContent.GetItem<LootSpawner>("LootSpawner");
            lootSpawner.transform.SetParent(transform, false);
            lootSpawner.destination = topBar.gold.transform;
            OnEnemyDefeated += EnemyDefeated;

            UpdateQuestButton();
            GameManager.PopupManager.questNotifier.Subscribe();
            GameManager.CurrentLevel.OnQuestCompleted += QuestCompletedOrFailed;
            GameManager.CurrentLevel.OnQuestFailed += QuestCompletedOrFailed;

            // Ignored while the board is paused. Otherwise it pauses the board and asks for
            // confirmation. Confirming resets quests, marks the level as not completed, stops the
            // level and records the battle with the lives used, and StopWinStreak only acts on
            // levels never completed. Cancelling unpauses the board.
            topBar.closeButton.onClick.AddListener(() => {
                if(board.IsPaused())
                    return;
                board.SetPaused(true, true);
                GameManager.PopupManager.PresentQuitGameplayPopup(success => {
                    if(success) {
                        GameManager.CurrentLevel.ResetQuests(true);
                        GameManager.CurrentLevel.LevelCompleted(false, false);
                        GameManager.Sound.Play(Sound.Game_Quit);
                        GameManager.Get.StopLevel(false, true);
                        GameManager.PlayerManager.BattlePlayed(false, false, 3 - currentLives);
                        this.StopWinStreak();
                    } else {
                        board.SetPaused(false, true);
                    }
                });
            });

            // Counts the tap, hides hero stats, pauses the board and blocks input while the quests
            // popup shows. Dismissing the popup restores both.
            topBar.questButton.onClick.AddListener(() => {
                if(board.IsPaused())
                    return;

                m_TappedQuests++;

                this.SetHeroStatsVisibility(false);
                board.SetPaused(true);
                var popup =
                    GameManager.PopupManager.PresentQuestsPopup(GameManager.CurrentLevel.Quests, showProgress: true);
                Utils.SetInputEnabled(false);
                popup.SetOnDismiss(() => {
                    board.SetPaused(false, true);
                    Utils.SetInputEnabled(true);
                });
            });

            // (levelID - 1) % 8 gives a 0-based position in a cycle of eight. For example, levels
            // 9, 11 and 16 give 0, 2 and 7, so the quest reminder shows on them while fewer than 3
            // quests are complete.
            int numberInWorld = (levelInfo.levelID - 1) % 8;
            if(numberInWorld == 0 || numberInWorld == 2 || numberInWorld == 7) {
                if(GameManager.CurrentLevel.CompletedQuests < 3) {
                    topBar.ShowQuestReminder(true);
                }
            }
        }

        heroesCanvas = GameManager.GetContent.GetItem<Canvas>("HeroCanvas");
        heroesCanvas.transform.SetParent(transform, false);
        heroesCanvas.transform.localPosition = Vector3.zero;

        // With heroes still null this builds every hero from the team. It must come before
        // SetupWaves, whose health balancing reads hero attack power.
        TeamMembersChanged(GameManager.PlayerManager.Player);

        // SetupWaves sets currentWave to 0. The -1 only covers calls made before the waves exist.
        currentWave = -1;
        SetupWaves();

        if (GameManager.PlayerManager.IsInTutorialCharacter(levelInfo.levelID))
        {
            StartCoroutine(DialogIntroduction());
        }

        if (this.levelInfo != null && this.topBar != null) { 

            // The hero switcher is shown only when the player has unused heroes and no content
            // item named "Tutorial" plus the level id exists.
            string tutorialName = "Tutorial" + this.levelInfo.levelID;

            //Show if unlocked hero switcher and skip if tutorial level
            bool showHunterSwitcher = GameManager.Player.UnusedHeroes.Length > 0 && !GameManager.GetContent.ItemExists(tutorialName);
            this.topBar._HeroSwitchPanel.gameObject.SetActive(showHunterSwitcher);

            //Show once on the first time
            if (showHunterSwitcher && GameManager.Tutorial.HeroSwitcherIntroduced == false)
            {
                IntroduceHeroSwitcher();
            }
        }
            
        if(OnBattleCreated != null)
            OnBattleCreated();
    }

    /// <summary>
    /// Reverses the subscriptions CreateBattle made on the team, quest, quest notifier and booster
    /// managers, using the same tutorial condition that decided whether the quest ones were added.
    /// </summary>
    public void DestroyBattle() {
        GameManager.PlayerManager.OnTeamMembersChanged -= TeamMembersChanged;
        if(!GameManager.PlayerManager.IsInTutorial()) {
            GameManager.PopupManager.questNotifier.Unsubscribe();
            GameManager.CurrentLevel.OnQuestCompleted -= QuestCompletedOrFailed;
            GameManager.CurrentLevel.OnQuestFailed -= QuestCompletedOrFailed;
            OnEnemyDefeated -= EnemyDefeated;
        }

        GameManager.BoosterManager.eventBoosterSpawnedOnBoard.RemoveListener(TrackBoosterUsed);
    }

    /// <summary>
    /// Runs only on level Config.TutorialMinLevel + 1. It pauses the board, waits 0.5 s, shows a
    /// character dialog, and waits Config.CharacterDialogWait before the dialog accepts touches. It
    /// then checks once per frame until the dialog is tapped, dismisses it, unpauses the board and
    /// shows the next tutorial pointer.
    /// </summary>
    private IEnumerator DialogIntroduction()
    {
        if (levelInfo.levelID == Config.TutorialMinLevel + 1)
        {
            GameManager.Board.SetPaused(true);

            PopupManager mgr = GameManager.PopupManager;
            yield return Delay50ms;
            string characterSpriteId = "tutorial-knight";
            string characterText = "tutorial_hero1";
            CharacterDialogContentView.Side side = CharacterDialogContentView.Side.Left;

            var popupView = mgr.PresentCharacterPopup(characterSpriteId, characterText, side);
            var cv = popupView.ContentView.GetComponent<CharacterDialogContentView>();
            yield return new WaitForSeconds(Config.CharacterDialogWait);
            cv.EnableTouch();
            while (!cv.tapped)
            {
                yield return null;
            }
            popupView.Dismiss(true);

            GameManager.Board.SetPaused(false);
            GameManager.Board.ShowTutorialPointer2();
        }
    }

    /// <summary>
    /// Decides whether the current wave is over. Both callbacks are first reset to false, so
    /// callers' captured flags never keep a stale true. A win runs WaveWon(true) and GameWon and
    /// reports endGame. Any living enemy ends the coroutine with nothing advanced. Only when every
    /// enemy is dead does it play the wave-clear sequence, set up currentWave + 1 and report
    /// nextWave(true).
    /// </summary>
    private IEnumerator NextWave(Action<bool> nextWave, Action<bool> endGame) {
        nextWave(false);
        endGame(false);

        if(CheckWin()) {
            yield return WaveWon(true);
            GameWon();
            endGame(true);
            yield break;
        }

        if(enemies == null)
            yield break;

        // Waits 0.4 s for each enemy about to die, then rechecks. For example, if slot 0 is dead
        // and slot 1 WillDie, it waits, then wins on the last wave, skips slot 1 if it is now
        // dead, or stops if slot 1 is still alive.
        for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
            var enemy = enemies[currentWave][i];
            if(enemy.WillDie()) {
                yield return new WaitForSeconds(0.4f);
            }

            if(CheckWin()) {
                yield return WaveWon(true);
                GameWon();
                endGame(true);
                yield break;
            }

            if(enemy.IsDead())
                continue;

            yield break;
        }

        if(GameManager.PlayerManager.IsInTutorial()) {
            yield return Delay50ms;
        } else {
            yield return Delay200ms;
        }

        var nextWaveLabel = FloatingLabel.GetNew();
        nextWaveLabel.PlayWaveClearAnimation(() => { Destroy(nextWaveLabel.gameObject); });
        GameManager.Sound.Play(Sound.Game_Wave_Clear);

        yield return Delay150ms;

        yield return WaveWon(false);

        // Reaching here means every enemy is dead and CheckWin was false, so currentWave + 1 is a
        // valid wave. Only that wave's last enemy decides whether the boss intro plays.
        int numEnemies = levelInfo.waves[currentWave + 1].num_enemies - 1;
        int enemyID = levelInfo.waves[currentWave + 1].enemies[numEnemies].monsterID;
        
        // A tracked monster triggers the boss label and intro sound, switches to the boss music
        // after 1.54 s, and holds for 2.5 s before the wave is set up.
        if (GameManager.Get.MonsterWithID(enemyID).tracked)
        {
            var bossIntroLabel = FloatingLabel.GetNew();
            bossIntroLabel.PlayBossAnimation(() => { Destroy(bossIntroLabel.gameObject); });

            GameManager.Sound.Play(Sound.BG_Boss_Intro);

            Utils.DispatchAfter0(this, () =>
            {
                GameManager.Sound.Play(Sound.BG_Boss);
            }, 1.54f);

            yield return new WaitForSeconds(2.5f);
        }

        yield return SetupWave(currentWave + 1);
        nextWave(true);
    }

    /// <summary>
    /// Creates all enemies for every wave at once, each parented to its wave's island by
    /// SetupEnemy. Health is balanced only after all enemies exist, because BalanceEnemyHealth
    /// updates every wave. Island 0 becomes the middle ground, and island 1 becomes the background
    /// when there is more than one wave.
    /// </summary>
    private void SetupWaves() {
        string fmt = "wave_count".LocalizedString();
        currentWave = 0;
        enemies = new Enemy[levelInfo.num_waves][];
        for(int w = 0, wEnd = levelInfo.num_waves; w < wEnd; w++) {
            enemies[w] = new Enemy[levelInfo.waves[w].num_enemies];
            for(int i = 0, iEnd = levelInfo.waves[w].num_enemies; i < iEnd; i++) {
                var model = levelInfo.waves[w].enemies[i];
                var mdef = GameManager.Get.MonsterWithID(model.monsterID);
                enemies[w][i] = GameManager.GetContent.GetItem<Enemy>(mdef.prefab);
                enemies[w][i].gameObject.name = "Enemy " + i;
                SetupEnemy(enemies[w][i], model, w, i);
            }
        }

        this.BalanceEnemyHealth();

        Background bg = GameManager.LevelState.background;
        bg.islands[0].State = BackgroundIsland.States.MiddleGround;

        // Only first-wave enemies play the opening animation. Later waves are introduced in
        // SetupWave.
        for(int i = 0, iEnd = enemies[0].Length; i < iEnd; i++) {
            enemies[0][i].ShowFirstWaveAnimation();
        }

        //Setup TutorialOverlay Text for battle 
        if (this.levelInfo.levelID == Config.TutorialMinLevel + 2) {
            var enemyLabel = enemies[0][0].TurnLabel;

            var whiteBoxOverlay = GameManager.WhiteBoxPool.Get();
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            var startPosition = enemyLabel.transform.position;
            startPosition.y += -0.75f * ScreenFit.AspectRatio;
            whiteBoxOverlay.textLabel.Key = "tutorial_enemy_turn";
            whiteBoxOverlay.transform.position = startPosition;
            whiteBoxOverlay.SetPointerPosition(WhiteBoxOverlay.Orientation.TopLeft);
            whiteBoxOverlay.AnimateIn();
        }

        //Set second island visible if there is more than one wave.
        if (levelInfo.num_waves > 1)
            bg.islands[1].State = BackgroundIsland.States.Background;

        // The localized format gets the 1-based wave number and the total, for example 1 and 3.
        if(topBar != null)
            topBar.waveLabel.text = string.Format(fmt, currentWave + 1, levelInfo.num_waves);
    }

    /// <summary>
    /// Moves the scene to the given wave. It advances four islands once each, shows the enemies one
    /// after another, then reveals their health bars. Boss levels zoom the camera and lower the
    /// platform for their last wave. Calls with a wave index at or past num_waves do nothing.
    /// </summary>
    private IEnumerator SetupWave(int wave) {
        string fmt = "wave_count".LocalizedString();
        Background bg = GameManager.LevelState.background;
        BackgroundIsland oldIsland = null;
        BackgroundIsland preIsland = null;
        BackgroundIsland postIsland = null;
        // The dragon treatment applies only to the last entry of levelInfo.waves on a boss level.
        bool dragonWave = levelInfo.IsBossLevel() && (wave == (levelInfo.waves.Length - 1));

        if(wave >= levelInfo.num_waves)
            yield break;

        if(wave > 0) {
            bg.SetIslandMovementEffect();
        }

        GameManager.Sound.Play(Sound.Game_Wave_Next);

        // Islands are picked using the old currentWave. For example, going from wave 1 to wave 2
        // of 4 advances islands[1] (old), islands[3] (pre), islands[0] (post) and islands[2]
        // (new).
        if(currentWave >= 0)
            oldIsland = bg.islands[currentWave];
        if(wave < levelInfo.num_waves - 1)
            preIsland = bg.islands[wave + 1];
        if(currentWave - 1 >= 0)
            postIsland = bg.islands[currentWave - 1];
        BackgroundIsland newIsland = bg.islands[wave];

        // Assigned only after the islands are chosen, because those lookups need the old value.
        currentWave = wave;

        if(topBar)
            topBar.SetVisible(false);

        if(oldIsland != null)
            oldIsland.NextStep();
        if(preIsland != null)
            preIsland.NextStep();
        if(postIsland != null)
            postIsland.NextStep();
        newIsland.NextStep();

        Vector3 plat = bg.bgBottom.transform.localPosition;
        // The zoom-in runs alongside the lowering tween, and the coroutine resumes once the
        // platform and heroes canvas have moved.
        if(dragonWave) {
            GameManager.MainCamera.ZoomIn(new Vector2(0, 4f), 7f, 1f);
            yield return DOTween.Sequence()
                .Append(bg.bgBottom.transform.DOLocalMoveY(-1f, 1.25f, false))
                .Join(heroesCanvas.transform.DOMoveY(-2f, 1.25f, false))
                .WaitForCompletion();
        } else {
            yield return Delay100ms;
        }

        // Each enemy introduction finishes before the next one starts.
        for(int i = 0, iEnd = enemies[wave].Length; i < iEnd; i++)
            yield return enemies[wave][i].ShowEnemyIntroduction().WaitForCompletion();

        if(dragonWave) {
            // This return tween is not yielded, so it runs alongside the health-bar reveal. The
            // zoom-out below is delayed by the same 0.4 s interval.
            DOTween.Sequence()
                .AppendInterval(0.4f)
                .Append(bg.bgBottom.transform.DOLocalMoveY(plat.y, 0.6f, false))
                .Join(heroesCanvas.transform.DOMoveY(0, 0.6f, false))
                .WaitForCompletion();
        }

        for(int i = 0, iEnd = enemies[wave].Length; i < iEnd; i++)
            enemies[wave][i].ShowEnemyHealthBar(true);

        if(dragonWave) {
            yield return GameManager.MainCamera.ZoomOut(0.6f).SetDelay(0.4f).WaitForCompletion();
        } else {
            yield return Delay100ms;
        }

        if(topBar)
            topBar.SetVisible(true);

        // The multiple-enemies tutorial is queued once: on the first wave with more than one
        // enemy, and only if it was not introduced before.
        if(!GameManager.Tutorial.MultipleEnemies && enemies[wave].Length > 1) {
            GameManager.Tutorial.SetMultipleEnemiesIntroduced();
            var boardTutorial = GameManager.GetContent.GetItem<BoardTutorialTile>("BoardTutorialTile");
            boardTutorial.SetTutorialInfo("tutorial_multiple_enemies", Vector3.up * 6f, WhiteBoxOverlay.Orientation.TopCenter, 1.25f);
            AddBoardTutorial(boardTutorial);
        }

        if(topBar != null)
            topBar.waveLabel.text = string.Format(fmt, wave + 1, levelInfo.num_waves);
    }

    /// <summary>
    /// Handles waves of one or two enemies. A single enemy uses scale 1 on the SingleEnemy anchor,
    /// and a pair uses scale 0.8 on the slot 0 or slot 1 anchor.
    /// </summary>
    private void SetupEnemy(Enemy enemy, WaveEnemy model, int wave, int slot) {
        float scale = 0;
        Transform parent = null;
        int len = levelInfo.waves[wave].num_enemies;
        Background bg = GameManager.LevelState.background;
        BackgroundIsland island = bg.islands[wave];
        if(len == 1) {
            scale = 1f;
            parent = island.SingleEnemy;
        } else if(len == 2) {
            scale = 0.8f;
            parent = (slot == 0)
                ? island.MultipleEnemy1
                : island.MultipleEnemy2;
        }

        // Divides out the anchor and island x scales so the final world size stays fixed. For
        // example, 0.8 / (0.5 * 1.6) gives a local scale of 1.
        scale /= (parent.localScale.x * island.Island.transform.localScale.x);

        enemy.Initialize(model, parent, parent.position, scale);
    }

    /// <summary>
    /// Splits the screen width into one column per team member and centers the hero in column
    /// position, then converts to world space with y fixed at HERO_OFFSET. Teams of more than five
    /// use a smaller scale, and thin devices use a further reduced one.
    /// </summary>
    private void SetupHero(Hero hero, HeroEquip model, int position) {
        int numHeroes = GameManager.PlayerManager.Player.Team.MemberHeroes.Length;
        float scale = (numHeroes > 5) ? 0.8f : 1f;
        if (ScreenFit.ThinDevice) { // adjust scale based on team size for devices with different aspect ratio
            scale = (numHeroes > 5) ? 0.7f : 0.9f;
        }

        // Two-member teams are laid out as if there were four columns, shifted by one. On a
        // 1080-pixel screen each column is 270 wide, so the two heroes sit at x = 405 and x = 675
        // pixels.
        if(numHeroes == 2) {
            position = position + 1;
            numHeroes = 4;
        }

        float width = ((float)Screen.width / (float)numHeroes);
        Camera camera = Camera.main;
        // get position to the side of the player
        Vector3 position2 = new Vector3((width * position) + (width / 2), 0, 0);
        // and then get real position
        position2 = camera.ScreenToWorldPoint(position2);
        position2.y = HERO_OFFSET;
        position2.z = 0;
        hero.Initialize(model, heroesCanvas.transform, position2, scale);
    }

    /// <summary>
    /// Runs for each tile added to the chain. It updates the combo count and display, then plays a
    /// sound: special tiles have their own sound, an active selection plays the selected color's
    /// sequence at index selectedCount - 1, and otherwise the tile's tap sound plays. Non-clawed
    /// tiles also add charge, stage 1 against the current enemy for a damage hero and a heal charge
    /// on every hero for a healer.
    /// </summary>
    private void TileSelected(Tile tile) {
        StoneColor color = tile.GetColor();
        Hero hero = GetHeroByColor(color);

        // Clawed tiles count neither toward the combo nor toward any hero charge.
        if(!tile.IsClawed())
            selectedCount++;

        // show combo number
        PlayComboConnectionAnimation(selectedCount);

        // selected sound
        if(tile.IsSpecial()) {
            GameManager.Sound.Play(Sound.Select_Special);
        } else if(selectionActive) {
            string sound = Utils.GetColoredSound(Sound.Game_StoneSelected, selectedColor);
            GameManager.Sound.PlaySequence(sound, selectedCount - 1);
        } else {
            string sound = Utils.GetColoredSound(Sound.Game_StoneTapped, color);
            GameManager.Sound.Play(sound);
        }

        if(tile.IsSpecial()) {
            SpecialSelected(tile);
        }

        // make damage animation
        if(tile.IsClawed())
            return;

        if(hero != null) {
            if(hero.IsDD()) {
                Enemy enemy = GetCurrentEnemy();
                if(enemy != null)
                    hero.AddChargeStage1(enemy);
            }
            if(hero.IsHealer()) {
                for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
                    heroes[i].AddHealCharge(hero);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of TileSelected. It undoes the count, stage 1 charge and heal charges that the same
    /// tile added, so selecting then deselecting a tile leaves charges unchanged.
    /// </summary>
    private void TileDeselected(Tile tile) {
        StoneColor color = tile.GetColor();
        Hero hero = GetHeroByColor(color);

        if(!tile.IsClawed())
            selectedCount--;

        // show combo number
        PlayComboConnectionAnimation(selectedCount);

        GameManager.Sound.Play(Utils.GetColoredSound(Sound.Game_StoneDeselected, color));

        if(tile.IsSpecial())
            SpecialDeselected(tile);

        if(tile.IsClawed())
            return;

        if(hero != null) {
            if(hero.IsDD()) {
                Enemy enemy = GetCurrentEnemy();
                if(enemy != null)
                    hero.RemoveChargeStage1(enemy);
            }
            if(hero.IsHealer()) {
                for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
                    heroes[i].RemoveHealCharge(hero);
                }
            }
        }
    }

    private void SelectionStarted(Tile tile) {
        selectionActive = true;
        selectedColor = tile.GetColor();
    }

    /// <summary>
    /// Clears selection state and overlays before reporting the saved count to OnComboEnded. A
    /// selection shorter than board.minimumSelection is discarded: stage 1 charges and projected
    /// enemy damage are reset, no move is logged and no turn starts. Otherwise the move is logged
    /// and sounds and labels are chosen. HeroTurn starts here only when num equals nstatic;
    /// otherwise the last destroyed stone starts it.
    /// </summary>
    private void SelectionStopped(int num, int nstatic) {
        // save count to send to OnComboEnded
        int selectedCountTmp = selectedCount;
        selectedCount = 0;
        selectionActive = false;
        // Hides the three pointer overlays, whatever Update showed during the selection.
        shieldSprite.color = Color.clear;
        heroDeadSprite.color = Color.clear;
        heroDeadWarningSprite.gameObject.SetActive(false);

        if(OnComboEnded != null) {
            OnComboEnded(selectedCountTmp);
        }

        StoneColor tmpcolor;
        Enemy enemy = GetCurrentEnemy();
        PlayComboConnectionAnimation(selectedCount);

        if(enemy != null && enemy.Definition.immunity != 0) {
            enemy.SetImmunityPulse(false);
        }

        if(num == 1)
            GameManager.Sound.Play(Sound.Game_UnselectOne);

        if(num < board.minimumSelection) {
            for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
                heroes[i].ResetChargeStage1();
            }
            if(enemies != null && enemies[currentWave] != null) {
                for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
                    enemies[currentWave][i].ResetProjectedDamage();
                }
            }

            tmpcolor = StoneColor.Null;
            return;
        } else {
            // The first accepted move is what starts the level in PlayerManager, so a battle
            // abandoned before any move never reaches StartLevel from here.
            if(CombatLog.movesTaken == 0)
                GameManager.PlayerManager.StartLevel(levelInfo);

            CombatLog.DoMove(num);

            if(HasDeadHeroes()) {
                ++movesWithDeadHero;
            }

            // log the number of gems available
            gemsAvailable += board.CurrentlyFreeGems();

            // The sound depends on the saved chain length: 1 to 3 tiles is small, 4 to 6 is
            // medium, and 7 or more is large.
            if(selectedCountTmp < 4) {
                GameManager.Sound.Play(Sound.Connection_Small);
            } else if(selectedCountTmp < 7) {
                GameManager.Sound.Play(Sound.Connection_Medium);
            } else {
                GameManager.Sound.Play(Sound.Connection_Large);
            }

            tmpcolor = GameManager.Battle.GetSelectedColor();

            // play label animation
            if(enemy != null) {
                // No combo label plays when the chain color hits the enemy's immunity. Otherwise
                // the highest Config threshold reached picks the label, checked from epic down to
                // nice.
                bool inImmune = (tmpcolor & enemy.Definition.immunity) != 0;
                if(!inImmune) {
                    if(selectedCountTmp >= Config.ComboEpic) {
                        PlayComboLabelAnimation("chain_epic");
                        GameManager.Sound.Play(Sound.Game_Combo_Legendary);
                    } else if(selectedCountTmp >= Config.ComboAwesome) {
                        PlayComboLabelAnimation("chain_awesome");
                        GameManager.Sound.Play(Sound.Game_Combo_Epic);
                    } else if(selectedCountTmp >= Config.ComboNice) {
                        PlayComboLabelAnimation("chain_nice");
                    }
                }
            }
        }
        if(num == nstatic) {
            StartCoroutine(HeroTurn());
        }
    }

    private void SpecialSelected(Tile tile)
    {
    }

    private void SpecialDeselected(Tile tile)
    {
    }

    /// <summary>
    /// Paired with StoneWasDestroyed through destroyStoneCount. Every announced stone must later
    /// report its destruction for HeroTurn to start.
    /// </summary>
    private void StoneToBeDestroyed(Stone stone) {
        destroyStoneCount++;
    }

    /// <summary>
    /// With heroes already built, swaps only the heroes whose id differs from the team member at
    /// the same index, keeps their layout slot and hides the new hero's health bar, then rebalances
    /// enemy health. It does nothing after the game has ended or when the team size changed. With
    /// no heroes yet, it builds every hero from the team.
    /// </summary>
    private void TeamMembersChanged(Player player) {
        if(heroes != null && heroes.Length > 0) {
            HeroEquip[] members = player.Team.MemberHeroes;

            if(gameEnded) return;
            if(members.Length != heroes.Length) return;
            for(int i = 0, iEnd = members.Length; i < iEnd; i++) {
                if(members[i].HeroIdentifier != heroes[i].CurrentID) {
                    DestroyImmediate(heroes[i].gameObject);
                    string hprefab = members[i].Hero.Definition.prefab;
                    heroes[i] = null;
                    heroes[i] = GameManager.GetContent.GetItem<Hero>(hprefab);
                    heroes[i].gameObject.name = "Hero " + i;
                    SetupHero(heroes[i], members[i], i);
                    heroes[i].hBase.hpBarCG.alpha = 0f;
                }
            }
            BalanceEnemyHealth();
        } else {
            int count = player.Team.MemberHeroes.Length;
            heroes = new Hero[count];
            for(int i = 0; i < count; i++) {
                HeroEquip model = player.Team.MemberHeroes[i];
                string hprefab = model.Hero.Definition.prefab;
                heroes[i] = GameManager.GetContent.GetItem<Hero>(hprefab);
                heroes[i].gameObject.name = "Hero " + i;
                SetupHero(heroes[i], model, i);
            }
        }
    }

    /// <summary>
    /// Raises enemy health on levels below Config.TutorialLevels when enemies look weak for the
    /// team. levelAudit grows with the level id, and enemyLevel is total enemy health divided by
    /// average hero attack times 5.5, rounded. Health is scaled by levelAudit / enemyLevel only
    /// when levelAudit is larger, so the factor is always above 1.
    /// </summary>
    private void BalanceEnemyHealth() {
        if(levelInfo.levelID >= Config.TutorialLevels) return;

        // Worked values: level 1 gives log10(5) = 0.699, divided by 0.0969 is 7.21, floored to 7.
        // Level 6 gives log10(10) = 1, which becomes 10.32 and floors to 10.
        float levelAudit = Mathf.Floor(Mathf.Log10(levelInfo.levelID + 4f) / 0.096910015f); // Uses log base 10
        float heroAudit = 0f;
        int enemyAudit = 0;

        for(int i = 0; i < heroes.Length; i++) {
            heroAudit += heroes[i].AttackPower;
        }
        heroAudit /= heroes.Length;

        for(int i = 0; i < levelInfo.num_waves; i++) {
            for(int j = 0; j < levelInfo.waves[i].enemies.Length; j++) {
                enemyAudit += levelInfo.waves[i].enemies[j].healthOverride;
            }
        }
        // For example, an average hero attack of 20 and total override health of 440 give 440 /
        // 110 = 4. On level 1 that makes the factor 7 / 4 = 1.75. A result of 0 skips balancing.
        float enemyLevel = (float)Mathf.Round(enemyAudit / (heroAudit * 5.5f));

        if(levelAudit > enemyLevel && enemyLevel > 0f) {
            float balanceFactor = (levelAudit / enemyLevel);
            Log.d("Enemies balanced by %@", balanceFactor);

            for(int i = 0; i < levelInfo.num_waves; i++) {
                for(int j = 0; j < levelInfo.waves[i].enemies.Length; j++) {
                    enemies[i][j].UpdateHealth(levelInfo.waves[i].enemies[j], balanceFactor);
                }
            }
        }
    }

    /// <summary>
    /// Handles stones leaving the board. Blocks are ignored entirely and do not lower
    /// destroyStoneCount. A stone whose color has a hero gives a damage hero its stage 2 charge
    /// when an enemy is alive. A stone with no matching hero plays the destroyed sound instead. The
    /// last outstanding stone starts HeroTurn.
    /// </summary>
    private void StoneWasDestroyed(BoardObject obj) {
        if(obj.type.IsBlock())
            return;

        Stone stone = (Stone)obj;
        StoneColor color = stone.color;
        Hero hero = GetHeroByColor(color);

        if(hero != null) {
            if(hero.IsDD()) {
                Enemy enemy = GetCurrentEnemy();
                if(enemy != null)
                    hero.AddChargeStage2(stone);
            }
        } else {
            GameManager.Sound.Play(Utils.GetColoredSound(Sound.Game_StoneDestroyed, color));
        }

        CombatLog.StoneDestroyed(color);
        destroyStoneCount--;

        if(destroyStoneCount == 0) {
            StartCoroutine(HeroTurn());
        }
    }

    /// <summary>
    /// Grants the wave's defeat reward and animates it as loot flying from above the enemy to the
    /// top bar's gold icon. Each coin's callback adds an equal share to a running counter that
    /// starts at the previous goldCount, so the label ends at the new total. The last coin's
    /// sequence then waits 3 s and fades the gold display.
    /// </summary>
    private void EnemyDefeated(Enemy enemy) {
        int island = levelInfo.GetIsland();
        int level = levelInfo.levelID;
        GameManager.PlayerManager.RegisterEnemyKill(island, level);

        lootSpawner.transform.position = enemy.transform.position + Vector3.up * 0.78f;

        // Do the innitial reward
        int totalGold = GameManager.PlayerManager.AddEnemyDefeatReward(levelInfo, currentWave);
        // Between 5 and 12 coins fly whatever the reward. For example, 30 gold gives 12 coins
        // worth 2.5 each, and 3 gold gives 5 coins worth 0.6 each.
        int loteSize = Mathf.Clamp(totalGold, 5, 12);
        float coinsPerItem = (float)totalGold / (float)loteSize;

        // Update render label
        float counter = this.goldCount;
        this.goldCount += totalGold;
        this.goldOverkill += totalGold;

        Sequence animation = null;
        for(int i = 0; i < loteSize; i++) {
            // j = i / 2 launches coins in pairs, with 0.07 s between pairs.
            int j = i / 2;
            float delay = j * 0.07f;
            animation = lootSpawner.Spawn()
                .SetDelay(delay)
                .AppendCallback(() => {
                    counter += coinsPerItem;
                    this.topBar.goldCount.text = string.Format("+{0}", Mathf.RoundToInt(counter));
                    this.topBar.gold.transform.localScale = Vector3.one * 1.15f;

                    GameManager.Sound.Play(Sound.UI_Flying_Gold);
                    topBar.goldCount.color = Color.white;
                    topBar.gold.color = Color.white;
                })
                .Append(this.topBar.gold.transform.DOScale(1f, 0.05f));
        }

        animation.AppendInterval(3)
            .Append(this.topBar.gold.DOFade(0, 1))
            .Join(this.topBar.goldCount.DOFade(0, 1));
    }

    /// <summary>
    /// A win needs the wave index to be set, no living enemy left in the current wave, and that
    /// wave to be the last one.
    /// </summary>
    private bool CheckWin() {
        bool win = false;

        if(currentWave == -1)
            return false;

        if(GetCurrentEnemy() == null && currentWave + 1 >= levelInfo.num_waves) {
            win = true;
        }

        return win;
    }

    /// <summary>
    /// Keeps the minimize pause on for the duration. A non-final wave only raises OnWaveCompleted.
    /// A final win outside the tutorial waits 2 s and, if HasBonusWave holds, runs a bonus round:
    /// the board pauses, each charged hero fires off its remaining charge, ready specials are
    /// consumed, and every special tile on the board is crushed, each for gold.
    /// </summary>
    private IEnumerator WaveWon(bool gamewon) {
        Player player = GameManager.Player;
        var mgr = GameManager.PopupManager;

        GameManager.Get.SetMinimizePaused(true);

        if(!gamewon && OnWaveCompleted != null)
            OnWaveCompleted(currentWave);

        if(!GameManager.PlayerManager.IsInTutorial()) {
            if(gamewon)
                yield return Delay200ms;

            // bonus round for when you win
            if(gamewon && HasBonusWave()) {
                board.SetPaused(true);

                // some extra coins for some bonus action
                int island = levelInfo.GetIsland();
                float multiplier = Config.BonusWaveCoinMultiplier;

                yield return Delay50ms;
                Instantiate(GameManager.GetContent.GetPrefab("BonusWaveEffect"), Vector3.zero, Quaternion.identity, transform);
                PlayBonusWave();
                yield return Delay75ms;

                bool rewarded = false;
                for(int i = 0; i < heroes.Length; i++) {
                    Hero hero = heroes[i];
                    if(hero.Charge > 0) {
                        rewarded = true;
                        yield return Delay50ms;
                        while(hero.Charge > 0) {
                            yield return ShotDelay;
                            hero.DischargeOne();

                            // floating gold
                            int extra = Mathf.CeilToInt(island * multiplier);
                            this.goldOverkill += extra;
                            AddFloatingGold(extra, hero.transform.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-1f, 1f), 1f);
                        }
                    }
                    if(heroes[i].HasSpecialStoneReady()) {
                        yield return Delay50ms;

                        // floating gold
                        int extra = Mathf.CeilToInt(island * multiplier) * 2;
                        this.goldOverkill += extra;
                        AddFloatingGold(extra, hero.transform.position - Vector3.up * 1.5f);

                        hero.DestoySpecialStoneProgress();
                    }
                }

                if(rewarded) {
                    yield return Delay50ms;
                }

                // Special tiles are cleared one at a time with 0.25 s between them. A tile that
                // holds a Block also has its sprite removed.
                for(int i = 0; i < board.Tiles.Length; i++) {
                    if(board.Tiles[i].stone != null
                        && board.Tiles[i].IsSpecial()) {

                        board.CrushBlock(board.Tiles[i]);
                        if(board.Tiles[i].stone is Block) {
                            board.Tiles[i].stone.Renderer.sprite = null;
                        }
                        board.Tiles[i].AnimSprite.PlayRingAnimation();

                        // floating gold
                        int extra = Mathf.CeilToInt(island * multiplier) * 2;
                        this.goldGems += extra;
                        AddFloatingGold(extra, board.Tiles[i].transform.position);

                        rewarded = true;

                        yield return Delay25ms;
                    }
                }

                if(rewarded) {
                    yield return Delay50ms;
                }
            }
        }

        GameManager.Get.SetMinimizePaused(false);

        yield return null;
    }

    /// <summary>
    /// Ends a won battle. It marks the game ended, removes any board tutorial, raises
    /// OnLevelCompleted(true), starts the win music, records the battle and builds the match event
    /// before any reward changes quest state. It then decides the chest, cards, gold multiplier,
    /// keys and achievements, pauses the board, and presents card popups followed by the win popup.
    /// </summary>
    public void GameWon() {
        ChestDefinition chest = null;
        ItemDefinition idef = null;
        Item item = null;
        HeroDefinition hdef = null;
        Game.Model.Hero hero = null;
        Monster boss = null;

        int baseGoldCount = this.goldCount;
        float goldMultiplier = 1f;

        gameEnded = true;

        // Kill board tutorial if we have it when the game ends
        if(board.m_BoardTutorial != null) {
            board.m_BoardTutorial.Destroy();
        }

        GameManager.Get.SetMinimizePaused(true);
        Log.d(" ==== GAME WON ==== ");
        CombatLog.WonGame();

        if(OnLevelCompleted != null)
            OnLevelCompleted(true);

        // The looping win track is scheduled 2.23 s before the intro clip ends, or at once if no
        // clip played. The returned routine is stopped when the level closes.
        AudioClip introClip = GameManager.Sound.Play(Sound.BG_Win_Intro);
        IEnumerator bgroutine = Utils.DispatchAfter0(this, () => {
            GameManager.Sound.Play(Sound.BG_Win, false);
        }, (introClip != null) ? (introClip.length - 2.23f) : 0f);

        GameManager.PlayerManager.BattlePlayed(true, true, 3 - currentLives); //Total lives in current level's battle - lives left
        MatchEvent matchEvent = LogBattleEvent(won: true, chest: GetRewardChest());
        //Slay a dragon.
        if(levelInfo.IsBossLevel()) {
            boss = GameManager.PlayerManager.AwardDragonKill(levelInfo);
        }

        // give chest
        bool claimedReward = GameManager.CurrentLevel.ClaimedReward;
        // An unclaimed level reward gives the level's chest. Replays of non-tutorial levels give a
        // pouch chest whose id is offset by the island number minus one.
        if(!claimedReward) {
            chest = GetRewardChest();
        } else if(!levelInfo.IsTutorial())
            chest = GameManager.Model.definitions.ChestWithID(Config.FirstPouchChestID + levelInfo.GetIsland() - 1);

        // give card if levelling for the first time
        bool firstTime = !GameManager.PlayerManager.IsLevelCompleted(levelInfo.levelID);
        // Checked before LevelCompleted(true, true) below, so it reflects whether this is the
        // first win. Only a first win grants item and hero cards and applies and advances the win
        // streak.
        if(firstTime) {
            idef = GetRewardItem();
            if(idef != null) {
                item = GameManager.PlayerManager.AddItemCard(idef, 1);
            }

            hdef = GetRewardHero();
            if(hdef != null) {
                hero = GameManager.PlayerManager.AddHeroCard(hdef, 1);
            }

            if(!GameManager.PlayerManager.IsInTutorial()) {
                BoosterManager manager = GameManager.BoosterManager;
                // The multiplier scales the battle gold after the fact. For example, 41 base gold
                // at 1.5 gives ceil(61.5) = 62, while baseGoldCount keeps 41 for the popup.
                goldMultiplier = manager.WSBonusGoldMultiplier();
                goldCount = Mathf.CeilToInt(baseGoldCount * goldMultiplier);

                manager.ConsumeActiveBoosters();
                if(manager.IsWSIncrementEnabledForGameLevel(levelInfo.levelID)) {
                    manager.IncreaseWinStreakLevel();
                }
            }
        }

        // Both session markers hold the level id after a first win and -1 after a replay.
        GameManager.PlayerManager.Player.LastNewLevelWonInSession = firstTime ? levelInfo.levelID : -1;
        GameManager.PlayerManager.Player.LastRewardedLevelInSession = firstTime ? levelInfo.levelID : -1;

        // give gold
        GameManager.PlayerManager.AddGold(goldCount);

        //Gift Key if there's a quest completed with it's reward not claimed
        int keys = 0;
        // Each quest that is completed but not yet claimed is marked claimed and gives one key.
        if(!GameManager.PlayerManager.IsInTutorial()) {
            Level level = GameManager.CurrentLevel;
            // Outside the tutorial, the tower-completed event is sent only when the level was not
            // already won. In the tutorial it is always sent.
            if (!level.Won)
            {
                GameManager.Get.TrackFB("TowerCompleted", new Dictionary<string, object>{
                    {"TowerIndex", levelInfo.levelID.ToString()}
                });
            }
            level.LevelCompleted(true, true);

            for(int i = 0, iEnd = level.Quests.Length; i < iEnd; i++) {
                if(level.Quests[i].Completed && !level.Quests[i].RewardClaimed) {
                    level.Quests[i].RewardClaimed = true;
                    keys++;
                }
            }
            GameManager.PlayerManager.AddKeys(keys);
        } else {
            GameManager.Get.TrackFB("TowerCompleted", new Dictionary<string, object> {
                {"TowerIndex", levelInfo.levelID.ToString()}
            });
        }

        TrackAchievements();
        board.SetPaused(true);

        // The tutorial hands the rewards to EndTutorialStep and returns, skipping the normal popup
        // chain.
        if(GameManager.PlayerManager.IsInTutorial()) {
            Payload payload = new Payload();
            payload.level = GameManager.CurrentLevel;
            payload.chest = chest;
            payload.gold = goldCount;
            payload.hero = hero;
            payload.bgroutine = bgroutine;
            EndTutorialStep(payload);
            return;
        }

        if(GameManager.PlayerManager.LevelsCompleted() == Config.IntroduceFirstItem
            && !GameManager.Tutorial.FirstItemAwarded && !GameManager.Tutorial.ItemsIntroduced) {
            //Award First Item if user hasn't won any item before and hasn't introduced any item before.
            idef = GameManager.Model.definitions.ItemWithID(4);
            item = GameManager.PlayerManager.AddItemCard(idef, 1);
            GameManager.Tutorial.SetFirstItemAwarded();
            GameManager.PlayerManager.Save();
        }

        Level _level = GameManager.CurrentLevel;
        // If the player unlocks the chest, or the chest opens instantly (secondsToUnlock == -1),
        // the chest is opened and the level stops only after opening. Otherwise no rewards are
        // recorded and the level stops at once. Both paths send the match event and end the
        // minimize pause.
        UnityAction presentWin = () => {
            GameManager.PopupManager.PresentWinPopup(_level, chest, keys,
                baseGoldCount, goldMultiplier, goldCount,
                unlockChest => {
                    Log.d("ChestLost? %@", matchEvent.ChestLost);
                    if(unlockChest || (chest != null && chest.secondsToUnlock == -1)) {
                        var result = GameManager.PlayerManager.OpenChest(chest, () => {
                            if(bgroutine != null)
                                StopCoroutine(bgroutine);
                            GameManager.Get.StopLevel(true, true);
                        }, goldMultiplier: goldMultiplier);
                        matchEvent.AddRewards(result);
                        TrackMatchEvent(matchEvent);
                    }
                    else {
                        matchEvent.AddRewards(null);
                        TrackMatchEvent(matchEvent);
                        StopCoroutine(bgroutine);
                        GameManager.Get.StopLevel(true, true);
                    }

                    GameManager.Get.SetMinimizePaused(false);
                });
        };

        // After 0.25 s, popups are chained through their dismiss callbacks: the boss card on a
        // first boss win, then the item card, then the hero card, then the win popup, skipping any
        // that are null.
        if (levelInfo.IsBossLevel() && firstTime)
        {
            Utils.DispatchAfter0(this, () => GameManager.PopupManager.PresentCardDiscoveredPopup(boss, levelInfo, () =>
            {
                if (item != null)
                {
                    GameManager.PopupManager.PresentCardDiscoveredPopup(item, levelInfo, () =>
                    {
                        if (hero != null)
                        {
                            GameManager.PopupManager.PresentCardDiscoveredPopup(hero, presentWin);
                        }
                        else
                        {
                            presentWin();
                        }
                    });
                }
                else if (hero != null)
                {
                    GameManager.PopupManager.PresentCardDiscoveredPopup(hero, presentWin);
                }
                else
                {
                    presentWin();
                }
            }), 0.25f);
        }
        else
        {
            Utils.DispatchAfter0(this, () =>
            {
                if (item != null)
                {
                    GameManager.PopupManager.PresentCardDiscoveredPopup(item, levelInfo, () =>
                    {
                        if (hero != null)
                        {
                            GameManager.PopupManager.PresentCardDiscoveredPopup(hero, presentWin);
                        }
                        else
                        {
                            presentWin();
                        }
                    });
                }
                else if (hero != null)
                {
                    GameManager.PopupManager.PresentCardDiscoveredPopup(hero, presentWin);
                }
                else
                {
                    presentWin();
                }
            }, 0.25f);
        }
    }

    /// <summary>
    /// Besides reporting, this starts the revive flow whenever every hero is dead, so callers stop
    /// their turn when it returns true.
    /// </summary>
    private bool CheckLoss() {
        bool loss = true;

        if(currentWave == -1) return false;

        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(!heroes[i].IsDead()) {
                loss = false;
            }
        }

        if(loss) {
            AskRevive();
        }

        return loss;
    }

    public void AskRevive() {
        // The cost grows with the 1-based wave number and with each earlier revive. For example, a
        // base cost of 10 on wave index 1 after one revive gives 10 * 2 * 2 = 40.
        int diamondCost = Config.ReviveGemCost * (currentWave + 1) * (failCount + 1);

        if(revivePopup == null) {
            bool canBuyRevive = GameManager.Player.Diamonds >= diamondCost;
            DiamondPack pack = GameManager.Store.GetDiamondPack(diamondCost);
            bool packed = GameManager.Store.CanBuyDiamondPack(pack);

            // Goes straight to a loss only when the player can neither afford the revive nor buy a
            // suitable diamond pack.
            if(pack == null || !packed) {
                if(!canBuyRevive) {
                    GameLost();
                    return;
                }
            }

            GameManager.Board.SetPaused(true);

            // Accepting unpauses the board and rechecks diamonds, then revives or offers the pack.
            // Declining loses the game. Either way revivePopup is cleared so a later AskRevive can
            // open a new popup.
            UnityAction<bool> action = revive =>
            {
                if (revive) GameManager.Board.SetPaused(false, true);

                if(revive) {
                    canBuyRevive = GameManager.Player.Diamonds >= diamondCost;
                    if(canBuyRevive) {
                        Revive(diamondCost);
                    } else {
                        //Ask to purchase gems
                        AskPurchaseRevive(pack, diamondCost, canBuyRevive);
                    }
                } else {
                    GameLost();
                }

                revivePopup = null;
            };

            if (GameManager.BoosterManager.IsWSBonusActiveForCurrentGameLevel())
            {
                revivePopup = GameManager.PopupManager.PresentLossWinStreakPopup(diamondCost, canBuyRevive, action, true);
            }
            else
            {
                revivePopup = GameManager.PopupManager.PresentReviveHeroesPopup(diamondCost, canBuyRevive, action);
            }
        }
    }

    /// <summary>
    /// Spends the diamonds, revives every hero at full health, tracks the purchase, and starts the
    /// next player turn through NextTurn.
    /// </summary>
    private void Revive(int diamondCost) {
        GameManager.PlayerManager.SubtractDiamonds(diamondCost);
        ReviveAllHeroes();
        TrackRevive(diamondCost);
        NextTurn();
    }

    /// <summary>
    /// After a successful purchase the balance is checked again before reviving. A failed purchase
    /// shows a message whose dismissal loses the game, and closing the purchase popup also loses
    /// it.
    /// </summary>
    private void AskPurchaseRevive(DiamondPack pack, int diamondCost, bool canBuyRevive) {
        GameManager.PopupManager.PresentIAPPopup(pack, success => {
            if(success) {
                canBuyRevive = GameManager.Player.Diamonds >= diamondCost;
                if(canBuyRevive) {
                    Revive(diamondCost);
                } else {
                    GameLost();
                }
            } else {
                string title = "purchase_no_success".LocalizedString();
                string desc = "purchase_no_success_description".LocalizedString();
                GameManager.PopupManager.PresentMessagePopup(title, desc, _success => GameLost());
            }
        }, () => {
            GameLost();
        });
    }

    private void TrackRevive(int price) {
        GemPurchaseEvent.Track("Revive", price);

        GameManager.Get.TrackFlurry("Revive_Purchase",
            new Dictionary<string, object> {
                { "LevelID", levelInfo.levelID.ToString() },
                { "Price", price.ToString() }
            });
    }

    /// <summary>
    /// Ends a lost battle. It marks the game ended, raises OnLevelCompleted(false), starts the lose
    /// music and records the battle. Earned gold is still added. The chest is shown and the win
    /// streak stopped only for a level never completed. Quests are reset and the board paused.
    /// After 0.75 s the loss popup either closes the level or restarts the same level.
    /// </summary>
    public void GameLost() {
        ChestDefinition chest = null;
        gameEnded = true;
        Log.d(" ==== GAME LOST ==== ");
        CombatLog.LostGame();

        if(OnLevelCompleted != null)
            OnLevelCompleted(false);

        AudioClip introClip = GameManager.Sound.Play(Sound.BG_Lose_Intro);
        IEnumerator bgroutine = Utils.DispatchAfter0(this, () => {
            GameManager.Sound.Play(Sound.BG_Lose, false);
        }, (introClip != null) ? (introClip.length - 2.23f) : 0f);

        GameManager.PlayerManager.BattlePlayed(false, true, 3 - currentLives); //Total lives in current level's battle - lives left
        if(!GameManager.PlayerManager.IsLevelCompleted(levelInfo.levelID)) {
            chest = GetRewardChest();
        }
        MatchEvent matchEvent = LogBattleEvent(won: false, chest: chest);
        matchEvent.AddRewards(null);
        TrackMatchEvent(matchEvent);
        GameManager.PlayerManager.AddGold(goldCount);

        if(!GameManager.PlayerManager.IsLevelCompleted(levelInfo.levelID)) {
            StopWinStreak();
        }

        GameManager.CurrentLevel.ResetQuests(true);
        GameManager.CurrentLevel.LevelCompleted(false, false);
        board.SetPaused(true);

        Utils.DispatchAfter0(this, () => {
            GameManager.PopupManager.PresentLossPopup(GameManager.CurrentLevel, chest, goldCount, () =>
            {
                if (bgroutine != null) StopCoroutine(bgroutine);
                GameManager.Get.StopLevel(false, true);
            }, () =>
            {
                if (bgroutine != null) StopCoroutine(bgroutine);
                GameManager.Get.StopLevel(false, false);
                GameManager.Get.StartLevel(levelInfo.levelID);
            });
        }, 0.75f);
    }

    /// <summary>
    /// Resolves the heroes' attacks after a move. Heroes act in order: a charged hero steps
    /// forward, healers discharge heals onto every hero, and damage dealers fire one shot at a time
    /// at the first living enemy, with NextWave checked after each shot. A second pass runs once if
    /// any charge remains. The turn ends with NextTurn when a wave changed, otherwise with
    /// EnemyTurn.
    /// </summary>
    private IEnumerator HeroTurn() {
        var movementDelay = 0.2f;
        bool didHeal = false;
        bool nextWave = false;
        bool endGame = false;
        bool transition = false;
        bool highlightHero = false;
        bool isSpecial = false;
        bool didRetry = false;
        bool retry;
        int shots;

        yield return Delay25ms;

        do {
            retry = false;
            shots = 0;
            for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
                Hero hero = heroes[i];
                // Keeps the horizontal part of the unit vector toward (0, 12) and sets y to 0.5.
                // For example, a hero at (-3, 1.8) gets (3, 10.2) / 10.63, so x is 0.28.
                Vector3 direction = (new Vector3(0, 12f) - hero.originalPosition).normalized;
                direction.z = 0;
                direction.y = 0.5f;

                if(hero.Charge > 0) {
                    highlightHero = true;

                    // The scale change is relative to the current scale, -0.15 here and +0.15 in
                    // the return tween, so both must run for the size to be restored.
                    yield return DOTween.Sequence()
                        .Append(hero.transform.DOMove(hero.originalPosition + direction, movementDelay).SetEase(Ease.OutQuad))
                        .Join(hero.transform.DOScale(hero.transform.localScale.x - 0.15f, movementDelay))
                        .AppendInterval(movementDelay)
                        .WaitForCompletion();
                }

                hero.BeginTurn();

                // do healing
                if(hero.IsHealer()) {
                    for(int j = 0; j < iEnd; j++) {
                        if(heroes[j].DischargeHeal(hero)) {
                            didHeal = true;
                        }
                    }

                    if(didHeal) {
                        GameManager.Sound.Play(Sound.Hero_TakeHeal);
                    }

                    if(hero.IsDD()) {
                        yield return Delay25ms;
                    }
                }

                // do damage
                if(hero.IsDD()) {
                    // An empty wave is advanced before firing. endGame means GameWon already ran,
                    // so the turn stops.
                    Enemy enemy;
                    while((enemy = GetCurrentEnemy()) == null) {
                        yield return StartCoroutine(NextWave(n => transition = n, e => endGame = e));
                        if(!nextWave) nextWave = transition;
                        if(endGame) {
                            yield break;
                        }
                    }

                    hero.PrepareDischarge();

                    isSpecial = hero.SpecialIsNext();
                    // Each iteration fires one shot and logs the hit. Special shots get an extra
                    // 0.75 s before the shot delay and 1.5 s of lead-in.
                    while(hero.DischargeOne(enemy)) {
                        shots += 1;
                        CombatLog.DoHit(hero, enemy);

                        if(isSpecial) {
                            isSpecial = false;
                            yield return Delay75ms;
                        }

                        yield return ShotDelay;
                        yield return StartCoroutine(NextWave(n => transition = n, e => endGame = e));
                        if(!nextWave) nextWave = transition;
                        if(endGame) {
                            yield break;
                        }
                        // Once any wave change happened this turn, the coroutine waits frame by
                        // frame until a living enemy exists before retargeting.
                        if(nextWave) {
                            while(GetCurrentEnemy() == null) {
                                yield return null;
                            }
                        }
                        enemy = GetCurrentEnemy();

                        // After a transition, attack previews are redrawn against the new wave's
                        // first enemy.
                        if(transition) {
                            transition = false;
                            RefreshAllHeroAttacks(enemy);
                        }

                        if(hero.SpecialIsNext()) {
                            isSpecial = true;
                            yield return new WaitForSeconds(1.5f);
                        }
                    }
                }

                // The gap between heroes is two shot delays, 0.15 s, and then the wave is checked
                // again.
                yield return ShotDelay;
                yield return ShotDelay;

                while(GetCurrentEnemy() == null) {
                    yield return StartCoroutine(NextWave(n => transition = n, e => endGame = e));
                    if(!nextWave) nextWave = transition;
                    if(endGame) {
                        yield break;
                    }
                }

                if(highlightHero) {
                    highlightHero = false;

                    DOTween.Sequence()
                        .AppendInterval(0.3f) // start 0.3 after the previous shots might finish
                        .Append(hero.transform.DOMove(hero.originalPosition, movementDelay).SetEase(Ease.OutQuad))
                        .Join(hero.transform.DOScale(hero.transform.localScale.x + 0.15f, movementDelay));
                }
            }
            // At most one extra pass: didRetry stops the loop from repeating while charge keeps
            // remaining.
            if(!didRetry) {
                didRetry = true;
                for(int i = 0; i < heroes.Length; i++) {
                    Hero hero = heroes[i];
                    if(hero.Charge > 0) {
                        retry = true;
                        break;
                    }
                }
            }
        } while(retry);

        if(shots > 0) { // only wait if somebody shot it
            yield return Delay75ms;
        } else {
            yield return Delay50ms;
        }

        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            heroes[i].ResetChargeStage1();
        }

        // A wave change during the heroes' turn skips the enemies' attack.
        if(nextWave) {
            NextTurn();
        } else {
            StartCoroutine(EnemyTurn(shots));
        }
        GameManager.Sound.Play(Sound.Game_TurnEnded);
    }

    /// <summary>
    /// Checks for a cleared wave first, then aims at the selected color's hero, or at a random
    /// living hero when that one is missing or dead. Each enemy that will attack finishes its
    /// attack before the next. If the target dies, CheckLoss may end the turn, otherwise a new
    /// random target is chosen. Win and loss are checked before TickDots.
    /// </summary>
    private IEnumerator EnemyTurn(int shots) {
        bool nextWave = false;
        bool endGame = false;

        yield return StartCoroutine(NextWave(n => nextWave = n, e => endGame = e));

        if(endGame) {
            yield break;
        }

        if(nextWave) {
            NextTurn();
            yield break;
        }

        // selectedColor still holds the color of the chain that started this turn.
        Hero target = GetHeroByColor(selectedColor);
        if(target == null || target.IsDead()) {
            target = GetRandomHero();
        }

        if(enemies != null && enemies[currentWave] != null) {
            for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
                Enemy enemy = enemies[currentWave][i];
                if(enemy.WillAttack()) {
                    yield return StartCoroutine(enemy.Attack(target));

                    //Setup TutorialOverlay Text for battle 
                    if (this.levelInfo.levelID == Config.TutorialMinLevel + 1)
                    {
                        var enemyLabel = enemies[0][0].TurnLabel;

                        var whiteBoxOverlay = GameManager.WhiteBoxPool.Get();
                        GameManager.Sound.Play(Sound.UI_ButtonDown);
                        var startPosition = enemyLabel.transform.position;
                        startPosition.y += -0.75f * ScreenFit.AspectRatio;
                        whiteBoxOverlay.textLabel.Key = "tutorial_enemy_attack";
                        whiteBoxOverlay.transform.position = startPosition;
                        whiteBoxOverlay.SetPointerPosition(WhiteBoxOverlay.Orientation.TopLeft);
                        whiteBoxOverlay.AnimateIn();
                    }
                }
                if(target.IsDead()) {
                    if(CheckLoss()) yield break;
                    target = GetRandomHero();
                }
            }
        }

        if(CheckWin()) {
            yield return WaveWon(true);
            GameWon();
            yield break;
        }

        if(CheckLoss()) {
            yield break;
        }

        yield return TickDots();
    }

    /// <summary>
    /// Calls DotTick on every current-wave enemy. If any returns true, NextWave runs in case the
    /// wave was cleared, before the turn ends through NextTurn.
    /// </summary>
    private IEnumerator TickDots() {
        bool didTick = false;

        for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
            if(enemies[currentWave][i].DotTick()) {
                didTick = true;
            }
        }

        if(didTick) {
            bool nextWave = false;
            bool endGame = false;

            yield return StartCoroutine(NextWave(n => nextWave = n, e => endGame = e));

            if(endGame) {
                yield break;
            }

            if(nextWave) {
                NextTurn();
                yield break;
            }
        }

        NextTurn();
    }

    /// <summary>
    /// Starts the player's next turn. It first revives heroes that report CanBeRevived and
    /// refreshes their stones' material, then ends the turn for every hero and current-wave enemy,
    /// clears the combo display, and unpauses the board after 0.5 s.
    /// </summary>
    private void NextTurn() {
        for (int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if (heroes[i].CanBeRevived()) {
                heroes[i].Revive();
                UpdateHeroStoneMaterial(heroes[i]);
            }
        }

        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) { 
            heroes[i].EndTurn();
        }
        if(enemies != null && enemies[currentWave] != null) {
            for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
                enemies[currentWave][i].EndTurn();
            }
        }

        PlayComboConnectionAnimation(0);

        StartCoroutine(board.UnpauseAfter(0.5f));

        GameManager.Sound.Play(Sound.Game_TurnBegan);
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so any index from 0 to Length - 1 can be
    /// drawn. It redraws until a living hero is picked.
    /// </summary>
    public Hero GetRandomHero() {
        Hero result;
        int heroesCount = heroes.Length;
        do {
            result = heroes[UnityEngine.Random.Range(0, heroesCount)];
        } while(result.IsDead());

        return result;
    }

    public Hero GetHeroByColor(StoneColor color) {
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(heroes[i].color == color)
                return heroes[i];
        }
        return null;
    }

    public Hero GetHeroByID(int id) {
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(heroes[i].Identifier() == id)
                return heroes[i];
        }
        return null;
    }

    /// <summary>
    /// Passing -1 means the current wave. An out-of-range wave returns null, and null slots are
    /// skipped.
    /// </summary>
    public Enemy GetEnemyByID(int id, int wave = -1) {
        if(wave == -1)
            wave = currentWave;
        if(wave < 0 || wave >= enemies.Length)
            return null;

        for(int i = 0, iEnd = enemies[wave].Length; i < iEnd; i++) {
            Enemy enemy;
            if((enemy = enemies[wave][i]) == null)
                continue;
            if(enemy.Identifier() == id)
                return enemies[wave][i];
        }
        return null;
    }

    /// <summary>
    /// Returns the first living enemy in slot order. That enemy is the one heroes shoot at and the
    /// one whose immunity is checked.
    /// </summary>
    public Enemy GetCurrentEnemy() {
        if(enemies == null || enemies[currentWave] == null)
            return null;

        for(int i = 0, iEnd = enemies[currentWave].Length; i < iEnd; i++) {
            if(!enemies[currentWave][i].IsDead()) {
                return enemies[currentWave][i];
            }
        }
        return null;
    }

    private ItemDefinition GetRewardItem() {
        return GameManager.Model.definitions.ItemWithID(levelInfo.itemRewardID);
    }

    private HeroDefinition GetRewardHero() {
        return GameManager.Model.definitions.HeroWithID(levelInfo.heroRewardID);
    }

    /// <summary>
    /// A negative chestRewardID means the level gives no chest.
    /// </summary>
    private ChestDefinition GetRewardChest() {
        ChestDefinition cdef = null;
        if(levelInfo.chestRewardID >= 0)
            cdef = GameManager.Model.definitions.ChestWithID(levelInfo.chestRewardID);
        return cdef;
    }

    public bool HasDeadHeroes() {
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(heroes[i].IsDead())
                return true;
        }
        return false;
    }

    /// <summary>
    /// The bonus round runs if any hero still has charge or a ready special, or any board tile
    /// holds a special stone.
    /// </summary>
    private bool HasBonusWave() {
        for(int i = 0; i < heroes.Length; i++) {
            if(heroes[i].Charge > 0 || heroes[i].HasSpecialStoneReady()) {
                return true;
            }
        }

        for(int i = 0, iEnd = board.Tiles.Length; i < iEnd; i++) {
            if(board.Tiles[i].stone != null
                && board.Tiles[i].IsSpecial()) {
                return true;
            }
        }

        return false;
    }

    public int GetHeroPosition(Hero hero) {
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(heroes[i].Identifier() == hero.Identifier())
                return i;
        }
        return -1;
    }

    public int GetHeroAmount() {
        return heroes.Length;
    }

    public void HealAllHeroesByPercentage(float percentage)
    {
        GameManager.Sound.Play(Sound.Hero_TakeHeal);
        Log.d("Heal All Heroes by %@", percentage);
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            if(!heroes[i].IsDead())
            {
                // Heals a percentage of each living hero's Health, truncated to an int. For
                // example, 250 * 0.1 gives 25. Dead heroes are skipped.
                heroes[i].GetHeal(WorldActor, (int) (heroes[i].Health * percentage));
            }
        }
    }

    /// <summary>
    /// Used after a bought revive. It raises the next revive's cost through failCount, resets every
    /// hero's death count, and revives and fully heals each hero. It refills the top-bar hearts up
    /// to currentLives, restores stone materials and unpauses the board.
    /// </summary>
    public void ReviveAllHeroes() {
        this.failCount++;

        this.currentLives = 1; // When heroes are revived, we want lives to set to 1, more like 'has tries' in case this isnt understandable
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            heroes[i].DieCount = 0;
            heroes[i].Revive();
            heroes[i].GetHeal(WorldActor, heroes[i].Health);
        }

        // Fill up all the lives from the revive
        for (int i = 0, iEnd = currentLives; i < iEnd; i++) {
            // With currentLives set to 1, only the first heart is refilled.
            this.topBar.hearts[i].sprite = this.topBar.heartFull;
            this.topBar.hearts[i].color = Color.white;
        }
        this.UpdateStoneMaterial();

        GameManager.Board.SetPaused(false);
    }

    public void RefreshAllHeroAttacks(Actor target) {
        for(int i = 0, iEnd = heroes.Length; i < iEnd; i++) {
            heroes[i].RefreshAttackDisplayed(target);
        }
    }

    public StoneColor GetSelectedColor() {
        return selectedColor;
    }

    /// <summary>
    /// Only a level never completed loses its active boosters and win streak.
    /// </summary>
    private void StopWinStreak() {
        if(!GameManager.PlayerManager.IsLevelCompleted(levelInfo.levelID)) {
            GameManager.BoosterManager.ConsumeActiveBoosters();
            GameManager.BoosterManager.ResetWinStreak();
        }
    }

    /// <summary>
    /// Passes GameWon's rewards and the music routine to EndTutorialStep.
    /// </summary>
    private class Payload { // Container for Battle Tutorial win payload
        public Level level;
        public ChestDefinition chest;
        public int gold;
        public Game.Model.Hero hero;
        public IEnumerator bgroutine;
    }

    /// <summary>
    /// The step number returned after incrementing picks the outcome. Steps 2 and 3 show the hero
    /// card and then start levels 10001 and 10002, step 3 after 0.75 s. Step 4 adds 3 to TutsPlayed
    /// and shows the win popup, opening the chest when it unlocks instantly. Any other step does
    /// nothing here.
    /// </summary>
    private void EndTutorialStep(object payload) {
        int level = GameManager.Get.IncrementTutorialStep();
        if(level == 2) {
            var _payload = (Payload) payload;
            GameManager.PopupManager.PresentCardDiscoveredPopup(_payload.hero, () => {
                StopCoroutine(_payload.bgroutine);
                GameManager.Get.StopLevel(true, false);
                GameManager.Get.StartLevel(10001);
            });
        } else if(level == 3) {
            var _payload = (Payload) payload;
            Utils.DispatchAfter0(this, () => {
                GameManager.PopupManager.PresentCardDiscoveredPopup(_payload.hero, () => {
                    StopCoroutine(_payload.bgroutine);
                    GameManager.Get.StopLevel(true, false);
                    GameManager.Get.StartLevel(10002);
                });
            }, 0.75f);
        } else if(level == 4) {
            GameManager.Player.TutsPlayed += 3;
            var _payload = (Payload) payload;
            Utils.DispatchAfter0(this, () => {
                GameManager.PopupManager.PresentWinPopup(_payload.level, _payload.chest, 0,
                    _payload.gold, 1f, _payload.gold, unlockChest => {
                        if(_payload.chest != null && _payload.chest.secondsToUnlock == -1) {
                            GameManager.PlayerManager.OpenChest(_payload.chest, () => {
                                if(_payload.bgroutine != null)
                                    StopCoroutine(_payload.bgroutine);
                                GameManager.Get.StopLevel(true, true);
                            });
                        } else {
                            StopCoroutine(_payload.bgroutine);
                            GameManager.Get.StopLevel(true, true);
                        }
                    });
            }, 0.75f);
        }
    }

    /// <summary>
    /// Presents at once only when the queue was empty before this call. Otherwise the item waits
    /// for the Present callback chain of the items ahead of it.
    /// </summary>
    public void AddBoardTutorial(BoardTutorialTile boardTutorialTile) {
        this.boardTutorials.Enqueue(boardTutorialTile);
        if (boardTutorials.Count == 1) {
            this.ExecuteBoardTutorial();
        }
    }

    private void ExecuteBoardTutorial() {
        if (boardTutorials.Count == 0) {
            return;
        }

        var boardTutorialTile = boardTutorials.Peek();
        boardTutorialTile.Present(() => {
            boardTutorials.Dequeue();
            ExecuteBoardTutorial();
        });
    }

    /// <summary>
    /// After 0.5 s, records the introduction, pauses the board, and places a non-pooled overlay
    /// 0.75 units above the change-hunters button. The overlay is destroyed after it animates out.
    /// </summary>
    private void IntroduceHeroSwitcher() {
        Utils.DispatchAfter0(this, () => {
            GameManager.Tutorial.SetHeroSwitcherIntroduced();

            board.SetPaused(true);

            var whiteBoxOverlay =
                Instantiate(GameManager.GetContent.GetPrefab<WhiteBoxOverlay>("WhiteBoxOverlay").gameObject,
                    GameManager.PopupManager.transform).GetComponent<WhiteBoxOverlay>();
            whiteBoxOverlay.pooled = false;
            whiteBoxOverlay.DestroyObjectAfterAnimOut = true;

            whiteBoxOverlay.textLabel.Key = "change_hunters_desc";
            var pos = topBar._HeroSwitchPanel._ChangeHuntersButton.transform.position;
            pos.y += 0.75f;
            whiteBoxOverlay.SetPosition(WhiteBoxOverlay.Orientation.BottomCenter, pos);

            whiteBoxOverlay.AnimateIn();
        }, 0.5f);
    }

    /// <summary>
    /// Returns 0 when the key is missing, otherwise the stored value.
    /// </summary>
    private int GetIfExists(Dictionary<int, int> dict, int key) {
        int value;
        if(!dict.TryGetValue(key, out value)) {
            return 0;
        }
        return value;
    }

    /// <summary>
    /// Builds the match event from CombatLog counters, battle fields and booster and quest strings,
    /// then sends both analytics events. GameWon calls it before quest rewards are claimed, so
    /// quests completed in this battle show as 1 and not -1.
    /// </summary>
    private MatchEvent LogBattleEvent(bool won, ChestDefinition chest) {
        Team team = GameManager.Player.Team;
        var matchEvent = new MatchEvent();
        matchEvent.Init();
        matchEvent.AddHeroes(team.MemberHeroes);

        int numWaves = levelInfo.num_waves;
        for(int i = 0; i < numWaves; i++) {
            matchEvent.AddMonsters(levelInfo.waves[i].enemies);
        }

        matchEvent.LevelIndex = levelInfo.levelID;
        matchEvent.MovesTaken = CombatLog.movesTaken;
        matchEvent.Win = won ? 1 : 0;
        matchEvent.EffHealing = CombatLog.healingDone;
        matchEvent.OverHealing = CombatLog.overhealingDone;
        matchEvent.TimePlayedInLevel = (int) (System.DateTime.Now - levelStartDate).TotalSeconds;
        matchEvent.AvgGemsMatchedPerSwipe = (float) CombatLog.gemsDestroyed / CombatLog.movesTaken;
        matchEvent.MovesWithDeadHero = movesWithDeadHero;
        matchEvent.CntGemsAvailable = gemsAvailable;
        matchEvent.EmptyChestSlots = Config.MaxNumberOfTimeChests - GameManager.Player.TimeChests.Count;
        matchEvent.ChestLost = 0;
        // Thresholds are tested from the highest down, so each chest gets the highest tier its id
        // reaches. An id below every threshold is given no tier.
        if(chest != null) {
            if(chest.Identifier >= Config.FirstGoldChestID)
                matchEvent.ChestQual = 4;
            else if(chest.Identifier >= Config.FirstSilverChestID)
                matchEvent.ChestQual = 3;
            else if(chest.Identifier >= Config.FirstWoodChestID)
                matchEvent.ChestQual = 2;
            else if(chest.Identifier >= Config.FirstPouchChestID)
                matchEvent.ChestQual = 1;
        } else {
            matchEvent.ChestQual = 0;
        }

        matchEvent.CoinsGems = goldGems;
        matchEvent.CoinsOdmg = goldOverkill;
        matchEvent.QuestsStart = questStart;
        matchEvent.QuestsComp = GetQuestTrackingString(true);
        matchEvent.EnergyBefore = GameManager.Player.CurrentEnergy - GameManager.PlayerManager.EnergyRequired(levelInfo);
        matchEvent.TappedQuests = m_TappedQuests;
        matchEvent.BoughtRevive = failCount;

        // The streak level is reported only when the win-streak bonus is active for this level,
        // otherwise 0.
        matchEvent.WinstreakBeforeMatch = GameManager.BoosterManager.IsWSBonusActiveForCurrentGameLevel()
            ? GameManager.BoosterManager.WinStreakLevel()
            : 0;
        matchEvent.BoosterIds = GetBoosterIdTrackingString();
        matchEvent.BoosterCount = startBoosters;
        matchEvent.BoostersUsed = GetBoosterUsedTrackingString();

        matchEvent.Ready();

        // Flurry ID setup
        Log.SetKeyVal("current_level", string.Format("{0}", levelInfo.levelID));
        TrackGameIssueForFlurry(won);

        string heroList;
        string heroLevels;
        string heroDeaths;
        GetTrackHeroStrings(out heroList, out heroLevels, out heroDeaths);
        GameManager.Get.TrackFB("TowerPlayed", new Dictionary<string, object> {
            { "Win", won ? "1" : "0" },
            { "TowerIndex", levelInfo.levelID.ToString() },
            { "DamageDone", CombatLog.damageDone.ToString() },
            { "MovesDone", CombatLog.movesTaken.ToString() },
            { "HeroIDs", heroList },
            { "HeroLevels", heroLevels },
            { "HeroDeaths", heroDeaths }
        });

        return matchEvent;
    }

    /// <summary>
    /// Returns "a,b,c" for the first three quests, or empty when there is no level or fewer than
    /// three quests. The start snapshot marks claimed quests as 1. Later calls mark completed
    /// quests as 1, or claimed ones when trackCompleted is false, and then override claimed quests
    /// with -1. For example, one quest claimed earlier, one completed now and one open give
    /// "-1,1,0".
    /// </summary>
    private string GetQuestTrackingString(bool trackCompleted = false) {
        Level level = GameManager.CurrentLevel;
        if(level == null || level.Quests.Length < 3) {
            return string.Empty;
        }

        int quest1;
        int quest2;
        int quest3;
        if (trackCompleted) {
            quest1 = level.Quests[0].Completed ? 1 : 0;
            quest2 = level.Quests[1].Completed ? 1 : 0;
            quest3 = level.Quests[2].Completed ? 1 : 0;
        } else {
            quest1 = level.Quests[0].RewardClaimed ? 1 : 0;
            quest2 = level.Quests[1].RewardClaimed ? 1 : 0;
            quest3 = level.Quests[2].RewardClaimed ? 1 : 0;
        }

        // We use -1 for win when claimed because we want a clearer representation of starting and finishing quests
        if(questStart != null) {
            quest1 = level.Quests[0].RewardClaimed ? -1 : quest1;
            quest2 = level.Quests[1].RewardClaimed ? -1 : quest2;
            quest3 = level.Quests[2].RewardClaimed ? -1 : quest3;
        }

        return string.Format("{0},{1},{2}", quest1, quest2, quest3);
    }

    /// <summary>
    /// All three booster strings walk Config.ActiveBoosters in the same order and skip the same
    /// undefined ids, so their positions line up.
    /// </summary>
    private string GetBoosterIdTrackingString() {
        StringBuilder sb = new StringBuilder();
        foreach(var id in Config.ActiveBoosters) {
            BoosterDefinition boosterDefinition = GameManager.BoosterManager.GetBoosterDefinition(id);
            if(boosterDefinition == null) continue;
            sb.AppendCommaSeparated(boosterDefinition.trackingName, ",");
        }
        return sb.ToString();
    }

    private string GetBoosterCountTrackingString() {
        StringBuilder sb = new StringBuilder();
        foreach(var id in Config.ActiveBoosters) {
            BoosterDefinition boosterDefinition = GameManager.BoosterManager.GetBoosterDefinition(id);
            if(boosterDefinition == null) continue;
            int numBoosters = GameManager.BoosterManager.PlayerBoosterCount(id);
            bool freeBoosterSent =
                GameManager.BoosterManager.PlayerFreeBoosterForCurrentGameLevel(id);
            // A free booster granted for this level counts as one extra at the start.
            int startCount = numBoosters + (freeBoosterSent ? 1 : 0);
            sb.AppendCommaSeparated(startCount, ",");
        }
        return sb.ToString();
    }

    private string GetBoosterUsedTrackingString() {
        StringBuilder sb = new StringBuilder();
        foreach(var id in Config.ActiveBoosters) {
            BoosterDefinition boosterDefinition = GameManager.BoosterManager.GetBoosterDefinition(id);
            if(boosterDefinition == null) continue;
            int timesUsed = 0;
            usedBoosters.TryGetValue(id, out timesUsed);
            sb.AppendCommaSeparated(timesUsed, ",");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Counts spawn events per booster id. Ids without a definition are ignored, as they are in the
    /// tracking strings.
    /// </summary>
    private void TrackBoosterUsed(int boosterId) {
        BoosterDefinition def = GameManager.BoosterManager.GetBoosterDefinition(boosterId);
        if(def == null) return;
        int current;
        if(!usedBoosters.TryGetValue(boosterId, out current)) {
            usedBoosters.Add(boosterId, 1);
        } else {
            usedBoosters[boosterId] = ++current;
        }
    }

    private void TrackMatchEvent(MatchEvent matchEvent) {
        Log.d("Track Match Event");
        GameManager.Get.TrackEvent("MatchEvent", matchEvent);
    }

    private void TrackAchievements() {
        if(GameManager.PlayerManager.IsInTutorial())
            return;

        if(levelInfo.levelID == 8) { // slay first dragon
            GameManager.Social.UpdateAchievement(Achievement.EXPLORER, 100);
        } else if(levelInfo.levelID == 16) { // or second one
            GameManager.Social.UpdateAchievement(Achievement.DRAGON_MASTER, 100);
        } else if(levelInfo.levelID == 200) { // or our last dragon
            GameManager.Social.UpdateAchievement(Achievement.EPIC_DRAGON_HUNTER, 100);
        }

        // The completion achievement reports 1.4 percent per completed level and stops updating
        // past 100. For example, 71 levels give 99.4 and 72 would give 100.8.
        int numCompleted = GameManager.PlayerManager.LevelsCompleted();
        double percent = numCompleted * 1.4;
        if(percent <= 100)
            GameManager.Social.UpdateAchievement(Achievement.MASTER_OF_ALL, percent);
    }

    /// <summary>
    /// Builds comma-separated hero ids, levels and death counts in team order, for the analytics
    /// events.
    /// </summary>
    private void GetTrackHeroStrings(out string outHeroList, out string outHeroLevels, out string outHeroDeaths) {
        var heroList = new StringBuilder();
        var heroLevels = new StringBuilder();
        var heroDeaths = new StringBuilder();

        foreach(var h in heroes) {
            heroList.AppendCommaSeparated("ID" + h.Identifier());
            heroLevels.AppendCommaSeparated(h.Model.Hero.Level);
            heroDeaths.AppendCommaSeparated(h.DeathCount - h.CurrentDeathCount);
        }

        outHeroList = heroList.ToString();
        outHeroLevels = heroLevels.ToString();
        outHeroDeaths = heroDeaths.ToString();
    }

    private void TrackGameIssueForFlurry(bool won) {
        string heroList;
        string heroLevels;
        string heroDeaths;
        GetTrackHeroStrings(out heroList, out heroLevels, out heroDeaths);

        string boosterInfo = startBoosters + ";" + GetBoosterUsedTrackingString();

        var eventName = "UI_Screen_GameoverUI";
        var eventParams = new Dictionary<string, object> {
            { "LevelID", levelInfo.levelID.ToString() },
            { "Win", won ? "true" : "false" },
            { "BoosterInfo", boosterInfo },
            { "HeroIDs", heroList },
            { "HeroLevels", heroLevels },
            { "HeroDeaths", heroDeaths },
            { "QuestsInfo", GetQuestTrackingString(true) },
            { "Winstreak", GameManager.BoosterManager.WinStreakLevel().ToString() },
            { "EnergyAfterMatch", GameManager.Player.CurrentEnergy }
        };
        GameManager.Get.TrackFlurry(eventName, eventParams);
    }

    /// <summary>
    /// True only for a living hero of that color that can attack and is a damage dealer, and only
    /// while the current wave exists.
    /// </summary>
    public bool HasHeroActive(StoneColor color) {
        if(enemies == null || enemies[currentWave] == null)
            return false;

        var hero = GetHeroByColor(color);
        if (hero != null)
            return !hero.IsDead() && hero.CanAttack() && hero.IsDD();

        return false;
    }

    /// <summary>
    /// Returns a point 0.75 units below the hero that has this color.
    /// </summary>
    public Vector3 StoneDestination(StoneColor color) {
        var stone = GetHeroByColor(color);
        Vector3 dest = stone.gameObject.transform.position;
        dest.y -= 0.75f;
        return dest;
    }

    /// <summary>
    /// Refreshes materials only on stones of this hero's color, passing the hero.
    /// UpdateStoneMaterial instead passes null to every stone.
    /// </summary>
    public void UpdateHeroStoneMaterial(Hero hero) {
        for (int i = 0, iEnd = board.Tiles.Length; i < iEnd; i++)
        {
            Tile tile = board.Tiles[i];

            if (tile.stone != null)
            {
                Stone stone = tile.stone as Stone;
                if (stone != null && stone.color == hero.color)
                {
                    stone.UpdateMaterial(hero);
                }
            }
        }
    }

    public void UpdateStoneMaterial() {
        for(int i = 0, iEnd = board.Tiles.Length; i < iEnd; i++) {
            Tile tile = board.Tiles[i];

            if(tile.stone != null) {
                Stone stone = tile.stone as Stone;
                if(stone != null) {
                    stone.UpdateMaterial(null);
                }
            }
        }
    }

    /// <summary>
    /// Spends one life to revive a hero. The top-bar heart at the new currentLives index is copied
    /// and the original marked empty. The copy grows, flies into the hero, runs the callback on
    /// arrival, then grows and fades and is destroyed. For example, 3 lives become 2, which
    /// animates heart index 2. With no lives left, AskRevive runs after 2 s and false is returned.
    /// </summary>
    public bool CanBeRevived(Hero hero, TweenCallback callback) {
        if (currentLives > 0) {
            this.currentLives--;

            // Heart animation on battle
            GameObject heart = Instantiate(
                this.topBar.hearts[this.currentLives].gameObject,
                this.topBar.hearts[this.currentLives].transform.parent);

            var heartImage = heart.GetComponent<Image>();

            // Heart empty on Top Bar
            this.topBar.hearts[this.currentLives].sprite = this.topBar.heartEmpty;
            this.topBar.hearts[this.currentLives].color = new Color(1, 1, 1, 0.5f);

            // Animate
            DOTween.Sequence()
                .Append(heart.transform.DOScale(1.25f, 1f)) // Scales 125% in 1s
                .Append(heart.transform.DOMove(hero.hBase.heartHolder.transform.position + Vector3.down * 0.35f, 1.75f).SetEase(Ease.InExpo)) // Moves into hero
                .AppendCallback(callback)
                .Append(heart.transform.DOScale(2f, 1.75f))   // Scales to 2x
                .Join(heart.transform.DOMove(hero.hBase.heartHolder.transform.position + Vector3.up * 0.1f, 1.25f))     // Moves quicker
                .Join(heartImage.DOFade(0f, 0.5f).SetDelay(0.75f))                                        // fadout happens over 0.5s
                .OnComplete(() => {
                    // when complete delete heart (it will have faded out completely)
                    Destroy(heart);
                });

            return true;
        }
        Utils.DispatchAfter0(this, AskRevive, 2f);

        return false;
    }

    /// <summary>
    /// Empties the first currentLives hearts and sets lives to 0, so later CanBeRevived calls go
    /// straight to AskRevive.
    /// </summary>
    public void SetEmptyLives() {
        for(int i = 0; i < currentLives; i++) {
            this.topBar.hearts[i].sprite = this.topBar.heartEmpty;
            this.topBar.hearts[i].color = new Color(1, 1, 1, 0.5f);
        }
        this.currentLives = 0;
    }

    private void QuestCompletedOrFailed(Quest quest) {
        UpdateQuestButton();
    }

    /// <summary>
    /// Counts quests that are neither completed nor failed. Any left shows the count. With none
    /// left, a check mark shows if no quest failed, otherwise an X.
    /// </summary>
    public void UpdateQuestButton() {
        bool quest, failed;
        bool anyFailed = false;
        int questsLeft = 0;

        for(int i = 0, iEnd = GameManager.CurrentLevel.Quests.Length; i < iEnd; i++) {
            quest = GameManager.CurrentLevel.Quests[i].Completed;
            failed = GameManager.CurrentLevel.Quests[i].Failed;
            anyFailed |= failed;

            if(!quest && !failed) {
                questsLeft += 1;
            }
        }

        topBar.uncompletedQuestCount.text = questsLeft.ToString();
        if(questsLeft > 0) {
            topBar.uncompletedQuestCount.enabled = true;
            topBar.checkQuestSprite.enabled = false;
            topBar.xQuestSprite.enabled = false;
        } else {
            topBar.uncompletedQuestCount.enabled = false;
            topBar.checkQuestSprite.enabled = !anyFailed;
            topBar.xQuestSprite.enabled = anyFailed;
        }
    }

    public void PlayShuffleLabelAnimation(string textKey) {
        GameManager.FloatingLabelManager.PlayShuffleAnimation(textKey);
    }

    public void PlayComboLabelAnimation(string textKey) {
        GameManager.FloatingLabelManager.PlayComboAnimation(textKey);
    }

    public void PlayBlockLabelAnimation(string textKey) {
        GameManager.FloatingLabelManager.PlayBlockAnimation(textKey);
    }

    private void PlayComboConnectionAnimation(int count) {
        if(topBar != null)
            topBar.SetCombo(count);
    }

    private void PlayBonusWave() {
        GameManager.FloatingLabelManager.PlayBonusWave();
    }

    /// <summary>
    /// Ignored before the first move. Showing stats disables board input, and hiding them enables
    /// it again.
    /// </summary>
    public void SetHeroStatsVisibility(bool visible) {
       if(CombatLog.movesTaken == 0)
		   {
           return;
			 }

        showingStats = visible;
        board.SetBoadInputEnabled(!visible, true, true);
        for(int i = 0; i < heroes.Length; i++) {
            heroes[i].ShowStats(visible);
        }
    }

    /// <summary>
    /// Adds the amount to goldCount and shows the running total. Each call takes one pooled
    /// instance, which returns to the pool when its animation ends.
    /// </summary>
    public void AddFloatingGold(int amount, Vector2 position, float yScale = 1f) {
        this.goldCount += amount;
        this.topBar.goldCount.text = string.Format("+{0}", this.goldCount);

        FloatingGold floatingGold = this.floatingGoldPool.Dequeue();
        GameManager.Sound.Play(Sound.Game_Coin_Earned);
        floatingGold.Animate(amount, position, yScale, f => floatingGoldPool.Enqueue(f));
    }
}
