using Game.Model;

/// <summary>
/// Between the onboarding levels and the end of the tutorial the map is locked: this overlay
/// points at the next level's crosshair, and the player's tap starts that level.
/// </summary>
public class TutorialMenuIntro : TutorialOverlay
{
    protected override void AddSteps()
    {
        MapView mapView = GameManager.MainMenu.MapMenu.mapView;

        steps.Add(new OverlayStep(this, () => PointAt(mapView.crosshair), () =>
        {
            // The next level is the one after the last recorded level, as the map's play button
            // counts it.
            Level last = GameManager.PlayerManager.LastLevel();
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            GameManager.Get.StartLevel(last == null ? 1 : last.ID + 1);
        }));
    }
}
