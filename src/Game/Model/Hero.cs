/*
 * Holds a player-owned hero card: its identifier, a one-based Level, a count of collected cards
 * and a new flag. The HeroDefinition is resolved by id, either in PostDeserialize or lazily from
 * GameManager. The level accessors index the definition's zero-based levels array, and upgrade
 * costs come from Config tables indexed by Level. As an IAttributeContainer it gives base stats
 * from the current level and zero bonuses.
 */
using System;
using UnityEngine;

namespace Game.Model
{

	[Serializable]
	public class Hero : IAttributeContainer, IUpgradableCard, IDeserializable
	{

		[NonSerialized]
		private HeroDefinition _definition;



		public Hero(HeroDefinition heroDefinition)
		{
			_definition = heroDefinition;

			HeroIdentifier = heroDefinition.Identifier;
			Level = 1;
			CollectedCards = 1;
			New = 0;
		}



		public int HeroIdentifier { get; internal set; }

		public int Level { get; internal set; }

		public int CollectedCards { get; internal set; }

		public int New { get; internal set; }



		public HeroDefinition Definition
		{
			get
			{
				if (_definition == null)
				{
					// The cached definition is null, for example when PostDeserialize has not run;
					// in that case it falls back to a GameManager lookup by id.
					_definition = GameManager.Get.HeroWithID(HeroIdentifier);
				}
				if (_definition == null)
				{
					// If that lookup also fails, only a warning is logged and null is returned.
					Log.w("Game.Model.Hero: _definition is null");
				}
				return _definition;
			}
		}

		public HeroDefinition.Level PreviousLevel
		{
			// Valid only when Level is at least 2; at Level 1 the index is -1.
			get{ return Definition.levels[Level - 2]; }
		}

		public HeroDefinition.Level CurrentLevel
		{
			get{ return Definition.levels[Level - 1]; }
		}

		public HeroDefinition.Level NextLevel
		{
			// Only valid when HasNextLevel holds.
			get{ return Definition.levels[Level]; }
		}

		public bool HasNextLevel
		{
			get
			{
				// Example: with 5 defined levels, Level 4 gives true (NextLevel index 4) and Level
				// 5 gives false.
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
				// Row Level gives the cost of going from Level to Level + 1. Heroes always read
				// column 0, whereas items pick the column by quality.
				return Config.UpgradeCardsRequired[Level][0];
			}
		}

		public int RequiredGoldForNextLevel
		{
			get
			{
                return Config.UpgradeGoldRequired[Level][0];
			}
		}

		public bool IsNew
		{
			get
			{
				// Any non-zero value of New counts as new.
				return !(New == 0);
			}
		}



		public void PostDeserialize(Model model)
		{
			_definition = model.definitions.HeroWithID(HeroIdentifier);
		}

		public Sprite GetAvatar ()
		{
			return GetAvatar (Level);
		}

		public Sprite GetAvatar (int level)
		{
			// The level is divided down into an avatar tier. With a step of 5, level 7 gives tier
			// 1 and level 15 gives 3, which the cap below turns into 2.
			level /= Config.NewAvatarEach;
			var heroPrefab = GameManager.GetContent.GetPrefab<global::Hero>(Definition.prefab);
			if (level > 2)
			{
				level = 2;
			}
			// Tiers are capped at 2, so the prefab's avatar array needs at least three entries.
			return heroPrefab.avatar[level];
		}

        public int GetStoneLevel()
        {
            // Example: Level 12 gives 12/5 = 2, kept within 0..MaxSpecialStoneLevel-1.
            return Mathf.Clamp(Level/5, 0, Config.MaxSpecialStoneLevel - 1);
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
                // This is the only base stat scaled by the team's damage multiplier.
                float damage = CurrentLevel.attackPower * GameManager.Team.DamageMultiplier;
			    return global::Utils.RoundTo(damage, 2);
			}
		}

		public int HealingPowerBase
		{
			get
			{
				return CurrentLevel.healingPower;
			}
		}

		/// <summary>
		/// A hero alone has no bonuses; HeroEquip supplies them from the equipped item.
		/// </summary>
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
				return 0f;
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
