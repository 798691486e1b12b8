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
}
