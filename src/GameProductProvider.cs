/*
 * Builds and holds the store's item models: in-app diamond and special packs from Unity IAP
 * products, gold packs from a fixed table, three chests per island from chest definitions, energy
 * powerups, daily card packs and booster products. The constructor starts every array empty and
 * leaves the energy packs null. Each Load method replaces its data and then runs its completion
 * callback. Diamond loading is asynchronous: LoadDiamondPacks stores its callback and starts IAP
 * initialization, SetupBuilder registers the product ids, and OnInitialized builds the packs and
 * fires the stored callback once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Game;
using Game.Model;
using UnityEngine.Purchasing;

/// <summary>
/// Static pack row. The id orders packs and picks their icon, and amount and bonus are what the
/// buyer gets. The cost is US cents for in-app rows and a diamond price for gold rows.
/// </summary>
public class ProductDefinition
{
    public int id;
    public int amount;
    public int bonus;
    public int cost;

    public ProductDefinition(int id, int amount, int bonus, int cost)
    {
        this.id = id;
        this.amount = amount;
        this.bonus = bonus;
        this.cost = cost;
    }
}

public class GameProductProvider
{
    /// <summary>
    /// Keyed by in-app store product id. Only products listed here or in SpecialPDefinition are
    /// registered and turned into packs.
    /// </summary>
    private static readonly Dictionary<string, ProductDefinition> DiamondPDefinition = new Dictionary<string, ProductDefinition> {
        { Config.InAppItem2, new ProductDefinition(0,  300,  0,   299) },
        { Config.InAppItem3, new ProductDefinition(1, 1000, 200, 999) },
        { Config.InAppItem4, new ProductDefinition(2, 2000, 500, 1999) },
    };

    private static readonly Dictionary<string, ProductDefinition> SpecialPDefinition = new Dictionary<string, ProductDefinition>
    {
        { Config.InAppSpecial1, new ProductDefinition(0,    0,    0,    399) },
        { Config.InAppSpecial2, new ProductDefinition(1,    0,    0,    999) },
        { Config.InAppSpecial3, new ProductDefinition(2,    0,    0,   1499) }
    };

    /// <summary>
    /// Gold rows are priced in diamonds, for example 10000 gold for 500 diamonds. Array order also
    /// sets the sprite number.
    /// </summary>
    public static readonly ProductDefinition[] GoldPDefinition = new[] {
        new ProductDefinition(0,  1000,   0,   60),
        new ProductDefinition(1, 10000,   0,  500),
        new ProductDefinition(2, 100000,  0, 4500)
    };

    public static readonly ProductDefinition[] ChestPDefinition = new[] {
        new ProductDefinition(0, 0, 0,  200),
        new ProductDefinition(1, 0, 0,  400),
        new ProductDefinition(2, 0, 0, 1200)
    };

    public static readonly Rect[] ChestRects = new[] {
        new Rect(0.0f, -25.0f, 165.0f, 150f),
        new Rect(0.0f, -15.0f, 195.0f, 205f),
        new Rect(0.0f, -3.5f, 235.0f, 250f)
    };

    private readonly global::Game.Model.Definitions _definitions;
    private readonly SpriteProvider _spriteProvider;

    /// <summary>
    /// Callback waiting on Unity IAP initialization. OnInitialized runs it once and then clears it.
    /// </summary>
    private UnityAction _diamondLoadingCompleted;

    public StoreDeal goldDeal;
    public StoreDeal chestDeal;
    public StoreDeal boosterDeal;
    public StoreDeal[] diamondDeal = new StoreDeal[3];

    /// <summary>
    /// Empty arrays let screens read pack lists before any load without null checks. The energy
    /// packs stay null until LoadEnergyProducts runs.
    /// </summary>
    public GameProductProvider(global::Game.Model.Definitions definitions, SpriteProvider spriteProvider)
    {
        GoldPacks = new GoldPack[0];
        DiamondPacks = new DiamondPack[0];
        SpecialPacks = new DiamondPack[0];
        ChestProducts = new ChestProduct[0];
        RefillEnergyPack = null;
        InfiniteEnergyPack = null;
        CardPacks = new CardPack[0];
        AllBoosterProducts = new BoosterProduct[0];
        StoreBoosterProducts = new BoosterProduct[0];

        for (int i = 0; i < 3; ++i)
        {
            diamondDeal[i] = null;
        }
        
        _definitions = definitions;
        _spriteProvider = spriteProvider;
    }

    // Resource container for Gold Store Screen
    public GoldPack[] GoldPacks { get; private set; }
    // Resource container for Diamon Store Screen
    public DiamondPack[] DiamondPacks { get; private set; }
    // Resource container for Special Store Screen
    public DiamondPack[] SpecialPacks { get; private set; }
    
    // Resource container for Chest Store Screen
    public ChestProduct[] ChestProducts { get; private set; }
    // Resource container for RefillEnergy Button
    public RefillEnergy RefillEnergyPack { get; private set; }
    // Resource container for InfiniteEnergy Button
    public InfiniteEnergy InfiniteEnergyPack { get; private set; }
    // Resource container for CardPack store item
    public CardPack[] CardPacks { get; private set; }
    // Resource container for Booster store item
    public BoosterProduct[] AllBoosterProducts { get; private set; }
    // Resource container for Booster Store Screen
    public BoosterProduct[] StoreBoosterProducts { get; private set; }
    
    /// Configures a ConfigurationBuilder to support/disable in-app products
    public void SetupBuilder(UnityEngine.Purchasing.ConfigurationBuilder builder)    
    {
        // Standard diamond packs
        foreach (string id in DiamondPDefinition.Keys)
            builder.AddProduct(id, UnityEngine.Purchasing.ProductType.Consumable);

        // Special packs
        foreach (string id in SpecialPDefinition.Keys)
            builder.AddProduct(id, UnityEngine.Purchasing.ProductType.Consumable);
    }

    /// Called when in-app purchases succesfully initialized
    public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)    
    {
        string id;
        // Products arrive in store order, which need not match the table ids; the sort below
        // restores table order.
        UnityEngine.Purchasing.Product[] products = controller.products.all;

        // Scan to compute number of packs
        int jn = 0, ns = 0;
        // The first pass only counts matches so each array is sized exactly. Products found in
        // neither table are skipped in both passes.
        for (int i = 0, n = products.Length; i < n; ++i)
        {
            ProductDefinition def;
            if (DiamondPDefinition.TryGetValue(products[i].definition.id, out def))
                ++jn;
            else if (SpecialPDefinition.TryGetValue(products[i].definition.id, out def))
                ++ns;
        }
        DiamondPacks = new DiamondPack[jn];
        SpecialPacks = new DiamondPack[ns];
        // The counters are reused as write indices for the second pass.
        jn = 0;
        ns = 0;
        for (int i = 0, n = products.Length; i < n; ++i)
        {
            id = products[i].definition.id;

            ProductDefinition def;
            
            if (DiamondPDefinition.TryGetValue(id, out def))
            {
                UnityEngine.Purchasing.ProductMetadata metadata = products[i].metadata;
                DiamondPacks[jn++] = CreatePack(id, def, metadata);
            }
            else if (SpecialPDefinition.TryGetValue(id, out def))
            {
                UnityEngine.Purchasing.ProductMetadata metadata = products[i].metadata;
                SpecialPacks[ns++] = CreatePack(id, def, metadata);
            }
        }
        // Sort both
        System.Array.Sort(DiamondPacks, (x, y) => x.InAppID.CompareTo(y.InAppID));
        // Sorting by InAppID puts packs in table order, so packs arriving with ids 2 then 0 end up
        // as 0 then 2.
        System.Array.Sort(SpecialPacks, (x, y) => x.InAppID.CompareTo(y.InAppID));

        // If still waiting
        if (_diamondLoadingCompleted != null)
            _diamondLoadingCompleted();
        // Clearing the callback here means a later OnInitialized, without a new LoadDiamondPacks,
        // fires nothing.
        _diamondLoadingCompleted = null;
    }

    /// Retrieve in-app product by identifier
    public ProductDefinition GetProductByIAPID(System.String id)
    {
        ProductDefinition def;
        // Only the standard diamond table is searched. A special-pack id returns null here and
        // must go through GetSpecialByIAPID.
        if (!DiamondPDefinition.TryGetValue(id, out def))
            return null;

        return def;
    }

    /// Retrieves special by in-app product identifier
    public ProductDefinition GetSpecialByIAPID(System.String id)
    {
        ProductDefinition def;
        if (!SpecialPDefinition.TryGetValue(id, out def))
            return null;

        return def;
    }

    /// Creates Diamond Pack item with defined parameters
    private DiamondPack CreatePack(
        System.String id,
        ProductDefinition def,
        UnityEngine.Purchasing.ProductMetadata metadata)
    {
        DiamondPack pack = new DiamondPack();

        // Icon names are 1-based: definition id 0 uses "store-gems-1".
        string spriteName = string.Format("store-gems-{0}", def.id+1);

        pack.OriginalEarnedDiamondsWithoutSpecialOffer = def.amount;
        // Both base amounts start equal to the definition amount, and no special offer is applied
        // here.
        pack.OriginalEarnedDiamonds = def.amount;
        pack.EarnedDiamonds = def.amount + def.bonus;
        pack.SpecialOfferAdditionalDiamonds = 0;
        // Truncated whole percent: a 200 bonus on 1000 gives 20, and 500 on 2000 gives 25.
        pack.BonusEarnedDiamondsPercent = (int)(((float)def.bonus / (float)def.amount) * 100f);
        pack.DiamondPackIcon = _spriteProvider.SpriteForName(spriteName);
        pack.InAppID = def.id;
        pack.InAppProductIdentifier = id;
        // Price, price string, title, description and currency code come from the store's
        // localized metadata. The USD price comes from the table instead, so cost 999 gives 9.99.
        pack.InAppPrice = metadata.localizedPrice;
        pack.InAppPriceUSD = ((decimal)def.cost) / 100m;
        pack.InAppPriceString = metadata.localizedPriceString;
        pack.InAppTitle = metadata.localizedTitle;
        pack.InAppDescription = metadata.localizedDescription;
        pack.InAppCurrencyCode = metadata.isoCurrencyCode;

        return pack;
    }

    /// Loads all gold packs
    public void LoadGoldPacks(UnityEngine.Events.UnityAction onCompletion)
    {
        string spriteName;
        GoldPack pack;

        // The array is rebuilt from scratch on every call, so previous GoldPack objects are
        // dropped.
        int n = GoldPDefinition.Length;
        GoldPacks = new GoldPack[n];

        for (int i = 0; i < n; ++i)
        {
            pack = new GoldPack();
            // Static data
            int amount = GoldPDefinition[i].amount;
            int bonus = GoldPDefinition[i].bonus;
            int cost = GoldPDefinition[i].cost;
            // The sprite number follows the array index: index 0 uses "store-coins-1".
            spriteName = string.Format("store-coins-{0}", i + 1);
            
            // Assign data
            pack.OriginalEarnedGold = amount;
            pack.EarnedGold = amount + bonus;
            // Every gold row has a zero bonus, so this is 0 and EarnedGold equals the base amount.
            pack.BonusEarnedGoldPercent = (int)(((float)bonus / (float)amount) * 100f);
            pack.GoldPackIcon = _spriteProvider.SpriteForName(spriteName);
            pack.OriginalDiamondCost = cost;
            // Current and original diamond costs start equal, with no reduction.
            pack.DiamondCost = cost;
            pack.ReducedDiamondCostPercent = 0;
            pack.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");

            // Put into array
            GoldPacks[i] = pack;
        }

        if (onCompletion != null) onCompletion();
    }
    
    /// Loads all diamond packs
    public void LoadDiamondPacks(UnityEngine.Events.UnityAction onCompletion)
    {
        // Non-empty packs mean OnInitialized already ran with matching products, so the callback
        // runs at once. On this path onCompletion must not be null.
        var gotIaps = DiamondPacks.Length > 0;

        if (gotIaps)
            onCompletion();
        else
        {
            // Otherwise the callback waits for OnInitialized. A second call before that happens
            // replaces the stored callback.
            _diamondLoadingCompleted = onCompletion;
            GameManager.Store.InitializeUnityIAP();
        }
    }

    /// Loads Chest Products for specific game island
    public void LoadChestProducts(int island, UnityEngine.Events.UnityAction onCompletion)
    {
        // Always three slots on a fresh array, one per chest tier.
        ChestProducts = new ChestProduct[3];
        // Set them up
        ChestProducts[0] = GetChestProduct(Config.FirstSkullChestID + island);
        ChestProducts[1] = GetChestProduct(Config.FirstGiantChestID + island);
        ChestProducts[2] = GetChestProduct(Config.FirstEpicChestID + island);

        if (onCompletion != null) onCompletion();
    }

    /// Resets Chest Products for specific island
    public void ResetChestProducts(int island, UnityEngine.Events.UnityAction onCompletion)
    {
        // Before the first load the constructor's empty array is still in place, so a full load is
        // done instead.
        if (ChestProducts.Length == 0)
        {
            LoadChestProducts(island, onCompletion);
            return;
        }

        // The existing ChestProduct objects are updated in place, so references already held see
        // the new values.
        ResetChestProduct(ChestProducts[0], Config.FirstSkullChestID + island);
        ResetChestProduct(ChestProducts[1], Config.FirstGiantChestID + island);
        ResetChestProduct(ChestProducts[2], Config.FirstEpicChestID + island);

        if (onCompletion != null) onCompletion();
    }

    /// Gets Chest for specific island and specified chest prefab ID
    private ChestProduct GetChestProduct(int id)
    {
        // A definition must exist for this id, since InitChestProduct reads its gold and card
        // ranges.
        var chest = new ChestProduct(_definitions.ChestWithID(id));
        InitChestProduct(chest);

        return chest;
    }

    /// Initializes Chest product with specific parameters
    private void InitChestProduct(ChestProduct chest)
    {
        // The cost is the diamond value of the chest's minimum reward, using the lower end of both
        // the gold and the common-card range.
        float goldCost = chest.Definition.gold.from * Config.GoldDiamondCost +                       // Gold part of the reward
                         chest.Definition.commonCards.from * Config.CardsDiamondCost;                // Cards part of the reward

        float discount;
        // The tier is picked by id thresholds checked from the highest base down. This requires
        // epic ids to sit above giant ids, and giant ids above skull ids.
        if (chest.Definition.Identifier >= Config.FirstEpicChestID)
            discount = Config.StoreThirdChestDiscount;
        else if (chest.Definition.Identifier >= Config.FirstGiantChestID)
            discount = Config.StoreSecondChestDiscount;
        else
            discount = Config.StoreFirstChestDiscount;

        // Discounts the value, then rounds to the nearest multiple of 5. A value of 123 with a 0.2
        // discount gives 98.4, which is 19.68 fives, rounded to 20, so 100 diamonds.
        int roundedCost = Mathf.RoundToInt(goldCost * (1.0f - discount) / 5) * 5;
        
        chest.OriginalDiamondCost = roundedCost;
        chest.DiamondCost = roundedCost;
        // Current cost equals original cost and the reduction percent is zero, so
        // ChestProduct.BonusText returns null.
        chest.ReducedDiamondCostPercent = 0;
        chest.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");
    }

    /// Resets reward of the chest product
    private void ResetChestProduct(ChestProduct product, int id)
    {
        // Assign definition
        product.Definition = _definitions.ChestWithID(id);
        // Bonuses are cleared before recomputing, so the new definition does not inherit the old
        // chest's extra gold or cards.
        product.BonusGold = new Game.Container.IntRange(0, 0);
        product.BonusCommonCards = new Game.Container.IntRange(0, 0);

        // Init anew
        InitChestProduct(product);
    }

    /// Load packs for refilling energy
    public void LoadEnergyProducts()
    {
        // Both energy products are recreated on each call and only receive the gem icon; their
        // name and price come from their own classes.
        RefillEnergyPack = new RefillEnergy();
        RefillEnergyPack.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");

        InfiniteEnergyPack = new InfiniteEnergy();
        InfiniteEnergyPack.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");
    }

    /// Loads all cards packs
    public void LoadCardPacks()
    {
        // Expired daily packs are reset before the card ids below are read.
        if (GameManager.PlayerManager.CardPacksExpired(GameManager.CurrentUTCTime))
        {
            GameManager.PlayerManager.ResetCardPacks();
        }

        // Zero-based team level: team level 1 becomes 0.
        int level = GameManager.Player.Team.Level - 1;
        CardPacks = new CardPack[3];
        
        for (int i = 0; i < 3; ++i)
        {
            var pack = new CardPack();

            pack.ID = i;
            pack.CardID = GameManager.Player.DailyCardIDs[i];

            // The amount grows with slot and level and is rounded to a multiple of 5. At team
            // level 3 (level 2), the slots give 6/5, 12/5 and 18/5 fives, which round to 5, 10 and
            // 20 cards.
            pack.Amount = Mathf.RoundToInt((i + 1) * (level + 4) / 5.0f) * 5;
            pack.Currency = StoreCurrency.Gold;
            // A card id of -1 marks an empty slot, which costs 0.
            if (pack.CardID == -1)
            {
                pack.Cost = 0;
            }
            else
            {
                // The gold price is the per-card gold cost times the amount, raised by the
                // configured increase and rounded to a whole number.
                pack.Cost = Mathf.RoundToInt(Config.CardsGoldCost * pack.Amount * (1 + Config.CardCostIncrease));
            }
            
            pack.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");
            pack.GoldCostIcon = _spriteProvider.SpriteForName("menu-top-coin-icon");

            CardPacks[i] = pack;
        }

        // If the third slot is not empty, it switches to diamonds. Its price is recomputed from
        // CardsDiamondCost and floored to a multiple of 5.
        if (CardPacks[2].CardID != -1)
        {
            CardPacks[2].Currency = StoreCurrency.Diamonds;
            CardPacks[2].Cost = Mathf.FloorToInt(Config.CardsDiamondCost * CardPacks[2].Amount * (1 + Config.CardCostIncrease) / 5.0f) * 5;
        }
        
        // Detect empty pack
        int emptyIndex = -1;
        // Only the first empty slot is found and moved to the front. Pack IDs keep their original
        // slot numbers.
        for (int i = 0; i < 3; ++i)
        {
            if (CardPacks[i].CardID == -1)
            {
                emptyIndex = i;
                break;
            }
        }
        
        // Swap with empty item
        if (emptyIndex != -1)
        {
            Utils.Swap(CardPacks, 0, emptyIndex);
        }
    }

    /// Loads all Booster Products
    public void LoadBoosterProducts(UnityEngine.Events.UnityAction onCompletion)
    {
        // The store list keeps only definitions flagged VisibleInStore, while AllBoosterProducts
        // keeps every valid one. Both lists hold the same objects.
        Game.Model.BoosterProductPackDefinition[] boosterProductPackDefinitions = GameManager.Get.AllBoosterProductPackDefinitions();
        List<BoosterProduct> allProducts = new List<BoosterProduct>(boosterProductPackDefinitions.Length);
        List<BoosterProduct> storeProducts = new List<BoosterProduct>(allProducts.Count);

        foreach (Game.Model.BoosterProductPackDefinition boosterProductPackDefinition in boosterProductPackDefinitions)
        {
            AddBoosterProduct(allProducts, storeProducts, boosterProductPackDefinition);
        }
        // Store order is by amount, then by diamond cost, both ascending.
        storeProducts.Sort(SortBoosterProduct);

        AllBoosterProducts = allProducts.ToArray();
        StoreBoosterProducts = storeProducts.ToArray();

        if (onCompletion != null) onCompletion();
    }

    /// <summary>
    /// Returns a negative, zero or positive difference. List.Sort is unstable, so products equal in
    /// both keys may come out in any order.
    /// </summary>
    protected int SortBoosterProduct(BoosterProduct a, BoosterProduct b)
    {
        int c = a.Amount - b.Amount;
        if (c != 0)
        {
            return c;
        }

        int d = a.DiamondCost - b.DiamondCost;
        if (d != 0)
        {
            return d;
        }

        return 0;
    }

    protected void AddBoosterProduct(IList<BoosterProduct> products, IList<BoosterProduct> storeProducts, Game.Model.BoosterProductPackDefinition boosterProductDef)
    {
        // A null definition or an amount below 1 produces no product at all.
        if (boosterProductDef == null || boosterProductDef.Amount < 1) return;

        BoosterProduct product = new BoosterProduct(boosterProductDef);
        float cost = boosterProductDef.GemCost;

        product.Amount = boosterProductDef.Amount;
        product.OriginalAmount = boosterProductDef.Amount;
        // The gem cost is rounded to whole diamonds. Original and current cost start equal, with
        // no reduction.
        product.OriginalDiamondCost = Mathf.RoundToInt(cost);
        product.DiamondCost = product.OriginalDiamondCost;
        product.ReducedDiamondCostPercent = 0;

        product.DiamondCostIcon = _spriteProvider.SpriteForName("menu-top-gem-icon");

        products.Add(product);

        if (boosterProductDef.VisibleInStore)
        {
            storeProducts.Add(product);
        }
    }

    /// Gets booster a good unique product for this booster if it exists.
    public Game.Model.BoosterProduct GetBoosterUniqueProduct( int boosterId )
    {
        // Searches all products, including ones hidden from the store, for the first single-unit
        // pack of exactly this one booster. Before LoadBoosterProducts the array is empty, so the
        // result is null.
        foreach (Game.Model.BoosterProduct boosterProduct in AllBoosterProducts)
        {
            if (boosterProduct.Amount == 1 && boosterProduct.Definition.BoosterIdentifiers.Length == 1 && boosterProduct.Definition.BoosterIdentifiers[0] == boosterId)
            {
                return boosterProduct;
            }
        }

        return null;
    }
}
