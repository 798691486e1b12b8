/// <summary>
/// Resources reported to GameOfWhales; GoWManager maps each to its name.
/// </summary>
public enum GoWResource
{
    Unknown,
    Gold,
    Gem,
    Card,
    Hero,
    Chest,
    StarChest,
    Booster,
    Energy,
    DailyCard,
    DailyGift,
    FreePouch,
    SpinWheel,
    SpinWheel2,
    InAppItem2,
    InAppItem3,
    InAppItem4,
    InAppSpecial1,
    InAppSpecial2,
    InAppSpecial3
}

/// <summary>
/// Where a purchase reported to GameOfWhales happened.
/// </summary>
public enum GoWPlace
{
    Shop,
    Battle,
    Tower,
    Map,
    Match,
    InGame,
    DMenu
}

/// <summary>
/// Kind of story entry. StoryMode's key packs it into the low 8 bits, so values stay below 256.
/// </summary>
public enum StoryModeType
{
    UnlockIsland
}

public enum ContentCategory
{
    Heroes,
    Enemies
}

/// <summary>
/// One entry of the "products" list in IAPConfigs.
/// </summary>
public class IAPConfig
{
}
