/*
 * Declares the default game settings that the Newtonsoft JSON serializer maps to and from. A root
 * GeneralSettings object holds URLs, numeric config values, a store special offer, hero, item and
 * chest definition arrays, bonus-wave multipliers and a table of spin-wheel reward rows. Defaults
 * live in field initializers, so an object built with no JSON already carries values. For types
 * built through a parameterless constructor, a JSON document only needs the keys it changes. Each
 * type is also marked Serializable, so the binary formatter can copy every field, readonly ones
 * included. Nothing here reads files or picks rewards; these types only hold data.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Game.Model;
using Newtonsoft.Json;

namespace Game.Settings
{
    /// <summary>
    /// Holds the log endpoints; both start as the same global Config.EventLogURL value until JSON
    /// supplies others.
    /// </summary>
    [Serializable]
	public class Urls
	{
		/// <summary>
		/// The global:: prefix is needed because, inside this namespace, plain Config would resolve
		/// to the Game.Settings.Config class below instead.
		/// </summary>
		[JsonProperty]
		public readonly string log = global::Config.EventLogURL;

		/// <summary>
		/// A hyphen is not allowed in a C# identifier, so the JSON key log-debug is mapped onto
		/// this underscored field by PropertyName.
		/// </summary>
		[JsonProperty(PropertyName = "log-debug")]
		public readonly string log_debug = global::Config.EventLogURL;
	}

    /// <summary>
    /// Numeric game values with defaults in their initializers; each JSON key is the field name,
    /// since none sets PropertyName. The float fields take fractional JSON numbers, while the int
    /// fields expect whole ones.
    /// </summary>
    [Serializable]
	public class Config
	{
		/// <summary>
		/// Float default 0.1, kept when the loaded JSON has no DeathFactor key.
		/// </summary>
		[JsonProperty]
		public readonly float DeathFactor = 0.1f;

		/// <summary>
		/// Float default 1.5; like every field in this class it is readonly, so nothing outside
		/// construction and deserialization can change it.
		/// </summary>
		[JsonProperty]
		public readonly float CritFactor = 1.5f;

		/// <summary>
		/// Whole-number default 2, stored as int unlike the float factors around it.
		/// </summary>
		[JsonProperty]
		public readonly int HeroDieDiminishingReturns = 2;

		/// <summary>
		/// Float default 0.66; the f suffix keeps it single precision.
		/// </summary>
		[JsonProperty]
		public readonly float HeroDieHealthDividend = 0.66f;

		/// <summary>
		/// Int default 500.
		/// </summary>
		[JsonProperty]
		public readonly int HeroSelectionCap = 500;

        /// <summary>
        /// Int default 1.
        /// </summary>
        [JsonProperty]
        public readonly int DefaultKeys = 1;

        /// <summary>
        /// Int default 5.
        /// </summary>
        [JsonProperty]
        public readonly int DefaultGold = 5;
        
        /// <summary>
        /// Int default 600.
        /// </summary>
        [JsonProperty]
        public readonly int SpinWheelTimer = 600;

        /// <summary>
        /// Float default 0.15.
        /// </summary>
        [JsonProperty]
        public readonly float ChestUnlockPerMinute = 0.15f;
	}

    /// <summary>
    /// One slot of a spin-wheel row: the reward kind, an amount, a weight and the canDouble flag.
    /// The GeneralSettings table builds every slot through the constructor, passing the kind as a
    /// plain int.
    /// </summary>
    [Serializable]
	public class SpinWheelReward
	{
        /// <summary>
        /// Member order fixes the numbers the constructor casts from: Invalid 0, Gold 1, Diamonds
        /// 2, Cards 3, Chest 4, Energy 5, Booster 6. Reordering or inserting members changes what
        /// the int codes in the reward table mean.
        /// </summary>
        public enum RewardType
        {
            Invalid,
            Gold,
            Diamonds,
            Cards,
            Chest,
            Energy,
            Booster
        };

        /// <summary>
        /// The only constructor, so every instance made in code goes through it; its parameter
        /// names match the JSON keys of the fields it sets.
        /// </summary>
        public SpinWheelReward(int type, int amount, int prob, bool canDouble)
		{
			// The cast does no range check: 4 becomes Chest, while an int such as 9 is stored as
			// an unnamed RewardType value without any exception.
			this.type = (RewardType) type;
			this.amount = amount;
			this.prob = prob;
            this.canDouble = canDouble;
		}

        /// <summary>
        /// Json.NET writes this enum as its number by default.
        /// </summary>
        [JsonProperty]
		public RewardType type;					
        
        /// <summary>
        /// How much of the reward kind the slot gives; the table below uses values from 5 to 2000.
        /// </summary>
        [JsonProperty]
        public int amount = -1;

        /// <summary>
        /// Weight of this slot within its row; in the table below every row's weights add to 20 + 5
        /// x 16 = 100.
        /// </summary>
        [JsonProperty]
		public int prob = 15;

        /// <summary>
        /// In the table this is false only for the type-4 and type-5 slots; every Gold and Diamonds
        /// slot has it true.
        /// </summary>
        [JsonProperty]
        public bool canDouble = true;
	};

    /// <summary>
    /// One store special offer, each field readonly with a default; isActive has no initializer, so
    /// it is false unless the JSON sets it.
    /// </summary>
    [Serializable]
    public class StoreSpecial
    {
        [JsonProperty]
        public readonly bool isActive;

        /// <summary>
        /// Kept as a plain string key with default special_offer; nothing in this class resolves
        /// it.
        /// </summary>
        [JsonProperty]
        public readonly string titleKey = "special_offer";

        /// <summary>
        /// Int default 0, while rewardGems below defaults to 500.
        /// </summary>
        [JsonProperty]
        public readonly int rewardGold = 0;

        /// <summary>
        /// Int default 1.
        /// </summary>
        [JsonProperty]
        public readonly int pricingTier = 1;

        /// <summary>
        /// A string such as -50%, kept as text; no numeric discount is derived from it here, so
        /// editing it changes no amount in this class.
        /// </summary>
        [JsonProperty]
        public readonly string reducedBy = "-50%";

        /// <summary>
        /// Int ID, default 4.
        /// </summary>
        [JsonProperty]
        public readonly int rewardChestID = 4;

        [JsonProperty]
        public readonly int rewardGems = 500;    
    };

    /// <summary>
    /// Root settings object: its top-level JSON keys are the field names, except rewards. Nested
    /// objects are created by initializers, so urls, cfg and special are non-null on a default
    /// instance.
    /// </summary>
    [Serializable]
	public class GeneralSettings
	{
		/// <summary>
		/// Built with its defaults, so both URL fields hold a value even when the JSON omits urls.
		/// </summary>
		[JsonProperty]
		public readonly Urls urls = new Urls();

		/// <summary>
		/// Built with Config defaults, so each numeric value exists before any JSON is applied.
		/// </summary>
		[JsonProperty]
		public readonly Config cfg = new Config();

		/// <summary>
		/// No initializer: heroes, items and chests stay null until JSON supplies them, so readers
		/// must handle null rather than an empty array.
		/// </summary>
		[JsonProperty]
		public readonly HeroDefinition[] heroes;

		[JsonProperty]
		public readonly ItemDefinition[] items;

		[JsonProperty]
		public readonly ChestDefinition[] chests;

        /// <summary>
        /// Built with StoreSpecial defaults, so isActive starts false.
        /// </summary>
        [JsonProperty]
        public readonly StoreSpecial special = new StoreSpecial();

        /// <summary>
        /// Unlike most fields here, these three multipliers are not readonly, so other code may
        /// reassign them after loading; defaults are 1, 2 and 20.
        /// </summary>
        [JsonProperty]
        public int BonusWaveChipExtraMultiplier = 1;

        [JsonProperty]
        public int BonusWaveSpecialStoneMultiplier = 2;

        [JsonProperty]
        public  int BonusWaveLiveMultiplier = 20;
        
        /// <summary>
        /// Spin-wheel table under the JSON key rewards: 32 rows of six slots, indexed as
        /// _rewards[row][slot]. Every row is slot 0 Gold weight 20, then Diamonds 5, Energy 5,
        /// Gold, Diamonds 10 and Chest 2000, each weight 16. Only the two Gold amounts change
        /// between rows. The first rises 10, 15, 20 up to 45; the fourth climbs from 30 in row 0 to
        /// 155 in row 31, mostly by 5, with some values repeated, such as 60 in rows 7 and 8.
        /// </summary>
        [JsonProperty(PropertyName="rewards")]
		public readonly SpinWheelReward[][] _rewards = new SpinWheelReward[][]
		{
			new []
			{
				new SpinWheelReward(type: 1, amount: 10, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
				new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 30, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
				new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 10, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 35, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 10, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 40, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 15, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 40, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 15, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 45, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 15, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 50, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 15, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 55, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 20, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 60, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 20, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 60, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 20, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 65, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 20, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 70, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 25, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 75, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 25, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 80, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 25, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 80, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 25, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 85, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 30, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 90, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 30, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 95, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 30, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 100, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 30, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 100, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 35, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 105, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 35, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 110, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 35, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 115, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 35, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 120, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 40, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 120, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 40, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 125, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 40, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 130, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 40, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 135, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 40, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 140, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 45, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 140, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 45, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 145, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 45, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 150, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},
			new []
			{
				new SpinWheelReward(type: 1, amount: 45, prob: 20, canDouble: true),
				new SpinWheelReward(type: 2, amount: 5, prob: 16, canDouble: true),
                new SpinWheelReward(type: 5, amount: 5, prob: 16, canDouble: false),
				new SpinWheelReward(type: 1, amount: 155, prob: 16, canDouble: true),
				new SpinWheelReward(type: 2, amount: 10, prob: 16, canDouble: true),
                new SpinWheelReward(type: 4, amount: 2000, prob: 16, canDouble: false),
			},

		};
	}	
}
