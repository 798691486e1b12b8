/// <summary>
/// Shown after the first item is awarded: points at the cards tab, where items are equipped, and
/// opens it on the player's tap; items then count as introduced.
/// </summary>
public class TutorialOverlay2 : TutorialOverlay
{
    protected override void AddSteps()
    {
        TabBarMenu tabBarMenu = GameManager.MainMenu.TabBarController.tabBarMenu;
        int cards = (int)MainMenuView.Tab.Cards;

        steps.Add(new OverlayStep(this, () => PointAt(tabBarMenu.GetTabBarButton(cards).transform), () =>
        {
            tabBarMenu.SetSelectedButtonIndex(cards, true);
            GameManager.Tutorial.SetItemsIntroduced();
        }));
    }
}
