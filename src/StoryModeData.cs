/*
 * Inspector-created asset listing story dialog entries, each with a type, sprite, dialog side,
 * text and an unlockedIsland defaulting to 1; Definitions returns the stored array itself.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Story Mode", order = 1100)]
public class StoryModeDatabase : ScriptableObject
{
    [SerializeField] protected StoryModeDefinition[] entries;

    public StoryModeDefinition[] Definitions
    {
        get { return this.entries; }
    }
}

[Serializable]
public class StoryModeDefinition
{
    public StoryModeType type;
    public String sprite;
    public CharacterDialogContentView.Side side;
    public String text;
    public int unlockedIsland = 1;
}
