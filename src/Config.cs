using System;
using System.Collections.Generic;
using System.IO;
using Game.Settings;

/// <summary>
/// Static tuning data. Level ids are 1-based with eight levels to an island; the tutorial levels
/// are 10000 to 10002. Chest ids run per island: each kind owns a block of 1000 ids and the chest
/// for island n (1-based) is the first id of its block plus n - 1. The spin wheel table asks for
/// the 2000, 9000 and 10000 blocks by number. Upgrade tables hold a row per card level (0 to 20)
/// and a column per Quality (Common, Rare, Epic, Legendary); heroes read column 0.
/// </summary>
public static class Config
{
    /// <summary>
    /// One team level: its number and the experience needed to reach it from the level below.
    /// </summary>
    public class TeamLevel
    {
        public int level;
        public int experience;
    }

    private const int MaxCardLevel = 20;
    private const int QualityCount = 4;

    // Board

    public const int TileSizeX = 1;
    public const int TileSizeY = 1;
    public const float TileFallSpeed = 10f;
    public static bool ZoomEnabled = false;
    public const int StaticChildren = 2;
    public const int ComboBasic = 3;
    public const int ComboNice = 5;
    public const int ComboAwesome = 8;
    public const int ComboEpic = 12;
    public const int MaxStoneMultiplier = 7;

    // Levels, islands and tutorial

    public const int NumIslands = 5;
    public const int NumLevelPerIsland = 8;
    public const int IslandStarRequirement = 16;
    public const int TutorialMinLevel = 10000;
    public const int TutorialLevels = 3;
    // The story and the three tutorial levels are steps 0 to 3; the last level's win adds 3 more
    // (Battle.EndTutorialStep) and the map's menu intro the last.
    public const int MaxTutorialStep = 8;
    public const int LevelTutorialSteps = 3;
    public const int IntroduceFirstItem = 3;
    public const int IntroduceSpinWheel = 4;
    public const int UnlockCardPacksLevel = 6;
    public const int RateUsLevel = 10;
    public const int DiamondsUnlockIsland = 50;
    public const int DiamondsUnlockIslandMultiplier = 10;
    public const int EnableWinStreakMinGameLevelID = 9;
    public const double DailyLoginHiddenHours = 24;
    public const float CharacterDialogWait = 1f;

    public static string AssetStringForIsland(int island)
    {
        return "IslandAssets" + island;
    }

    // Heroes, items and cards

    public const int NumberOfHeroes = 12;
    public const int NumberOfItems = 12;
    public const int MaxHeroesPerColor = 2;
    public const int HeroSpecialStoneUnlockLevel = 5;
    public const int MaxSpecialStoneLevel = 4;
    public const int NewAvatarEach = 5;
    public const int FirstDragonID = 100;

    public static readonly TeamLevel[] TeamLevels = BuildTeamLevels(20);

    /// <summary>
    /// Cards to go from a level to the next; row 0 is the single card that unlocks a card. Rarer
    /// qualities need fewer cards.
    /// </summary>
    public static readonly int[][] UpgradeCardsRequired = LevelTable((level, quality) => level == 0 ? 1 : Math.Max(1, (4 * level) >> quality));
    public static readonly int[][] UpgradeGoldRequired = LevelTable((level, quality) => 100 * level * (quality + 1));
    public static readonly int[] FuseCost = BuildFuseCost();
    public static readonly float[] FuseRarityModifier = { 1f, 1.5f, 2f, 3f };

    public const int CardsGoldCost = 20;
    public const int CardsDiamondCost = 2;
    public const float GoldDiamondCost = 0.01f;
    public const float CardCostIncrease = 0.25f;

    // Chests

    public const int FirstKeyChestID = 0;
    public const int FirstPouchChestID = 1000;
    public const int FirstSkullChestID = 2000;
    public const int FirstGiantChestID = 3000;
    public const int FirstEpicChestID = 4000;
    public const int FirstWoodChestID = 5000;
    public const int FirstSilverChestID = 6000;
    public const int FirstGoldChestID = 7000;
    public const int FreePouchChestID = 8000;
    public const int FirstSpinwheelChestID = 9000;
    public const int FirstSpinwheel2xChestID = 10000;
    public const int DailyLoginSpecialChestID = FirstEpicChestID;
    public const int MaxNumberOfTimeChests = 4;
    public const float StoreFirstChestDiscount = 0.1f;
    public const float StoreSecondChestDiscount = 0.2f;
    public const float StoreThirdChestDiscount = 0.3f;

    // Energy and currency

    public const int StartGold = 500;
    public const int StartDiamonds = 100;
    public const int StartEnergy = 20;
    public const int MaxGold = 1000000;
    public const int LevelUpEnergy = 1;
    public const int LevelUpDiamonds = 10;
    /// <summary>
    /// Team damage grows linearly: 1 + (level - 1) × 0.1.
    /// </summary>
    public const float LevelUpMultiplier = 0.1f;
    public const int EnergyRefillGemCost = 10;
    public const int EnergyInfiniteGemCost = 50;
    public const int ReviveGemCost = 10;
    public const int SecondsEnergyInfinite = 2 * 3600;
    public const double SecondsPerEnergy = 600;

    // Daily login, pouch and offers (seconds)

    public const double DailyUnlockTimeInSeconds = 24 * 3600;
    public const double DailyDeadlineInSeconds = 7 * 24 * 3600;
    public const double FreePouchUnlockSeconds = 4 * 3600;
    public const int DailyLoginHeroID = 12;
    public const int DailyDiamondReward = 10;
    public const int DailyKeysReward = 5;
    public const int DailyBoosterReward = 1;
    /// <summary>
    /// Teeth come with gifts 1, 3 and the master gift.
    /// </summary>
    public const string DailyDragonTeeth = "3";
    public const long SpecialOfferDuration = 24 * 3600;
    public const int SpecialOfferGems = 500;

    /// <summary>
    /// Gold for the daily coin gift; the island index is 0-based.
    /// </summary>
    public static int DailyCoinRewardFunction(int islandIndex)
    {
        return 100 * (islandIndex + 1);
    }

    // Boosters, spin wheel and win streak

    public static readonly int[] ActiveBoosters = { 1, 2, 3 };
    public static readonly int[] BoosterMinTileGeneratorIndex = { 5, 15, 25 };
    public static readonly int[] BoosterMaxTileGeneratorIndex = { 10, 20, 30 };
    public const int BoosterMinSpaceBetweenTileGeneration = 3;
    public static readonly SpinWheelReward[] BoosterFeatureRelatedSpinWheelReward =
    {
        new SpinWheelReward((int)SpinWheelReward.RewardType.Gold, 50, 16, true)
    };
    public static readonly SpinWheelReward[][] SpinWheelRewards = BuildSpinWheelRewards();
    public const int WinStreakMaxLevel = 3;
    public static readonly int[][] WinStreakFreeBoosters = { new[] { 1 }, new[] { 1, 2 }, new[] { 1, 2, 3 } };
    public static readonly float[] WinStreakGoldMultiplier = { 1.1f, 1.2f, 1.3f };
    public const float BonusWaveCoinMultiplier = 1.5f;

    // UI timing (seconds)

    public const float FlyingKeyOffset = 0.1f;
    public const float FlyingResourceOffset = 0.05f;

    // Store product ids

    public const string InAppItem2 = "gems2";
    public const string InAppItem3 = "gems3";
    public const string InAppItem4 = "gems4";
    public const string InAppSpecial1 = "special1";
    public const string InAppSpecial2 = "special2";
    public const string InAppSpecial3 = "special3";

    // Data paths (under Resources) and services on this machine

    public const string HeroDatabasePath = "Database/Heroes";
    public const string ItemDatabasePath = "Database/Items";
    public const string MonsterDatabasePath = "Database/Monsters";
    public const string ChestDatabasePath = "Database/Chests";

    /// <summary>
    /// The online settings file: GAME_SETTINGS_URL when set, otherwise
    /// Resources/OnlineSettings.json beside the program.
    /// </summary>
    public static readonly string KilooSettingsURL = Environment.GetEnvironmentVariable("GAME_SETTINGS_URL")
        ?? new Uri(Path.Combine(AppContext.BaseDirectory, "Resources", "OnlineSettings.json")).AbsoluteUri;
    public const string KilooPurchaseValidationURL = "http://127.0.0.1/validate";
    public const string EventLogURL = "http://127.0.0.1/log";
    public const string BugReportURL = "http://127.0.0.1:5000";
    public const string KilooNotificationsURL = "http://127.0.0.1/notifications";
    public const string KilooPrivacyPolicy = "http://127.0.0.1/privacy";
    public const string RateURL = "http://127.0.0.1/rate";
    public const string KilooIdentifier = "game";
    public const double KilooClearCacheAfter = 7 * 24 * 3600;
    public const string FlurryKeyIOS = "flurry-ios";
    public const string FlurryKeyAndroid = "flurry-android";

    /// <summary>
    /// Age of consent by device country; countries not listed use 13.
    /// </summary>
    public static readonly Dictionary<string, int> CoppaAge = new Dictionary<string, int>
    {
        { "AT", 14 }, { "BG", 14 }, { "CY", 14 }, { "CZ", 15 }, { "DE", 16 }, { "ES", 14 }, { "FR", 15 },
        { "GR", 15 }, { "HR", 16 }, { "HU", 16 }, { "IE", 16 }, { "IT", 14 }, { "LT", 14 }, { "LU", 16 },
        { "NL", 16 }, { "PL", 16 }, { "RO", 16 }, { "SI", 15 }, { "SK", 16 }
    };

    private static TeamLevel[] BuildTeamLevels(int count)
    {
        var levels = new TeamLevel[count];
        for (int i = 0; i < count; i++)
        {
            levels[i] = new TeamLevel { level = i + 1, experience = 100 * i };
        }
        return levels;
    }

    private static int[][] LevelTable(Func<int, int, int> cell)
    {
        var table = new int[MaxCardLevel + 1][];
        for (int level = 0; level < table.Length; level++)
        {
            table[level] = new int[QualityCount];
            for (int quality = 0; quality < QualityCount; quality++)
            {
                table[level][quality] = cell(level, quality);
            }
        }
        return table;
    }

    /// <summary>
    /// Gold to fuse an item, indexed by item level - 1.
    /// </summary>
    private static int[] BuildFuseCost()
    {
        var cost = new int[MaxCardLevel];
        for (int i = 0; i < cost.Length; i++)
        {
            cost[i] = 50 * (i + 1);
        }
        return cost;
    }

    /// <summary>
    /// One wheel of six slots per island: gold, 5 diamonds, 5 energy, a booster, 10 diamonds and a
    /// chest from the 2000 block. The gold slot grows by 5 per island.
    /// </summary>
    private static SpinWheelReward[][] BuildSpinWheelRewards()
    {
        var rewards = new SpinWheelReward[NumIslands][];
        for (int i = 0; i < NumIslands; i++)
        {
            rewards[i] = new[]
            {
                new SpinWheelReward((int)SpinWheelReward.RewardType.Gold, 10 + 5 * i, 20, true),
                new SpinWheelReward((int)SpinWheelReward.RewardType.Diamonds, 5, 16, true),
                new SpinWheelReward((int)SpinWheelReward.RewardType.Energy, 5, 16, false),
                new SpinWheelReward((int)SpinWheelReward.RewardType.Booster, 1, 16, true),
                new SpinWheelReward((int)SpinWheelReward.RewardType.Diamonds, 10, 16, true),
                new SpinWheelReward((int)SpinWheelReward.RewardType.Chest, FirstSkullChestID, 16, false),
            };
        }
        return rewards;
    }
}
