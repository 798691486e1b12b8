using System;
using System.Linq;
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
    /// A player past the tutorial who has seen the map's introductions; setup (may be null) changes the player
    /// before it is saved; then the game starts again from the save.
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
        tutorial.SetIsland2Introduced();
        tutorial.SetDailyCardPacksIntroduced();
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

    /// <summary>The levels first to last won, each with all its quests (three stars) when stars is set.</summary>
    static void Won(int first, int last, bool stars)
    {
        for (int id = first; id <= last; id++)
        {
            Level level = GameManager.PlayerManager.GetLevelOrNew(GameManager.Get.GetLevel(id), true);
            level.LevelCompleted(true, true);
            foreach (Quest quest in stars ? level.Quests : new Quest[0])
            {
                quest.ForceComplete();
            }
        }
    }

    /// <summary>The map's daily gift button, then a tap on the first unopened box of the popup it opens.</summary>
    static void OpenDailyGift(Play play)
    {
        play.Run("click DailyLoginPresenter/button\nstep 30");
        DailyLoginPopupContentView popup = UnityEngine.Object.FindObjectsOfType<DailyLoginPopupContentView>().Last();
        // The boxes of the popup on top come last.
        DailyRewardViewer[] boxes = UnityEngine.Object.FindObjectsOfType<DailyRewardViewer>();
        int next = Array.FindIndex(boxes, boxes.Length - popup.rewardContainer.childCount, box => !box.Collected);
        play.Run($"click dailyRewardPrefab/button#{next + 1}\nstep 120");
    }

    /// <summary>Nothing the game ran since its last start failed (a logged exception, a tween stopped by one).</summary>
    static void NoFaults(Play play)
    {
        Assert.DoesNotContain("[EXCEPTION]", play.Log);
        Assert.DoesNotContain("killed after an error", play.Log);
    }

    static GameObject Page(MainMenuView.Tab tab) => GameManager.MainMenu.ContentAtIndex((int)tab);

    static MapMenu Map => Page(MainMenuView.Tab.Island).GetComponent<MapMenu>();

    static StoreView Store => Page(MainMenuView.Tab.Store).GetComponent<StoreView>();

    /// <summary>A tap on the tab bar's button.</summary>
    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>Moves a saved time stamp back, as if that many seconds had passed.</summary>
    static void Pass(object target, string field, double seconds) =>
        Field(target, field).SetValue(target, ((DateTime)Field(target, field).GetValue(target)).AddSeconds(-seconds));

    /// <summary>What the offers service would send: the stand-in SDK sends nothing, so its event is raised here.</summary>
    static void Service(string offerEvent, SpecialOffer offer) =>
        ((Delegate)typeof(GameOfWhales).GetField(offerEvent, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).DynamicInvoke(offer);

    // The map's wheel opens; the first ad spins it, gives the slot drawn and locks the wheel for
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
            NoFaults(play);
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
            NoFaults(play);
        }
    }

    // A battle on the island counts for the island's quests: winning its dragon level (each wave killed as the
    // debug menu does) completes the quest to defeat the dragon and adds the level's star to the star quest. At the
    // next start the log page shows them and the dragon quest's row is claimed: its gold, gems and experience (a team
    // level, with its gems) are given once and it is saved as claimed.
    [Fact]
    public void AnIslandQuestCountedInBattleIsClaimedFromTheLogPage()
    {
        using (var play = Veteran())
        {
            Won(1, Config.NumLevelPerIsland - 1, false);
            LevelTests.Start(play, Config.NumLevelPerIsland);
            while (GameManager.Battle.GetCurrentEnemy() != null)
            {
                GameManager.Battle.ForceKillWave();
                play.Run("step 650");
            }
            while (UnityEngine.Object.FindObjectOfType<CardDiscoveredPopupContentView>())
            {
                play.Run("touch 540,960\nstep 60");
            }
            LevelTests.Continue(play);
            Restart(play);

            Player player = GameManager.Player;
            Quest[] quests = player.Islands[0].quests;
            var dragon = (QuestGlobalDefinition)quests[2].Definition;
            int gold = player.Gold, gems = player.Diamonds;
            play.Run("click Log");
            Assert.Equal(new[] { "1/24", "0/10", "1/1" }, UnityEngine.Object.FindObjectsOfType<QuestAreaView>().Select(row => row.countLabel.text));
            play.Run("click claimButton\nstep 30\nclick claimButton\nstep 30");
            Assert.Equal(gold + dragon.RewardGold, player.Gold);
            Assert.Equal(gems + dragon.RewardGems + Config.LevelUpDiamonds, player.Diamonds);
            Assert.Equal(2, player.Team.Level);
            NoFaults(play);
            Restart(play);
            Assert.True(((Quest.StateGlobal)GameManager.Player.Islands[0].quests[2].CurrentState).claimed);
            Assert.Equal(0, GameManager.Player.Islands[0].GetClaimableCount());
        }
    }

    // With consent given, the offers service's special offer becomes the player's offer (its gems times the
    // offer's count factor, shown on the store's special card) and its gold offer the store's gold deal (more gold
    // for fewer gems) when the store tab opens; once both end, the next opening drops them.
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
            play.Run("click Store\nstep 5");
            Assert.Equal(2 * Config.SpecialOfferGems, GameManager.Player.Offer.RewardGems);
            Assert.True(Store.specialOfferPresenter.gameObject.activeSelf);
            Assert.Contains((2 * Config.SpecialOfferGems).ToString(), Store.specialOfferPresenter.ProductNameLabel.text);
            GoldPack pack = GameManager.Store.Provider.GoldPacks[0];
            Assert.Equal(2 * pack.OriginalEarnedGold, pack.EarnedGold);
            Assert.Equal(pack.OriginalDiamondCost / 2, pack.DiamondCost);

            Service("OnSpecialOfferedDisappeared", special);
            Service("OnSpecialOfferedDisappeared", gold);
            play.Run("click Map\nclick Store\nstep 5");
            Assert.Null(GameManager.Player.Offer);
            Assert.False(Store.specialOfferPresenter.gameObject.activeSelf);
            Assert.Null(Store.goldDeal);
            pack = GameManager.Store.Provider.GoldPacks[0];
            Assert.Equal(pack.OriginalEarnedGold, pack.EarnedGold);
            NoFaults(play);
        }
    }

    // Rule: the special card sells the offer's gems: while the store leaves the purchase unpaid, gems and offer stay
    // as they were; paid, the gems come and the offer ends, in the save.
    [Fact]
    public void TheSpecialOfferIsBoughtOnlyWhenPaid()
    {
        using (var play = Veteran(player => GameManager.PlayerManager.GiveSpecialOffer(Config.SpecialOfferDuration, StoreOfferReason.TeamExperience, 1f)))
        {
            int gems = GameManager.Player.Diamonds;
            play.Run("click Store\nstep 5\nclick specialOfferPresenter/Button\nstep 10\nclick smallTitlePopupButtonPrefab\nstep 10");
            Assert.Equal(gems, GameManager.Player.Diamonds);
            Assert.True(GameManager.Player.Offer.IsActive);
            Assert.True(Store.specialOfferPresenter.gameObject.activeSelf);
            try
            {
                UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = true;
                play.Run("click specialOfferPresenter/Button\nstep 10\nclick smallTitlePopupButtonPrefab\nstep 10");
            }
            finally
            {
                UnityEngine.Purchasing.UnityPurchasing.TestPurchasesPay = false;
            }
            Assert.Equal(gems + Config.SpecialOfferGems, GameManager.Player.Diamonds);
            Assert.Null(GameManager.Player.Offer);
            Assert.False(Store.specialOfferPresenter.gameObject.activeSelf);
            NoFaults(play);
            Restart(play);
            Assert.Equal(gems + Config.SpecialOfferGems, GameManager.Player.Diamonds);
            Assert.Null(GameManager.Player.Offer);
        }
    }

    // The map's daily gift opens the week's boxes; a tap opens the next gift (given at once, the next a day
    // away). Six days on, the sixth gift also gives the daily login hero and a new week begins.
    [Fact]
    public void SixDailyGiftsEndWithTheDailyLoginHero()
    {
        using (var play = Veteran())
        {
            DailyLogin daily = GameManager.Player.DailyLogin;
            for (int day = 1; day <= 6; day++)
            {
                OpenDailyGift(play);
                Assert.Equal(day % 6, daily.GetNextIndex());
                Assert.InRange(daily.SecondsTillOpening, Config.DailyUnlockTimeInSeconds - 10, Config.DailyUnlockTimeInSeconds);
                Pass(daily, "NextGiftDate", Config.DailyUnlockTimeInSeconds);
            }
            Assert.True(GameManager.PlayerManager.HasHero(Config.DailyLoginHeroID));
            Assert.Equal(6, GameManager.Player.Analytics.TotalDailyGiftClaimed);
            Assert.Equal(0, daily.TeethCollected);
            NoFaults(play);
        }
    }

    // A gift waits its day: a tap before then opens nothing; once the day has passed the next box opens. A week
    // after the first gift the gifts start again: the gift opened then is the last of that week, without the hero.
    [Fact]
    public void TheNextDailyGiftWaitsADayAndTheWeekEnds()
    {
        using (var play = Veteran())
        {
            DailyLogin daily = GameManager.Player.DailyLogin;
            OpenDailyGift(play);
            OpenDailyGift(play);
            Assert.Equal(1, daily.GetNextIndex());

            Pass(daily, "NextGiftDate", Config.DailyUnlockTimeInSeconds);
            OpenDailyGift(play);
            Assert.Equal(2, daily.GetNextIndex());

            Pass(daily, "NextGiftDate", Config.DailyUnlockTimeInSeconds);
            Pass(daily, "DeadlineDate", Config.DailyDeadlineInSeconds);
            OpenDailyGift(play);
            Assert.Equal(0, daily.GetNextIndex());
            Assert.Equal(3, GameManager.Player.Analytics.TotalDailyGiftClaimed);
            Assert.False(GameManager.PlayerManager.HasHero(Config.DailyLoginHeroID));
            NoFaults(play);
        }
    }

    // The map gives the day's event, of the current island's monsters with its skull chest as the reward, saved.
    // Its button opens the event's popup, which shows the monsters, whose play button completes it: the chest opens,
    // and the button shows the cooldown to the next event, a day away, instead of its play label.
    [Fact]
    public void ADailyEventIsPlayedFromTheMap()
    {
        using (var play = Veteran())
        {
            ChestDefinition chest = GameManager.Get.ChestWithID(Config.FirstSkullChestID);
            GameEvent daily = GameManager.Player.DailyEvent.EventInProgress;
            Assert.Equal(chest.Identifier, daily.RewardChestId);
            Assert.Contains(GameManager.Get.GetLevel(1).waves[0].enemies[0].monsterID, daily.MonsterIds);
            int gold = GameManager.Player.Gold;
            play.Run("click DailyEventPresenter\nstep 30");
            DailyEventPresenter shown = UnityEngine.Object.FindObjectOfType<EventPopupContentView>().Presenter;
            Assert.Same(GameManager.Player.DailyEvent, Field(shown, "_displayedDailyEvent").GetValue(shown));
            Assert.Contains("Enemy1: image " + daily.MonsterDefinitions[0].iconName, play.Show());
            play.Run("click TitlePopupButtonPrefab\nstep 30");
            Assert.InRange(GameManager.Player.Gold - gold, chest.gold.from, chest.gold.to);
            Assert.Equal(daily.EventId, GameManager.Player.DailyEvent.LastCompletedEventId);
            Assert.Null(GameManager.Player.DailyEvent.EventInProgress);
            Assert.InRange(GameManager.Player.DailyEvent.TimeSpanTillNextEvent.TotalHours, 23.9, 24);
            string map = play.Show();
            Assert.Contains("EventCooldownPlayInLabel: Play in", map);
            Assert.DoesNotContain("EventAvailablePlayLabel", map);
            NoFaults(play);
        }
    }

    // The cooldown holds the next event back, in the save too; once its day has passed the map gives the next one.
    [Fact]
    public void TheNextDailyEventWaitsForTheCooldown()
    {
        using (var play = Veteran())
        {
            int first = GameManager.Player.DailyEvent.EventInProgress.EventId;
            play.Run("click DailyEventPresenter\nstep 30\nclick TitlePopupButtonPrefab\nstep 30");
            Restart(play);
            DailyEvent daily = GameManager.Player.DailyEvent;
            Assert.Equal(DailyEvent.Status.Cooldown, daily.CurrentStatus);
            Assert.Null(daily.EventInProgress);
            Assert.True(Map.DailyEventPresenter.EventCooldownContainer.activeSelf);

            typeof(DailyEvent).GetProperty("LastCompletedDate").SetValue(daily, DateTime.UtcNow.AddSeconds(-1));
            GameManager.PlayerManager.Save();
            Restart(play);
            Assert.Equal(DailyEvent.Status.Received, GameManager.Player.DailyEvent.CurrentStatus);
            Assert.Equal(first + 1, GameManager.Player.DailyEvent.EventInProgress.EventId);
            Assert.True(Map.DailyEventPresenter.EventAvailableContainer.activeSelf);
            NoFaults(play);
        }
    }

    // The store's free pouch opens the island's pouch chest (its gold and cards given) and locks the pouch for
    // Config.FreePouchUnlockSeconds; both are in the save.
    [Fact]
    public void TheFreePouchOpensItsChestAndLocks()
    {
        using (var play = Veteran())
        {
            ChestDefinition pouch = GameManager.Get.ChestWithID(Config.FreePouchChestID);
            int gold = GameManager.Player.Gold;
            int cards = GameManager.Player.Heroes[0].CollectedCards;
            play.Run("click Store\nclick freePouchPresenter/_Button\nstep 30");
            Assert.InRange(GameManager.Player.Gold - gold, pouch.gold.from, pouch.gold.to);
            Assert.InRange(GameManager.Player.Heroes[0].CollectedCards - cards, pouch.commonCards.from, pouch.commonCards.to);
            NoFaults(play);
            Restart(play);
            Assert.InRange(GameManager.Player.FreePouch.SecondsTillOpening, Config.FreePouchUnlockSeconds - 10, Config.FreePouchUnlockSeconds);
        }
    }

    // The pouch gives nothing while it waits, and opens again once its time has passed.
    [Fact]
    public void TheFreePouchWaitsItsTime()
    {
        using (var play = Veteran(player => player.FreePouch.Claim()))
        {
            int gold = GameManager.Player.Gold;
            play.Run("click Store\nclick freePouchPresenter/_Button\nstep 30");
            Assert.Equal(gold, GameManager.Player.Gold);

            Pass(GameManager.Player.FreePouch, "m_OpenTime", Config.FreePouchUnlockSeconds);
            play.Run("click freePouchPresenter/_Button\nstep 30");
            Assert.True(GameManager.Player.Gold > gold);
            Assert.False(GameManager.Player.FreePouch.CanBeOpened);
            NoFaults(play);
        }
    }

    // The stargate after an island's last level, without the stars it asks, sells the next island for gems:
    // the price is charged and the island opens, in the save; the map shows it, and its first level's node starts it.
    [Fact]
    public void TheStargateSellsTheNextIslandForGems()
    {
        using (var play = Veteran(player => { Won(8, 8, false); GameManager.PlayerManager.AddDiamonds(500); }))
        {
            int gems = GameManager.Player.Diamonds;
            int price = Config.DiamondsUnlockIsland + Config.IslandStarRequirement * Config.DiamondsUnlockIslandMultiplier;
            play.Run("click stargateView/button\nstep 30\nclick smallTitlePopupButtonPrefab\nstep 300");
            Assert.Equal(2, GameManager.Player.Island);
            Assert.Equal(gems - price, GameManager.Player.Diamonds);
            NoFaults(play);
            Restart(play);
            Assert.Equal(2, GameManager.Player.Island);
            Assert.True(GameManager.PlayerManager.IsLevelUnlocked(Config.NumLevelPerIsland + 1));
            play.Run("touch 207,845\nstep 30\nclick ButtonLayoutGroup/_newTitlePopupButtonPrefab\nstep 30");
            Assert.Equal(Config.NumLevelPerIsland + 1, GameManager.LevelState.levelID);
        }
    }

    // Without the stars and without the gems the stargate opens nothing and takes nothing.
    [Fact]
    public void TheStargateRefusesWithoutStarsOrGems()
    {
        using (var play = Veteran(player => Won(8, 8, false)))
        {
            int gems = GameManager.Player.Diamonds;
            play.Run("click stargateView/button\nstep 30\nclick smallTitlePopupButtonPrefab\nstep 300");
            Assert.Equal(1, GameManager.Player.Island);
            Assert.Equal(gems, GameManager.Player.Diamonds);
            NoFaults(play);
        }
    }

    // A drag on the map pages to the next island and back (the paging scroll view snaps onto an island), in a debug
    // build too: its closed debug console takes no drag.
    [Fact]
    public void DraggingTheMapPagesBetweenIslands()
    {
        Engine.DebugBuild = true;
        try
        {
            using (var play = Veteran())
            {
                RectTransform content = UnityEngine.Object.FindObjectOfType<MapView>().scrollRect.content;
                play.Run("drag 540,960 540,900 540,800 540,700\nstep 60");
                Assert.Equal(-509f, content.anchoredPosition.y);
                play.Run("drag 540,960 540,1020 540,1120 540,1220\nstep 60");
                Assert.Equal(0f, content.anchoredPosition.y);
            }
        }
        finally
        {
            Engine.DebugBuild = false;
        }
    }

    // With the stars it asks, the stargate opens the next island at once, and the story's character for that
    // island speaks; a tap after its wait sends it away.
    [Fact]
    public void AnIslandOpenedWithItsStarsTellsItsStory()
    {
        using (var play = Veteran(player => Won(1, Config.NumLevelPerIsland, true)))
        {
            int gems = GameManager.Player.Diamonds;
            play.Run("click stargateView/button\nstep 150");
            Assert.Equal(2, GameManager.Player.Island);
            Assert.Equal(gems, GameManager.Player.Diamonds);
            var dialog = UnityEngine.Object.FindObjectOfType<CharacterDialogContentView>();
            Assert.Equal(GameManager.StoryMode.FindStoryUnlockIsland(2).text.LocalizedString(), dialog.dialogText.GetComponent<UnityEngine.UI.Text>().text);

            play.Run("step 30\ntouch 10,10\nstep 30");
            Assert.False(dialog && dialog.isActiveAndEnabled);
            NoFaults(play);
        }
    }
}
