/// <summary>
/// Reveals the daily login button, points at it and opens the daily gifts on the player's tap.
/// The flag is set and saved first, so the map shows the button and a menu re-enable does not
/// start the intro again.
/// </summary>
public class TutorialDailyLoginOverlay : TutorialOverlay
{
    void Start()
    {
        GameManager.Tutorial.SetDailyLoginIntroduced();
        GameManager.MainMenu.MapMenu.RefreshDailyLogin();
        GameManager.PlayerManager.Save();
        StartSteps();
    }

    protected override void AddSteps()
    {
        steps.Add(new OverlayStep(this, () => PointAt(GameManager.MainMenu.MapMenu.DailyLoginPresenter.transform),
            () => GameManager.PopupManager.PresentDailyLoginPopup()));
    }
}
