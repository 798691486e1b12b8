using System;
using System.Collections.Generic;
using System.Linq;
using Game.Model;
using Game.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Special stones and blocks (J10), in-level boosters (J12), the hero switch before the first move (J13) and the win
/// streak (J32), played through the host-started game.
/// </summary>
public class SpecialTests
{
    const string CloseStory = "touch 540,960\nstep 5\ntouch 540,960\nstep 5\ntouch 540,960\nstep 10";

    // A player whose four tutorial steps are counted done, the story closed.
    static Play PastTutorial()
    {
        var play = new Play();
        for (int i = 0; i < Config.MaxTutorialStep; i++)
            GameManager.Get.IncrementTutorialStep();
        play.Run(CloseStory);
        return play;
    }

    // Starts the level the way the map does, on a board drawn from a fixed seed, and waits until it takes input.
    static Board Start(Play play, int id)
    {
        MersenneTwister.seed(1);
        GameManager.Get.StartLevel(id);
        play.Run("step 30");
        return GameManager.LevelState.board;
    }

    static string Drag(params (int x, int y)[] path) => "drag " + string.Join(" ", path.Select(p => $"@{p.x},{p.y}"));

    // Gives the stones at the places one colour (a board arranged for the move under test).
    static void Paint(Board board, StoneColor color, params (int x, int y)[] at)
    {
        foreach (var p in at)
            ((Stone)board.GetTile(p.x, p.y).stone).color = color;
    }

    // A path through the board row by row, turning at the ends: n places from the bottom left.
    static (int x, int y)[] Snake(int n) => Enumerable.Range(0, n).Select(i => (i / 7 % 2 == 0 ? i % 7 : 6 - i % 7, i / 7)).ToArray();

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

    // J10: a hero at its special's level charges the special with its shots; the shot after the full gauge throws its
    // special stone (for the first hero a vertical bomb of its colour) onto the board.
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
            Assert.Equal(StoneType.VerticalBomb, card.Definition.specialGem);
            Assert.Equal(card.Definition.specialGem, special.stone.type);
            Assert.Equal(hero.color, special.GetColor());
        }
    }

    // J10 rules: a bomb in a chain goes off at the chain's last stone: a line bomb clears two stones either side of it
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

    // J10 rules: an effect stone takes effect when it reaches its hero: the aura raises the shots of its own move, the
    // stun holds the enemy's strike, the armour takes the next strike, the poison hurts the enemy each turn.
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

            play.Run(Drag(SpecialChain(board, StoneType.AuraStone, hero)) + "\nstep 300");
            Assert.Equal(health -= 3 * Mathf.RoundToInt(power * 1.5f), enemy.CurrentHealth);
            Assert.Equal(power, hero.CurrentAttackPower);
            play.Run(Drag(RedRow(board)) + "\nstep 200");
            Assert.Equal(1, enemy.CurrentTurn);

            play.Run(Drag(SpecialChain(board, StoneType.StunStone, hero)) + "\nstep 300");
            Assert.Equal(hero.Health, hero.CurrentHealth);
            Assert.Equal(1, enemy.CurrentTurn);

            play.Run(Drag(SpecialChain(board, StoneType.ArmorStone, hero)) + "\nstep 300");
            Assert.Equal(hero.Health, hero.CurrentHealth);
            Assert.Equal(250 - enemy.AttackPower, hero.Armor);

            health = enemy.CurrentHealth;
            play.Run(Drag(SpecialChain(board, StoneType.DotStone, hero)) + "\nstep 300");
            Assert.Equal(health - 3 * power - 8 * power, enemy.CurrentHealth);
        }
    }

    // J10 rules: a block takes one hit (a chain beside it) for each of its levels and then leaves its place to the
    // stones; a monster with blocks throws them onto the board when it strikes.
    [Fact]
    public void BlocksTakeOneHitPerLevelAndMonstersThrowThem()
    {
        using (var play = PastTutorial())
        {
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
        }
    }
}
