/*
 * Looks up story definitions from a database asset by type and id. On first use, LazyInit copies
 * every UnlockIsland definition into a dictionary keyed by type and unlocked island.
 * FindStoryUnlockIsland returns the match, or null if there is none.
 */
using Game;
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class StoryMode : MonoBehaviour
{
    [SerializeField] protected StoryModeDatabase database;

    protected bool initalized;
    protected Dictionary<Key, StoryModeDefinition> entries = new Dictionary<Key, StoryModeDefinition>();

    protected class Key {
        public StoryModeType type;
        public int id;

        public Key(StoryModeType type, int id){
            this.type = type;
            this.id = id;
        }

        public override int GetHashCode() {
            // The type fills the low 8 bits and the id the bits above them. Equal keys always hash
            // alike, and Equals settles any collisions.
            return (int) type | (id << 8);
        }

        public override bool Equals(object obj) {
            Key other = obj as Key;
            if (other == null) {
                return false;
            }
            return type == other.type && id == other.id;
        }
    }

    //--------------------
    public StoryMode()
    {
    }

    //--------------------
    void Awake()
    {
        if (!database) {
            Log.e("StoryMode database not defined");
        }
        LazyInit();
    }
        
    //--------------------
    public StoryModeDefinition FindStoryUnlockIsland(int unlockedIsland) {
        LazyInit();

        StoryModeDefinition res = null;
        entries.TryGetValue(new Key(StoryModeType.UnlockIsland, unlockedIsland), out res);
        return res;
    }

    //--------------------
    protected void LazyInit() {

        // Without a database nothing is marked initialized, so every lookup retries the setup and
        // finds nothing.
        if (initalized || !database) {
            return;
        }

        foreach (var item in database.Definitions)
        {
            switch (item.type)
            {
                case StoryModeType.UnlockIsland:
                    // Dictionary.Add throws if two definitions share the same unlocked island.
                    entries.Add(new Key(item.type, item.unlockedIsland), item);
                    break;

                default:
                    break;
            }
        }

        initalized = true;
    }

    //--------------------
}
