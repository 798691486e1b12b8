/*
 * A Unity asset that holds the raw hero, item, monster and chest definition arrays and wraps each
 * one in a DefinitionDatabase for lookup by ID. OnEnable builds the four lookups from whatever
 * arrays are present. Load refills the arrays from JSON resources, and the Update methods swap in
 * a new array together with a new lookup. Load only replaces the arrays, so the lookups keep
 * serving the previous arrays until OnEnable runs again.
 */
using Game.Container;
using UnityEngine;

namespace Game.Model
{
	public class Database : ScriptableObject
	{
		#region Fields
		/// <summary>
		/// Raw arrays, serialized by Unity with the asset as public fields; they are the source for
		/// the lookups.
		/// </summary>
		public HeroDefinition[] heroList = null;
		public ItemDefinition[] itemList = null;
        public MonsterDefinition[] monsterList = null;
		public ChestDefinition[] chestList = null;
		#endregion

		#region Properties
		/// <summary>
		/// Lookups built from the arrays above. They are replaced whole rather than edited, which
		/// also discards their ID caches.
		/// </summary>
		public DefinitionDatabase<HeroDefinition> heroes = null;
		public DefinitionDatabase<ItemDefinition> items = null;
		public DefinitionDatabase<MonsterDefinition> monsters = null;
		public DefinitionDatabase<ChestDefinition> chests = null;
		#endregion

		#region Methods
		public void OnEnable()
		{
			heroes = new DefinitionDatabase<HeroDefinition>(heroList);
			items = new DefinitionDatabase<ItemDefinition>(itemList);
            monsters = new DefinitionDatabase<MonsterDefinition>(monsterList);
            chests = new DefinitionDatabase<ChestDefinition>(chestList);
        }

        public void Load()
        {
            heroList = LoadDatabase<HeroDefinition>(Config.HeroDatabasePath);
            itemList = LoadDatabase<ItemDefinition>(Config.ItemDatabasePath);
            monsterList = LoadDatabase<MonsterDefinition>(Config.MonsterDatabasePath);
            chestList = LoadDatabase<ChestDefinition>(Config.ChestDatabasePath);
        }

        public void UpdateHeroes(HeroDefinition[] arr)
        {
            // A null array leaves both the list and its lookup untouched, so a failed fetch does
            // not wipe the existing heroes.
            if (arr == null)
            {
                Log.w("arr is null. do not update.");
                return;
            }
            heroList = arr;
            heroes = new DefinitionDatabase<HeroDefinition>(arr);
        }

        public void UpdateItems(ItemDefinition[] arr)
        {
            if (arr == null)
            {
                Log.w("arr is null. do not update.");
                return;
            }
            itemList = arr;
            items = new DefinitionDatabase<ItemDefinition>(arr);
        }
        public void UpdateChests(ChestDefinition[] arr)
        {
            if (arr == null)
            {
                Log.w("arr is null. do not update.");
                return;
            }
            chestList = arr;
            chests = new DefinitionDatabase<ChestDefinition>(arr);
        }

        /// <summary>
        /// Load the definitions stored in the given resource path
        /// </summary>
        /// <returns>T[]</returns>
        public T[] LoadDatabase<T>(string path)
        {
            // Returns null when no TextAsset exists at path. Otherwise the JSON must be an object
            // whose elements field holds the array, matching DataWrapper.
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            if (textAsset)
            {
                DataWrapper<T> wrapper = JsonUtility.FromJson<DataWrapper<T>>(textAsset.text);
                return wrapper.elements;

            }
            return null;
        }

        /// <summary>
        /// Same parsing as LoadDatabase, but from a JSON string already in memory instead of a
        /// resource.
        /// </summary>
        public T[] LoadDatabaseElement<T>(string json)
        {
            DataWrapper<T> wrapper = JsonUtility.FromJson<DataWrapper<T>>(json);
            return wrapper.elements;

        }

        #endregion
    }
}
