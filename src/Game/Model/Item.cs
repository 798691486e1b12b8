/*
 * Holds a player-owned item card, shaped like Hero, but with upgrade costs read from the column
 * for the item's quality. Definition is not resolved lazily: it is only set by the constructor or
 * by PostDeserialize. IsEquipped and GetHeroEquip scan the current team's slots for this item's
 * identifier. IsFusable combines that check with the item's own progress.
 */
using System;
using UnityEngine;

namespace Game.Model
{

	[Serializable]
	public class Item : IAttributeContainer, IUpgradableCard, IDeserializable
	{

		[NonSerialized]
        private ItemDefinition _definition;



		public Item(ItemDefinition itemDefinition)
		{
			_definition = itemDefinition;

			ItemIdentifier = itemDefinition.Identifier;
			Level = 1;
			CollectedCards = 1;
			New = 0;
		}



        public int ItemIdentifier { get; internal set; }
		
		public int Level { get; internal set; }

		public int CollectedCards { get; internal set; }

		public int New { get; internal set; }



        /// <summary>
        /// Stays null after loading until PostDeserialize runs; unlike Hero there is no fallback
        /// lookup.
        /// </summary>
        public ItemDefinition Definition
		{
			get
			{
				return _definition;
			}
        }

        public ItemDefinition.Level PreviousLevel
		{
			// Valid only when Level is at least 2.
			get{ return Definition.levels[Level - 2]; }
		}

        public ItemDefinition.Level CurrentLevel
		{
			get{ return Definition.levels[Level - 1]; }
		}
		
		public ItemDefinition.Level NextLevel
		{
			get{ return Definition.levels[Level]; }
		}

		public bool HasNextLevel
		{
			get
			{
				return Level < Definition.levels.Length;
			}
		}
		
		public bool CanBeLeveledUp
		{
			get
			{
				if (!HasNextLevel)
				{
					return false;
				}
				
				return CollectedCards >= RequiredCardsForNextLevel;
			}		
		}

		public int RequiredCardsForNextLevel
		{
			get
			{
                // Row Level, column quality. This equals GetRequiredCardsForLevel(Level).
                return Config.UpgradeCardsRequired[Level][(int)Definition.quality];
			}
		}

		public int RequiredGoldForNextLevel
		{
			get
			{
                return Config.UpgradeGoldRequired[Level][(int)Definition.quality];
			}
		}

		public bool IsNew
		{
			get
			{
				return !(New == 0);
			}
		}



		public void PostDeserialize(Model model)
		{
			_definition = model.definitions.ItemWithID(ItemIdentifier);
		}

        public bool IsEquipped()
        {
            HeroEquip[] memberHeroes = GameManager.PlayerManager.Player.Team.MemberHeroes;
            // Slots are matched by stored item id, not by object reference, so this works before
            // or after PostDeserialize.
            for (int i = 0, length = memberHeroes.Length; i < length; i++)
            {
                if (memberHeroes[i].EquippedItemIdentifier == ItemIdentifier)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsFusable()
        {
            // Example: a Level 1 item with 1 card cannot be fused. With 2 cards it can, provided
            // it is unequipped and the player owns at least one other item.
            return !IsEquipped() && (Level > 1 || CollectedCards > 1) && GameManager.PlayerManager.Player.Items.Count > 1;
        }

        public HeroEquip GetHeroEquip()
        {
            HeroEquip[] memberHeroes = GameManager.PlayerManager.Player.Team.MemberHeroes;
            for (int i = 0, length = memberHeroes.Length; i < length; i++)
            {
                if (memberHeroes[i].EquippedItemIdentifier == ItemIdentifier)
                {
                    return memberHeroes[i];
                }
            }
            return null;
        }

        public int GetRequiredCardsForLevel(int level)
        {
            // Same table as RequiredCardsForNextLevel, but for any level row; the caller must keep
            // the level within the table.
            return Config.UpgradeCardsRequired[level][(int)Definition.quality];
        }
		#region Implementation of IAttributeContainer

		public int HealthBase
		{
			get
			{
				return CurrentLevel.health;
			}
		}
		
		public float CritBase
		{
			get
			{
				return CurrentLevel.crit;
			}
		}
		
		public int AttackPowerBase
		{
			get
			{
				// Raw stat with no team multiplier, unlike Hero.AttackPowerBase.
				return CurrentLevel.attackPower;
			}
		}
		
		public int HealingPowerBase
		{
			get
			{
				return CurrentLevel.healingPower;
			}
		}
		
		public int HealthBonus
		{
			get
			{
				return 0;
			}
		}
		
		public float CritBonus
		{
			get
			{
				return 0.0f;
			}
		}
		
		public int AttackPowerBonus
		{
			get
			{
				return 0;
			}
		}
		
		public int HealingPowerBonus
		{
			get
			{
				return 0;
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
