/*
 * Serializable holder of references to one level's root, board, battle, background, level and
 * island.
 */
using System;
using Game;

[System.Serializable]
public class LevelState
{
    public int levelID = -1;
    public GameRoot root;
    public Board board;
    public Battle battle;
    public Background background;
    public Game.Model.Level level;
    public Game.Model.Island island;
}
