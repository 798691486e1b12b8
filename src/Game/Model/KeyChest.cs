/*
 * Collects keys together with a running Sum of the value each key added. Open needs at least
 * KeysToOpen keys and picks a chest from the rounded average Sum/Keys. If no chest has that id, it
 * falls back to the chest for the last unlocked island. It then removes the spent keys and
 * rescales Sum so the leftover keys keep the same average.
 */
using System;
using UnityEngine;


namespace Game.Model {

	[Serializable]
    public class KeyChest : IDeserializable
    {

        public KeyChest()
        {
            Keys = 0;
            Sum = 0;
        }


		/// <summary>
		/// The attribute has no error flag, so references still compile, with a warning.
		/// </summary>
		[System.Obsolete("!DO NOT USE! " + "Only exists for backwards compatability!")]
		public int ChestIdentifier { get; internal set; }

		public int Keys { get; internal set; }
        public int Sum { get; internal set; }
	
        public int KeysToOpen
        {
            get 
            { 
                return 10; 
            }
        }

        public bool CanBeOpened
        {
            get
            {
                return Keys >= KeysToOpen;
            }
        }

        public Sprite Icon
        {
            get
            {
				// The icon always comes from chest id 0, whatever the contents would be.
				return GameManager.Get.ChestWithID(0).Icon;
            }
        }

		
		public ChestDefinition Open()
        {
			//Confirm we have enough to open a key chest
			if (!CanBeOpened)
            {
                return null;
            }

			// Example: Keys 12 and Sum 30 give an average of 2.5. Mathf.Round sends halves to the
			// even number, so chestID is 2 and the lookup is FirstKeyChestID + 1.
			var avg = (float)Sum / (float)Keys;
			int chestID = (int)Mathf.Round(avg);
			var definition = GameManager.Get.ChestWithID(chestID + Config.FirstKeyChestID - 1);
			if (definition == null) {
				int currentIslandID = GameManager.PlayerManager.LastUnlockedIsland();
				definition = GameManager.Get.ChestWithID(Config.FirstKeyChestID - 1 + currentIslandID);
			}

			Log.d("Open Chest (Keys: %@, Sum: %@)", Keys, Sum);
			Log.d("Definition: %@", definition);

			Keys -= KeysToOpen;
			// Continuing the example, Keys drops to 2 and Sum becomes (int)(2.5 * 2) = 5, which
			// keeps the 2.5 average.
			Sum = (int)(avg * Keys);

			return definition;
        }

        public void PostDeserialize(Model model)
        {
        }
	}
}
