/*
 * Level layout asset serialized with short JSON keys, plus helpers that classify a level by its
 * id. Ids at or above Config.TutorialMinLevel are tutorial levels, which are never boss or hard
 * and always sit on island 1; the rest form islands of Config.NumLevelPerIsland consecutive ids.
 */
using System;
using Game.Container;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class LevelInfo : ScriptableObject
{
	[JsonProperty("id")]
	public int levelID;

	public TileInfo[] tiles;

	public bool hard;

	[JsonProperty("lastD")]
	public long lastChanged = DateTime.Now.Ticks;

	[JsonProperty("w")]
	public int width = 7;
	[JsonProperty("h")]
	public int height = 7;

	public StoneColor color = StoneColor.Blue | StoneColor.Green | StoneColor.Red | StoneColor.Yellow | StoneColor.Purple | StoneColor.Orange;

	[JsonProperty("chestID")]
	public int chestRewardID = -1;

	[JsonProperty("itemID")]
	public int itemRewardID = -1;

	[JsonProperty("heroID")]
	public int heroRewardID = -1;

	[JsonProperty("wavN")]
	public int num_waves = 1;

	public EnemyWave[] waves = new EnemyWave[1];

	[JsonProperty("qs")]
	public QuestDefinition[] quests = new QuestDefinition[3];

	public LevelInfo Clone()
	{
		// MemberwiseClone is shallow, so the clone shares the tiles, waves and quests arrays with
		// the original; only its id is reset to -1.
		var levelInfo = (LevelInfo)MemberwiseClone();
		levelInfo.levelID = -1;
		return levelInfo;
	}

	public bool IsEasyLevel()
	{
		return !IsHardLevel() && !IsBossLevel();
	}

	public bool IsBossLevel()
	{
		if(levelID >= Config.TutorialMinLevel)
			return false;

		return (levelID % Config.NumLevelPerIsland) == 0;
	}

	public bool IsHardLevel()
	{
		if(levelID >= Config.TutorialMinLevel)
			return false;

		int i = levelID % Config.NumLevelPerIsland;
		// With 10 levels per island, ids 13 and 16 are hard and 20 is the boss.
		return (i == 3 || i == 6);
	}

	public int GetIsland()
	{
		if(levelID >= Config.TutorialMinLevel)
			return 1;

		// With 10 levels per island, id 10 gives island 1 and id 11 gives island 2.
		return ((levelID - 1) / Config.NumLevelPerIsland) + 1;
	}

	public bool IsTutorial()
	{
		if(levelID >= Config.TutorialMinLevel)
			return true;

		return false;
	}
}

[Serializable]
public class EnemyWave
{
	[JsonProperty("n_e")]
	public int num_enemies;

	public WaveEnemy[] enemies;

	public EnemyWave(int n)
	{
		num_enemies = n;
		// Every slot gets a new WaveEnemy, so no entry is null.
		enemies = new WaveEnemy[n];
		for(int i = 0; i < n; i++)
		{
			enemies[i] = new WaveEnemy();
		}
	}

	public EnemyWave Clone()
	{
		return (EnemyWave)MemberwiseClone();
	}
}

[Serializable]
public class WaveEnemy
{
	[JsonProperty("ID")]
	public int monsterID;

	[JsonProperty("hO")]
	public int healthOverride;
	[JsonProperty("apO")]
	public int attackPowerOverride;
	[JsonProperty("tO")]
	public int turnsOverride;

	[NonSerialized] public bool folded;

	public WaveEnemy()
	{
		this.healthOverride = 0;
		this.attackPowerOverride = 0;
		this.turnsOverride = 0;
	}

	public bool HasOverrides()
	{
		// Zero means no override, so an override of exactly zero cannot be expressed.
		return this.healthOverride != 0 || this.attackPowerOverride != 0 || this.turnsOverride != 0;
	}

	public WaveEnemy Clone()
	{
		return (WaveEnemy)MemberwiseClone();
	}
}
