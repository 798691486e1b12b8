using System.Linq;
using System.Text.RegularExpressions;
using Game.Model;
using UnityEngine;
using Xunit;

public class CardsTests
{
    /// <summary>The game started again on the play's data folder: the saved player loads.</summary>
    internal static void Restart(Play play)
    {
        Engine.Reset();
        Engine.PersistentDataPath = play.Dir;
        Host.Program.Boot();
        play.Run("step 40");
    }

    /// <summary>The game's exceptions in the log of this start so far.</summary>
    internal static int Exceptions(Play play) => Regex.Matches(play.Log, @"\[EXCEPTION\]").Count;

    /// <summary>A new player who has finished the tutorial, started again: the main menu and its tabs are up.</summary>
    internal static Play PastTutorial()
    {
        var play = new Play();
        while (GameManager.Player.TutsPlayed < Config.MaxTutorialStep)
            GameManager.Get.IncrementTutorialStep();
        Restart(play);
        return play;
    }

    // In the Cards tab a hero card's "use" and a tap on the team slot put the hero of that colour in the slot
    // (its item comes off); the hero menu's popups equip an item, swap it for another and the team card's details
    // unequip it (with nothing left to unequip, its button is gone). Saved.
    [Fact]
    public void HeroMenuChangesTheTeamAndItsItems()
    {
        using (Play play = PastTutorial())
        {
            int exceptions = Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            HeroEquip slot = GameManager.Player.Team.MemberHeroes[0];
            Game.Model.Hero rival = pm.AddHeroCard(GameManager.Get.HeroWithID(10), 1);
            Item first = pm.AddItemCard(GameManager.Get.ItemWithID(1), 1), second = pm.AddItemCard(GameManager.Get.ItemWithID(2), 1);
            Assert.Single(GameManager.Player.Team.MemberHeroes);
            var popups = GameManager.MainMenu.ContentAtIndex(TabBarController.Menu.Cards).GetComponent<HeroMenuPopupPresenter>();

            popups.PresentEquipItemPopup(slot, first);
            play.Run("step 10\nclick GreenTitlePopupButton\nstep 10");
            Assert.Same(first, slot.EquippedItem);
            popups.PresentSwapItemPopup(slot, second);
            play.Run("step 10\nclick GreenTitlePopupButton\nstep 10");
            Assert.Same(second, slot.EquippedItem);

            play.Run("click Heroes\nclick heroCardGridView/heroCardPrefab\nstep 5\nclick GreenMiniButtonPrefab\nstep 20\nclick teamCardGridView/heroEquipCardPrefab\nstep 30");
            Assert.Same(rival, slot.Hero);
            Assert.Null(slot.EquippedItem);

            popups.PresentEquipItemPopup(slot, first);
            play.Run("step 10\nclick GreenTitlePopupButton\nstep 10");
            // The team card's details: its unequip button takes the item off, then hides with the item; the item's info
            // button then opens nothing.
            play.Run("click teamCardGridView/heroEquipCardPrefab\nstep 20\nclick YellowMiniButtonPrefab\nstep 10");
            play.Run("click unequipButton\nstep 10\nclick TitlePopupButton\nstep 10\nclick unequipButton\nstep 10\nclick infoButton\nstep 10");
            Assert.Null(slot.EquippedItem);

            Assert.Equal(exceptions, Exceptions(play));
            Restart(play);
            Assert.Equal(10, GameManager.Player.Team.MemberHeroes.Single().HeroIdentifier);
            Assert.Equal(0, GameManager.Player.Team.MemberHeroes.Single().EquippedItemIdentifier);
        }
    }

    // The hero details popup's upgrade button buys the next level with the cards and gold the tables ask for and
    // shows the level-up popup. Saved. With no hero left to upgrade the Heroes tab still shows the team.
    [Fact]
    public void HeroDetailsUpgradeBuysTheNextLevel()
    {
        using (Play play = PastTutorial())
        {
            int exceptions = Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            Game.Model.Hero hero = GameManager.Player.Heroes.Single();
            pm.AddHeroCard(hero.Definition, Config.UpgradeCardsRequired[1][0] - 1);
            int gold = GameManager.Player.Gold;

            // The team card's "upgrade" opens its details.
            play.Run("click Heroes\nclick teamCardGridView/heroEquipCardPrefab\nstep 20\nclick GreenMiniAmountButtonPrefab/button\nstep 10\nclick GreenAmountPopupButton\nstep 30");
            Assert.Equal(2, hero.Level);
            Assert.Equal(0, hero.CollectedCards);
            Assert.Equal(gold - Config.UpgradeGoldRequired[1][0], GameManager.Player.Gold);
            Assert.NotNull(Object.FindObjectOfType<LevelUpPopupContentView>());
            Assert.Contains("heroEquipCardPrefab", play.Show());

            Assert.Equal(exceptions, Exceptions(play));
            Restart(play);
            Assert.Equal(2, GameManager.Player.Heroes.Single().Level);
            play.Run("click Heroes");
            Assert.Contains("heroEquipCardPrefab", play.Show());
        }
    }

    // Rules: without the cards the upgrade is refused; without the gold the store offers a gold pack instead;
    // tapping away the level-up popup at the special stone's level brings its unlock popup; an item's upgrade takes
    // the cards and gold of its quality's column.
    [Fact]
    public void HeroUpgradeNeedsCardsAndGoldAndUnlocksTheSpecialAtItsLevel()
    {
        using (Play play = PastTutorial())
        {
            int exceptions = Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            Store store = GameManager.Store;
            Game.Model.Hero hero = GameManager.Player.Heroes.Single();
            var popups = GameManager.MainMenu.ContentAtIndex(TabBarController.Menu.Cards).GetComponent<HeroMenuPopupPresenter>();
            int gold = GameManager.Player.Gold;

            play.Run("click Heroes\nclick teamCardGridView/heroEquipCardPrefab\nstep 20\nclick YellowMiniButtonPrefab\nstep 10\nclick GreenAmountPopupButton\nstep 10");
            Assert.Equal(1, hero.Level);
            Assert.Equal(gold, GameManager.Player.Gold);

            pm.AddHeroCard(hero.Definition, 100);
            pm.SubtractGold(gold - 1);
            play.Run("click CloseButton\nstep 10\nclick teamCardGridView/heroEquipCardPrefab\nstep 20\nclick GreenMiniAmountButtonPrefab/button\nstep 10\nclick GreenAmountPopupButton\nstep 10");
            Assert.Equal(1, hero.Level);
            Assert.Equal(store.Provider.GoldPacks[0].ProductName.LocalizedString(), Object.FindObjectOfType<PurchasePopupContentView>().title.text);

            pm.AddGold(10000);
            while (hero.Level < Config.HeroSpecialStoneUnlockLevel - 1)
                Assert.True(store.BuyHeroLevelUp(hero));
            play.Run("step 10");
            Assert.True(store.BuyHeroLevelUp(hero));
            play.Run("step 300\ntouch 10,10\nstep 10\ntouch 10,10\nstep 10");
            Assert.NotNull(Object.FindObjectOfType<SpecialUnlockContentView>());

            Item rare = pm.AddItemCard(GameManager.Get.ItemWithID(7), Config.UpgradeCardsRequired[1][(int)Quality.Rare]);
            gold = GameManager.Player.Gold;
            popups.PresentItemDetailsPopup(rare);
            play.Run("step 10\nclick GreenAmountPopupButton\nstep 10");
            Assert.Equal(2, rare.Level);
            Assert.Equal(gold - Config.UpgradeGoldRequired[1][(int)Quality.Rare], GameManager.Player.Gold);
            Assert.Equal(exceptions, Exceptions(play));
        }
    }

    // From an item's details popup, fuse, pick the other item and confirm: the first item goes, half its cards
    // (rounded up) go into the picked one and the fuse cost of the picked one's level is paid in gold. Saved.
    [Fact]
    public void ItemDetailsFuseMovesCardsIntoThePickedItem()
    {
        using (Play play = PastTutorial())
        {
            int exceptions = Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            Item sacrifice = pm.AddItemCard(GameManager.Get.ItemWithID(1), 5), target = pm.AddItemCard(GameManager.Get.ItemWithID(2), 1);
            int gold = GameManager.Player.Gold;
            var popups = GameManager.MainMenu.ContentAtIndex(TabBarController.Menu.Cards).GetComponent<HeroMenuPopupPresenter>();

            popups.PresentItemDetailsPopup(sacrifice);
            play.Run("step 10\nclick fuseButton/button\nstep 10\nclick gridView/itemCardPrefab\nclick GreenTitlePopupButton\nstep 10\nclick GreenAmountPopupButton\nstep 10");
            Assert.Equal(new[] { target }, GameManager.Player.Items);
            Assert.Equal(1 + 3, target.CollectedCards);
            Assert.Equal(gold - Config.FuseCost[0], GameManager.Player.Gold);

            Assert.Equal(exceptions, Exceptions(play));
            Restart(play);
            Assert.Equal(4, GameManager.Player.Items.Single().CollectedCards);
        }
    }

    // Rules: the fuse button refuses, saying why, an item when no other is owned, when it has no spare card and
    // when it is equipped; with too little gold for the picked item's level the confirmation offers gold instead.
    [Fact]
    public void FuseIsRefusedForUnfusableItemsAndWithoutGold()
    {
        using (Play play = PastTutorial())
        {
            int exceptions = Exceptions(play);
            PlayerManager pm = GameManager.PlayerManager;
            var popups = GameManager.MainMenu.ContentAtIndex(TabBarController.Menu.Cards).GetComponent<HeroMenuPopupPresenter>();
            System.Func<Item, string> fuse = item =>
            {
                popups.PresentItemDetailsPopup(item);
                play.Run("step 10\nclick fuseButton/button\nstep 2");
                Assert.Null(Object.FindObjectOfType<SelectFuseItemPopupContentView>());
                return Object.FindObjectOfType<FloatingLabel>().text.text;
            };

            Item rich = pm.AddItemCard(GameManager.Get.ItemWithID(1), 5);
            Assert.Equal("fuse_item_required_e".LocalizedString(), fuse(rich));
            Item poor = pm.AddItemCard(GameManager.Get.ItemWithID(2), 1);
            Assert.Equal("fuse_item_lacking_e".LocalizedString(), fuse(poor));
            pm.EquipItemOnHeroEquip(rich, GameManager.Player.Team.MemberHeroes[0]);
            Assert.Equal("fuse_item_equiped_e".LocalizedString(), fuse(rich));

            pm.UnequipItem(rich);
            pm.SubtractGold(GameManager.Player.Gold);
            popups.PresentConfirmFusePopup(rich, poor);
            play.Run("step 10\nclick GreenAmountPopupButton\nstep 10");
            Assert.Equal(2, GameManager.Player.Items.Count);
            Assert.Equal(GameManager.Store.Provider.GoldPacks[0].ProductName.LocalizedString(), Object.FindObjectOfType<PurchasePopupContentView>().title.text);
            Assert.Equal(exceptions, Exceptions(play));
        }
    }
}
