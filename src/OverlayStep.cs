/*
 * Bundles a tutorial overlay with optional setup and exit callbacks; Activate and Deactivate are
 * empty virtual hooks for subclasses to fill.
 */
using UnityEngine;
using UnityEngine.Events;

public class OverlayStep
{
    public UnityAction   setup;
    public UnityAction   exit;
    public TutorialOverlay tutorialOverlay;

    public OverlayStep( TutorialOverlay tutorialOverlay, UnityAction setup = null, UnityAction exit = null)
    {
        this.tutorialOverlay = tutorialOverlay;
        this.setup = setup;
        this.exit = exit;
    }

	public virtual void Activate() { }
    public virtual void Deactivate() { }
}
