/// <summary>
/// Shown when the first keys are earned: points at the key chest and explains it; the key chest
/// counts as introduced once the player taps it.
/// </summary>
public class TutorialOverlay1 : TutorialOverlay
{
    void Start()
    {
        StartSteps();
    }

    protected override void AddSteps()
    {
        MapMenu mapMenu = GameManager.MainMenu.MapMenu;
        WhiteBoxOverlay box = null;

        steps.Add(new OverlayStep(this, () =>
        {
            PointAt(mapMenu.KeyChestPresenter.transform);
            box = mapMenu.ShowKeyChestBoxOverlay();
        },
        () =>
        {
            box.AnimateOut();
            GameManager.Tutorial.SetKeyChestIntroduced();
        }));
    }
}
