using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Model;
using Game.Utils;
using UnityEngine;
using Xunit;

public class LevelTests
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
        play.Run("step 60");
        return GameManager.LevelState.board;
    }

    static string Drag(params (int x, int y)[] path) => "drag " + string.Join(" ", path.Select(p => $"@{p.x},{p.y}"));

    static (int x, int y)[] Hint(Board board)
    {
        var match = new Game.Container.Stack<Tile>(board.Tiles.Length);
        Assert.True(board.FindMatch(board.Tiles, match));
        return match.arr.Take(match.Length()).Select(t => (t.x, t.y)).ToArray();
    }

    // Gives the stones at the places one colour (a board arranged for the move under test).
    static void Paint(Board board, StoneColor color, params (int x, int y)[] at)
    {
        foreach (var p in at)
            ((Stone)board.GetTile(p.x, p.y).stone).color = color;
    }

    // A path through the board row by row, turning at the ends: n places from the bottom left.
    static (int x, int y)[] Snake(int n) => Enumerable.Range(0, n).Select(i => (i / 7 % 2 == 0 ? i % 7 : 6 - i % 7, i / 7)).ToArray();

    // Kills the current enemy with one chain of the first hero's colour, as long as its health asks, and lets the
    // shots, the wave change and the board settle.
    static int KillWithChain(Play play, Board board)
    {
        Battle battle = GameManager.Battle;
        Hero hero = battle.heroes[0];
        var chain = Snake(battle.GetCurrentEnemy().CurrentHealth / hero.CurrentAttackPower + 1);
        Paint(board, hero.color, chain);
        play.Run(Drag(chain) + "\nstep 650");
        return chain.Length;
    }

    static Player Saved(Play play) => Model.PlayerFromBytes(File.ReadAllBytes(Path.Combine(play.Dir, "player.sav")));

    // J8: the map's StartLevel builds the level under GameRoot: a full board, the team against the first wave, the
    // island's background; energy is taken only with the first move.
    [Fact]
    public void StartLevelBuildsBoardBattleAndBackground()
    {
        using (var play = PastTutorial())
        {
            GameManager.Get.StartLevel(1);
            play.Run("step 60");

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

    // J9: dragging through a chain removes its stones (the board tells the battle and the quests), gravity and the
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

    // J9 rules: a chain joins stones of one colour touching in any of eight directions, skips a stone of another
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

    // J11: stones of a hero's colour charge it and it shoots the enemy in the hero turn; other colours do no damage;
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
}
