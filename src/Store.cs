/*
 * Runs the game's shop: real-money gem and special-offer purchases through Unity IAP, and spending
 * of gold and diamonds on hero and item level-ups, gold packs, chests, fuses, energy, cards and
 * boosters. The constructor starts IAP setup, and Unity then calls OnInitialized, ProcessPurchase
 * and OnPurchaseFailed on this object as its store listener. A gem purchase begins in
 * BuyDiamondPack, which keeps the completion callback, pack and battle flag in static fields until
 * ProcessPurchase or OnPurchaseFailed reads and clears them, so only one such purchase can be
 * pending. Soft-currency purchases pair a CanBuy check with a Buy method that re-runs the check,
 * records analytics, changes balances through PlayerManager and may raise an event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using MiniJSON;
using Game.Model;
using Game.Events;
using UnityEngine.Events;
using Kiloo.Common.Backend;
using Kiloo.Common.Backend.PurchaseValidation;
using TMPro;
using Kiloo;
using DG.Tweening;


public class Store : IStoreListener
{
    /// <summary>
    /// Both stay null until OnInitialized runs; CanBuyDiamondPack and the guard in
    /// InitializeUnityIAP treat non-null values as "IAP ready".
    /// </summary>
    IStoreController storeController;
    IExtensionProvider storeExtensionProvider;

    /// <summary>
    /// Completion callback of the gem purchase in flight. While it is non-null, CanBuyDiamondPack
    /// returns false. It is cleared after every outcome: validated, failed, or unknown product.
    /// </summary>
    static UnityAction<bool> sOnPurchaseCompletion;
    // Used to save the current gem pack if a failure happens, to be able to 
    // log it in the succeded event
    static DiamondPack sDiamondPack;
    /// <summary>
    /// Set by BuyDiamondPack and read when a gem pack is delivered, to tag the analytics place as
    /// battle or tower. It is reset only in the gem-pack branch of ProcessPurchase.
    /// </summary>
    static bool sPurchaseInBattle;

    /// <summary>
    /// Created in InitializeUnityIAP. ValidatePurchase does not use it.
    /// </summary>
    IPurchaseValidationServer purchaseValidation;

    /// <summary>
    /// Provider must be assigned before InitializeUnityIAP runs, because that method asks it to
    /// register products on the builder.
    /// </summary>
    public Store (GameProductProvider provider, PlayerManager playerManager)
    {
        this.Provider = provider;
        this.PlayerManager = playerManager;

        InitializeUnityIAP ();
    }

    public GameProductProvider Provider { get; private set; }
    public PlayerManager PlayerManager { get; private set; }
    public event UnityAction<Store, GoldPack> OnGoldPackPurchase;
    public event UnityAction<Store, ChestProduct> OnChestPurchase;
    public event UnityAction<Store, BoosterProduct> OnBoosterPurchase;
    public event UnityAction<Store, StoreArgs> OnIAPPurchaseCompleted;

    public void InitializeUnityIAP ()
    {
        // The fields are set only in OnInitialized, so this returns early only after
        // initialization has finished. Until then, each call builds a new configuration, calls
        // UnityPurchasing.Initialize again and replaces purchaseValidation.
        if (this.storeController != null && this.storeExtensionProvider != null) {
            // IAP is already initializing
            return;
        }

        var builder = ConfigurationBuilder.
            Instance (StandardPurchasingModule.Instance ());

        this.Provider.SetupBuilder (builder);

        UnityPurchasing.Initialize (this, builder);

        
        // new Uri throws UriFormatException if the configured string is not an absolute URI, and
        // that would stop the rest of this method.
        Uri purchaseValidationURL = new Uri (Config.KilooPurchaseValidationURL);
        purchaseValidation = new PurchaseValidationServer (purchaseValidationURL);

        // Debug mode on the validation server is switched on only in development builds.
        if (Debug.isDebugBuild) {
            ((PurchaseValidationServer)purchaseValidation).debug = true;
        }
    }

    /// <summary>
    /// Decodes the receipt in two JSON layers: the outer receipt object, its Payload string, and
    /// inside that the "json" string, which is parsed again for the token. It returns null when the
    /// product has no receipt or the outer JSON is not an object. Any missing key or wrong type
    /// throws inside the try, is logged and also yields null. MakeDiamondArgs and MakeSpecialArgs
    /// accept a null result.
    /// </summary>
    public static PurchaseReceipt GetReceipt (PurchaseEventArgs args)
    {
        if (!args.purchasedProduct.hasReceipt) {            
            return null;
        }

        var receipt = Json.Deserialize (args.purchasedProduct.receipt) as Dictionary<string, object>;

        // For some reason this happens
        if (receipt == null) {
            return null;
        }
        
        try {            
            // I'm using Android for the examples bellow, the format is the same
            // for all platform, but the variable PurchaseInfo may be changed
            // depending on the platform (paymentReceipt for example, for iOS goes
            // in receipt["Payload"])
            var Payload = (Dictionary<string, object>)Json.Deserialize ((string)receipt ["Payload"]);

            var ret = new PurchaseReceipt ()
            {
                PurchaseData = (string)Payload ["json"],
                    DataSignature = (string)Payload ["signature"]
            };
            
            // PurchaseToken is inside the json in Android, so I decoded for convenience.

            var PayloadJson = (Dictionary<string, object>)Json.Deserialize (ret.PurchaseData);
            ret.PurchaseToken = (string)PayloadJson ["purchaseToken"];
            
            return ret;
        } catch (Exception e) {
            Log.LogException("Decoding Android Payment Receipt", e);            
        }
        return null;
    }

    /// <summary>
    /// Calls the callback at once with true, on the caller's stack. The success branches in
    /// ProcessPurchase therefore run before ProcessPurchase returns.
    /// </summary>
    public void ValidatePurchase (string id, PurchaseEventArgs args, Action<bool>cb)
    {
        cb (true);
    }
    
    // IAP Listener
    
    public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
    {
        Log.d ("IStoreListener | OnInitialized");
        this.storeController = controller;
        this.storeExtensionProvider = extensions;
        this.Provider.OnInitialized (controller, extensions);
    }

    public void OnInitializeFailed (InitializationFailureReason error)
    {
        Log.d ("IStoreListener | OnInitializedFailed: %@", error.ToString ());
    }

    /// <summary>
    /// Looks the ID up as a gem pack first, then as a special offer, so an ID known to both is
    /// handled as a gem pack. All three outcomes return Pending, which leaves the transaction
    /// unconfirmed with Unity IAP.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
    {
        var storeProductID = args.purchasedProduct.definition.id;
        Log.d ("IStoreListener | ProcessPurchase: %@", storeProductID);

        ProductDefinition def;

        if ((def = this.Provider.GetProductByIAPID (storeProductID)) != null)
        {
            this.ValidatePurchase (storeProductID, args, (bool success) =>
            {
                Log.d("Validated Purchase: %@", success);

                // Must be a gem IAP
                if (success) {
                    // Grants the base amount plus the bonus, e.g. amount 500 and bonus 50 give 550
                    // diamonds. The same sum is reported to GoW below.
                    this.PlayerManager.AddDiamonds (def.amount + def.bonus);
                    // Uses def.cost as it is at this moment. MakeDiamondArgs, called further down,
                    // then sets ProductDefinition.cost from the store's localized price.
                    GameManager.Player.Analytics.TotalDollarAmountIAP += def.cost;
                    GameManager.Player.Analytics.TotalCountGemPurchases++;
                    GameManager.PlayerManager.Save();

                    if( GameManager.GoW != null )
                    {
                        GameManager.GoW.ProcessInAppPurchase(args);

                        // Analytics
                        GameManager.GoW.PurchaseInAppGemPack( args.purchasedProduct.definition.id, 
                                                             def.amount + def.bonus, 
                                                             sPurchaseInBattle ? GoWPlace.Battle : GoWPlace.Tower);

                    }

                    
                    // sDiamondPack is still set here because it is cleared only after the
                    // callbacks run. If no BuyDiamondPack call stored a pack, the args carry a
                    // null pack, and IsSpecial reports true.
                    if(this.OnIAPPurchaseCompleted != null)
                        this.OnIAPPurchaseCompleted(this, MakeDiamondArgs(args, sDiamondPack));
                    if (sOnPurchaseCompletion != null) {
                        sOnPurchaseCompletion (true);
                    }
                } else {
                    if (sOnPurchaseCompletion != null) {
                        sOnPurchaseCompletion (false);
                    }
                }
                // The shared purchase state is reset after either outcome, so CanBuyDiamondPack
                // allows the next purchase.
                sPurchaseInBattle = false;

                sOnPurchaseCompletion = null;
                sDiamondPack = null;
            });
            
            return PurchaseProcessingResult.Pending;
        }
        else
        {
            if ((def = this.Provider.GetSpecialByIAPID (storeProductID)) != null)
            {
                this.ValidatePurchase (storeProductID, args, (bool success) =>
                {
                    Log.d("Validated Purchase: %@", success);
                    
                    // Must be a spec offer
                    if (success) {
                        // A special pack brings the player's offer's gems and ends the offer.
                        StoreOffer offer = GameManager.Player.Offer;
                        // The reward comes from the player's current offer, not from the product
                        // definition. With no active offer, the player gets 0 gems, but the
                        // purchase still counts as successful.
                        this.PlayerManager.AddDiamonds (offer != null ? offer.RewardGems : 0);
                        // Clearing the offer before Save makes its removal part of the same saved
                        // state as the gems.
                        GameManager.Player.Offer = null;
                        GameManager.Player.Analytics.TotalDollarAmountIAP += def.cost;
                        GameManager.PlayerManager.Save();

                        if( GameManager.GoW != null )
                        {
                            GameManager.GoW.ProcessInAppPurchase(args);
                        }

                        if(this.OnIAPPurchaseCompleted != null)
                            this.OnIAPPurchaseCompleted(this, MakeSpecialArgs(args));
                        
                        if (sOnPurchaseCompletion != null) {
                            sOnPurchaseCompletion (true);
                        }
                    } else {
                        if (sOnPurchaseCompletion != null) {
                            sOnPurchaseCompletion (false);
                        }
                    }

                    sOnPurchaseCompletion = null;
                    sDiamondPack = null;
                });
                
                return PurchaseProcessingResult.Pending;
            }
        }
        
        // Reached when neither lookup knows the ID. The pending caller is told the purchase
        // failed, and no currency is granted.
        Log.e ("Purchased a non-existant product!");
        if (sOnPurchaseCompletion != null) {
            sOnPurchaseCompletion (false);
        }
        sOnPurchaseCompletion = null;
        
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Store-side failures such as a cancel release the in-flight lock so a new purchase can start.
    /// sDiamondPack is left as it is and will be overwritten by the next BuyDiamondPack.
    /// </summary>
    public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
    {
        Log.e ("IStoreListener | PurchaseFailed: %@", failureReason);
        if (sOnPurchaseCompletion != null) {
            sOnPurchaseCompletion (false);
        }
        sOnPurchaseCompletion = null;
    }

    /// <summary>
    /// Bundles ID, definition, pack, decoded receipt and currency code for OnIAPPurchaseCompleted
    /// subscribers.
    /// </summary>
    StoreArgs MakeDiamondArgs (PurchaseEventArgs args, DiamondPack diamondPack)
    {
        var id = args.purchasedProduct.definition.id;
        var productDef = this.Provider.GetProductByIAPID (id);

        var storeArgs = new StoreArgs ();
        storeArgs.StoreID = id;
        storeArgs.ProductDefinition = productDef;
        storeArgs.DiamondPack = diamondPack;
        storeArgs.Receipt = GetReceipt (args);
        storeArgs.actualCurrencyISOCode = args.purchasedProduct.metadata.isoCurrencyCode;

        // Sets cost in hundredths of the local currency and truncates the rest, e.g. a
        // localizedPrice of 4.99 becomes 499. This changes the ProductDefinition held in
        // storeArgs.
        storeArgs.ProductDefinition.cost = (int)(args.purchasedProduct.metadata.localizedPrice * 100);

        return storeArgs;
    }

    StoreArgs MakeSpecialArgs (PurchaseEventArgs args)
    {
        var id = args.purchasedProduct.definition.id;
        var productDef = this.Provider.GetSpecialByIAPID (id);

        var storeArgs = new StoreArgs ();
        storeArgs.StoreID = id;
        storeArgs.ProductDefinition = productDef;
        storeArgs.DiamondPack = null; // Explicit
        storeArgs.Receipt = GetReceipt (args);
        storeArgs.actualCurrencyISOCode = args.purchasedProduct.metadata.isoCurrencyCode;

        // Same price conversion as for gem packs, e.g. 9.99 becomes 999.
        storeArgs.ProductDefinition.cost = (int)(args.purchasedProduct.metadata.localizedPrice * 100);

        return storeArgs;
    }

    // DIAMOND SHOP

    public bool CanBuyDiamondPack (DiamondPack diamondPack)
    {
        // True only after OnInitialized and while no other IAP holds sOnPurchaseCompletion.
        // Whether the specific product is available is checked in BuyDiamondPack.
        return this.storeController != null && this.storeExtensionProvider != null && sOnPurchaseCompletion == null;
    }

    public void BuyDiamondPack (DiamondPack diamondPack, UnityAction<bool> onCompletion, bool inBattle = false)
    {
        var manager = GameManager.Get;
        // The attempt is tracked before any check, so attempts that are rejected below are counted
        // as well.
        manager.TrackFlurry("IAPAttempt", new Dictionary<string, object> ()
        { 
            { "Product", diamondPack.InAppProductIdentifier } }, true);
        // Initialization is asynchronous in Unity IAP. If it has not finished, CanBuyDiamondPack
        // fails right after this call, and the caller gets false at once.
        this.InitializeUnityIAP ();

        if (!CanBuyDiamondPack (diamondPack)) {
            onCompletion (false);
            return;
        }

        var item = this.storeController.products.WithID (diamondPack.InAppProductIdentifier);
        if (item == null || !item.availableToPurchase) {
            onCompletion (false);
            return;
        }
        
        // State is stored before InitiatePurchase because the store reports the result later,
        // through ProcessPurchase or OnPurchaseFailed, which read these statics.
        sDiamondPack = diamondPack;
        sOnPurchaseCompletion = onCompletion;
        sPurchaseInBattle = inBattle;

        this.storeController.InitiatePurchase (item);
    }

    /// <summary>
    /// Returns the first pack in the provider's array order that covers the need, or null if none
    /// does. If packs earning 100, 500 and 1200 come in that order, a need of 300 returns the 500
    /// pack.
    /// </summary>
    public DiamondPack GetDiamondPack (int diamondsNeeded)
    {
        var diamondPacks = this.Provider.DiamondPacks;

        for (int i = 0, count = diamondPacks.Length; i < count; i++) {
            if (diamondPacks[i].EarnedDiamonds >= diamondsNeeded) {
                return diamondPacks [i];
            }
        }
        return null;
    }

    // GOLD LEVEL UP

    public bool CanBuyLevelUp (IUpgradableCard card)
    {
        return card.CanBeLeveledUp && this.CanBuy (card);
    }

    public bool CanBuy (IUpgradableCard card)
    {
        // Only gold is compared. CanBuyLevelUp adds the card's own CanBeLeveledUp rule.
        return this.PlayerManager.Player.Gold >= card.RequiredGoldForNextLevel;
    }

    public bool BuyHeroLevelUp (Game.Model.Hero hero, UnityAction onCompleted = null)
    {
        if (!this.CanBuyLevelUp (hero)) {
            return false;
        }

        // The event captures gold and level before the purchase changes them.
        UpgradeEvent evt = new UpgradeEvent ();
        evt.Init ();
        evt.Identifier = hero.Definition.fileName;
        evt.CoinsBeforeUpgrade = GameManager.Player.Gold;
        evt.LevelBeforeUpgrade = hero.Level;
        GameManager.Get.TrackEvent ("UpgradeEvent", evt, true);
        GameManager.Get.TrackGA("UpgradeHero");
        GameManager.Get.TrackFB("CharacterUpgrades", new Dictionary<string, object>
        { 
            { "CharacterID", hero.Definition.fileName.ToString() },
            {"CharacterLevel", hero.Level.ToString()}
        });

        // RequiredGoldForNextLevel is read before LevelUpHero runs, so the charge is the price for
        // the current level that CanBuy checked.
        this.PlayerManager.SubtractGold (hero.RequiredGoldForNextLevel);
        this.PlayerManager.LevelUpHero (hero, onCompleted);

        return true;
    }

    public bool BuyItemLevelUp (Item item)
    {
        if (!this.CanBuyLevelUp (item)) {
            return false;
        }

        UpgradeEvent evt = new UpgradeEvent ();
        evt.Init ();
        // The item is identified by its English name, looked up through Localization.
        evt.Identifier = GameManager.Localization.EnglishString(item.Definition.name);
        evt.CoinsBeforeUpgrade = GameManager.Player.Gold;
        evt.LevelBeforeUpgrade = item.Level;
        GameManager.Get.TrackEvent ("UpgradeEvent", evt, true);
        GameManager.Get.TrackGA ("UpgradeItem");

        // Gold is charged before LevelUpItem, for the same reason as in BuyHeroLevelUp.
        this.PlayerManager.SubtractGold (item.RequiredGoldForNextLevel);
        this.PlayerManager.LevelUpItem (item);

        return true;
    }

    // GOLD SHOP

    public bool CanBuyGoldPack (GoldPack goldPack)
    {
        // Players at or above the gold cap cannot buy gold, whatever diamonds they have.
        if (this.PlayerManager.Player.Gold >= Config.MaxGold) {
            return false;
        }

        return this.PlayerManager.Player.Diamonds >= goldPack.DiamondCost;
    }

    public bool BuyGoldPack (GoldPack goldPack)
    {
        if (!this.CanBuyGoldPack (goldPack)) {
            return false;
        }

        // The purchase counter is incremented and saved before diamonds and gold change.
        this.PlayerManager.Player.Analytics.TotalCountGoldPurchases++;
        this.PlayerManager.Save();

        this.PlayerManager.SubtractDiamonds (goldPack.DiamondCost);
        this.PlayerManager.AddGold (goldPack.EarnedGold);
        if (this.OnGoldPackPurchase != null)
            this.OnGoldPackPurchase (this, goldPack);

        return true;
    }

    // CHEST SHOP

    public bool CanBuyChestProduct (ChestProduct chestProduct)
    {
        return this.PlayerManager.Player.Diamonds >= chestProduct.DiamondCost;
    }

    public bool BuyChestProduct (ChestProduct chestProduct)
    {
        if (!this.CanBuyChestProduct (chestProduct)) {
            return false;
        }

        // Diamonds are taken before the chest opens. The open result is what GoW reports.
        this.PlayerManager.SubtractDiamonds (chestProduct.DiamondCost);
        PlayerManager.ChestOpenResult chestResult = this.PlayerManager.OpenStoreChest (chestProduct);

        if( GameManager.GoW != null )
        {
            GameManager.GoW.PurchaseWithGem((int)chestProduct.DiamondCost, GoWResource.Chest, 1, GoWPlace.Shop);
            GameManager.GoW.OpenChest(chestResult, GoWPlace.Shop);
        }

        if (this.OnChestPurchase != null)
            this.OnChestPurchase (this, chestProduct);

        return true;
    }

    // FUSE

    public int FuseCost (Item item)
    {
        // The quality enum value is used as an index into the rarity modifier table.
        int rarityIndex = (int)item.Definition.quality;
        // Level 1 uses the first entry of Config.FuseCost. A level of 0 or above the table length
        // throws IndexOutOfRangeException. The product is truncated to int, e.g. a base of 100 and
        // a modifier of 1.5 give 150.
        int cost = (int)(Config.FuseCost [item.Level - 1] * Config.FuseRarityModifier [rarityIndex]);

        return cost;
    }

    public bool CanBuyFuse (Item item)
    {
        int cost = FuseCost (item);
        return this.PlayerManager.Player.Gold >= cost;
    }

    public bool BuyFuse (Item item, Item sacrifice)
    {
        // The cost is computed once and reused for the event and the charge, so both match what
        // CanBuyFuse checked.
        int cost = FuseCost (item);

        if (!this.CanBuyFuse (item)) {
            return false;
        }

        var evt = new FuseEvent ();
        evt.Init();
        evt.Item = new FuseItem(item);
        evt.Sacrifice = new FuseItem(sacrifice);
        evt.CoinsBefore = GameManager.Player.Gold;
        evt.FuseCost = cost;
        evt.Ready();
        GameManager.Get.TrackEvent ("FuseEvent", evt, true);
        GameManager.Get.TrackGA("Fuse");

        this.PlayerManager.SubtractGold (cost);

        this.PlayerManager.FuseItem (item, sacrifice);

        return true;
    }

    // Energy IAP

    public bool CanBuyInfiniteEnergy () 
    {
        return PlayerManager.Player.Diamonds >= Config.EnergyInfiniteGemCost;
    }

    public bool CanBuyEnergyRefill () 
    {
        return PlayerManager.Player.Diamonds >= Config.EnergyRefillGemCost;
    }

    public bool BuyInfiniteEnergy ()
    {
        if (!CanBuyInfiniteEnergy ()) {
            return false;
        }

        // The event records energy, gems and timer before the purchase.
        var evt = new EnergyPurchaseEvent();
        evt.Init();
        evt.CurrentEnergy = GameManager.Player.CurrentEnergy;
        evt.ItemBought = "Infinite";
        evt.GemsBeforePurchase = GameManager.Player.Diamonds;
        evt.TimeUntilNextEnergy = GameManager.PlayerManager.GetTimeTillNextEnergy();
        GameManager.Get.TrackEvent("EnergyPurchase", evt, true);

        Level currentLevel = PlayerManager.LastLevel ();
        // A player with no completed level reports ID 0.
        int currentLevelID = currentLevel != null ? currentLevel.ID : 0;

        GameManager.Get.TrackFlurry("SoftCurrencyPurchases",
            new Dictionary<string, object>()
            {
                { "MaxTowerLevelCompleted", currentLevelID.ToString() },
                { "Product", "Energy Infinite" }
            }, true
            );

        if( GameManager.GoW != null )
        {
            GameManager.GoW.PurchaseWithGem(Config.EnergyInfiniteGemCost, GoWResource.Energy, 1, GoWPlace.Shop);
        }

        // Diamonds are taken only after tracking, so the event shows the balance before the
        // purchase.
        this.PlayerManager.SubtractDiamonds (Config.EnergyInfiniteGemCost);
        this.PlayerManager.StartInfiniteEnergy ();

        return true;
    }

    public bool BuyEnergyRefill () 
    {
        if (!CanBuyEnergyRefill ()) {
            return false;
        }

        var evt = new EnergyPurchaseEvent();
        evt.Init();
        evt.CurrentEnergy = GameManager.Player.CurrentEnergy;
        evt.ItemBought = "Refill";
        evt.GemsBeforePurchase = GameManager.Player.Diamonds;
        evt.TimeUntilNextEnergy = GameManager.PlayerManager.GetTimeTillNextEnergy();
        GameManager.Get.TrackEvent("EnergyPurchase", evt, true);

        Level currentLevel = PlayerManager.LastLevel ();
        int currentLevelID = currentLevel != null ? currentLevel.ID : 0;

        GameManager.Get.TrackFlurry("SoftCurrencyPurchases",
            new Dictionary<string, object>()
            {
                { "MaxTowerLevelCompleted", currentLevelID.ToString() },
                { "Product", "Energy Refill" }
            }, true
            );

        if( GameManager.GoW != null )
        {
            GameManager.GoW.PurchaseWithGem(Config.EnergyRefillGemCost, GoWResource.Energy, 1, GoWPlace.Shop);
        }

        this.PlayerManager.SubtractDiamonds (Config.EnergyRefillGemCost);
        this.PlayerManager.RefundAllEnergy ();

        return true;
    }

    // CARD SHOP
    #region card shop

    public bool CanBuyCardPack (CardPack cardPack)
    {
        // Money packs always pass, because no in-game balance is needed. An unhandled currency
        // value falls through to false.
        switch (cardPack.Currency) {

            case StoreCurrency.Gold:
                return PlayerManager.Player.Gold >= cardPack.Cost;
            case StoreCurrency.Diamonds:
                return PlayerManager.Player.Diamonds >= cardPack.Cost;
            case StoreCurrency.Money:
                return true;
        }

        return false;
    }

    public bool CanBuyCard (CardPack cardPack)
    {
        switch (cardPack.Currency) {
            
            case StoreCurrency.Gold:
                // Gold cards use the rising price from GetCardCost, while diamond cards use the
                // fixed Cost.
                return PlayerManager.Player.Gold >= GetCardCost(cardPack);
            case StoreCurrency.Diamonds:
                return PlayerManager.Player.Diamonds >= cardPack.Cost;
            case StoreCurrency.Money:
                return true;
        }
        
        return false;
    }
    
    public int GetCardCost (CardPack cardPack)
    {
        if (cardPack.Currency == StoreCurrency.Gold) {
            int count = GameManager.Player.BoughtCardPacks[cardPack.ID];
            // The price grows linearly with how many have been bought, e.g. CardsGoldCost 50 with
            // 2 already bought gives 150. The result is truncated to int.
            return (int)(Config.CardsGoldCost * (count + 1));
        }
        
        return cardPack.Cost;
    }

    public bool DidBuyCardPack (CardPack cardPack)
    {
        // Amount serves as the purchase limit. Once the bought count reaches it, the pack is
        // treated as sold out.
        return PlayerManager.Player.BoughtCardPacks [cardPack.ID] >= cardPack.Amount;
    }
    
    // Gifts 
    public bool BuyCardPack (CardPack cardPack, UnityAction<bool> onCompleted)
    {
        // When a check fails, the method returns false without invoking onCompleted.
        if(!CanBuyCardPack(cardPack) || DidBuyCardPack(cardPack)) {
            return false;
        }
        
        switch (cardPack.Currency) {
            
            case StoreCurrency.Gold:
                // Gift packs charge the fixed Cost, not the rising price from GetCardCost.
                PlayerManager.SubtractGold(cardPack.Cost);
                
                // CardID -1 marks a pack of the pack's own currency, so Amount is paid back as
                // gold rather than as hero cards.
                if( cardPack.CardID == -1 ) { // Gold
                    PlayerManager.AddGold(cardPack.Amount);
                }
                else {
                    HeroDefinition hero = GameManager.Get.HeroWithID(cardPack.CardID);
                    PlayerManager.AddHeroCard( hero, cardPack.Amount);
                }
                
                GameManager.PlayerManager.DidBuyCardPack(cardPack);

                onCompleted.Invoke(true);
                
                return true;
                
            case StoreCurrency.Diamonds:
                PlayerManager.SubtractDiamonds(cardPack.Cost);
                
                if( cardPack.CardID == -1 ) { // Diamonds
                    PlayerManager.AddDiamonds(cardPack.Amount);
                }
                else {
                    HeroDefinition hero = GameManager.Get.HeroWithID(cardPack.CardID);
                    PlayerManager.AddHeroCard( hero, cardPack.Amount);
                }
                
                GameManager.PlayerManager.DidBuyCardPack(cardPack);

                onCompleted.Invoke(true);
                
                return true;
                
            case StoreCurrency.Money:
                // Money packs are not sold through this path; the callback and the return both
                // report failure.
                onCompleted.Invoke(false);
                return false;
        }
        
        return false;

    }

    // Regular cards
    public bool BuyCard (CardPack cardPack, UnityAction<bool> onCompleted)
    {
        // When a check fails, the method returns false without invoking onCompleted.
        if(!CanBuyCard(cardPack) || DidBuyCardPack(cardPack)) {
            return false;
        }
        
        // Only gold is handled. Diamond and money cards reach the final return false without a
        // callback.
        switch (cardPack.Currency) {
            
            case StoreCurrency.Gold:
                PlayerManager.SubtractGold(GetCardCost(cardPack));
                
                if( cardPack.CardID == -1 ) { // Gold
                    PlayerManager.AddGold(cardPack.Amount);
                }
                else {
                    HeroDefinition hero = GameManager.Get.HeroWithID(cardPack.CardID);
                    // Each call grants a single hero card, whereas BuyCardPack grants Amount
                    // cards.
                    PlayerManager.AddHeroCard( hero, 1);
                }
                
                GameManager.PlayerManager.DidBuyCard(cardPack);
                
                onCompleted.Invoke(true);
                
                return true;
        }
        
        return false;
    }
    #endregion

    // BOOSTER SHOP
    #region booster shop

    public bool CanBuyBoosterProduct (BoosterProduct boosterProduct)
    {
        // A null product is rejected here, so BuyBoosterProduct can dereference it after the
        // check.
        if (boosterProduct == null) {
            return false;
        }

        return this.PlayerManager.Player.Diamonds >= boosterProduct.DiamondCost;
    }

    public bool BuyBoosterProduct (BoosterProduct boosterProduct)
    {
        if (!this.CanBuyBoosterProduct (boosterProduct)) {
            return false;
        }

        this.PlayerManager.SubtractDiamonds (boosterProduct.DiamondCost);
        // Each listed booster gets Amount. Identifiers that the booster manager does not know are
        // skipped silently, but the diamonds have already been taken.
        foreach (var id in boosterProduct.Definition.BoosterIdentifiers) {
            var def = GameManager.BoosterManager.GetBoosterDefinition (id);
            if (def != null) {
                this.PlayerManager.AddBooster (def, boosterProduct.Amount);
            }
        }

        if (this.OnBoosterPurchase != null)
            this.OnBoosterPurchase (this, boosterProduct);

        return true;
    }
    #endregion

    // Small containers

    public class PurchaseReceipt
    {
        /// <summary>
        /// PurchaseData holds the raw inner JSON string, and DataSignature holds its signature.
        /// PurchaseToken is the one field parsed out of PurchaseData.
        /// </summary>
        public string PurchaseData;
        public string DataSignature;
        public string PurchaseToken;
    }

    public class StoreArgs
    {
        public string StoreID;

        public ProductDefinition ProductDefinition;
        public PurchaseReceipt Receipt;
        public DiamondPack DiamondPack;
        public string actualCurrencyISOCode;

        /// <summary>
        /// Derived only from DiamondPack being null, so a gem purchase that had no stored pack also
        /// reports true.
        /// </summary>
        public bool IsSpecial { get { return DiamondPack == null; } }
    }
}
