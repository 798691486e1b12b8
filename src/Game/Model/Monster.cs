/*
 * Holds the saved progress for one monster: its identifier, the level where it was defeated, the
 * defeat time and a "new" marker. The definition and the DateTime are not serialized, so
 * PostDeserialize must run after loading to restore them from the identifier and the stored ticks.
 * Combat attributes add per-wave overrides, looked up through GameManager, to the definition's
 * base values.
 */
using System;
using UnityEngine;
using Game.Model;

namespace Game.Model
{
	[Serializable]
	public class Monster : IAttributeContainer, IDeserializable
	{
		[NonSerialized]
		MonsterDefinition _definition;
		[NonSerialized]
		DateTime _defeatedDate;
		WaveEnemy _waveEnemy;

		public int MonsterIdentifier { get; internal set; }
		public int DefeatedInLevel { get; internal set; }
		/// <summary>
		/// This is the persisted form of DefeatedDate; the setter keeps the two in step.
		/// </summary>
		public long DefeatedDateTicks { get; internal set; }
		public Int32 New { get; internal set; }

		public MonsterDefinition Definition
		{
			get { return _definition; }
		}

		public DateTime DefeatedDate
		{
			get
			{
				return _defeatedDate;
			}
			internal set
			{
				_defeatedDate = value;
				DefeatedDateTicks = value.Ticks;
			}
		}

		/// <summary>
		/// False for the default DateTime, which the constructor uses to mean "never defeated", and
		/// false for a date still in the future.
		/// </summary>
		public bool WasDefeated
		{
			get
			{
				return DateTime.Compare(DefeatedDate, new DateTime()) != 0 && DateTime.Compare(DefeatedDate, DateTime.UtcNow) <= 0;
			}
		}

		/// <summary>
		/// Lazily takes the last enemy of the last wave of DefeatedInLevel and caches it until
		/// Update clears the cache.
		/// </summary>
		public WaveEnemy EnemyInWave
		{
			get
			{
				if (_waveEnemy == null)
				{
					var level = GameManager.Get.GetLevel(DefeatedInLevel);
					var wave = level.waves[level.num_waves-1];
					_waveEnemy = wave.enemies[wave.num_enemies - 1];
				}
				return _waveEnemy;
			}
		}

		public Monster(MonsterDefinition monsterDefinition)
		{
			_definition = monsterDefinition;

			MonsterIdentifier = monsterDefinition.Identifier;
			DefeatedDate = new DateTime();
			New = 1;
		}

		public bool IsNew { get { return New != 0; } }

		public void Update()
		{
			_waveEnemy = null;
		}

		/// <summary>
		/// Needs model.definitions loaded; it rebuilds the non-serialized fields from the
		/// identifier and the ticks.
		/// </summary>
		public void PostDeserialize(Model model)
		{
			_definition = model.definitions.MonsterWithID(MonsterIdentifier);
			_defeatedDate = new DateTime(DefeatedDateTicks);
		}

		public override string ToString()
		{
			return string.Format("Monster {0}", _definition.fileName);
		}

		/// <summary>
		/// Example: definition health 100 and a wave health override of 20 give a HealthBase of
		/// 120. Attack power and turns are derived the same way.
		/// </summary>
		public int HealthBase { get { return Definition.health + EnemyInWave.healthOverride; } }
		public float CritBase { get { return 0f; } }
		public int AttackPowerBase { get { return Definition.attackPower + EnemyInWave.attackPowerOverride; } }
		public int HealingPowerBase { get { return 0; } }
		public int HealthBonus { get { return 0; } }
		public float CritBonus { get { return 0f; } }
		public int AttackPowerBonus { get { return 0; } }
		public int HealingPowerBonus { get { return 0; } }
		public int TurnsToAttack { get { return Definition.turns + EnemyInWave.turnsOverride; } }
	}
}
