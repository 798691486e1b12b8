/*
 * Holds one hero's data as read from JSON: identity and asset names, gem colour, death and special
 * counters, the gem type for its special, and a table of per-level stats. Every field is private
 * behind a read-only property, except the identifier, which Identifier also lets callers set for
 * DefinitionDatabase lookups. Fields carry both SerializeField and JsonProperty, so the same names
 * serve Unity serialization and Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Spine;
using UnityEngine;

namespace Game.Model
{   
	[System.Serializable]
	public class HeroDefinition : DefinitionDatabaseIndexable
	{
        /// <summary>
        /// One row of the stat table; level names the level the row applies to, and nothing here
        /// checks order or gaps across rows.
        /// </summary>
        [System.Serializable]
        public class Level
        {
            [SerializeField, JsonProperty] private int _level = 0;
            [SerializeField, JsonProperty] private int _health;
            [SerializeField, JsonProperty] private float _crit = 0.0f;
            [SerializeField, JsonProperty] private int _attackPower = 0;
            [SerializeField, JsonProperty] private int _healingPower = 0;

            public int level { get { return _level; } }
            public int health { get { return _health; } }
            public float crit { get { return _crit; } }
            public int attackPower { get { return _attackPower; } }
            public int healingPower { get { return _healingPower; } }
        }
       
        #region Constants

        #endregion
        #region Fields
        [SerializeField, JsonProperty]
        public int _identifier = 0;
        [SerializeField, JsonProperty]
        private StoneColor _color;
        [SerializeField, JsonProperty]
        private string _fileName = string.Empty;
        [SerializeField, JsonProperty]
        private string _prefab = string.Empty;
        [SerializeField, JsonProperty]
        private string _name = string.Empty;
        [SerializeField, JsonProperty]
        private string _description = string.Empty;
        [SerializeField, JsonProperty]
        private int _deathCount = 0;
        /// <summary>
        /// Starts at 12 on a new instance, so data that omits it keeps that value.
        /// </summary>
        [SerializeField, JsonProperty]
        private int _specialCount = 12;
        [SerializeField, JsonProperty]
        private StoneType _specialGem;
        /// <summary>
        /// Starts as an empty array, so levels is not null when the data leaves it out.
        /// </summary>
        [SerializeField, JsonProperty]
        private Level[] _levels = new Level[0];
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

        public string fileName              { get { return _fileName; } }
        public string prefab                { get { return _prefab; } }
        public string name                  { get { return _name; } }
        public string description           { get { return _description; } }
        public StoneColor color             { get { return _color; } }
        public int deathCount               { get { return _deathCount; } }
        public int specialCount             { get { return _specialCount; } }
        public StoneType specialGem         { get { return _specialGem; } }
        public Level[] levels               { get { return _levels; } }
        #endregion

        #region Methods

        public override string ToString()
		{
			// Prints name and prefab, while ItemDefinition prints name and fileName.
			return string.Format("HeroDefinition: {0} ({1})", name, prefab);
		}
		#endregion
	}
}
