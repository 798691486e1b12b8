using Game;
using System.Collections.Generic;
using System;

[System.Serializable]
public class GameState{
    public bool hasTouchScreen;
    /// <summary>
    /// Set after matching so Tile.IsSelectableAsFirst can be post-processed.
    /// </summary>
    public bool hasMatches;       // post process for Tile.IsSelectableAsFirst
    public Game.Container.Stack<Tile> match;
    public Game.Container.Stack<Tile> longestMatch;
    /// <summary>
    /// All matches found, kept for the bonus system to score.
    /// </summary>
    public List<Game.Container.Stack<Tile>> matches;   // results for bonus system
    public Dictionary<int, LevelInfo> levels;
    // start game from this level
    public int startLevel;
    // last played level (of the current island, e.g: 0, 1, 2...)
    public int lastLevel; 
}
