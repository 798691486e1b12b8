using System;
using System.IO;
using System.Reflection;
using Game.Model;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The tutorials and onboarding outside the levels: the intro story, the map's tutorial chain, the key chest
/// overlay, the fuse help and the free energy refill. Each shows once: its flag is saved.
/// </summary>
public class TutorialTests
{
    // Step 0: a new player sees the intro story; a tap moves on a frame, and after the last one the step is saved
    // and the first tutorial level starts.
    [Fact]
    public void IntroStoryLeadsToTheFirstTutorialLevel()
    {
        using (var play = new Play())
        {
            Assert.NotNull(Object.FindObjectOfType<StoryFrame>());
            play.Run("touch 540,960\ntouch 540,960\nstep 5");
            Assert.NotNull(Object.FindObjectOfType<StoryFrame>());
            play.Run("touch 540,960\nstep 5");
            Assert.Null(Object.FindObjectOfType<StoryFrame>());
            Assert.Equal(1, Saved(play).TutsPlayed);
            Assert.Equal(Config.TutorialMinLevel, GameManager.CurrentLevel.ID);
        }
    }

    // Menu intro: once the last tutorial level (10002) is won, the map's menu intro points at level 1, the next
    // level; the tap on the hand ends the tutorial, saved, and starts level 1.
    [Fact]
    public void MenuIntroAfterTheTutorialLevelsStartsLevelOne()
    {
        using (Play play = AtStep(3))
        {
            Assert.Equal(10002, GameManager.LevelState.levelID);
            GameManager.Battle.ForceKillWave();
            play.Run("step 230\nclick TitlePopupButton\nstep 60\ntouch 540,960\nstep 60\ntouch 540,960\nstep 60");
            var intro = Object.FindObjectOfType<TutorialMenuIntro>();
            Assert.Equal(GameManager.MainMenu.MapMenu.mapView.crosshair.position, intro.handButton.transform.position);
            Assert.Equal(1, GameManager.MainMenu.MapMenu.mapView.crosshair.GetComponentInParent<LevelView>().index);
            play.Run("click handButton\nstep 30");
            Assert.Equal(1, GameManager.LevelState.levelID);
            Assert.False(GameManager.PlayerManager.IsInTutorial());
            Assert.Equal(Config.MaxTutorialStep, Saved(play).TutsPlayed);
        }
    }

    // A quit at the last tutorial level's win popup keeps step 4 in the save: the next start shows the menu intro, and
    // its tap still ends the tutorial.
    [Fact]
    public void MenuIntroAfterAQuitAtTheLastWinEndsTheTutorial()
    {
        using (Play play = AtStep(4))
        {
            play.Run("step 40\nclick handButton\nstep 30");
            Assert.Equal(1, GameManager.LevelState.levelID);
            Assert.Equal(Config.MaxTutorialStep, Saved(play).TutsPlayed);
        }
    }

    // News: a player from before the items were removed gets the news once, with 250 gems on its button.
    [Fact]
    public void ItemRemovalNewsGivesGemsOnce()
    {
        using (Play play = OnMap(() =>
        {
            typeof(Player).GetProperty("Version").SetValue(GameManager.Player, 5);
            GameManager.PlayerManager.AddItemCard(GameManager.Get.ItemWithID(1), 1);
        }))
        {
            // The migrations ask the age again.
            play.Run("choose _MonthDropDown 3\nchoose _YearDropDown 20\nclick TitlePopupButton\nstep 40");
            int gems = GameManager.Player.Diamonds;
            play.Run("click smallTitlePopupButtonPrefab\nstep 30");
            Assert.Equal(gems + 250, Saved(play).Diamonds);
            Assert.True(Saved(play).TutorialProgress.ItemsRemoved);
            CardsTests.Restart(play);
            Assert.False(GameManager.PopupManager.IsPopupOpen());
        }
    }

    // TutorialOverlay1: the first keys earned show the key chest overlay; a tap on the hand ends it, saved, and
    // later keys don't show it again.
    [Fact]
    public void FirstKeysIntroduceTheKeyChest()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            GameManager.PlayerManager.AddKeys(1);
            play.Run("step 5");
            Assert.NotNull(Object.FindObjectOfType<TutorialOverlay1>());
            Assert.False(GameManager.MainMenu.InputEnabled);
            play.Run("step 40\nclick handButton\nstep 10");
            Assert.Null(Object.FindObjectOfType<TutorialOverlay1>());
            Assert.True(GameManager.MainMenu.InputEnabled);
            Assert.True(Saved(play).TutorialProgress.KeyChestIntroduced);

            GameManager.PlayerManager.AddKeys(1);
            play.Run("step 5");
            Assert.Null(Object.FindObjectOfType<TutorialOverlay1>());
        }
    }

    // TutorialOverlay2: after the first item is awarded the map points at the cards tab; the tap opens it. Saved.
    [Fact]
    public void FirstItemOverlayOpensTheCardsTab()
    {
        using (Play play = OnMap(() =>
        {
            Complete(1, 2, 3);
            GameManager.PlayerManager.AddItemCard(GameManager.Get.ItemWithID(4), 1);
            GameManager.Tutorial.SetFirstItemAwarded();
        }))
        {
            Assert.NotNull(Object.FindObjectOfType<TutorialOverlay2>());
            play.Run("step 40\nclick handButton\nstep 10");
            Assert.Equal(TabBarController.Menu.Cards, GameManager.MainMenu.TabBarController.SelectedIndex);
            Assert.True(Saved(play).TutorialProgress.ItemsIntroduced);
            CardsTests.Restart(play);
            Assert.Null(Object.FindObjectOfType<TutorialOverlay2>());
        }
    }

    // Daily login intro: it waits Config.DailyLoginHiddenHours after the install; then the button shows, saved,
    // and the tap on the hand opens the daily gifts.
    [Fact]
    public void DailyLoginIntroWaitsADayThenOpensTheGifts()
    {
        using (Play play = OnMap(() =>
        {
            Complete(1, 2);
            GameManager.Tutorial.SetKeyChestIntroduced();
        }))
        {
            Assert.Null(Object.FindObjectOfType<TutorialDailyLoginOverlay>());
            GameManager.Player.Analytics.InstallDate = DateTime.Now.AddHours(-Config.DailyLoginHiddenHours - 1);
            GameManager.PlayerManager.Save();
            CardsTests.Restart(play);
            Assert.NotNull(Object.FindObjectOfType<TutorialDailyLoginOverlay>());
            Assert.True(GameManager.MainMenu.MapMenu.DailyLoginPresenter.gameObject.activeSelf);
            Assert.True(Saved(play).TutorialProgress.DailyLoginIntroduced);
            play.Run("step 40\nclick handButton\nstep 10");
            Assert.True(Object.FindObjectOfType<DailyLoginPopupContentView>().isActiveAndEnabled);
        }
    }

    // TutorialOverlay4: once level Config.IntroduceSpinWheel is won the overlay moves onto the wheel; the tap
    // saves the flag and opens the wheel.
    [Fact]
    public void SpinWheelOverlayOpensTheWheel()
    {
        using (Play play = OnMap(() => Complete(1, 2, 3, Config.IntroduceSpinWheel)))
        {
            Assert.NotNull(Object.FindObjectOfType<TutorialOverlay4>());
            play.Run("step 100\ntouch 540,960\nclick handButton\nstep 10");
            Assert.True(Saved(play).TutorialProgress.SpinWheelIntroduced);
            Assert.Null(Object.FindObjectOfType<TutorialOverlay4>());
            Assert.True(Object.FindObjectOfType<SpinWheelPopupContentView>().isActiveAndEnabled);
        }
    }

    // TutorialOverlay3: the first island won, island 2 is introduced (saved at once): the hand, then the map tab
    // pans to the island and the knight speaks; a tap ends it and gives the map back.
    [Fact]
    public void IslandTwoOverlayPansToTheNewIsland()
    {
        using (Play play = OnMap(() =>
        {
            Complete(1, 2, 3, 4, 5, 6, 7, 8);
            GameManager.Tutorial.SetSpinWheelIntroduced();
            GameManager.Tutorial.SetDailyCardPacksIntroduced();
        }))
        {
            Assert.NotNull(Object.FindObjectOfType<TutorialOverlay3>());
            Assert.True(Saved(play).TutorialProgress.Island2Introduced);
            play.Run("step 40\ntouch 540,960\nclick handImage\nstep 10");
            play.Run("click Map\nstep 100");
            Assert.NotNull(Object.FindObjectOfType<CharacterDialogContentView>());
            play.Run("touch 540,960\nstep 30");
            Assert.Null(Object.FindObjectOfType<TutorialOverlay3>());
            Assert.False(GameManager.Player.IsInTutorial);
            Assert.True(GameManager.MainMenu.InputEnabled);
        }
    }

    // Daily card packs: once level Config.UnlockCardPacksLevel is won a villager tells of them; the tap opens the
    // store. Shown once: a restart doesn't show it again.
    [Fact]
    public void DailyCardPacksDialogOpensTheStoreOnce()
    {
        using (Play play = OnMap(() =>
        {
            Complete(1, 2, 3, 4, 5, Config.UnlockCardPacksLevel);
            GameManager.Tutorial.SetSpinWheelIntroduced();
        }))
        {
            Assert.NotNull(Object.FindObjectOfType<CharacterDialogContentView>());
            play.Run("step 40\ntouch 540,960\nstep 30");
            Assert.Equal(TabBarController.Menu.Store, GameManager.MainMenu.TabBarController.SelectedIndex);
            CardsTests.Restart(play);
            Assert.Null(Object.FindObjectOfType<CharacterDialogContentView>());
        }
    }

    // Fuse help: after island 2, with more items than heroes, the first visit to the cards tab explains
    // fusing with two of the player's items; saved, and shown once.
    [Fact]
    public void FuseHelpShowsOnTheCardsTabOnce()
    {
        using (Play play = OnMap(() =>
        {
            GameManager.Tutorial.SetIsland2Introduced();
            GameManager.PlayerManager.AddItemCard(GameManager.Get.ItemWithID(1), 1);
            GameManager.PlayerManager.AddItemCard(GameManager.Get.ItemWithID(2), 1);
        }))
        {
            play.Run("click Heroes\nstep 10");
            Assert.True(Object.FindObjectOfType<FuseItemsHelpContentView>().isActiveAndEnabled);
            Assert.True(Saved(play).TutorialProgress.FusingIntroduced);
        }
    }

    // Free refill: the first time a level is chosen without enough energy it is refilled for free (saved),
    // and the level popup follows the villager's word; the next time there is no refill.
    [Fact]
    public void FreeEnergyRefillIsGivenOnce()
    {
        using (Play play = CardsTests.PastTutorial())
        {
            PlayerManager pm = GameManager.PlayerManager;
            LevelInfo level = GameManager.Get.GetLevel(1);
            pm.SubtractEnergy(GameManager.Player.MaxEnergyNew);
            play.Run("touch 207,845\nstep 30");
            Assert.True(pm.CanStartLevel(level));
            Assert.True(Saved(play).TutorialProgress.FreeRefillShown);
            play.Run("step 40\ntouch 540,960\nstep 30");
            Assert.NotNull(Object.FindObjectOfType<SelectLevelPopupContentView>());

            play.Run("click autosizedPopupPrefab/CloseButton\nstep 30");
            pm.SubtractEnergy(GameManager.Player.MaxEnergyNew);
            play.Run("touch 207,845\nstep 30");
            Assert.NotNull(Object.FindObjectOfType<SelectLevelPopupContentView>());
            Assert.False(pm.CanStartLevel(level));
        }
    }

    /// <summary>A new player whose tutorial has reached the step, saved and started again.</summary>
    static Play AtStep(int step)
    {
        var play = new Play();
        while (GameManager.Player.TutsPlayed < step)
            GameManager.Get.IncrementTutorialStep();
        CardsTests.Restart(play);
        return play;
    }

    /// <summary>A player past the onboarding levels, set up as the game would have it, saved and started again: the map is up.</summary>
    static Play OnMap(Action setup)
    {
        Play play = CardsTests.PastTutorial();
        setup();
        GameManager.PlayerManager.Save();
        CardsTests.Restart(play);
        return play;
    }

    /// <summary>Wins the levels as a won battle records them.</summary>
    static void Complete(params int[] ids)
    {
        foreach (int id in ids)
            GameManager.PlayerManager.GetLevelOrNew(GameManager.Get.GetLevel(id), true).LevelCompleted(true, true);
    }

    static Player Saved(Play play) => Model.PlayerFromBytes(File.ReadAllBytes(Path.Combine(play.Dir, "player.sav")));
}
