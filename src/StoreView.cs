/*
 * Shows the store's products and buys them. Awake wires every button, and Start loads the
 * products, takes in the offers service's news and draws the first time. After that,
 * PresentAllOffers redraws whenever something changes: the gem packs arrive, a deal runs out, a
 * purchase ends or the store tab opens. Deals live on the provider. PresentAllOffers copies the
 * active ones into this view's fields, where Update counts them down once a second. Purchases go
 * through a confirmation popup, and a failed one leads to the too-few-gems popup.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Game.Events;
using Game.Model;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The store tab. It loads the store's products into the provider, shows them through its
/// presenters (special offer, daily cards, free pouch, gold, gems, chests and boosters) and buys
/// them through Store after the player confirms. The provider's deals are put on the packs they
/// concern until they run out or are reset.
/// </summary>
[RequireComponent(typeof(MobileScrollRect))]
public class StoreView : MonoBehaviour
{
    [Header("Sections")]
    public CardPacksView _CardPacksView;
    /// <summary>
    /// Scroll targets for ScrollToGoldStore and ScrollToDiamondStore; ScrollTo converts their
    /// positions into the scroll content's space.
    /// </summary>
    public RectTransform goldSection;
    public RectTransform diamondSection;

    [Header("Presenters")]
    public FreePouchPresenter freePouchPresenter;
    public ProductPresenter specialOfferPresenter;
    /// <summary>
    /// Presenter i of each array shows product i of its kind from the provider; a presenter past
    /// the end of the product list is given null.
    /// </summary>
    public ProductPresenter[] goldPresenters;
    public ProductPresenter[] diamondPresenters;
    public ProductPresenter[] chestPresenters;
    public ProductPresenter[] boosterPresenters;

    /// <summary>
    /// The deals shown at the last PresentAllOffers; null where none is active.
    /// </summary>
    [NonSerialized] public StoreDeal goldDeal;
    [NonSerialized] public StoreDeal chestDeal;
    [NonSerialized] public StoreDeal boosterDeal;
    /// <summary>
    /// One slot per gem pack deal; slot i goes with diamondPresenters[i]. PresentAllOffers reads
    /// provider.diamondDeal up to this length of three.
    /// </summary>
    [NonSerialized] public StoreDeal[] diamondDeal = new StoreDeal[3];

    MobileScrollRect scrollRect;
    TabBarMenu tabBarMenu;
    /// <summary>
    /// The whole second of unscaled time last handled by Update; it starts at 0, so Update does
    /// nothing until time first reaches a new whole second.
    /// </summary>
    int currentSecond;

    void Awake()
    {
        // Listeners are wired here, before Start draws anything; each presenter's listener gets
        // its own array index.
        scrollRect = GetComponent<MobileScrollRect>();
        _CardPacksView.OnCardPackSelected = CardPackSelected;
        freePouchPresenter._Button.onClick.AddListener(FreePouchSelected);
        // SpecialPack is looked up at tap time, so the tap uses the pack of whatever offer is
        // active then.
        specialOfferPresenter.Button.onClick.AddListener(() => PresentIAPPopup(SpecialPack()));
        AddListeners(goldPresenters, GoldPackSelected);
        // The gem pack array is read at tap time and not captured, since the packs can load after
        // Awake.
        AddListeners(diamondPresenters, i => PresentIAPPopup(GameManager.Store.Provider.DiamondPacks[i]));
        AddListeners(chestPresenters, ChestSelected);
        AddListeners(boosterPresenters, BoosterSelected);
    }

    void Start()
    {
        GameProductProvider provider = GameManager.Store.Provider;
        // Energy products and card packs load before the card view reloads. UpdateOffers runs
        // before the first PresentAllOffers so that deals already received are drawn at once.
        provider.LoadEnergyProducts();
        ReloadCardPacks();
        _CardPacksView.ReloadData();
        // Gem packs come from the app store and may arrive later.
        provider.LoadDiamondPacks(() => PresentAllOffers(false));
        UpdateOffers();
        PresentAllOffers(false);

        tabBarMenu = GameManager.MainMenu.TabBarController.tabBarMenu;
        // The tab menu is fetched and subscribed here in Start, which is why OnDestroy must check
        // it first.
        tabBarMenu.OnSelectedButtonIndexChange += TabChanged;
    }

    void OnDestroy()
    {
        // This is false if Start never ran or the menu is already destroyed, and then there is
        // nothing to unsubscribe.
        if (tabBarMenu)
        {
            tabBarMenu.OnSelectedButtonIndexChange -= TabChanged;
        }
    }

    /// <summary>
    /// Once a second: the pouch timer, the deal timers, and a reset of each deal that ran out.
    /// </summary>
    void Update()
    {
        // The cast truncates, so 12.3 and 12.9 both give 12 and the body runs once in that second.
        if ((int)Time.unscaledTime == currentSecond)
        {
            return;
        }
        currentSecond = (int)Time.unscaledTime;

        freePouchPresenter.RefreshTimer();
        TickDeal(goldPresenters, goldDeal, resetGoldDeal);
        TickDeal(chestPresenters, chestDeal, resetChestDeal);
        TickDeal(boosterPresenters, boosterDeal, resetBoosterDeal);
        // The loop stops at the shorter array. The index is copied so that each reset lambda keeps
        // its own slot and not the shared loop variable.
        for (int i = 0; i < diamondDeal.Length && i < diamondPresenters.Length; i++)
        {
            int index = i;
            // A one-element array makes TickDeal write the timer on this presenter alone.
            TickDeal(new[] { diamondPresenters[i] }, diamondDeal[i], () => ResetDiamondDeal(index));
        }

        StoreOffer offer = GameManager.Player.Offer;
        // The offer is checked only while its presenter is visible. An offer that ended or is gone
        // triggers a full redraw, which passes SpecialPack()'s null to the presenter.
        if (specialOfferPresenter.gameObject.activeSelf)
        {
            if (offer == null || !offer.IsActive)
            {
                PresentAllOffers(false);
            }
            else
            {
                specialOfferPresenter.TimerText.text = Utils.FormatCountdownTime(offer.SecondsActive);
            }
        }
    }

    /// <summary>
    /// Rebuilds the packs at their plain values, puts the active deals on them and shows them.
    /// </summary>
    public void PresentAllOffers(bool animated)
    {
        GameProductProvider provider = GameManager.Store.Provider;
        provider.LoadGoldPacks(null);
        // Chest products are rebuilt for the island index given by ChestIsland, one below
        // LastUnlockedIsland.
        provider.ResetChestProducts(ChestIsland(), null);
        provider.LoadBoosterProducts(null);
        // Only active deals are copied; a deal that has expired is drawn as no deal.
        goldDeal = ActiveDeal(provider.goldDeal);
        chestDeal = ActiveDeal(provider.chestDeal);
        boosterDeal = ActiveDeal(provider.boosterDeal);
        for (int i = 0; i < diamondDeal.Length; i++)
        {
            diamondDeal[i] = ActiveDeal(provider.diamondDeal[i]);
        }

        DiamondPack special = SpecialPack();
        if (special != null)
        {
            // The special packs hold no gems of their own: they bring the offer's.
            special.EarnedDiamonds = GameManager.Player.Offer.RewardGems;
        }
        // This is presented even when special is null so the presenter is refreshed either way;
        // the special look and timer are switched on only for a real pack.
        specialOfferPresenter.PresentProductContainer(special);
        if (special != null)
        {
            specialOfferPresenter.SetSpecial(true);
            specialOfferPresenter.TimerBackground.SetActive(true);
        }

        for (int i = 0; i < goldPresenters.Length; i++)
        {
            GoldPack pack = i < provider.GoldPacks.Length ? provider.GoldPacks[i] : null;
            if (pack != null && goldDeal != null)
            {
                // With rewardFactor "1.5" and OriginalEarnedGold 1000, EarnedGold becomes 1500;
                // with priceFactor "0.8" and OriginalDiamondCost 50, DiamondCost becomes 40 and
                // the percent off is 20. Without a deal nothing is changed, and the pack keeps
                // what LoadGoldPacks gave it.
                pack.EarnedGold = Scale(pack.OriginalEarnedGold, Factor(goldDeal.rewardFactor));
                pack.DiamondCost = Scale(pack.OriginalDiamondCost, Factor(goldDeal.priceFactor));
                pack.ReducedDiamondCostPercent = PercentOff(goldDeal);
            }
            // Improved and reduced are judged from the pack's values against its originals, not
            // from the deal's factors.
            Present(goldPresenters[i], pack, goldDeal, pack != null && pack.IsRewardImproved, pack != null && pack.DiamondCost < pack.OriginalDiamondCost, animated);
        }
        for (int i = 0; i < chestPresenters.Length; i++)
        {
            ChestProduct chest = i < provider.ChestProducts.Length ? provider.ChestProducts[i] : null;
            if (chest != null && chestDeal != null)
            {
                // The extra share above the plain chest: rewardFactor "1.25" gives 0.25, and bonus
                // gold and common cards are the definition's amounts scaled by that share. A
                // factor of 1, or none at all, gives 0.
                float more = Factor(chestDeal.rewardFactor) - 1f;
                chest.BonusGold = chest.Definition.gold.ScaledCopy(more);
                chest.BonusCommonCards = chest.Definition.commonCards.ScaledCopy(more);
                chest.DiamondCost = Scale(chest.OriginalDiamondCost, Factor(chestDeal.priceFactor));
                chest.ReducedDiamondCostPercent = PercentOff(chestDeal);
            }
            Present(chestPresenters[i], chest, chestDeal, chest != null && chest.IsRewardImproved, chest != null && chest.DiamondCost < chest.OriginalDiamondCost, animated);
        }
        for (int i = 0; i < boosterPresenters.Length; i++)
        {
            BoosterProduct booster = i < provider.StoreBoosterProducts.Length ? provider.StoreBoosterProducts[i] : null;
            if (booster != null && boosterDeal != null)
            {
                booster.Amount = Scale(booster.OriginalAmount, Factor(boosterDeal.rewardFactor));
                booster.DiamondCost = Scale(booster.OriginalDiamondCost, Factor(boosterDeal.priceFactor));
                booster.ReducedDiamondCostPercent = PercentOff(boosterDeal);
            }
            Present(boosterPresenters[i], booster, boosterDeal, booster != null && booster.IsRewardImproved, booster != null && booster.DiamondCost < booster.OriginalDiamondCost, animated);
        }
        for (int i = 0; i < diamondPresenters.Length; i++)
        {
            DiamondPack pack = i < provider.DiamondPacks.Length ? provider.DiamondPacks[i] : null;
            StoreDeal deal = i < diamondDeal.Length ? diamondDeal[i] : null;
            if (pack != null)
            {
                // Gem packs come from the app store and are not rebuilt: the extra gems of a deal
                // are swapped in place.
                int extra = deal != null ? Scale(pack.OriginalEarnedDiamonds, Factor(deal.rewardFactor) - 1f) : 0;
                // Because the previous extra is subtracted, redrawing twice with the same deal
                // changes nothing the second time.
                pack.EarnedDiamonds += extra - pack.SpecialOfferAdditionalDiamonds;
                pack.SpecialOfferAdditionalDiamonds = extra;
            }
            // Gem packs can show an improved reward here but never a reduced price.
            Present(diamondPresenters[i], pack, deal, pack != null && pack.IsRewardImproved, false, animated);
        }

        freePouchPresenter.RefreshTimer();
    }

    /// <summary>
    /// Reloads the daily card packs into the provider. Packs that still had cards left when they
    /// are replaced are reported as discarded.
    /// </summary>
    public void ReloadCardPacks()
    {
        // The discarded event is sent only when packs were loaded before. It is built before
        // LoadCardPacks replaces the packs.
        if (GameManager.Store.Provider.CardPacks.Length > 0)
        {
            var discarded = new DailyCardDiscardedEvent();
            discarded.Init();
            discarded.Fill();
            GameManager.Get.TrackEvent("DailyCardDiscarded", discarded, false);
        }

        GameManager.Store.Provider.LoadCardPacks();
    }

    /// <summary>
    /// Each reset clears the provider's deal and redraws at once. TickDeal calls these when a deal
    /// runs out.
    /// </summary>
    public void resetGoldDeal()
    {
        GameManager.Store.Provider.goldDeal = null;
        PresentAllOffers(false);
    }

    public void resetChestDeal()
    {
        GameManager.Store.Provider.chestDeal = null;
        PresentAllOffers(false);
    }

    public void resetBoosterDeal()
    {
        GameManager.Store.Provider.boosterDeal = null;
        PresentAllOffers(false);
    }

    /// <summary>
    /// These fix slot 0, 1 or 2 for callers that pass no argument.
    /// </summary>
    public void resetDiamond1Deal()
    {
        ResetDiamondDeal(0);
    }

    public void resetDiamond2Deal()
    {
        ResetDiamondDeal(1);
    }

    public void resetDiamond3Deal()
    {
        ResetDiamondDeal(2);
    }

    public void ScrollToGoldStore()
    {
        ScrollTo(goldSection);
    }

    public void ScrollToDiamondStore()
    {
        ScrollTo(diamondSection);
    }

    public void ScrollToDailyCardPacks()
    {
        ScrollTo(_CardPacksView._DailyCardsTitle);
    }

    /// <summary>
    /// Shows the product with its price and a buy button. The button hands the popup to onConfirm,
    /// which buys and dismisses it; any other way of closing the popup calls onCancel.
    /// </summary>
    public void PresentConfirmationPopupForProduct(ProductContainer product, bool canBuy, Action<PopupView> onConfirm, Action onCancel)
    {
        PopupManager manager = GameManager.PopupManager;
        // The popup, its content and its button all come from the pool; the content is added
        // before the button.
        PopupView popupView = GameManager.Pool.Instantiate<PopupView>(manager.autosizedPopupPrefab);
        PurchasePopupContentView contentView = GameManager.Pool.Instantiate<PurchasePopupContentView>(manager.purchasePopupContentView);
        contentView.Present();
        contentView.title.text = product.ProductName.LocalizedString();
        contentView.description.text = product.DetailText;
        contentView.footerLabel.text = string.Empty;
        contentView.image.sprite = product.ProductImage;
        popupView.AddContentView(contentView.gameObject);

        AmountPopupButton button = GameManager.Pool.Instantiate<AmountPopupButton>(manager.amountPopupButtonPrefab);
        button.titleLabel.text = "purchase".LocalizedString();
        button.amountLabel.text = product.CostText;
        button.amountIconImage.sprite = product.CostImage;
        button.CanBeBought = canBuy;
        popupView.AddButtonView(button.gameObject, () =>
        {
            GameManager.Sound.Play(Sound.UI_ButtonDown, true);
            // Accepted is set before onConfirm because onConfirm dismisses the popup, and the
            // dismiss handler reads it to tell a purchase from a cancel.
            contentView.Accepted = true;
            onConfirm(popupView);
        });

        // The currency bar shows for the popup's lifetime and is hidden in the dismiss handler,
        // however the popup closes.
        manager.currencyContainer.SetActive(true);
        popupView.DismissTappingOutside = true;
        popupView.SetOnDismiss(() =>
        {
            manager.currencyContainer.SetActive(false);
            if (!contentView.Accepted && onCancel != null)
            {
                onCancel();
            }
        });
        popupView.PresentFrom(manager, true, null);
    }

    public void PresentToFewDiamondsPopup(Action onGetMore, Action onCancel)
    {
        // onCancel may be null and is then skipped.
        GameManager.PopupManager.PresentToFewResourcesPopup(() => onGetMore(), "not_enough_gems".LocalizedString(), "not_enough_gems_d".LocalizedString(),
            () => { if (onCancel != null) onCancel(); });
    }

    /// <summary>
    /// Offers the smallest gold pack that covers missingGold (the largest if none does). Once it
    /// is bought onGoldBought runs; without the gems for it the too-few-gems popup follows, whose
    /// button runs onGetMoreDiamonds, or opens the gem store when that is null.
    /// </summary>
    public void PresentToFewGoldPopup(int missingGold, Action onGoldBought, Action onCancel, Action onGetMoreDiamonds)
    {
        Store store = GameManager.Store;
        GoldPack[] packs = store.Provider.GoldPacks;
        // The search starts at the last pack and walks down, so the lowest-index pack that covers
        // the need wins. With packs of 100, 500 and 2000 gold, missingGold 300 picks 500, and
        // missingGold 5000 keeps 2000.
        GoldPack pack = packs[packs.Length - 1];
        for (int i = packs.Length - 1; i >= 0; i--)
        {
            if (packs[i].EarnedGold >= missingGold)
            {
                pack = packs[i];
            }
        }

        PresentConfirmationPopupForProduct(pack, store.CanBuyGoldPack(pack), popup =>
        {
            // The popup is dismissed first with Accepted already set, so onCancel does not run;
            // any too-few-gems popup opens after it.
            popup.Dismiss(true, null);
            if (store.BuyGoldPack(pack))
            {
                if (onGoldBought != null)
                {
                    onGoldBought();
                }
            }
            else
            {
                PresentToFewDiamondsPopup(onGetMoreDiamonds ?? GoToDiamondStore, onCancel);
            }
        }, onCancel);
    }

    void GoldPackSelected(int index)
    {
        Store store = GameManager.Store;
        GoldPack pack = store.Provider.GoldPacks[index];
        PresentConfirmationPopupForProduct(pack, store.CanBuyGoldPack(pack), popup =>
        {
            popup.Dismiss(true, null);
            // A purchase refused at the gold cap is not a lack of gems.
            if (!store.BuyGoldPack(pack) && GameManager.Player.Diamonds < pack.DiamondCost)
            {
                PresentToFewDiamondsPopup(GoToDiamondStore, null);
            }
        }, null);
    }

    void ChestSelected(int index)
    {
        Store store = GameManager.Store;
        ChestProduct chest = store.Provider.ChestProducts[index];
        // Every failed chest purchase leads to the too-few-gems popup.
        GameManager.PopupManager.PresentChestDefinitionPopup(chest, () =>
        {
            if (!store.BuyChestProduct(chest))
            {
                PresentToFewDiamondsPopup(GoToDiamondStore, null);
            }
        });
    }

    void BoosterSelected(int index)
    {
        Store store = GameManager.Store;
        BoosterProduct booster = store.Provider.StoreBoosterProducts[index];
        GameManager.PopupManager.PresentBoosterPackPurchasePopup(booster, booster.DiamondCost, store.CanBuyBoosterProduct(booster), accepted =>
        {
            // Nothing is bought unless accepted is true.
            if (accepted && !store.BuyBoosterProduct(booster))
            {
                PresentToFewDiamondsPopup(GoToDiamondStore, null);
            }
        });
    }

    void PresentIAPPopup(DiamondPack pack)
    {
        // The result is ignored: success or not, all offers are redrawn.
        GameManager.PopupManager.PresentIAPPopup(pack, success => PresentAllOffers(false), () => { });
    }

    void FreePouchSelected()
    {
        FreePouch pouch = GameManager.Player.FreePouch;
        // A tap on a pouch that cannot be opened yet is ignored.
        if (!pouch.CanBeOpened)
        {
            return;
        }

        // The pouch is claimed before its chest opens, and the player is saved before the timer
        // and the tab badges refresh.
        ChestDefinition chest = GameManager.Get.ChestWithID(pouch.Claim());
        PlayerManager.ChestOpenResult result = GameManager.PlayerManager.OpenChest(chest, null, false, 1f);
        if (GameManager.GoW != null)
        {
            GameManager.GoW.ClaimFreePouch(result, GoWPlace.Shop);
        }
        GameManager.PlayerManager.Save();
        freePouchPresenter.RefreshTimer();
        tabBarMenu.UpdateTabNotifications();
    }

    /// <summary>
    /// A hero's cards for gold sell one at a time, each dearer than the last; every other pack
    /// sells whole.
    /// </summary>
    void CardPackSelected(CardPackPresenter presenter)
    {
        Store store = GameManager.Store;
        CardPack pack = presenter.CardPack;
        // A gold pack tied to one card (CardID not -1) sells card by card at GetCardCost; any
        // other pack costs pack.Cost as a whole.
        bool single = pack.Currency == StoreCurrency.Gold && pack.CardID != -1;
        int cost = single ? store.GetCardCost(pack) : pack.Cost;

        // This runs when the store finishes. The purchase animation plays only once DidBuyCardPack
        // reports the whole pack bought, and a single card is tracked as an amount of 1.
        UnityAction<bool> bought = success =>
        {
            if (!success)
            {
                return;
            }

            presenter.UpdateCardPack();
            if (store.DidBuyCardPack(pack))
            {
                presenter.PlayPurchaseAnimation();
            }

            int amount = single ? 1 : pack.Amount;
            var evt = new DailyCardBoughtEvent();
            evt.Init();
            evt.Card_id = pack.CardID;
            evt.Price = cost;
            evt.Price_type = pack.Currency == StoreCurrency.Gold ? "Gold" : "Gems";
            evt.Amount = amount;
            GameManager.Get.TrackEvent("DailyCardBought", evt, true);
            if (GameManager.GoW != null)
            {
                GameManager.GoW.PurchaseDailyCard(pack.Currency, cost, amount, GoWPlace.Shop);
            }
        };

        // An already bought pack ends here with no popup; otherwise a false from BuyCard or
        // BuyCardPack means the currency falls short.
        if (store.DidBuyCardPack(pack) || (single ? store.BuyCard(pack, bought) : store.BuyCardPack(pack, bought)))
        {
            return;
        }

        if (pack.Currency == StoreCurrency.Diamonds)
        {
            PresentToFewDiamondsPopup(GoToDiamondStore, null);
        }
        else
        {
            // The missing gold is cost minus current gold, e.g. 750 - 400 = 350. Once gold is
            // bought, the same presenter is selected again.
            PresentToFewGoldPopup(cost - GameManager.Player.Gold, () => CardPackSelected(presenter), null, null);
        }
    }

    /// <summary>
    /// Opening the store tab shows the offers that came meanwhile and counts as seeing the free
    /// pouch and the daily cards.
    /// </summary>
    void TabChanged(TabBarMenu menu)
    {
        if (menu.SelectedButtonIndex != (int)MainMenuView.Tab.Store)
        {
            return;
        }
        // Offers are fetched before the redraw, and the redraw is animated so that new deals punch
        // in.
        UpdateOffers();
        PresentAllOffers(true);

        Player player = GameManager.Player;
        player.FreePouch.Viewed = true;
        player.DailyCardsViewed = true;
        menu.UpdateTabNotifications();
    }

    /// <summary>
    /// The offers service's new offers become the player's offer and the provider's deals; its
    /// ended ones reset their deals.
    /// </summary>
    static void UpdateOffers()
    {
        if (GameManager.GoW != null)
        {
            GameManager.GoW.UpdateInAppSpecialOffer();
        }
    }

    void GoToDiamondStore()
    {
        GameManager.MainMenu.TabBarController.SelectedIndex = (int)MainMenuView.Tab.Store;
        ScrollToDiamondStore();
    }

    void ScrollTo(RectTransform section)
    {
        // Negates the section's y in the content's local space: a section at y = -600 there gives
        // an anchored y of 600.
        scrollRect.SetContentAnchoredYPosition(-scrollRect.content.InverseTransformPoint(section.position).y, true);
    }

    /// <summary>
    /// A deal raises the reward or cuts the price of its packs, and its presenter shows which.
    /// </summary>
    void Present(ProductPresenter presenter, ProductContainer product, StoreDeal deal, bool improved, bool reduced, bool animated)
    {
        // An improved reward is shown before a reduced price when both apply. Reward factor "1.5"
        // reads "+50%", and price factor "0.75" reads "-25%".
        if (deal != null && improved)
        {
            presenter.PresentProductContainerWithImprovedReward(product, string.Format("+{0}%", Scale(100, Factor(deal.rewardFactor) - 1f)), true);
        }
        else if (deal != null && reduced)
        {
            presenter.PresentProductContainerWithReducedPrice(product, string.Format("-{0}%", PercentOff(deal)));
        }
        else
        {
            presenter.PresentProductContainer(product);
        }

        // The special look and the punch need both a deal and a product, so a presenter with no
        // product is drawn plain.
        presenter.SetSpecial(deal != null && product != null);
        if (animated && deal != null && product != null)
        {
            // A 10% scale punch over 0.4 seconds.
            presenter.transform.DOPunchScale(Vector3.one * 0.1f, 0.4f);
        }
    }

    void TickDeal(ProductPresenter[] presenters, StoreDeal deal, Action reset)
    {
        if (deal == null)
        {
            return;
        }

        // An expired deal is reset. That redraw sets this view's copy to null, so the deal is not
        // ticked again.
        if (!deal.IsActive)
        {
            reset();
            return;
        }

        foreach (ProductPresenter presenter in presenters)
        {
            presenter.TimerText.text = Utils.FormatCountdownTime(deal.SecondsActive);
        }
    }

    void ResetDiamondDeal(int index)
    {
        GameManager.Store.Provider.diamondDeal[index] = null;
        PresentAllOffers(false);
    }

    DiamondPack SpecialPack()
    {
        StoreOffer offer = GameManager.Player.Offer;
        DiamondPack[] packs = GameManager.Store.Provider.SpecialPacks;
        // PricingTier picks the special pack. A tier past the array's end gives null, as does a
        // missing or ended offer.
        return offer != null && offer.IsActive && offer.PricingTier < packs.Length ? packs[offer.PricingTier] : null;
    }

    static StoreDeal ActiveDeal(StoreDeal deal)
    {
        return deal != null && deal.IsActive ? deal : null;
    }

    /// <summary>
    /// A deal keeps its factors as invariant-culture text; a missing one changes nothing.
    /// </summary>
    static float Factor(string text)
    {
        float value;
        // Null, empty or non-numeric text gives 1, the neutral factor. "1.5" parses as 1.5
        // whatever the device's locale.
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 1f;
    }

    static int Scale(int value, float factor)
    {
        // Mathf.RoundToInt rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
        return Mathf.RoundToInt(value * factor);
    }

    static int PercentOff(StoreDeal deal)
    {
        // Price factor "0.8" gives 20. A missing factor gives 0, and a factor above 1 gives a
        // negative number.
        return Scale(100, 1f - Factor(deal.priceFactor));
    }

    static int ChestIsland()
    {
        return GameManager.PlayerManager.LastUnlockedIsland() - 1;
    }

    static void AddListeners(ProductPresenter[] presenters, Action<int> onSelected)
    {
        for (int i = 0; i < presenters.Length; i++)
        {
            // The index is copied on each pass so that each button reports its own position.
            int index = i;
            presenters[i].Button.onClick.AddListener(() => onSelected(index));
        }
    }
}
