/*
 * Turns a spin-wheel entry into a concrete reward; the entry's type decides whether a chest
 * definition, a booster definition or only an amount is filled in.
 */
using UnityEngine;

namespace Game.Model
{
	public class Reward
	{
		public Settings.SpinWheelReward reward;
		public DefinitionDatabaseIndexable card;
		public int amount;
		public ChestDefinition chestDefinition;
		public BoosterDefinition boosterDefinition;

		public Reward(Settings.SpinWheelReward reward)
		{
			// With boosters disabled for the last game level, the first fallback entry replaces
			// this one before dispatch, so the branches below act on the fallback's type.
			if (reward.type == Settings.SpinWheelReward.RewardType.Booster && !GameManager.BoosterManager.IsWSMapButtonEnabledForLastGameLevel())
			{
				reward = Config.BoosterFeatureRelatedSpinWheelReward[0];
			}
			this.reward = reward;

			if (reward.type == Settings.SpinWheelReward.RewardType.Cards)
			{
				// Wheel amount 2 with last unlocked island 3 gives chest id 4.
				int chestId = reward.amount + GameManager.PlayerManager.LastUnlockedIsland() - 1;
				chestDefinition = GameManager.Get.ChestWithID(chestId);
				amount = chestDefinition.commonCards.from;
			}
			else if (reward.type == Settings.SpinWheelReward.RewardType.Chest)
			{
				int chestId = reward.amount + GameManager.PlayerManager.LastUnlockedIsland() - 1;
				chestDefinition = GameManager.Get.ChestWithID(chestId);
				amount = 1;
			}
			else if (reward.type == Settings.SpinWheelReward.RewardType.Booster)
			{
				var k = Random.Range(0, Config.ActiveBoosters.Length);
				var boosterId = Config.ActiveBoosters[k];
				boosterDefinition = GameManager.Get.BoosterWithID(boosterId);
				amount = reward.amount;
			}
			else
			{
				amount = reward.amount;
			}
		}
	}
}
