/*
 * Gives one place to look definitions up by ID. Heroes, items, monsters and chests go to the
 * Database asset's lookups, and boosters go to the separate BoosterDatabase. Both references start
 * null and must be assigned before any lookup, otherwise the call throws NullReferenceException.
 */
namespace Game.Model
{
	[System.Serializable]
	public class Definitions
	{
		#region Fields
		public Database database				= null;
		public BoosterDatabase boosterDatabase	= null;
		#endregion
		
		#region Methods
		public HeroDefinition HeroWithID(int heroId)
		{
			return database.heroes.WithID(heroId);
		}
		

		public ItemDefinition ItemWithID(int itemId)
		{
			return database.items.WithID(itemId);
		}

        public MonsterDefinition MonsterWithID(int monsterId)
        {
            return database.monsters.WithID(monsterId);
        }

        public ChestDefinition ChestWithID(int chestId)
        {
            return database.chests.WithID(chestId);
        }

        

        public BoosterDefinition BoosterWithID(int boosterId)
		{
			return boosterDatabase.boosters.WithID(boosterId);
		}

		#endregion
	}
}
