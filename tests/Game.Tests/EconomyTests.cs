using System.Linq;
using Game.Model;
using UnityEngine;
using Xunit;

public class EconomyTests
{
    // Team experience past the next level's need raises the team level: one more point of max energy, the
    // level-up gems and, on the main menu, the team level-up popup. Saved.
    [Fact]
    public void TeamExperienceLevelsUpTheTeam()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            Player player = GameManager.Player;
            int gems = player.Diamonds, energy = player.MaxEnergyNew;
            GameManager.PlayerManager.GiveTeamExperience(Config.TeamLevels[1].experience + 5);
            play.Run("step 30");
            Assert.Equal(2, player.Team.Level);
            Assert.Equal(5, player.Team.ExperiencePoints);
            Assert.Equal(energy + Config.LevelUpEnergy, player.MaxEnergyNew);
            Assert.Equal(gems + Config.LevelUpDiamonds, player.Diamonds);
            Assert.NotNull(Object.FindObjectOfType<LevelUpTeamPopupContentView>());

            Assert.Equal(exceptions, CardsTests.Exceptions(play));
            CardsTests.Restart(play);
            Assert.Equal(2, GameManager.Player.Team.Level);
        }
    }

    // A level's first move takes its energy, the next move none; back on the map the top bar's energy button opens
    // the energy shop, whose refill, confirmed, fills the energy for its gems. Saved.
    [Fact]
    public void EnergyIsSpentAndRefilledInTheEnergyShop()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            Player player = GameManager.Player;
            LevelInfo level = GameManager.Get.GetLevel(3);
            LevelTests.Won(2);
            LevelTests.Start(play, level.levelID);
            play.Run(HintMove() + "\nstep 60");
            Assert.Equal(player.MaxEnergyNew - GameManager.PlayerManager.EnergyRequired(level), player.CurrentEnergy);
            play.Run(HintMove() + "\nstep 60");
            Assert.Equal(player.MaxEnergyNew - GameManager.PlayerManager.EnergyRequired(level), player.CurrentEnergy);
            GameManager.Get.StopLevel(false);
            int gems = player.Diamonds;

            play.Run("step 60\nclick EnergyButton\nstep 10\nclick _refillEnergyOption/_button\nstep 10\nclick amountPopupButtonPrefab\nstep 10");
            Assert.Equal(player.MaxEnergyNew, player.CurrentEnergy);
            Assert.Equal(gems - Config.EnergyRefillGemCost, player.Diamonds);
            Assert.Equal(exceptions, CardsTests.Exceptions(play));

            CardsTests.Restart(play);
            Assert.Equal(GameManager.Player.MaxEnergyNew, GameManager.Player.CurrentEnergy);
            Assert.Equal(gems - Config.EnergyRefillGemCost, GameManager.Player.Diamonds);
        }
    }

    /// <summary>A drag through the chain the board's own hint search finds.</summary>
    static string HintMove()
    {
        Board board = GameManager.LevelState.board;
        var match = new Game.Container.Stack<Tile>(board.Tiles.Length);
        Assert.True(board.FindMatch(board.Tiles, match));
        return "drag " + string.Join(" ", match.arr.Take(match.Length()).Select(t => "@" + t.x + "," + t.y));
    }

    // Rules: only the first missing point counts down, so time gone by (the game open or closed) brings back
    // several points at once and the next starts counting from when the last came back; without the energy a level
    // cannot start and the level popup refills it once for free; infinite energy lets it start and takes none.
    [Fact]
    public void EnergyComesBackOverTimeAndInfiniteEnergyTakesNone()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            LevelInfo level = GameManager.Get.GetLevel(3);
            pm.StartLevel(level);
            foreach (TimeStamp stamp in GameManager.Player.MissingEnergyStamp)
                stamp.date = stamp.date.AddSeconds(250 - 3 * Config.SecondsPerEnergy);
            Assert.InRange(pm.GetTimeTillNextEnergy(), 245, 250);
            Assert.Equal(GameManager.Player.MaxEnergyNew - 1, GameManager.Player.CurrentEnergy);

            pm.StartLevel(level);
            GameManager.Player.MissingEnergyStamp.Peek().date = System.DateTime.UtcNow.AddSeconds(-1);
            pm.Save();
            Assert.Equal(exceptions, CardsTests.Exceptions(play));
            CardsTests.Restart(play);
            pm = GameManager.PlayerManager;
            Assert.Equal(GameManager.Player.MaxEnergyNew - 3, GameManager.Player.CurrentEnergy);
            Assert.InRange(pm.GetTimeTillNextEnergy(), (int)Config.SecondsPerEnergy - 5, (int)Config.SecondsPerEnergy);

            level = GameManager.Get.GetLevel(1);
            while (pm.CanStartLevel(level))
                pm.StartLevel(level);
            Assert.True(GameManager.Player.CurrentEnergy < pm.EnergyRequired(level));
            play.Run("touch 207,845\nstep 30");
            Assert.Equal(GameManager.Player.MaxEnergyNew, GameManager.Player.CurrentEnergy);
            Assert.True(GameManager.Tutorial.FreeRefillShown);
            while (pm.CanStartLevel(level))
                pm.StartLevel(level);
            Assert.True(GameManager.Store.BuyInfiniteEnergy());
            int energy = GameManager.Player.CurrentEnergy;
            Assert.True(pm.CanStartLevel(level));
            pm.StartLevel(level);
            Assert.Equal(energy, GameManager.Player.CurrentEnergy);
        }
    }

    // The top bar's "+" opens the store tab, where a gold pack, confirmed, turns gems into gold; a gem pack's
    // purchase is refused while the store leaves it unpaid and, paid, brings its gems. Saved.
    [Fact]
    public void StoreTabSellsGoldAndGems()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            Player player = GameManager.Player;
            GoldPack gold = GameManager.Store.Provider.GoldPacks[0];
            DiamondPack pack = GameManager.Store.Provider.DiamondPacks[0];
            int gems = player.Diamonds, coins = player.Gold;

            play.Run("click GoldAddButton\nstep 10\nclick gold0/Button\nstep 10\nclick amountPopupButtonPrefab\nstep 30");
            Assert.Equal(TabBarController.Menu.Store, GameManager.MainMenu.TabBarController.SelectedIndex);
            Assert.Equal(coins + gold.EarnedGold, player.Gold);
            Assert.Equal(gems - gold.DiamondCost, player.Diamonds);
            gems = player.Diamonds;

            play.Run("click gems0/Button\nstep 10\nclick smallTitlePopupButtonPrefab\nstep 10");
            Assert.Equal(gems, player.Diamonds);
            try
            {
                UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = true;
                play.Run("click gems0/Button\nstep 10\nclick smallTitlePopupButtonPrefab\nstep 10");
            }
            finally
            {
                UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = false;
            }
            Assert.Equal(gems + pack.EarnedDiamonds, player.Diamonds);

            Assert.Equal(exceptions, CardsTests.Exceptions(play));
            CardsTests.Restart(play);
            Assert.Equal(coins + gold.EarnedGold, GameManager.Player.Gold);
            Assert.Equal(gems + pack.EarnedDiamonds, GameManager.Player.Diamonds);
        }
    }

    // Rules: the daily packs hold a free gold pack, claimed once, and the player's hero that can still level, whose
    // cards sell one at a time for gold, each dearer than the last; a booster pack bought in the store tab turns gems
    // into its boosters.
    [Fact]
    public void DailyCardsAndBoosterPacksSell()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            Player player = GameManager.Player;
            Game.Model.Hero hero = player.Heroes.Single();
            // A new player's first packs were dealt before the first hero came: new ones, as the debug menu deals them.
            GameManager.PlayerManager.ResetCardPacks();
            StoreView store = GameManager.MainMenu.ContentAtIndex(TabBarController.Menu.Store).GetComponent<StoreView>();
            store.ReloadCardPacks();
            store._CardPacksView.ReloadData();
            store._CardPacksView.AnimateCardsIntroduction();
            CardPack free = GameManager.Store.Provider.CardPacks.Single(p => p.CardID == -1);
            CardPack cards = GameManager.Store.Provider.CardPacks.Single(p => p.CardID == hero.HeroIdentifier);
            CardPackPresenter[] presenters = Object.FindObjectsOfType<CardPackPresenter>();
            // The third slot has no pack and stays hidden through the intro.
            Assert.Equal(2, presenters.Length);
            System.Func<CardPack, string> click = pack => $"click _DailyCardsContainer/_HeroDailyCardPresenterPrefab/_Button#{System.Array.FindIndex(presenters, p => p.CardPack == pack) + 1}\n";
            int gold = player.Gold;

            play.Run("click Store\n" + click(free) + click(free));
            Assert.Equal(gold + free.Amount, player.Gold);
            play.Run(click(cards) + click(cards));
            Assert.Equal(1 + 2, hero.CollectedCards);
            Assert.Equal(gold + free.Amount - Config.CardsGoldCost - 2 * Config.CardsGoldCost, player.Gold);

            BoosterProduct[] boosters = GameManager.Store.Provider.StoreBoosterProducts;
            int index = System.Array.FindIndex(boosters, b => b.DiamondCost <= player.Diamonds);
            BoosterProduct booster = boosters[index];
            int gems = player.Diamonds;
            play.Run("click booster" + index + "/Button\nstep 10\nclick reduceableAmountPopupButtonPrefab\nstep 10");
            Assert.Equal(gems - booster.DiamondCost, player.Diamonds);
            Assert.All(booster.Definition.BoosterIdentifiers, id => Assert.Equal(booster.Amount, GameManager.PlayerManager.PlayerBoosterCount(id)));
            Assert.Equal(exceptions, CardsTests.Exceptions(play));
        }
    }

    // The keys for a key chest fill the map's key chest; its button opens the chest that the keys' average worth
    // picks, gives its gold and cards and shows them in the open-chest popup, tapped through to its end; the keys are
    // used up. Saved.
    [Fact]
    public void KeyChestOpensFromTheMap()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            Player player = GameManager.Player;
            Game.Model.Hero hero = player.Heroes.Single();
            ChestDefinition chest = GameManager.Get.ChestWithID(Config.FirstKeyChestID + GameManager.PlayerManager.LastUnlockedIsland() - 1);
            int gold = player.Gold;
            GameManager.PlayerManager.AddKeys(player.KeyChest.KeysToOpen);

            play.Run("step 30\nclick KeyChestPresenter\nstep 30");
            Assert.Equal(0, player.KeyChest.Keys);
            Assert.InRange(player.Gold - gold, chest.gold.from, chest.gold.to);
            Assert.InRange(hero.CollectedCards - 1, chest.commonCards.from, chest.commonCards.to);
            Assert.NotNull(Object.FindObjectOfType<OpenChestPopupContentView>());
            for (int taps = 0; taps < 10 && Object.FindObjectOfType<OpenChestPopupContentView>() != null; taps++)
                play.Run("step 90\ntouch 10,10");
            Assert.Null(Object.FindObjectOfType<OpenChestPopupContentView>());

            Assert.Equal(exceptions, CardsTests.Exceptions(play));
            CardsTests.Restart(play);
            Assert.Equal(0, GameManager.Player.KeyChest.Keys);
            Assert.Equal(hero.CollectedCards, GameManager.Player.Heroes.Single().CollectedCards);
        }
    }

    // Rules: a chest's roll stays within its definition: gold, gems when they come, the common cards (always, over
    // at most numCommonCards of the player's heroes and common items) and each rarer kind over the player's items of
    // that quality; a chest bought in the store tab costs its gems and opens with its chest's gold.
    [Fact]
    public void ChestRollsStayWithinTheirDefinition()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            int exceptions = CardsTests.Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            foreach (int id in new[] { 1, 7, 10, 12 })
                pm.AddItemCard(GameManager.Get.ItemWithID(id), 1);
            ChestDefinition epic = GameManager.Get.ChestWithID(Config.FirstEpicChestID);
            var kinds = new[]
            {
                (Quality.Common, epic.commonCards, epic.numCommonCards), (Quality.Rare, epic.rareCards, epic.numRareCards),
                (Quality.Epic, epic.epicCards, epic.numEpicCards), (Quality.Legendary, epic.legendaryCards, epic.numLegendaryCards),
            };
            for (int i = 0; i < 20; i++)
            {
                PlayerManager.ChestOpenResult result = pm.OpenChest(epic);
                Assert.InRange(result.gold, epic.gold.from, epic.gold.to);
                Assert.Equal(0, result.gems);
                foreach (var (quality, cards, most) in kinds)
                {
                    var picks = result.picks.Where(p => (p.obj as ItemDefinition)?.quality == quality || (quality == Quality.Common && p.obj is HeroDefinition)).ToList();
                    Assert.True(picks.Count > 0 || quality > Quality.Common);
                    Assert.InRange(picks.Count, 0, most);
                    if (picks.Count > 0)
                        Assert.InRange(picks.Sum(p => p.amount), cards.from, cards.to);
                }
                Assert.Equal(result.picks.Count, result.picks.Select(p => p.obj).Distinct().Count());
            }

            ChestProduct product = GameManager.Store.Provider.ChestProducts[0];
            int gems = GameManager.Player.Diamonds, gold = GameManager.Player.Gold;
            play.Run("click GoldAddButton\nstep 10\nclick chest0/Button\nstep 10\nclick smallPricePopupButtonPrefab\nstep 10");
            Assert.Equal(gems - product.DiamondCost, GameManager.Player.Diamonds);
            Assert.InRange(GameManager.Player.Gold - gold, product.Definition.gold.from, product.Definition.gold.to);
            Assert.Equal(exceptions, CardsTests.Exceptions(play));
        }
    }
}
