/*
 * Reports the daily card packs the player has not fully bought, as four comma-separated lists
 * whose entries line up by position: card IDs, costs, currencies and remaining amounts. Fill reads
 * the store's packs and the player's bought counts, and returns without setting anything when the
 * store is absent.
 */
using System;
using UnityEngine;

using Game.Model;

namespace Game.Events
{
	[Serializable]
	public class DailyCardDiscardedEvent : CommonEvent
	{
		public string Card_id;
        public string Price;
        public string Price_type;
        public string Amount;

        public void Fill()
        {
            if (GameManager.Store == null)
            {
                return;
            }

            var cardPacks = GameManager.Store.Provider.CardPacks;
            // notBought is sized for every pack but filled from the front, so its unused tail
            // stays null.
            var notBought = new CardPack[cardPacks.Length];

            int index = 0;

            var boughtCardPacks = GameManager.Player.BoughtCardPacks;

            for(int i = 0, count = cardPacks.Length; i < count; i++)
            {
                // A pack counts as not bought while its bought count, indexed by pack ID, is below
                // its Amount.
                if (boughtCardPacks[cardPacks[i].ID] < cardPacks[i].Amount)
                {
                    notBought[index] = cardPacks[i];
                    index++;
                }  
            }

            int amount = 0;
            // Counts the filled prefix by stopping at the first null; for example, 5 packs with 2
            // still available give amount 2.
            for(int i = 0, count = notBought.Length; i < count; i++)
            {
                if (notBought[i] == null)
                {
                    break;
                }
                amount++;
            }

            var convert = new int[amount];
            var convertStr = new string[amount];
            for (int i = 0; i < amount; i++)
            {
                convert[i] = notBought[i].CardID;
            }
            Card_id = global::Utils.ToCommaSeparatedList(convert);

            // The same array is overwritten for each field, so each list string is built before
            // the next pass overwrites it.
            for (int i = 0; i < amount; i++)
            {
                convert[i] = notBought[i].Cost;
            }
            Price  = global::Utils.ToCommaSeparatedList(convert);

            for (int i = 0; i < amount; i++)
            {
                // Any currency other than Gold is reported as Gems.
                convertStr[i] = notBought[i].Currency == StoreCurrency.Gold ? "Gold" : "Gems";
            }
            Price_type  = global::Utils.ToCommaSeparatedList(convertStr);

            for (int i = 0; i < amount; i++)
            {
                // Remaining amount: for example, Amount 3 with 1 already bought gives 2.
                convert[i] = notBought[i].Amount - boughtCardPacks[notBought[i].ID];
            }
            Amount  = global::Utils.ToCommaSeparatedList(convert);
        }

    }

}
