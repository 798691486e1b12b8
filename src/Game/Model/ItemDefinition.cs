/*
 * Holds one item's data: identifier, asset and icon names, display name and description, a quality
 * grade, and a per-level stat table shaped like the hero's. Properties are read-only apart from
 * Identifier. The icon sprite is fetched from the content manager by iconName on first access and
 * kept after that.
 */
using Newtonsoft.Json;
using Spine;
using UnityEngine;

namespace Game.Model
{   
	[System.Serializable]
	public class ItemDefinition : DefinitionDatabaseIndexable
	{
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
		private string _fileName = string.Empty;
        /// <summary>
        /// iconName, name and description start as null while fileName starts empty, so an item
        /// whose data omits them returns null from those properties.
        /// </summary>
        [SerializeField, JsonProperty]
		private string _iconName = null;
        [SerializeField, JsonProperty]
        private string _name = null;
        [SerializeField, JsonProperty]
        private string _description = null;
        /// <summary>
        /// Starts as Quality.Invalid until the data supplies a value.
        /// </summary>
        [SerializeField, JsonProperty]
		private Quality _quality = Quality.Invalid;
        [SerializeField, JsonProperty]
        private Level[] _levels = new Level[0];

        private Sprite icon;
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

		public string fileName				{ get { return _fileName; } }
		public string iconName			    { get { return _iconName; } }
        public string name                  { get { return _name; } }
        public string description           { get { return _description; } }
        public Quality quality				{ get { return _quality; } }
        public Level[] levels               { get { return _levels; } }

        public Sprite Icon
        {
            get
            {
                // Unity's truth test treats a missing sprite as false, so a lookup that finds
                // nothing runs again on the next access.
                if (!icon)
                {
                    icon = GameManager.GetContent.GetSprite(iconName);
                }
                return icon;
            }
        }
        #endregion

        #region Methods

        public override string ToString()
		{
			return string.Format("ItemDefinition: {0} ({1})", name, fileName);
		}
		#endregion
	}
}
