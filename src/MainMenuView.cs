/// <summary>
/// The main menu's pages.
/// </summary>
public class MainMenuView
{
    /// <summary>
    /// Page and tab bar button index of each page, in the order TabBarController adds them.
    /// </summary>
    public enum Tab
    {
        Store,
        Island,
        Cards,
        Log
    }
}
