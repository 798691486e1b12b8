/*
 * Holds one monster's data: health, attack power, an immunity colour, a turn value, a tracked
 * flag, asset and icon names, and a list of thrown blocks. Each field is exposed through a
 * read-only property, except Identifier, which also has a setter. Two sprites, the normal icon and
 * an undiscovered variant, are loaded from the content manager by name on first access and then
 * kept. DefeatEnemyQuest looks a monster up by ID to show its localized name.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Model
{   
    [System.Serializable]
    public class MonsterDefinition : DefinitionDatabaseIndexable
    {
        /// <summary>
        /// One entry of the blocks list, pairing an int creation value with an asset name; neither
        /// value is interpreted here.
        /// </summary>
        [System.Serializable]
        public class ThrownBlock
        {
            [SerializeField, JsonProperty] private int _creation;
            [SerializeField, JsonProperty] private string _asset = string.Empty;

            public int creation { get { return _creation; } }
            public string asset { get { return _asset; } }
        }

        #region Constants

        #endregion
        #region Fields
        /// <summary>
        /// Public, and also exposed through Identifier, which DefinitionDatabase compares against
        /// requested IDs.
        /// </summary>
        [SerializeField, JsonProperty]
        public int _identifier = 0;
        [SerializeField, JsonProperty]
		private int _health;
        [SerializeField, JsonProperty]
        private int _attackPower = 0;
        [SerializeField, JsonProperty]
		private StoneColor _immunity;
        [SerializeField, JsonProperty]
        private int _turns = 0;
        [SerializeField, JsonProperty]
        private bool _tracked = false;
        [SerializeField, JsonProperty]
        private string _fileName = string.Empty;
        [SerializeField, JsonProperty]
        private string _iconName = string.Empty;
        [SerializeField, JsonProperty]
        private string _undiscoveredIconName = string.Empty;
        [SerializeField, JsonProperty]
        private string _prefab = string.Empty;
        [SerializeField, JsonProperty]
        private string _name = string.Empty;
        [SerializeField, JsonProperty]
        private Quality _quality = Quality.Invalid;
        [SerializeField, JsonProperty]
        private string _description = string.Empty;
        /// <summary>
        /// Starts empty, so blocks is not null for a new instance whose data leaves it out.
        /// </summary>
        [SerializeField, JsonProperty]
        private ThrownBlock[] _blocks = new ThrownBlock[0];

        /// <summary>
        /// Caches filled by Icon and UndiscoveredIcon; they are not marked for serialization.
        /// </summary>
        private Sprite icon;
        private Sprite undiscoveredIcon;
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
        public string iconName              { get { return _iconName; } }
        public string undiscoveredIconName  { get { return _undiscoveredIconName; } }
        public string prefab                { get { return _prefab; } }
        public string name                  { get { return _name; } }
        public Quality quality              { get { return _quality; } }
        public string description           { get { return _description; } }
        public int health                   { get { return _health; } }
        public int attackPower              { get { return _attackPower; } }
        public StoneColor immunity          { get { return _immunity; } }
        public int turns                    { get { return _turns; } }
        public bool tracked                 { get { return _tracked; } }
        public ThrownBlock[] blocks        { get { return _blocks; } }
        public Sprite Icon
        {
            get
            {
                // Without braces only the assignment is conditional. The sprite is requested again
                // whenever the cached one tests false.
                if(!icon)
                    icon = GameManager.GetContent.GetSprite(iconName);
                return icon;
            }
        }
        public Sprite UndiscoveredIcon
        {
            get
            {
                // Uses undiscoveredIconName, which names a separate asset from iconName.
                if (!undiscoveredIcon)
                    undiscoveredIcon = GameManager.GetContent.GetSprite(undiscoveredIconName);
                return undiscoveredIcon;
            }
        }
        #endregion
    }
}
