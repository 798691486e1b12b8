using System;
using System.Reflection;
using Game.Model;
using Game.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// The map's and store's features (spin wheel, daily gifts, daily event, free pouch, island quests, offers, island
/// unlock, story) driven through the host-started game.
/// </summary>
public class FeatureTests
{
    /// <summary>
    /// A player past the tutorial with the spin wheel, the daily gift and the key chest introduced; setup (may be
    /// null) changes the player before it is saved; then the game starts again from the save.
    /// </summary>
    static Play Veteran(Action<Player> setup = null)
    {
        var play = new Play();
        while (GameManager.Player.TutsPlayed < Config.MaxTutorialStep)
        {
            GameManager.Get.IncrementTutorialStep();
        }
        TutorialProgress tutorial = GameManager.Player.TutorialProgress;
        tutorial.SetItemsRemoved();
        tutorial.SetSpinWheelIntroduced();
        tutorial.SetDailyLoginIntroduced();
        tutorial.SetKeyChestIntroduced();
        setup?.Invoke(GameManager.Player);
        GameManager.PlayerManager.Save();
        Restart(play);
        return play;
    }

    /// <summary>The game started again in the same data folder: the player comes from the save.</summary>
    static void Restart(Play play)
    {
        Engine.Reset();
        Engine.PersistentDataPath = play.Dir;
        Host.Program.Boot();
        play.Run("step 40");
    }

    static GameObject Page(MainMenuView.Tab tab) => GameManager.MainMenu.ContentAtIndex((int)tab);

    static MapMenu Map => Page(MainMenuView.Tab.Island).GetComponent<MapMenu>();

    static StoreView Store => Page(MainMenuView.Tab.Store).GetComponent<StoreView>();

    /// <summary>A tap on the tab bar's button.</summary>
    static void Tab(MainMenuView.Tab tab) => GameManager.MainMenu.TabBarController.tabBarMenu.GetTabBarButton((int)tab).OnPointerClick(null);

    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>Moves a saved time stamp back, as if that many seconds had passed.</summary>
    static void Pass(object target, string field, double seconds) =>
        Field(target, field).SetValue(target, ((DateTime)Field(target, field).GetValue(target)).AddSeconds(-seconds));

    /// <summary>What the offers service would send: the stand-in SDK sends nothing, so its event is raised here.</summary>
    static void Service(string offerEvent, SpecialOffer offer) =>
        ((Delegate)typeof(GameOfWhales).GetField(offerEvent, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).DynamicInvoke(offer);

    // J27: the map's wheel opens; the first ad spins it, gives the slot drawn and locks the wheel for
    // Cfg.SpinWheelTimer; a second ad gives the reward again. Both are in the save.
    [Fact]
    public void SpinWheelGivesTheDrawnSlotAndASecondAdDoublesIt()
    {
        using (var play = Veteran())
        {
            int gold = GameManager.Player.Gold;
            int won = Config.SpinWheelRewards[0][0].amount;
            Map.SpinWheelSelected();
            play.Run("step 20");
            MersenneTwister.seed(7); // the draw, 7 of 0 to 100, lands on slot 0: the island's gold
            play.Run("click TitlePopupButton\nstep 300");
            Assert.Equal(gold + won, GameManager.Player.Gold);
            Assert.InRange(GameManager.Player.SpinWheel.SecondsTillOpening, GameManager.Cfg.SpinWheelTimer - 20, GameManager.Cfg.SpinWheelTimer);

            play.Run("click TitlePopupButton\nstep 30");
            Assert.Equal(gold + 2 * won, GameManager.Player.Gold);
            Restart(play);
            Assert.Equal(gold + 2 * won, GameManager.Player.Gold);
            Assert.False(GameManager.Player.SpinWheel.CanBeOpened);
        }
    }

    // The wheel does not open while its timer runs, and opens again once the time has passed.
    [Fact]
    public void SpinWheelStaysShutUntilItsTimerRunsOut()
    {
        using (var play = Veteran(player => player.SpinWheel.StartUnlocking()))
        {
            Map.SpinWheelSelected();
            play.Run("step 20");
            Assert.Null(UnityEngine.Object.FindObjectOfType<SpinWheelPopupContentView>());

            Pass(GameManager.Player.SpinWheel, "m_OpenTime", GameManager.Cfg.SpinWheelTimer);
            Map.SpinWheelSelected();
            play.Run("step 20");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SpinWheelPopupContentView>());
        }
    }

    // J31: a completed island quest is claimed from its row on the log page: its gems, gold and team experience
    // are given and it is saved as claimed.
    [Fact]
    public void AnIslandQuestIsClaimedFromTheLogPage()
    {
        using (var play = Veteran(player => player.Islands[0].quests[1].ForceComplete()))
        {
            Player player = GameManager.Player;
            Quest quest = player.Islands[0].quests[1];
            var reward = (QuestGlobalDefinition)quest.Definition;
            int gold = player.Gold, gems = player.Diamonds, experience = player.Team.ExperiencePoints;
            Tab(MainMenuView.Tab.Log);
            play.Run("click claimButton\nstep 30");
            Assert.Equal(gold + reward.RewardGold, player.Gold);
            Assert.Equal(gems + reward.RewardGems, player.Diamonds);
            Assert.Equal(experience + reward.RewardExperience, player.Team.ExperiencePoints);
            Restart(play);
            Assert.True(((Quest.StateGlobal)GameManager.Player.Islands[0].quests[1].CurrentState).claimed);
            Assert.Equal(0, GameManager.Player.Islands[0].GetClaimableCount());
        }
    }

    // J34: with consent given, the offers service's special offer becomes the player's offer (its gems times the
    // offer's count factor) and its gold offer the store's gold deal when the store tab opens; once both end, the
    // next opening drops them.
    [Fact]
    public void ServiceOffersShowInTheStoreUntilTheyEnd()
    {
        using (var play = Veteran())
        {
            GameManager.GoW.SetGdprConsent(true);
            var special = new SpecialOffer { id = "1", product = Config.InAppSpecial1, countFactor = 2, priceFactor = 1, finishedAt = DateTime.UtcNow.AddHours(1) };
            var gold = new SpecialOffer { id = "2", product = "Gold", countFactor = 2, priceFactor = 0.5f, finishedAt = DateTime.UtcNow.AddHours(1) };
            Service("OnSpecialOfferAppeared", special);
            Service("OnSpecialOfferAppeared", gold);
            Tab(MainMenuView.Tab.Store);
            play.Run("step 5");
            Assert.Equal(2 * Config.SpecialOfferGems, GameManager.Player.Offer.RewardGems);
            Assert.True(Store.specialOfferPresenter.gameObject.activeSelf);
            Assert.Equal("0.5", Store.goldDeal.priceFactor);

            Service("OnSpecialOfferedDisappeared", special);
            Service("OnSpecialOfferedDisappeared", gold);
            Tab(MainMenuView.Tab.Island);
            Tab(MainMenuView.Tab.Store);
            play.Run("step 5");
            Assert.Null(GameManager.Player.Offer);
            Assert.False(Store.specialOfferPresenter.gameObject.activeSelf);
            Assert.Null(Store.goldDeal);
        }
    }
}
