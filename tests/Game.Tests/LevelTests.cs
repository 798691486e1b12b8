using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Model;
using Game.Utils;
using UnityEngine;
using Xunit;

public class LevelTests
{
    internal const string CloseStory = "touch 540,960\nstep 5\ntouch 540,960\nstep 5\ntouch 540,960\nstep 10";

    // A player whose four tutorial steps are counted done, the story closed, and who has seen the map's introductions
    // of the key chest, the wheel, island 2 and the daily card packs (each would hold the map until tapped).
    internal static Play PastTutorial()
    {
        var play = new Play();
        for (int i = 0; i < Config.MaxTutorialStep; i++)
            GameManager.Get.IncrementTutorialStep();
        GameManager.Tutorial.SetKeyChestIntroduced();
        GameManager.Tutorial.SetSpinWheelIntroduced();
        GameManager.Tutorial.SetIsland2Introduced();
        GameManager.Tutorial.SetDailyCardPacksIntroduced();
        play.Run(CloseStory);
        return play;
    }

    // Starts the level from its node on the map and the select-level popup's play button, on a board drawn from a
    // fixed seed, and waits until it takes input.
    internal static Board Start(Play play, int id)
    {
        MersenneTwister.seed(1);
        // The node takes a touch 0.75 below it; the screen shows the world 10 units high around the camera.
        Vector3 node = Object.FindObjectsOfType<LevelView>().Single(v => v.index == id).level.transform.position
            + Vector3.down * 0.75f - Camera.main.transform.position;
        play.Run($"touch {Screen.width / 2 + node.x * Screen.height / 10:0},{Screen.height / 2 + node.y * Screen.height / 10:0}\nstep 30");
        play.Run($"click ButtonLayoutGroup/{Object.FindObjectOfType<NewTitlePopupButton>().name.Replace("(Clone)", "")}\nstep 30");
        return GameManager.LevelState.board;
    }

    // Wins the levels 1..last as the debug menu's unlock does, each counted won with its reward claimed, and opens the
    // next level's island.
    internal static void Won(int last)
    {
        foreach (LevelInfo info in GameManager.GameState.levels.Values.Where(l => l.levelID <= last))
            GameManager.PlayerManager.GetLevelOrNew(info, true).LevelCompleted(true, true);
        while (GameManager.Player.Island < last / Config.NumLevelPerIsland + 1)
            GameManager.PlayerManager.UnlockNextIsland(0);
    }

    internal static string Drag(params (int x, int y)[] path) => "drag " + string.Join(" ", path.Select(p => $"@{p.x},{p.y}"));

    static (int x, int y)[] Hint(Board board)
    {
        var match = new Game.Container.Stack<Tile>(board.Tiles.Length);
        Assert.True(board.FindMatch(board.Tiles, match));
        return match.arr.Take(match.Length()).Select(t => (t.x, t.y)).ToArray();
    }

    // Gives the stones at the places one colour (a board arranged for the move under test).
    internal static void Paint(Board board, StoneColor color, params (int x, int y)[] at)
    {
        foreach (var p in at)
            ((Stone)board.GetTile(p.x, p.y).stone).color = color;
    }

    // A path through the board row by row, turning at the ends: n places from the bottom left.
    internal static (int x, int y)[] Snake(int n) => Enumerable.Range(0, n).Select(i => (i / 7 % 2 == 0 ? i % 7 : 6 - i % 7, i / 7)).ToArray();

    // Kills the current enemy with one chain of the first hero's colour, as long as its health asks, and lets the
    // shots, the wave change and the board settle.
    static int KillWithChain(Play play, Board board)
    {
        Battle battle = GameManager.Battle;
        Hero hero = battle.heroes[0];
        var chain = Snake(battle.GetCurrentEnemy().CurrentHealth / hero.CurrentAttackPower + 1);
        Paint(board, hero.color, chain);
        play.Run(Drag(chain) + "\nstep 750");
        return chain.Length;
    }

    // Kills wave after wave with the debug menu's wave kill until the level is won.
    static void KillAll(Play play)
    {
        Battle battle = GameManager.Battle;
        while (battle.GetCurrentEnemy() != null)
        {
            battle.ForceKillWave();
            play.Run("step 200");
        }
    }

    // Wins the running level, shows the card popups away and gives the win popup.
    internal static WinPopupContentView Win(Play play)
    {
        KillAll(play);
        while (Object.FindObjectOfType<CardDiscoveredPopupContentView>())
            play.Run("touch 540,960\nstep 30");
        return Object.FindObjectOfType<WinPopupContentView>();
    }

    // The win popup's animation shows the continue button at its end; continuing goes back to the map, through the
    // cards of the level's chest if it opens one and the stars' hint the first time (a tap each).
    internal static void Continue(Play play)
    {
        play.Run("step 90\nclick TitlePopupButton\nstep 60");
        OpenChest(play);
    }

    // The chest popup shows the chest's cards one tap at a time, then the stars' hint; the map comes back after them.
    internal static void OpenChest(Play play)
    {
        while (Object.FindObjectOfType<OpenChestPopupContentView>() || Object.FindObjectOfType<WhiteBoxOverlay>())
            play.Run("touch 540,960\nstep 60");
    }

    // Level 1's only hero, one hit from death, lets the enemy strike on its third turn; the revive popup opens.
    static Battle LastHeroFalls(Play play)
    {
        Board board = Start(play, 1);
        Battle battle = GameManager.Battle;
        Hero hero = battle.heroes[0];
        hero.TakeDamage(battle.GetCurrentEnemy(), hero.Health - 1, 0);
        var red = new[] { (0, 1), (1, 1), (2, 1) };
        for (int i = 0; i < 3; i++)
        {
            Paint(board, StoneColor.Red, red);
            play.Run(Drag(red) + "\nstep 150");
        }
        Assert.True(hero.IsDead());
        Assert.NotNull(Object.FindObjectOfType<PurchasePopupContentView>());
        return battle;
    }

    static Player Saved(Play play) => Model.PlayerFromBytes(File.ReadAllBytes(Path.Combine(play.Dir, "player.sav")));

    // A level started from the map is built under GameRoot: a full board, the team against the first wave, the
    // island's background; energy is taken only with the first move.
    [Fact]
    public void StartLevelBuildsBoardBattleAndBackground()
    {
        using (var play = PastTutorial())
        {
            Start(play, 1);

            LevelState state = GameManager.LevelState;
            Transform root = GameObject.Find("GameRoot").transform;
            Assert.Equal(1, state.levelID);
            Assert.Same(root, state.board.transform.parent);
            Assert.Same(root, state.battle.transform.parent);
            Assert.Same(root, state.background.transform.parent);
            Assert.Equal(49, state.board.Tiles.Length);
            Assert.All(state.board.Tiles, t => Assert.True(t.HasStone()));
            Assert.Equal(GameManager.Player.Team.MemberHeroes.Select(h => h.HeroIdentifier), state.battle.heroes.Select(h => h.CurrentID));
            Assert.Equal(0, state.battle.currentWave);
            Assert.Equal(40 + 180, state.battle.GetCurrentEnemy().CurrentHealth);
            Assert.Equal(Config.StartEnergy, GameManager.Player.CurrentEnergy);
        }
    }

    // Dragging through a chain removes its stones (the board tells the battle and the quests), gravity and the
    // generators fill the board again, and the first move takes the level's energy.
    [Fact]
    public void ChainIsRemovedAndBoardRefilled()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            var chain = Hint(board);
            var destroyed = new List<BoardObject>();
            int stopped = 0;
            board.OnObjectDestroyed += o => destroyed.Add(o);
            board.OnStoppedSelection += (n, statics) => stopped = n;

            play.Run(Drag(chain) + "\nstep 120");

            Assert.Equal(chain.Length, stopped);
            Assert.Equal(chain.Length, destroyed.Count);
            Assert.All(board.Tiles, t => Assert.True(t.HasStone()));
            Assert.Equal(1, CombatLog.movesTaken);
            Assert.Equal(Config.StartEnergy - 2, GameManager.Player.CurrentEnergy);
        }
    }

    // Rules: a chain joins stones of one colour touching in any of eight directions, skips a stone of another
    // colour or one out of reach, and needs three stones; a shorter chain is no move.
    [Fact]
    public void ChainNeedsThreeAdjacentStonesOfOneColour()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Paint(board, StoneColor.Yellow, (0, 0), (1, 1), (2, 0), (3, 1));
            Paint(board, StoneColor.Blue, (2, 1));
            int destroyed = 0;
            board.OnObjectDestroyed += o => destroyed++;

            play.Run(Drag((0, 0), (1, 1)) + "\nstep 30");
            play.Run(Drag((0, 0), (1, 1), (2, 1)) + "\nstep 30");
            play.Run(Drag((0, 0), (1, 1), (3, 1)) + "\nstep 30");
            Assert.Equal(0, destroyed);
            Assert.Equal(0, CombatLog.movesTaken);

            play.Run(Drag((0, 0), (1, 1), (2, 0), (3, 1)) + "\nstep 120");
            Assert.Equal(4, destroyed);
            Assert.Equal(1, CombatLog.movesTaken);
        }
    }

    // Stones of a hero's colour charge it and it shoots the enemy in the hero turn; other colours do no damage;
    // the enemy counts its turns down and strikes on the third; a dead enemy brings the next wave.
    [Fact]
    public void HeroTurnDamagesEnemyAndEnemyTurnStrikesBack()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Battle battle = GameManager.Battle;
            Hero hero = battle.heroes[0];
            Enemy enemy = battle.GetCurrentEnemy();
            var yellow = new[] { (0, 0), (1, 0), (2, 0) };
            Paint(board, hero.color, yellow);

            play.Run(Drag(yellow) + "\nstep 150");
            Assert.Equal(220 - 3 * hero.CurrentAttackPower, enemy.CurrentHealth);
            Assert.Equal(2, enemy.CurrentTurn);

            var red = new[] { (0, 1), (1, 1), (2, 1) };
            for (int i = 0; i < 2; i++)
            {
                Paint(board, StoneColor.Red, red);
                play.Run(Drag(red) + "\nstep 150");
            }
            Assert.Equal(220 - 3 * hero.CurrentAttackPower, enemy.CurrentHealth);
            Assert.Equal(hero.Health - enemy.AttackPower, hero.CurrentHealth);
            Assert.Equal(3, enemy.CurrentTurn);

            int left = enemy.CurrentHealth;
            int shots = KillWithChain(play, board);
            Assert.True(enemy.IsDead());
            Assert.Equal(1, battle.currentWave);
            // The shots left over after the kill go on to the next wave's enemy.
            Assert.Equal(40 + 205 - (shots * hero.CurrentAttackPower - left), battle.GetCurrentEnemy().CurrentHealth);
        }
    }

    // The top bar's quest button lists the level's three quests in its popup; the quests follow the board and the
    // battle; a win with all three done gives three stars and a key for each, and the level is saved with them.
    [Fact]
    public void WinningLevelCompletesItsQuests()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Level level = GameManager.CurrentLevel;
            Assert.Equal(0, level.CompletedQuests);
            play.Run("click questButton\nstep 30");
            PopupView quests = Assert.Single(Object.FindObjectsOfType<PopupView>());
            Assert.Equal(level.Quests.Select(q => q.Description), quests.gameObject.GetComponentsInChildren<QuestPresenter>().Select(row => row.descriptionLabel.text));
            play.Run("click autosizedPaperPopupPrefab/CloseButton\nstep 30");

            KillWithChain(play, board);
            Assert.True(level.Quests[1].Completed);
            KillWithChain(play, board);

            Assert.NotNull(Object.FindObjectOfType<WinPopupContentView>());
            Assert.Equal(3, level.CompletedQuests);
            Assert.Equal(3, GameManager.Player.KeyChest.Keys);
            Level saved = Saved(play).Progress[1];
            Assert.True(saved.Won);
            Assert.All(saved.Quests, q => Assert.True(q.RewardClaimed));
        }
    }

    // Rules: a quest done stays done and pays its key once; one not done on a win starts over next time.
    [Fact]
    public void QuestKeysArePaidOnce()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            var yellow = Snake(15);
            Paint(board, StoneColor.Yellow, yellow);
            play.Run(Drag(yellow) + "\nstep 300");
            Win(play);
            Continue(play);
            Level level = GameManager.PlayerManager.GetProgressLevel(1);
            Assert.Equal(new[] { true, false, true }, level.Quests.Select(q => q.Completed));
            Assert.Equal(2, GameManager.Player.KeyChest.Keys);

            // Fifteen yellow stones and five more on the next try are not the twenty in one the quest asks.
            board = Start(play, 1);
            yellow = Snake(5);
            Paint(board, StoneColor.Yellow, yellow);
            play.Run(Drag(yellow) + "\nstep 150");
            Win(play);
            Assert.Equal(2, level.CompletedQuests);
            Assert.Equal(2, GameManager.Player.KeyChest.Keys);
        }
    }

    // Rules: a saved level holding more quests than its level lists now loads at the next start with the
    // level's quests, still won.
    [Fact]
    public void SavedLevelWithMoreQuestsLoads()
    {
        using (var play = PastTutorial())
        {
            Won(1);
            Level level = GameManager.PlayerManager.GetProgressLevel(1);
            typeof(Level).GetProperty("Quests").SetValue(level, level.Quests.Append(new Quest()).ToArray());
            GameManager.PlayerManager.Save();
            Engine.Reset();
            Engine.PersistentDataPath = play.Dir;
            Host.Program.Boot();
            play.Run("step 40");
            level = GameManager.PlayerManager.GetProgressLevel(1);
            Assert.True(level.Won);
            Assert.Equal(3, level.Quests.Length);
        }
    }

    // A touch held on the top bar's quest list opens it while held and closes it on release.
    [Fact]
    public void HoldingTheQuestListShowsItWhileHeld()
    {
        using (var play = PastTutorial())
        {
            Start(play, 1);
            QuestsPresenter quests = Object.FindObjectOfType<TopBar>().quests;
            var held = new List<bool>();
            quests.holdButton.OnHoldChange += hold => held.Add(hold);
            play.Run("drag 540,1850 540,1850 540,1850\nstep 30");
            Assert.Equal(new[] { true, false }, held);
            Assert.Equal(0f, quests.container.alpha);
        }
    }

    // A first win pays the kill gold and the level's hero card (shown in its popup, the hero joins the team),
    // the win popup's continue opens the level's chest (its gold and cards given) and goes back to the map, and the
    // won level is saved.
    [Fact]
    public void FirstWinGivesGoldAndCard()
    {
        using (var play = PastTutorial())
        {
            Won(1);
            int gold = GameManager.Player.Gold;
            Start(play, 2);
            Assert.False(GameManager.PlayerManager.HasHero(2));
            WinPopupContentView win = Win(play);

            Assert.NotNull(win);
            Assert.Equal(1, GameManager.Player.OwnedHeroWithIdentifier(2).CollectedCards);
            Assert.Contains(GameManager.Player.Team.MemberHeroes, h => h.HeroIdentifier == 2);
            Assert.True(GameManager.Player.Gold > gold);
            gold = GameManager.Player.Gold;
            int cards = GameManager.Player.Heroes.Sum(h => h.CollectedCards) + GameManager.Player.Items.Sum(i => i.CollectedCards);
            play.Run("step 90\nclick TitlePopupButton\nstep 60");

            // The level's wooden chest opens at once: its gold and cards are the player's.
            ChestDefinition chest = GameManager.Get.ChestWithID(GameManager.Get.GetLevel(2).chestRewardID);
            Assert.NotNull(Object.FindObjectOfType<OpenChestPopupContentView>());
            Assert.InRange(GameManager.Player.Gold - gold, chest.gold.from, chest.gold.to);
            Assert.True(GameManager.Player.Heroes.Sum(h => h.CollectedCards) + GameManager.Player.Items.Sum(i => i.CollectedCards) >= cards + chest.commonCards.from);
            OpenChest(play);
            Assert.Null(GameManager.LevelState);
            Level saved = Saved(play).Progress[2];
            Assert.True(saved.Won && saved.ClaimedReward);
        }
    }

    // Rules: the level's cards come with the first win only; a later win shows no card and opens the island's
    // pouch chest.
    [Fact]
    public void LevelCardsComeOnce()
    {
        using (var play = PastTutorial())
        {
            Won(1);
            Start(play, 2);
            Win(play);
            Continue(play);
            int cards = GameManager.Player.OwnedHeroWithIdentifier(2).CollectedCards;
            Start(play, 2);
            KillAll(play);
            Assert.Null(Object.FindObjectOfType<CardDiscoveredPopupContentView>());
            Assert.Equal(cards, GameManager.Player.OwnedHeroWithIdentifier(2).CollectedCards);

            // Its reward claimed, the level gives the island's pouch chest instead; the map comes back once it is open.
            play.Run("step 90\nclick TitlePopupButton\nstep 60");
            Assert.NotNull(Object.FindObjectOfType<OpenChestPopupContentView>());
            play.Run(string.Join("\n", Enumerable.Repeat("touch 540,960\nstep 30", 6)));
            Assert.Null(GameManager.LevelState);
        }
    }

    // Leaving through the top bar's close button and its yes ends the level lost: back to the map, the quests
    // of the try undone, the win streak broken, the battle counted.
    [Fact]
    public void QuitLeavesLevelAndResetsQuests()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Level level = GameManager.CurrentLevel;
            var yellow = Snake(20);
            Paint(board, StoneColor.Yellow, yellow);
            play.Run(Drag(yellow) + "\nstep 450");
            Assert.Equal(1, level.CompletedQuests);
            GameManager.PlayerManager.LevelUpWinStreak();

            play.Run("click closeButton\nstep 30\nclick TitlePopupButton\nstep 120");

            Assert.Null(GameManager.LevelState);
            Assert.Equal(0, level.CompletedQuests);
            Assert.Equal(0, GameManager.Player.WinStreakLevel);
            Assert.False(level.Won);
            Assert.Equal(1, GameManager.Player.Analytics.TotalBattlesPlayed);
        }
    }

    // When the last hero falls the revive is offered; declined, the level is lost and its popup's retry starts
    // it again.
    [Fact]
    public void LossOffersReviveThenRetry()
    {
        using (var play = PastTutorial())
        {
            Battle battle = LastHeroFalls(play);
            Hero hero = battle.heroes[0];

            play.Run("click CloseButton\nstep 60");
            LosePopupContentView loss = Object.FindObjectOfType<LosePopupContentView>();
            Assert.NotNull(loss);
            Assert.False(GameManager.PlayerManager.IsLevelCompleted(1));

            // The popup's animation shows its buttons at the end.
            play.Run("step 60\nclick retryPopupButtonPrefab\nstep 60");
            Assert.NotSame(battle, GameManager.Battle);
            Assert.Equal(1, GameManager.LevelState.levelID);
            Assert.Equal(hero.Health, GameManager.Battle.heroes[0].CurrentHealth);
        }
    }

    // The revive offered when the last hero falls, taken, costs gems by the wave and brings the heroes
    // back at full health with one life left.
    [Fact]
    public void ReviveSpendsGems()
    {
        using (var play = PastTutorial())
        {
            int gems = GameManager.Player.Diamonds;
            Battle battle = LastHeroFalls(play);

            play.Run("click smallTitlePopupButtonPrefab\nstep 60");
            Assert.Equal(gems - Config.ReviveGemCost, GameManager.Player.Diamonds);
            Assert.Equal(battle.heroes[0].Health, battle.heroes[0].CurrentHealth);
            Assert.Equal(1, battle.currentLives);
            Assert.False(GameManager.Board.Paused);
        }
    }

    // Stopping a level takes its objects down, unhooks its quests and brings the menu back.
    [Fact]
    public void StopLevelGoesBackToMap()
    {
        using (var play = PastTutorial())
        {
            Start(play, 1);
            GameManager.Get.StopLevel(false);
            play.Run("step 60");

            Assert.Null(GameManager.LevelState);
            Assert.Null(GameObject.Find("GameRoot"));
            Assert.All(GameManager.PlayerManager.GetProgressLevel(1).Quests, q => Assert.False(q.didSubscribe));
            Assert.True(GameManager.MainMenu.gameObject.activeSelf);
            Assert.Equal(1, GameManager.Player.LastLevelPlayedInSession);
            Assert.True(Saved(play).Progress.ContainsKey(1));
        }
    }

    // After the story the first tutorial level guides the chain of three yellow stones; playing it as the screen
    // shows it wins the level, finishes the first tutorial step with the first hero card, and the next tutorial level
    // follows, its new hero's dialog left only by a tap.
    [Fact]
    public void TutorialLevelGuidesFirstChain()
    {
        using (var play = new Play())
        {
            MersenneTwister.seed(1);
            play.Run(CloseStory + "\nstep 60");
            Assert.Equal(10000, GameManager.LevelState.levelID);

            string screen = play.Show();
            Assert.Contains("Drag across the three yellow stones", screen);
            // Show prints a row a line ("3 " and three characters a column); the guided stones stand side by side.
            string row = screen.Split('\n').Single(line => line.StartsWith(" 3 "));
            int x = (row.IndexOf("Y  Y  Y") - 3) / 3;
            play.Run(Drag((x, 3), (x + 1, 3), (x + 2, 3)) + "\nstep 300");
            Assert.Equal(2, GameManager.Player.TutsPlayed);
            Assert.True(GameManager.PlayerManager.HasHero(1));

            play.Run("touch 540,960\nstep 60");
            Assert.Equal(10001, GameManager.LevelState.levelID);
            Assert.DoesNotContain("CloseButton", play.Show());
        }
    }

    // Multiple enemies: level 3's first wave of two after the start (its third) brings its board tutorial; a tap
    // ends it and the board takes a chain (the first move takes the level's energy).
    [Fact]
    public void MultipleEnemiesTutorialGivesTheBoardBack()
    {
        using (var play = PastTutorial())
        {
            Won(2);
            Board board = Start(play, 3);
            while (GameManager.Battle.currentWave < 2)
            {
                GameManager.Battle.ForceKillWave();
                play.Run("step 200");
            }
            play.Run("step 100");
            Assert.True(GameManager.Tutorial.MultipleEnemies);
            play.Run("touch 540,960\nstep 30");
            var red = new[] { (0, 1), (1, 1), (2, 1) };
            Paint(board, StoneColor.Red, red);
            play.Run(Drag(red) + "\nstep 150");
            Assert.Equal(GameManager.Player.MaxEnergyNew - GameManager.PlayerManager.EnergyRequired(GameManager.Get.GetLevel(3)), GameManager.Player.CurrentEnergy);
        }
    }

    // Rule: on the guided board only the guided stones take a chain, and only all of them.
    [Fact]
    public void TutorialBoardTakesOnlyGuidedChain()
    {
        using (var play = new Play())
        {
            play.Run(CloseStory + "\nstep 60");
            Board board = GameManager.LevelState.board;
            Paint(board, StoneColor.Yellow, (0, 0), (1, 0), (2, 0));

            play.Run(Drag((0, 0), (1, 0), (2, 0)) + "\nstep 30");
            play.Run(Drag((2, 3), (3, 3)) + "\nstep 30");
            Assert.Equal(0, CombatLog.movesTaken);

            play.Run(Drag((2, 3), (3, 3), (4, 3)) + "\nstep 30");
            Assert.Equal(1, CombatLog.movesTaken);
        }
    }

    // Through the map: with level 1 won, a tap on level 2's node opens its select-level popup; its play button
    // starts level 2.
    [Fact]
    public void TappingALevelOnTheMapStartsIt()
    {
        using (var play = CardsTests.PastTutorial())
        {
            Won(1);
            play.Run("touch 438,845\nstep 30");
            Assert.NotNull(Object.FindObjectOfType<SelectLevelPopupContentView>());

            play.Run("click ButtonLayoutGroup/_newTitlePopupButtonPrefab\nstep 30");
            Assert.Equal(2, GameManager.LevelState.levelID);
            Assert.Equal(2, GameManager.CurrentLevel.ID);
        }
    }
}
