/*
 * Describes one kind of reward chest as loaded from data: unlock time, key cost, gold and diamond
 * ranges, card count ranges per rarity, drop percentages and asset names. Values are read through
 * getter properties. The four sprites are fetched from the content manager by iconName (plain, or
 * with -top, -bottom and -light suffixes) on first access and then kept. DefinitionDatabase finds
 * chests through Identifier, and ThisIsTerrible derives a copy whose common card count is fixed to
 * one end of its range.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using Game.Container;

namespace Game.Model{ 
    [System.Serializable]
    public class ChestDefinition : DefinitionDatabaseIndexable
    {
        #region Constants

        #endregion
        #region Fields

        /// <summary>
        /// Backing field for Identifier. It is public, so it can be written directly as well as
        /// through the property.
        /// </summary>
        [SerializeField, JsonProperty]
		public int _identifier;
		[SerializeField, JsonProperty]
        private int _secondsToUnlock;
        [SerializeField, JsonProperty]
        private int _keysToOpen;
        [SerializeField, JsonProperty]
        private IntRange _gold;
		[SerializeField, JsonProperty]
		private IntRange _diamonds;
        [SerializeField, JsonProperty]
        private IntRange _commonCards;
		[SerializeField, JsonProperty]
		private IntRange _rareCards;
		[SerializeField, JsonProperty]
		private IntRange _epicCards;
		[SerializeField, JsonProperty]
		private IntRange _legendaryCards;
		/// <summary>
		/// The four percentage fields are plain floats, and no range is enforced on them here.
		/// </summary>
		[SerializeField, JsonProperty]
		private float _diamondsPerc;
		[SerializeField, JsonProperty]
		private float _rarePerc;
		[SerializeField, JsonProperty]
		private float _epicPerc;
		[SerializeField, JsonProperty]
		private float _legendaryPerc;
		[SerializeField, JsonProperty]
		private int _numCommonCards;
        [SerializeField, JsonProperty]
        private int _numRareCards;
        [SerializeField, JsonProperty]
        private int _numEpicCards;
        [SerializeField, JsonProperty]
        private int _numLegendaryCards;
        [SerializeField, JsonProperty]
        private string _fileName = string.Empty;
		[SerializeField, JsonProperty]
        private string _iconName = string.Empty;
        [SerializeField, JsonProperty]
        private string _name = string.Empty;
        [SerializeField, JsonProperty]
        private string _description = string.Empty;
        /// <summary>
        /// Stored as an int; the scaled property treats only the value 1 as true and every other
        /// value as false.
        /// </summary>
        [SerializeField, JsonProperty]
        private int _scaled;

        /// <summary>
        /// Sprite caches filled lazily by the icon properties. They carry neither SerializeField
        /// nor JsonProperty.
        /// </summary>
        private Sprite icon;
        private Sprite iconTop;
        private Sprite iconBottom;
        private Sprite iconLight;
        #endregion

        #region Properties
        public int Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                _identifier = value;
            }
        }

        public string fileName                  { get { return _fileName; } }
        public string iconName                  { get { return _iconName; } }
        public string name                      { get { return _name; } }
        public string description               { get { return _description; } }
        public int secondsToUnlock              { get { return _secondsToUnlock; } }
        public int keysToOpen                   { get { return _keysToOpen; } }
        public IntRange gold                    { get { return _gold; } }
        public IntRange diamonds                { get { return _diamonds; } }
        public IntRange commonCards             { get { return _commonCards; } }
        public IntRange rareCards               { get { return _rareCards; } }
        public IntRange epicCards               { get { return _epicCards; } }
        public IntRange legendaryCards          { get { return _legendaryCards; } }
        public float diamondsPerc               { get { return _diamondsPerc; } }
        public float rarePerc                   { get { return _rarePerc; } }
        public float epicPerc                   { get { return _epicPerc; } }
        public float legendaryPerc              { get { return _legendaryPerc; } }
        public int numCommonCards               { get { return _numCommonCards; } }
        public int numRareCards                 { get { return _numRareCards; } }
        public int numEpicCards                 { get { return _numEpicCards; } }
        public int numLegendaryCards            { get { return _numLegendaryCards; } }

        public bool scaled                { get { return _scaled == 1; } }
        public Sprite Icon
        {
            get
            {
                // Unity's object truth test is false for a null or destroyed sprite, so a lookup
                // that found nothing is retried on every access instead of being cached.
                if (!icon)
                {
                    icon = GameManager.GetContent.GetSprite(iconName);
                }
                return icon;
            }
        }

        public Sprite IconTop
        {
            get
            {
                if (!iconTop)
                {
                    // Variant sprites reuse iconName with a fixed suffix: an iconName of "x" loads
                    // "x-top".
                    iconTop = GameManager.GetContent.GetSprite(iconName + "-top");
                }
                return iconTop;
            }
        }

        public Sprite IconBottom
        {
            get
            {
                if (!iconBottom)
                {
                    iconBottom = GameManager.GetContent.GetSprite(iconName + "-bottom");
                }
                return iconBottom;
            }
        }

        public Sprite IconLight
        {
            get
            {
                if (!iconLight)
                {
                    iconLight = GameManager.GetContent.GetSprite(iconName + "-light");
                }
                return iconLight;
            }
        }

        #endregion
        #region Methods

        public ChestDefinition Clone()
        {
            // Returns whatever the Copy extension yields. ThisIsTerrible edits the result of this
            // call rather than this instance directly.
            return this.Copy();
        }

        public override string ToString()
        {
            return string.Format("ChestDefinition: {0} ({1})", name, fileName);
        }

        public ChestDefinition GetScaled()
        {
            // Returns the same instance unchanged; no scaling is applied here.
            return this;
        }

        /// <summary>
        /// Collapses the copy's common card range to a single value. With commonCards 2..5, passing
        /// true gives 5..5 and false gives 2..2. All other fields stay as Clone produced them.
        /// </summary>
        public ChestDefinition ThisIsTerrible(bool to)
        {
            ChestDefinition def = Clone();
            if (to)
            {
                def._commonCards = new IntRange(commonCards.to, commonCards.to);
            }
            else
            {
                def._commonCards = new IntRange(commonCards.from, commonCards.from);
            }
            return def;
        }

        #endregion
    }
}
