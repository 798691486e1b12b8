/*
 * One island slot in the background. Its Animator is driven by a "state" integer equal to the
 * States value, plus start and end direction flags set by Background. The enum's order matters,
 * because NextStep advances by one and the integer is sent as is.
 */
using System;
using UnityEngine;

[Serializable]
public class BackgroundIsland
{

    public GameObject Island;

    [Space (10)]
    public Transform SingleEnemy;
    [Space(10)]
    public Transform MultipleEnemy1;
    public Transform MultipleEnemy2;

    /// <summary>
    /// Parameter and state hashes, computed once for all instances.
    /// </summary>
    private static int stateParam = Animator.StringToHash("state");
    private static int startRightParam = Animator.StringToHash("start_right");
    private static int endRightParam = Animator.StringToHash("end_right");

    private static int backLeftParam = Animator.StringToHash("Back.BackLeft");
    private static int backRightParam = Animator.StringToHash("Back.BackRight");
    private static int MiddleLeftParam = Animator.StringToHash("Middle.MiddleLeft");

    private Animator islandAnimator;

    private States state = States.Hidden;

    /// <summary>
    /// Moves to the next enum value and passes its number to the animator.
    /// </summary>
    public void NextStep ()
    {
        state++;
        IslandAnimator.SetInteger (stateParam, (int)state);
    }

    public void StartDirection (bool right)
    {
        IslandAnimator.SetBool (startRightParam, right);
    }

    public void EndDirection (bool right)
    {
        IslandAnimator.SetBool (endRightParam, right);
    }

    /// <summary>
    /// Fetched from Island on first use, then cached.
    /// </summary>
    public Animator IslandAnimator
    {
        get {
            if (!islandAnimator) {
                islandAnimator = Island.GetComponent<Animator> ();
            }
            return islandAnimator;
        }
    }

    public States State
    {
        // Ignores a value equal to the current one. For Background or MiddleGround it first plays
        // that state's clip on layer 0 at normalized time 1, so the island appears at once in its
        // end pose. The Background clip depends on the start direction.
        set {
            if (state == value)
                return;
            state = value;
            switch (state) {
                case BackgroundIsland.States.Background:
                if (IslandAnimator.GetBool (startRightParam)) {
                    IslandAnimator.Play (backRightParam,0,1);
                }
                else {
                    IslandAnimator.Play (backLeftParam,0,1);
                }

                    break;
                case BackgroundIsland.States.MiddleGround:
                    IslandAnimator.Play (MiddleLeftParam,0,1);
                    break;
            }

            IslandAnimator.SetInteger (stateParam, (int)state);
        }
    }

    public enum States
    {
        Hidden,
        Background,  
        MiddleGround,
        Foreground,
        Finished

    };
}
