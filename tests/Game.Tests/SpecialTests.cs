using System;
using System.Collections.Generic;
using System.Linq;
using Game.Model;
using Game.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Special stones and blocks, in-level boosters, the hero switch before the first move and the win
/// streak, played through the host-started game.
/// </summary>
public class SpecialTests
{
    static Play PastTutorial() => LevelTests.PastTutorial();
    static Board Start(Play play, int id) => LevelTests.Start(play, id);
    static string Drag(params (int x, int y)[] path) => LevelTests.Drag(path);
    static void Paint(Board board, StoneColor color, params (int x, int y)[] at) => LevelTests.Paint(board, color, at);
    static (int x, int y)[] Snake(int n) => LevelTests.Snake(n);
    static void Continue(Play play) => LevelTests.Continue(play);
    static void Won(int last) => LevelTests.Won(last);

    // Three red stones in a row of the board: beside the tile (one of them its straight neighbour below or above), or
    // with no block on or beside their row.
    static (int x, int y)[] RedRow(Board board, Tile beside = null)
    {
        int row = beside != null ? (beside.y > 0 ? beside.y - 1 : 1)
            : Enumerable.Range(0, 7).First(r => !board.Tiles.Any(t => t.HasBlock() && Math.Abs(t.y - r) <= 1));
        int x = beside != null ? Mathf.Clamp(beside.x - 1, 0, 4) : 0;
        var row3 = new[] { (x, row), (x + 1, row), (x + 2, row) };
        Paint(board, StoneColor.Red, row3);
        return row3;
    }

    // The special stone of the type made for the first hero (in the top row), with two stones of its colour below it.
    static (int x, int y)[] SpecialChain(Board board, StoneType type, Hero hero)
    {
        Tile t = (Tile)board.CreateSpecialStone(type, hero ? hero.color : StoneColor.Null, hero).tile.Target;
        var chain = new[] { (t.x, t.y), (t.x, t.y - 1), (t.x, t.y - 2) };
        Paint(board, GameManager.Battle.heroes[0].color, chain[1], chain[2]);
        return chain;
    }

    static HashSet<BoardObject> At(Board board, IEnumerable<(int x, int y)> at) => new HashSet<BoardObject>(at.Select(p => board.GetTile(p.x, p.y).stone));

    // The distinct board objects the board reports destroyed from now on.
    static HashSet<BoardObject> Destroyed(Board board)
    {
        var destroyed = new HashSet<BoardObject>();
        board.OnObjectDestroyed += o => destroyed.Add(o);
        return destroyed;
    }

    // Kills wave after wave until the level is won, shows the card popups away and gives the win popup.
    static WinPopupContentView Win(Play play)
    {
        Battle battle = GameManager.Battle;
        while (battle.GetCurrentEnemy() != null)
        {
            battle.ForceKillWave();
            play.Run("step 200");
        }
        while (UnityEngine.Object.FindObjectOfType<CardDiscoveredPopupContentView>())
            play.Run("touch 540,960\nstep 30");
        return UnityEngine.Object.FindObjectOfType<WinPopupContentView>();
    }

    // Gives the player the other hero of the first hero's colour (out of the team, which has that colour's slot taken).
    static int SecondHeroOfTheTeamColour()
    {
        HeroDefinition first = GameManager.Player.Heroes.Single().Definition;
        HeroDefinition other = GameManager.Model.definitions.database.heroList.First(h => h.color == first.color && h.Identifier != first.Identifier);
        GameManager.PlayerManager.AddHeroCard(other, 1);
        return other.Identifier;
    }

    static Player Saved(Play play) => Model.PlayerFromBytes(System.IO.File.ReadAllBytes(System.IO.Path.Combine(play.Dir, "player.sav")));

    // A hero at its special's level charges the special with its shots; the shot after the full gauge throws its
    // special stone (for the first hero a bomb of its colour) onto the board.
    [Fact]
    public void HeroShotsThrowItsSpecialStone()
    {
        using (var play = PastTutorial())
        {
            Game.Model.Hero card = GameManager.Player.Heroes.Single();
            GameManager.PlayerManager.AddHeroCard(card.Definition, 100);
            GameManager.PlayerManager.AddGold(100000);
            while (card.Level < Config.HeroSpecialStoneUnlockLevel)
                Assert.True(GameManager.Store.BuyHeroLevelUp(card));
            // Each level-up (and the special stone's unlock) shows its popup; a tap each sends them away.
            for (int i = 0; i < 10 && GameManager.PopupManager.IsPopupOpen(); i++)
                play.Run("step 60\ntouch 10,10\nstep 10");
            Board board = Start(play, 1);
            Hero hero = GameManager.Battle.heroes[0];
            var chain = Snake(card.Definition.specialCount);
            Paint(board, hero.color, chain);
            play.Run(Drag(chain) + "\nstep 600");
            Assert.DoesNotContain(board.Tiles, t => t.IsSpecial());

            chain = Snake(3);
            Paint(board, hero.color, chain);
            play.Run(Drag(chain) + "\nstep 300");
            Tile special = board.Tiles.Single(t => t.IsSpecial());
            Assert.Equal(card.Definition.specialGem, special.stone.type);
            Assert.Equal(hero.color, special.GetColor());
        }
    }

    // Rules: a bomb in a chain goes off at the chain's last stone: a line bomb clears two stones either side of it
    // along its row or column, the around bomb the square two stones around it, the all bomb the whole board; nothing
    // else but the chain goes.
    [Fact]
    public void BombsClearExactlyTheirArea()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Hero hero = GameManager.Battle.heroes[0];
            var board49 = Enumerable.Range(0, 49).Select(i => (x: i % 7, y: i / 7)).ToArray();
            foreach (var kind in new[] { StoneType.HorizontalBomb, StoneType.VerticalBomb, StoneType.AroundBomb, StoneType.AllBomb })
            {
                var chain = SpecialChain(board, kind, kind == StoneType.AllBomb ? null : hero);
                var end = chain[2];
                var area = board49.Where(p => kind == StoneType.HorizontalBomb ? p.y == end.y && Math.Abs(p.x - end.x) <= 2
                    : kind == StoneType.VerticalBomb ? p.x == end.x && Math.Abs(p.y - end.y) <= 2
                    : kind == StoneType.AroundBomb ? Math.Abs(p.x - end.x) <= 2 && Math.Abs(p.y - end.y) <= 2 : true);
                var expected = At(board, chain.Concat(area));
                var destroyed = Destroyed(board);

                play.Run(Drag(chain) + "\nstep 400");
                Assert.True(expected.SetEquals(destroyed), kind + " at " + chain[0]);
            }
        }
    }

    // Rules: an effect stone takes effect when it reaches its hero: the aura raises the shots of its own move, the
    // stun holds the enemy's strike, the armour takes the next strike, the poison hurts the enemy at the turn's end.
    [Fact]
    public void EffectStonesWorkWhenTheyReachTheirHero()
    {
        using (var play = PastTutorial())
        {
            Board board = Start(play, 1);
            Battle battle = GameManager.Battle;
            Hero hero = battle.heroes[0];
            Enemy enemy = battle.GetCurrentEnemy();
            int power = hero.CurrentAttackPower, health = enemy.CurrentHealth;
            T Prefab<T>(StoneType type) where T : SpecialStone => GameManager.GetContent.GetPrefab<T>(type.ToAssetString(hero.color) + hero.Model.Hero.GetStoneLevel());

            play.Run(Drag(SpecialChain(board, StoneType.AuraStone, hero)) + "\nstep 300");
            Assert.Equal(health -= 3 * Mathf.RoundToInt(power * Prefab<AuraStone>(StoneType.AuraStone).DamageBoost), enemy.CurrentHealth);
            Assert.Equal(power, hero.CurrentAttackPower);
            play.Run(Drag(RedRow(board)) + "\nstep 200");
            Assert.Equal(1, enemy.CurrentTurn);

            play.Run(Drag(SpecialChain(board, StoneType.StunStone, hero)) + "\nstep 300");
            Assert.Equal(hero.Health, hero.CurrentHealth);
            Assert.Equal(1, enemy.CurrentTurn);

            play.Run(Drag(SpecialChain(board, StoneType.ArmorStone, hero)) + "\nstep 300");
            Assert.Equal(hero.Health, hero.CurrentHealth);
            ArmorStone armor = Prefab<ArmorStone>(StoneType.ArmorStone);
            Assert.Equal(Utils.RoundTo(armor.BaseArmor * Mathf.Pow(armor.LevelScaling, hero.Model.Hero.Level), 10) - enemy.AttackPower, hero.Armor);

            health = enemy.CurrentHealth;
            play.Run(Drag(SpecialChain(board, StoneType.DotStone, hero)) + "\nstep 300");
            Assert.Equal(health - 3 * power - Prefab<DotStone>(StoneType.DotStone).Multiplier * power, enemy.CurrentHealth);
        }
    }

    // Rules: a block takes one hit (a chain beside it) for each of its levels and then leaves its place to the
    // stones; a monster with blocks throws them onto the board when it strikes; a health potion heals the heroes.
    [Fact]
    public void BlocksTakeOneHitPerLevelAndMonstersThrowThem()
    {
        using (var play = PastTutorial())
        {
            Won(6);
            Board board = Start(play, 7);
            Enemy enemy = GameManager.Battle.GetCurrentEnemy();
            Tile block = board.CreateSpecialBlock(StoneType.DoubleBlock.ToAssetString(StoneColor.Null));
            BoardObject rock = block.stone;

            play.Run(Drag(RedRow(board, block)) + "\nstep 200");
            Assert.Same(rock, block.stone);
            play.Run(Drag(RedRow(board, block)) + "\nstep 200");
            Assert.True(block.HasStone());

            Assert.DoesNotContain(board.Tiles, t => t.HasBlock());
            while (enemy.CurrentTurn > 1)
                play.Run(Drag(RedRow(board)) + "\nstep 200");
            play.Run(Drag(RedRow(board)) + "\nstep 300");
            block = board.Tiles.Single(t => t.HasBlock());
            Assert.Equal(StoneType.Block, block.stone.type);

            play.Run(Drag(RedRow(board, block)) + "\nstep 200");
            Assert.True(block.HasStone());

            // A health potion breaks with one hit and heals the heroes by its share of their health.
            Hero hero = GameManager.Battle.heroes[0];
            hero.TakeDamage(enemy, hero.Health / 2, 0);
            int health = hero.CurrentHealth;
            Tile potion = board.CreateSpecialBlock(StoneType.HealthPotion.ToAssetString(StoneColor.Null));
            float share = potion.stone.GetComponent<HealthPotion>().HealPercentage;
            play.Run(Drag(RedRow(board, potion)) + "\nstep 200");
            Assert.True(potion.HasStone());
            Assert.Equal(health + (int)(hero.Health * share), hero.CurrentHealth);
        }
    }

    // A tap on a booster in stock in the level's booster menu uses it: after its first-use confirmation its stone
    // lands on the board and the stock (saved) goes down by one; a chain through the mega gem takes every stone of the
    // chain's colour.
    [Fact]
    public void BoosterFromStockLandsOnTheBoard()
    {
        using (var play = PastTutorial())
        {
            // The booster menu shows once the streak's first level is won.
            Won(Config.EnableWinStreakMinGameLevelID);
            GameManager.PlayerManager.AddBooster(GameManager.Get.BoosterWithID(1), 2);
            Board board = Start(play, Config.EnableWinStreakMinGameLevelID + 1);

            play.Run("click booster1\nstep 30\nclick TitlePopupButton\nstep 60");
            Tile mega = board.Tiles.Single(t => t.IsBooster());
            Assert.Equal(StoneType.BoosterMegaGem, mega.stone.type);
            Assert.Equal(1, GameManager.PlayerManager.PlayerBoosterCount(1));
            Assert.Equal(1, Saved(play).Boosters[1]);

            int dy = mega.y >= 2 ? -1 : 1;
            var chain = new[] { (mega.x, mega.y + 2 * dy), (mega.x, mega.y + dy), (mega.x, mega.y) };
            Paint(board, StoneColor.Red, chain[0], chain[1]);
            var expected = new HashSet<BoardObject>(board.Tiles.Where(t => t.GetColor() == StoneColor.Red || t == mega).Select(t => t.stone));
            var destroyed = Destroyed(board);
            play.Run(Drag(chain) + "\nstep 300");
            Assert.True(expected.SetEquals(destroyed));
        }
    }

    // Rules: with none in stock the booster's pack is offered for gems; bought, the gems go, the stone lands and one
    // of the pack is used at once; without the gems the gem offer comes instead and nothing lands.
    [Fact]
    public void BoosterWithNoneInStockIsBoughtForGems()
    {
        using (var play = PastTutorial())
        {
            Won(Config.EnableWinStreakMinGameLevelID);
            Board board = Start(play, Config.EnableWinStreakMinGameLevelID + 1);
            BoosterProduct pack = GameManager.Store.Provider.GetBoosterUniqueProduct(2);
            int gems = GameManager.Player.Diamonds;

            play.Run("click booster2\nstep 30\nclick amountPopupButtonPrefab\nstep 60");
            Assert.Equal(gems - pack.DiamondCost, GameManager.Player.Diamonds);
            Assert.Equal(StoneType.BoosterEarthquakeGem, board.Tiles.Single(t => t.IsBooster()).stone.type);
            Assert.Equal(pack.Amount - 1, GameManager.PlayerManager.PlayerBoosterCount(2));

            GameManager.PlayerManager.SubtractDiamonds(GameManager.Player.Diamonds);
            play.Run("click booster3\nstep 30\nclick amountPopupButtonPrefab\nstep 60");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<IAPPopupContentView>());
            Assert.Single(board.Tiles, t => t.IsBooster());
            Assert.Equal(0, GameManager.PlayerManager.PlayerBoosterCount(3));
        }
    }

    // Before the first move the top bar's change button opens the hero switch (after its introduction, tapped
    // away); tapping an owned hero of a team colour puts it in the team (saved) and into the battle in its place;
    // continue closes the switch and frees the board.
    [Fact]
    public void HeroSwitchedBeforeFirstMove()
    {
        using (var play = PastTutorial())
        {
            int other = SecondHeroOfTheTeamColour();
            Start(play, 1);
            Battle battle = GameManager.Battle;
            Assert.NotEqual(other, battle.heroes[0].CurrentID);

            play.Run("touch 540,960\nstep 10\nclick _ChangeHuntersButton\nstep 10\nclick _HeroSwitchPresenterPrefab/_HeroButton\nstep 30\nclick _ContinueButton\nstep 10");
            Assert.Equal(other, battle.heroes[0].CurrentID);
            Assert.Equal(other, GameManager.Player.Team.MemberHeroes[0].HeroIdentifier);
            Assert.Equal(other, Saved(play).Team.MemberHeroes[0].HeroIdentifier);
            Assert.False(GameManager.Board.IsPaused());
        }
    }

    // Rules: a chain too short for a move leaves the switch open; the first move closes it for the level: the change
    // button goes and the switch's heroes take no taps.
    [Fact]
    public void HeroSwitchClosesWithTheFirstMove()
    {
        using (var play = PastTutorial())
        {
            GameManager.Tutorial.SetHeroSwitcherIntroduced();
            int other = SecondHeroOfTheTeamColour();
            Board board = Start(play, 1);
            Paint(board, StoneColor.Red, (0, 0), (1, 0), (2, 0));

            play.Run(Drag((0, 0), (1, 0)) + "\nstep 30");
            Assert.Equal(0, CombatLog.movesTaken);
            Assert.True(GameObject.Find("_ChangeHuntersButton").activeInHierarchy);

            play.Run(Drag((0, 0), (1, 0), (2, 0)) + "\nstep 200");
            Assert.Equal(1, CombatLog.movesTaken);
            Assert.Null(GameObject.Find("_ChangeHuntersButton"));
            play.Run("click _HeroSwitchPresenterPrefab/_HeroButton\nstep 30");
            Assert.NotEqual(other, GameManager.Battle.heroes[0].CurrentID);
            Assert.NotEqual(other, GameManager.Player.Team.MemberHeroes[0].HeroIdentifier);
        }
    }

    // A first win from the streak's first level on raises the win streak (saved, for a day); back on the map the
    // win-streak popup shows it.
    [Fact]
    public void FirstWinRaisesTheWinStreak()
    {
        using (var play = PastTutorial())
        {
            Won(Config.EnableWinStreakMinGameLevelID - 1);
            Start(play, Config.EnableWinStreakMinGameLevelID);
            Win(play);
            Continue(play);
            Assert.Equal(1, GameManager.Player.WinStreakLevel);
            Assert.Equal(1, Saved(play).WinStreakLevel);
            Assert.InRange(GameManager.BoosterManager.WinStreakExpirationInSeconds(), 24 * 3600 - 60, 24 * 3600);

            play.Run("step 60");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<WinStreakPopupContentView>());
        }
    }

    // Rules: a first win below the streak's first level or a second win of a level leaves the streak; on the next
    // new level the streak gives its free booster (the stock stays untouched) and its gold bonus, and rises again.
    [Fact]
    public void WinStreakRisesOnNewLevelsOnlyAndGivesItsBonuses()
    {
        using (var play = PastTutorial())
        {
            PlayerManager pm = GameManager.PlayerManager;
            int first = Config.EnableWinStreakMinGameLevelID;
            Won(first - 3);
            Start(play, first - 2);
            Win(play);
            Continue(play);
            Assert.Equal(0, GameManager.Player.WinStreakLevel);

            Won(first - 1);
            Start(play, first);
            Win(play);
            Continue(play);
            // Back on the map the win-streak popup shows the streak; its continue closes it.
            play.Run("step 60\nclick TitlePopupButton\nstep 30");
            Start(play, first);
            Win(play);
            Continue(play);
            Assert.Equal(1, GameManager.Player.WinStreakLevel);
            Assert.Null(GameManager.LevelState);

            Board board = Start(play, first + 1);
            play.Run("click booster1\nstep 30\nclick TitlePopupButton\nstep 60");
            Assert.Equal(StoneType.BoosterMegaGem, board.Tiles.Single(t => t.IsBooster()).stone.type);
            Assert.Equal(0, pm.PlayerBoosterCount(1));

            // The win popup shows the gold before the bonus.
            int gold = GameManager.Player.Gold;
            WinPopupContentView win = Win(play);
            int baseGold = int.Parse(win.goldLabel.text.TrimStart('+'));
            Assert.Equal(Mathf.CeilToInt(baseGold * Config.WinStreakGoldMultiplier[0]), GameManager.Player.Gold - gold);
            Assert.Equal(2, GameManager.Player.WinStreakLevel);
        }
    }

    // Rules: losing a level not won yet breaks the streak; back on the map the streak's button ends a streak whose
    // day has run out.
    [Fact]
    public void WinStreakBreaksOnALossAndRunsOut()
    {
        using (var play = PastTutorial())
        {
            PlayerManager pm = GameManager.PlayerManager;
            Won(Config.EnableWinStreakMinGameLevelID);
            pm.LevelUpWinStreak();
            Board board = Start(play, Config.EnableWinStreakMinGameLevelID + 1);
            Battle battle = GameManager.Battle;
            Hero hero = battle.heroes[0];
            hero.TakeDamage(battle.GetCurrentEnemy(), hero.Health - 1, 0);
            for (int i = 0; i < 3; i++)
                play.Run(Drag(RedRow(board)) + "\nstep 150");
            Assert.True(hero.IsDead());
            play.Run("click CloseButton\nstep 60");
            Assert.Equal(0, GameManager.Player.WinStreakLevel);

            play.Run("step 60\nclick TitlePopupButton\nstep 60");
            Assert.Null(GameManager.LevelState);
            pm.LevelUpWinStreak();
            play.Run("step 10");
            Assert.Equal(1, GameManager.Player.WinStreakLevel);
            pm.DebugWinStreakExpiration();
            play.Run("step 10");
            Assert.Equal(0, GameManager.Player.WinStreakLevel);
            Assert.Equal(0, Saved(play).WinStreakLevel);
        }
    }
}
