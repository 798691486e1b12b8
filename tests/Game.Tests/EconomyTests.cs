using Game.Model;
using UnityEngine;
using Xunit;

public class EconomyTests
{
    // J23: team experience past the next level's need raises the team level: one more point of max energy, the
    // level-up gems and, on the main menu, the team level-up popup. Saved.
    [Fact]
    public void TeamExperienceLevelsUpTheTeam()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            Player player = GameManager.Player;
            int gems = player.Diamonds, energy = player.MaxEnergyNew;
            GameManager.PlayerManager.GiveTeamExperience(Config.TeamLevels[1].experience + 5);
            play.Run("step 30");
            Assert.Equal(2, player.Team.Level);
            Assert.Equal(5, player.Team.ExperiencePoints);
            Assert.Equal(energy + Config.LevelUpEnergy, player.MaxEnergyNew);
            Assert.Equal(gems + Config.LevelUpDiamonds, player.Diamonds);
            Assert.NotNull(Object.FindObjectOfType<LevelUpTeamPopupContentView>());

            CardsTests.Restart(play);
            Assert.Equal(2, GameManager.Player.Team.Level);
        }
    }

    // J24: a level's first move takes its energy; the top bar's energy button opens the energy shop, whose refill,
    // confirmed, fills the energy for its gems. Saved.
    [Fact]
    public void EnergyIsSpentAndRefilledInTheEnergyShop()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            Player player = GameManager.Player;
            LevelInfo level = GameManager.Get.GetLevel(3);
            GameManager.PlayerManager.StartLevel(level);
            Assert.Equal(player.MaxEnergyNew - GameManager.PlayerManager.EnergyRequired(level), player.CurrentEnergy);
            int gems = player.Diamonds;

            play.Run("click EnergyButton\nstep 10\nclick _refillEnergyOption/_button\nstep 10\nclick amountPopupButtonPrefab\nstep 10");
            Assert.Equal(player.MaxEnergyNew, player.CurrentEnergy);
            Assert.Equal(gems - Config.EnergyRefillGemCost, player.Diamonds);

            CardsTests.Restart(play);
            Assert.Equal(GameManager.Player.MaxEnergyNew, GameManager.Player.CurrentEnergy);
            Assert.Equal(gems - Config.EnergyRefillGemCost, GameManager.Player.Diamonds);
        }
    }

    // J24 rules: only the first missing point counts down, so time gone by (the game open or closed) brings back
    // several points at once and the next starts counting from when the last came back; without the energy a level
    // cannot start and the level popup refills it once for free; infinite energy lets it start and takes none.
    [Fact]
    public void EnergyComesBackOverTimeAndInfiniteEnergyTakesNone()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            PlayerManager pm = GameManager.PlayerManager;
            LevelInfo level = GameManager.Get.GetLevel(3);
            pm.StartLevel(level);
            foreach (TimeStamp stamp in GameManager.Player.MissingEnergyStamp)
                stamp.date = stamp.date.AddSeconds(-Config.SecondsPerEnergy - 350);
            Assert.InRange(pm.GetTimeTillNextEnergy(), 245, 250);
            Assert.Equal(GameManager.Player.MaxEnergyNew - 1, GameManager.Player.CurrentEnergy);

            pm.StartLevel(level);
            GameManager.Player.MissingEnergyStamp.Peek().date = System.DateTime.UtcNow.AddSeconds(-1);
            pm.Save();
            CardsTests.Restart(play);
            pm = GameManager.PlayerManager;
            Assert.Equal(GameManager.Player.MaxEnergyNew - 3, GameManager.Player.CurrentEnergy);
            Assert.InRange(pm.GetTimeTillNextEnergy(), (int)Config.SecondsPerEnergy - 5, (int)Config.SecondsPerEnergy);

            level = GameManager.Get.GetLevel(1);
            while (pm.CanStartLevel(level))
                pm.StartLevel(level);
            Assert.True(GameManager.Player.CurrentEnergy < pm.EnergyRequired(level));
            GameManager.PopupManager.PresentSelectLevelPopup(level, null, started => { });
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

    // J25: the top bar's "+" opens the store tab, where a gold pack, confirmed, turns gems into gold; a gem pack's
    // purchase is refused while the store leaves it unpaid and, paid, brings its gems. Saved.
    [Fact]
    public void StoreTabSellsGoldAndGems()
    {
        using (Play play = CardsTests.PastTutorial())
        {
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

            CardsTests.Restart(play);
            Assert.Equal(coins + gold.EarnedGold, GameManager.Player.Gold);
            Assert.Equal(gems + pack.EarnedDiamonds, GameManager.Player.Diamonds);
        }
    }
}
