using Game.Model;

/// <summary>
/// Between the onboarding levels and the end of the tutorial the map is locked: this overlay
/// points at the next level's crosshair, and the player's tap ends the tutorial and starts that
/// level.
/// </summary>
public class TutorialMenuIntro : TutorialOverlay
{
    protected override void AddSteps()
    {
        MapView mapView = GameManager.MainMenu.MapMenu.mapView;

        steps.Add(new OverlayStep(this, () =>
        {
            // The menu may open on another page while the tutorial runs (MainMenu.ScrollToStart),
            // and a map not started yet places its crosshair on its first frame.
            GameManager.MainMenu.ScrollToIndex(TabBarController.Menu.Island, false);
            Utils.DispatchAfterFrame(this, () => PointAt(mapView.crosshair), 1);
        }, () =>
        {
            // The next level is the one after the last recorded level, as the map's play button
            // counts it.
            Level last = GameManager.PlayerManager.LastLevel();
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            // The tap is the tutorial's last step, also when a quit at the last level's win popup
            // kept an earlier step in the save.
            GameManager.Player.TutsPlayed = Config.MaxTutorialStep - 1;
            GameManager.Get.IncrementTutorialStep();
            GameManager.Get.StartLevel(last == null ? 1 : last.ID + 1);
        }));
    }
}
