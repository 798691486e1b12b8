using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the step tutorials on the main menu: an overlay with a hand button runs its
/// OverlaySteps in order, and a tap on the hand ends the current step and starts the next. Menu
/// input stays off from the first step until the last one ends; then the player is saved and the
/// overlay destroys itself.
/// </summary>
public abstract class TutorialOverlay : MonoBehaviour
{
    public Canvas canvas;
    public Image overlayImage;
    public Button handButton;

    protected readonly List<OverlayStep> steps = new List<OverlayStep>();

    int currentStep = -1;
    bool touchEnabled;

    /// <summary>
    /// Fills steps; each step's setup shows it and its exit applies what the step taught.
    /// </summary>
    protected abstract void AddSteps();

    protected virtual void Awake()
    {
        canvas.worldCamera = Camera.main;
        handButton.onClick.AddListener(OnTapTarget);

        if (ScreenFit.ThinDevice)
        {
            ScreenFit.SetMatchFactorOf(gameObject, ScreenFit.AspectRatio);
        }
    }

    public void StartSteps()
    {
        // A second call while the steps run changes nothing.
        if (currentStep >= 0)
        {
            return;
        }

        GameManager.Player.IsInTutorial = true;
        GameManager.MainMenu.InputEnabled = false;
        AddSteps();
        NextStep();
    }

    /// <summary>
    /// Moves the overlay and then the hand onto target.
    /// </summary>
    protected void PointAt(Transform target)
    {
        overlayImage.transform.DOMove(target.position, 0.5f);
        handButton.transform.DOMove(target.position, 0.75f);
    }

    void NextStep()
    {
        if (currentStep >= 0)
        {
            OverlayStep done = steps[currentStep];
            done.Deactivate();
            if (done.exit != null)
            {
                done.exit();
            }
        }

        if (++currentStep >= steps.Count)
        {
            GameManager.Player.IsInTutorial = false;
            GameManager.MainMenu.InputEnabled = true;
            GameManager.PlayerManager.Save();
            Destroy(gameObject);
            return;
        }

        OverlayStep step = steps[currentStep];
        if (step.setup != null)
        {
            step.setup();
        }
        step.Activate();

        // Taps count only once the overlay and the hand have arrived.
        touchEnabled = false;
        DOTween.Sequence().AppendInterval(1f).AppendCallback(() => { touchEnabled = true; });
    }

    void OnTapTarget()
    {
        if (!touchEnabled)
        {
            return;
        }

        touchEnabled = false;
        NextStep();
    }
}
