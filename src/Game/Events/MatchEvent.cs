/*
 * Collects per-match analytics. Hero and monster stats are packed into comma-separated strings,
 * one entry per hero or monster in array order, alongside scalar match totals. Init empties the
 * twelve list strings, AddHeroes and AddMonsters append values that each end in a comma, and Ready
 * strips the trailing comma from each. The calls therefore run in the order Init, then the Add
 * calls, then Ready. CalculateRewards turns a chest result into matching ID and count lists, and
 * being static it works without an event.
 */
using System.Collections.Generic;
using Game.Events;
using Newtonsoft.Json;

namespace Game.Events
{
	[System.Serializable]
	public class MatchEvent : CommonEvent
	{
		public string HeroID;
		public string HeroLvl;
		public string HeroDmgDn;
		public string HeroDmgTk;
		public string HeroItemID;
		public string HeroItemLvl;
		public string HeroDeaths;

		public string MonsterID;
		public string MonsterTurns;
		public string MonsterAtk;
		public string MonsterHP;
		public string MonsterHPLeft;

		public int LevelIndex;
		public int MovesTaken;
		public int ShotsTaken;
		public int Win;
		public int EffHealing;
		public int OverHealing;
		public int TimePlayedInLevel;
		public float AvgGemsMatchedPerSwipe;
		public int MovesWithDeadHero;
		public int CntGemsAvailable;
		public int EmptyChestSlots;
		public int ChestLost;
		public int ChestQual;
		/// <summary>
		/// JsonProperty gives these four fields the listed names in the JSON output.
		/// </summary>
		[JsonProperty("Coins_gems")]
		public int CoinsGems;
		[JsonProperty("Coins_Odmg")]
		public int CoinsOdmg;
		[JsonProperty("Quests_Start")]
		public string QuestsStart;
		[JsonProperty("Quests_Comp")]
		public string QuestsComp;
		public int EnergyBefore;
		public int TappedQuests;
		public string RewardIDs;
		public string RewardCount;
		public int BoughtRevive;
		public int WinstreakBeforeMatch;

		public string BoosterIds;
		public string BoosterCount;
		public string BoostersUsed;


		public override void Init()
		{
			// Ready calls EndsWith on each of these strings, so they must be non-null and Init has
			// to run first.
			base.Init();

			HeroID = string.Empty;
			HeroLvl = string.Empty;
			HeroDmgDn = string.Empty;
			HeroDmgTk = string.Empty;
			HeroItemID = string.Empty;
			HeroItemLvl = string.Empty;
			HeroDeaths = string.Empty;
			MonsterID = string.Empty;
			MonsterTurns = string.Empty;
			MonsterAtk = string.Empty;
			MonsterHP = string.Empty;
			MonsterHPLeft = string.Empty;
		}

		public void Ready()
		{
			// Strips one trailing comma, so "3,7," becomes "3,7"; an empty string is left
			// unchanged.
			if (HeroID.EndsWith(","))
			{
				HeroID = HeroID.Remove(HeroID.Length - 1);
			}

			if (HeroLvl.EndsWith(","))
			{
				HeroLvl = HeroLvl.Remove(HeroLvl.Length - 1);
			}


			if (HeroDmgDn.EndsWith(","))
			{
				HeroDmgDn = HeroDmgDn.Remove(HeroDmgDn.Length - 1);
			}

			if (HeroDmgTk.EndsWith(","))
			{
				HeroDmgTk = HeroDmgTk.Remove(HeroDmgTk.Length - 1);
			}

			if (HeroItemID.EndsWith(","))
			{
				HeroItemID = HeroItemID.Remove(HeroItemID.Length - 1);
			}

			if (HeroItemLvl.EndsWith(","))
			{
				HeroItemLvl = HeroItemLvl.Remove(HeroItemLvl.Length - 1);
			}

			if (HeroDeaths.EndsWith(","))
			{
				HeroDeaths = HeroDeaths.Remove(HeroDeaths.Length - 1);
			}

			if (MonsterID.EndsWith(","))
			{
				MonsterID = MonsterID.Remove(MonsterID.Length - 1);
			}

			if (MonsterTurns.EndsWith(","))
			{
				MonsterTurns = MonsterTurns.Remove(MonsterTurns.Length - 1);
			}

			if (MonsterAtk.EndsWith(","))
			{
				MonsterAtk = MonsterAtk.Remove(MonsterAtk.Length - 1);
			}

			if (MonsterHP.EndsWith(","))
			{
				MonsterHP = MonsterHP.Remove(MonsterHP.Length - 1);
			}

			if (MonsterHPLeft.EndsWith(","))
			{
				MonsterHPLeft = MonsterHPLeft.Remove(MonsterHPLeft.Length - 1);
			}
		}

		public void AddHeroes(Model.HeroEquip[] heroes)
		{
			// Each hero appends exactly one entry to every hero list, so position n in each list
			// refers to the same hero.
			for (int index = 0, count = heroes.Length; index < count; index++)
			{
				int heroID = heroes[index].HeroIdentifier;
				HeroID += string.Format("{0},", heroID);
				HeroLvl += string.Format("{0},", heroes[index].Hero.Level);
				// Damage and death figures come from CombatLog by hero ID; a hero missing from a
				// dictionary reports 0.
				HeroDmgDn += string.Format("{0},", GetIfExists(CombatLog.heroDamageDone, heroID));
				HeroDmgTk += string.Format("{0},", GetIfExists(CombatLog.heroDamageTaken, heroID));
				HeroDeaths += string.Format("{0},", GetIfExists(CombatLog.heroDeathCount, heroID));

				if (heroes[index].EquippedItem != null)
				{
					var item = heroes[index].EquippedItem;
					HeroItemID += string.Format("{0},", item.ItemIdentifier);
					HeroItemLvl += string.Format("{0},", item.Level);
				}
				else
				{
					// Without an equipped item, the literal null keeps the item lists aligned with
					// the other hero lists.
					HeroItemID += "null,";
					HeroItemLvl += "null,";
				}
			}
		}

		public void AddMonsters(WaveEnemy[] monsters)
		{
			var battle = GameManager.LevelState.battle;
			var definitions = GameManager.Model.definitions;
			for (int index = 0, count = monsters.Length; index < count; index++)
			{
				var monsterID = monsters[index].monsterID;
				var monsterDef = definitions.MonsterWithID(monsterID);

				MonsterID += string.Format("{0},", monsterID);
				// Effective values are the definition's base value plus the wave's override; for
				// example, turns 3 with override 1 gives 4.
				MonsterTurns += string.Format("{0},", monsterDef.turns + monsters[index].turnsOverride);
				MonsterAtk += string.Format("{0},", monsterDef.attackPower + monsters[index].attackPowerOverride);
				MonsterHP += string.Format("{0},", monsterDef.health + monsters[index].healthOverride);

				// Remaining health is 0 when the battle has no enemy with this ID.
				MonsterHPLeft += string.Format("{0},", (battle.GetEnemyByID(monsterID) != null ? battle.GetEnemyByID(monsterID).CurrentHealth : 0));
			}
		}

		public void AddRewards(Model.PlayerManager.ChestOpenResult chest)
		{
			var rewards = CalculateRewards(chest);
			RewardIDs = rewards.rewardIDs;
			RewardCount = rewards.rewardCount;
		}

		public static Rewards CalculateRewards(Model.PlayerManager.ChestOpenResult chest)
		{
			string rew = string.Empty;
			string quants = string.Empty;

			if (chest != null)
			{
				if (chest.gold > 0)
				{
					rew += "Gold,";
					quants += string.Empty + chest.gold + ",";
				}

				if (chest.gems > 0)
				{
					rew += "Gems,";
					quants += chest.gems + ",";
				}

				var count = chest.picks.Count;
				for (int index = 0; index < count; index++)
				{
					switch (chest.picks[index].type)
					{
						case Game.Model.PlayerManager.CardPick.CardType.Hero:
						{
							var hero = (Model.HeroDefinition)chest.picks[index].obj;
							rew += hero.fileName + ",";
							quants += chest.picks[index].amount + ",";
							break;
						}
						case Game.Model.PlayerManager.CardPick.CardType.Item:
						{
							var item = (Model.ItemDefinition)chest.picks[index].obj;
							rew += item.fileName + ",";
							quants += chest.picks[index].amount + ",";
							break;
						}
					}
				}

				if (rew.EndsWith(","))
				{
					rew = rew.Remove(rew.Length - 1);
				}

				if (quants.EndsWith(","))
				{
					quants = quants.Remove(quants.Length - 1);
				}
			}

			return new Rewards{ rewardIDs = rew, rewardCount = quants };
		}

		/// <summary>
		/// Returns 0 for a missing key instead of throwing.
		/// </summary>
		private int GetIfExists(Dictionary<int, int> dict, int key)
		{
			int val;
			if (!dict.TryGetValue(key, out val))
			{
				return 0;
			}

			return val;
		}

		/// <summary>
		/// Pairs the reward ID list with its count list; entries correspond by position.
		/// </summary>
		public struct Rewards
		{
			public string rewardIDs;
			public string rewardCount;
		}
	}
}
