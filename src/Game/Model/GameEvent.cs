/*
 * Describes one event by its id, a reward chest and a list of enemies. Only the ids are stored.
 * The definition objects are NonSerialized, so after loading they stay null until PostDeserialize
 * looks each id up again in model.definitions. The constructor takes both forms at once and keeps
 * them in step.
 */
using System;

namespace Game.Model {


    [Serializable]
    public class GameEvent : IDeserializable  {

		[NonSerialized]
        private ChestDefinition _rewardChestDefinition;

        [NonSerialized]
        private MonsterDefinition[] _monsterDefinitions;



        public GameEvent(int eventId, ChestDefinition rewardChestDefinition, MonsterDefinition[] enemyDefinitions)
        {
            EventId = eventId;

            _rewardChestDefinition = rewardChestDefinition;
            // rewardChestDefinition is dereferenced here, so it must not be null.
            RewardChestId = rewardChestDefinition.Identifier;

            _monsterDefinitions = enemyDefinitions;
            // MonsterIds keeps the same order as enemyDefinitions, and PostDeserialize rebuilds
            // the definitions in that order.
            MonsterIds = new int[enemyDefinitions.Length];
            for (int i = 0; i < enemyDefinitions.Length; i++)
            {
                MonsterIds[i] = enemyDefinitions[i].Identifier;
            }
        }



        public int EventId { get; internal set; }

        public int RewardChestId { get; internal set; }

        public int[] MonsterIds { get; internal set; }

        public ChestDefinition RewardChestDefinition
        {
            get
            {
                return _rewardChestDefinition;
            }
        }

        public MonsterDefinition[] MonsterDefinitions
        {
            get
            {
                return _monsterDefinitions;
            }
        }



        public void PostDeserialize(Model model)
        {
			_rewardChestDefinition = model.definitions.ChestWithID(RewardChestId);
            int length = MonsterIds.Length;
            // A new array is built and only then assigned, so MonsterDefinitions always has the
            // same length as MonsterIds, whatever MonsterWithID returns for each id.
            MonsterDefinition[] monsterDefinitions = new MonsterDefinition[length]; 
            for (int i = 0; i < length; i++)
            {
                monsterDefinitions[i] = model.definitions.MonsterWithID(MonsterIds[i]);
            }
            _monsterDefinitions = monsterDefinitions;
        }

    }
}
