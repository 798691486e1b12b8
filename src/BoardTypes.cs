using System;

/// <summary>
/// Stone colours as single bits, Blue = 1 up to Orange = 32, so colour sets are masks. Level and
/// quest data store the numbers. StoneColorExt.Num counts the names, so there are exactly seven.
/// </summary>
[Flags]
public enum StoneColor
{
    Null = 0,
    Blue = 1 << 0,
    Green = 1 << 1,
    Red = 1 << 2,
    Yellow = 1 << 3,
    Purple = 1 << 4,
    Orange = 1 << 5
}

/// <summary>
/// Kind of board object. Level data ("t") and hero definitions store the number, so keep the order.
/// </summary>
public enum StoneType
{
    Empty,
    Normal,
    VerticalBomb,
    HorizontalBomb,
    Converter,
    ColorStone,
    FallingBlock,
    Block,
    DoubleBlock,
    TripleBlock,
    NonDestroyableBlock,
    SpreadingBlock,
    AuraStone,
    SplashStone,
    LeachStone,
    ImmuneStone,
    StunStone,
    AroundBomb,
    AllBomb,
    HealthPotion,
    ArmorStone,
    DotStone,
    HealthPotionSpecial,
    BoosterMegaGem,
    BoosterEarthquakeGem,
    BoosterDoubleRocket
}

/// <summary>
/// Board object flags with packed fields: a block's level (hit count) in 3 bits at LevelShift,
/// the jelly turns in 2 bits at 27 and the base multiplier in 3 bits at 29. Level data ("tm")
/// stores the number. Toplayer shares the top level bit: it is only ever cleared, and only on
/// stones, which carry no level.
/// </summary>
[Flags]
public enum BOFlags : uint
{
    Selectable = 1u << 0,
    SelectableAsFirst = 1u << 1,
    Selected = 1u << 2,
    Special = 1u << 3,
    CanFall = 1u << 4,
    CanMultiply = 1u << 5,
    Block = 1u << 6,
    Breakable = 1u << 7,
    Booster = 1u << 8,
    Potion = 1u << 9,
    Triggered = 1u << 10,
    Clawed = 1u << 11,
    DeClaw = 1u << 12,
    Ghosted = 1u << 13,
    Moving = 1u << 14,
    AnimFalling = 1u << 15,
    Destroyed = 1u << 16,
    MarkedForRemove = 1u << 17,
    RemoveInPlace = 1u << 18,
    CanMatch = 1u << 19,
    CanSelectUnder = 1u << 20,
    DestroyableStoneOnTop = 1u << 21,
    NoVertical = 1u << 22,
    NoHorizontal = 1u << 23,
    LevelShift = 24,
    Level = 7u << 24,
    Toplayer = 1u << 26,
    Jelly = 3u << 27,
    MultiplierBase = 7u << 29
}

[Flags]
public enum BOFlags1
{
    None = 0,
    DoNotShuffle = 1 << 0,
    SelectedByTouch = 1 << 1
}

/// <summary>
/// How a board object is removed.
/// </summary>
[Flags]
public enum RMFlags
{
    None = 0,
    Immediately = 1 << 0,
    Selected = 1 << 1,
    ByBomb = 1 << 2,
    DeGhost = 1 << 3,
    DeJelly = 1 << 4
}

public enum BOAnimState
{
    Null,
    Default,
    Fall,
    Hint,
    Selected
}

/// <summary>
/// Walls around a tile. A corner is the pair of walls that meet there. Signed, as (TileSide)(-1)
/// means every bit.
/// </summary>
[Flags]
public enum TileSide
{
    Null = 0,
    Top = 1 << 0,
    Right = 1 << 1,
    Bottom = 1 << 2,
    Left = 1 << 3,
    TopRight = Top | Right,
    TopLeft = Top | Left,
    BottomRight = Bottom | Right,
    BottomLeft = Bottom | Left
}

/// <summary>
/// Step to a neighbouring tile. The straight steps lie in the range Forward..ForwardLeft
/// (TileDirectionExt.IsStraight), the diagonals after it.
/// </summary>
public enum TileDirection
{
    Null,
    Top,
    Right,
    Bottom,
    Left,
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft,
    Forward = Top,
    ForwardLeft = Left
}

public enum BombDirection
{
    Horizontal,
    Vertical,
    Around
}

/// <summary>
/// Block level of a tile as level data ("bl") stores it; the code reads no value of it.
/// </summary>
public enum BlockLevel
{
}

public static class BlockExtensions
{
    /// <summary>
    /// A block's required hit count is its level, so it sits in the BOFlags level bits.
    /// </summary>
    public const int NumOfHitsAsOffset = (int)BOFlags.LevelShift;
}

/// <summary>
/// Orders a removal sequence; StoneRemover uses the sorter with the highest Priority.
/// </summary>
public interface IStoneRemoveSorter
{
    int Priority { get; }
    StoneRemoveSequence Sort(StoneRemoveSequence seq);
}

namespace Game.Preset
{
    public enum MovementType
    {
        Normal
    }
}
