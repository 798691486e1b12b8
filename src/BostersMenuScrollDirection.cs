/// <summary>
/// The side toward which BoostersMenu slides its panel.
/// </summary>
public enum BostersMenuScrollDirection
{
    Up,
    Down,
    Left,
    Right
}
