/// <summary>
/// Holds the identifier string of each achievement as a static readonly field, so code refers to
/// the field name rather than repeating the text; the values are assigned once when the class is
/// initialized and cannot be reassigned afterwards.
/// </summary>
public static class Achievement
{
    public static readonly string FAST_LEARNER = "YOUR_ACHIEVEMENT_ID_FAST_LEARNER";
    public static readonly string EXPLORER = "YOUR_ACHIEVEMENT_ID_EXPLORER";
    public static readonly string DRAGON_MASTER = "YOUR_ACHIEVEMENT_ID_DRAGON_MASTER";
    public static readonly string RAINING_GEMS = "YOUR_ACHIEVEMENT_ID_RAINING_GEMS";
    public static readonly string UPGRADE_CHIEF = "YOUR_ACHIEVEMENT_ID_UPGRADE_CHIEF";
    public static readonly string CHEST_BREAKER = "YOUR_ACHIEVEMENT_ID_CHEST_BREAKER";
    public static readonly string ITEM_OBSESSED = "YOUR_ACHIEVEMENT_ID_ITEM_OBSESSED";
    public static readonly string EPIC_DRAGON_HUNTER = "YOUR_ACHIEVEMENT_ID_EPIC_DRAGON_HUNTER";
    public static readonly string LORD_OF_HUNTERS = "YOUR_ACHIEVEMENT_ID_LORD_OF_HUNTERS";
    public static readonly string MASTER_OF_ALL = "YOUR_ACHIEVEMENT_ID_MASTER_OF_ALL";
}
