/*
 * Pairs a hero with an optional equipped item in one team slot. Only the identifiers are
 * serialized, with 0 standing for none. The setters and the constructor keep each id in step with
 * its object. PostDeserialize resolves both ids against the player's owned heroes and items. Base
 * stats come from the hero and bonus stats from the item's base stats, each reading 0 when its
 * object is missing.
 */
using System;

namespace Game.Model
{

	[Serializable]
	public class HeroEquip : IAttributeContainer, IDeserializable
	{
		[NonSerialized]
		private Hero _hero;
		[NonSerialized]
		private Item _equippedItem;



		public HeroEquip(Hero hero, Item equippedItem)
		{
			_hero = hero;
			_equippedItem = equippedItem;

			// A null hero is stored as id 0.
			HeroIdentifier = hero != null ? hero.HeroIdentifier : 0;
			EquippedItemIdentifier = equippedItem != null ? equippedItem.ItemIdentifier : 0;
		}


		public int HeroIdentifier { get; internal set; }

		public int EquippedItemIdentifier { get; internal set; }



		public Hero Hero
		{
			get
			{
				return _hero;
			}
			internal set
			{
				_hero = value;
				// Setting the object also updates the stored id, so the two stay in step across
				// saves.
				HeroIdentifier = value != null ? value.HeroIdentifier : 0;
			}
		}

		public Item EquippedItem
		{
			get
			{
				return _equippedItem;
			}
			internal set
			{
				_equippedItem = value;
				EquippedItemIdentifier = value != null ? value.ItemIdentifier : 0;
			}
		}
				
		/// <summary>
		/// Reads _hero directly; reads 0 when the hero is missing, like the other stats.
		/// </summary>
		public int DeathCount
		{
			get
			{
				return _hero != null ? _hero.Definition.deathCount : 0;
			}
		}



		public void PostDeserialize(Model model)
		{
			// Relinks the slot by id to the player's owned objects; this must run after those
			// lists are loaded.
			_hero = model.player.OwnedHeroWithIdentifier(HeroIdentifier);
			_equippedItem = model.player.OwnedItemWithIdentifier(EquippedItemIdentifier);
		}



		#region Implementation of IAttributeContainer

		public int HealthBase
		{
			get
			{
				return Hero != null ? Hero.HealthBase : 0;
			}
		}

		public float CritBase
		{
			get
			{
				return Hero != null ? Hero.CritBase : 0f;
			}
		}

		public int AttackPowerBase
		{
			get
			{
				return Hero != null ? Hero.AttackPowerBase : 0;
			}
		}

		public int HealingPowerBase
		{
			get
			{
				return Hero != null ? Hero.HealingPowerBase : 0;
			}
		}

		public int HealthBonus
		{
			get
			{
				// The item's own base stats become this slot's bonuses, so the hero's base and the
				// item's contribution stay separate.
				return EquippedItem != null ? EquippedItem.HealthBase : 0;
			}
		}

		public float CritBonus
		{
			get
			{
				return EquippedItem != null ? EquippedItem.CritBase : 0;
			}
		}

		public int AttackPowerBonus
		{
			get
			{
				return EquippedItem != null ? EquippedItem.AttackPowerBase : 0;
			}
		}

		public int HealingPowerBonus
		{
			get
			{
				return EquippedItem != null ? EquippedItem.HealingPowerBase : 0;
			}
		}
        
        public int TurnsToAttack
        {
            get
            {
                return 0;
            }
        }

		#endregion
	}
}
