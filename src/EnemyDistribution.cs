/*
 * Data asset listing, for each island id, the enemy ids that can spawn there.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EnemyDistribution : ScriptableObject
{
    [Serializable]
    public class IslandSpawn
    {
        public int id;
        public List<int> enemyIds;
    }
    
    public int islandCount;
    public List<IslandSpawn> islandSpawns;
}
