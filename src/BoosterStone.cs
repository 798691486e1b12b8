/*
 * Base for boosters that show one of three effect objects, idle, selected or activating, switched
 * by the stone lifecycle. Both removal delays return fxActivateDuration, 0.25 s by default.
 */
using System.Collections;
using Game.Container;
using UnityEngine;

public abstract class BoosterStone : SpecialStone
{
    #region FxState
    /// <summary>
    /// None is only the starting value, and setting it hides all three effects.
    /// </summary>
    protected enum FxState
    {
        None,
        Idle,
        Selected,
        Activate
    }
    #endregion

    #region Attributes
    [Header("Fx")]
    [SerializeField] protected GameObject fxIdle;
    [SerializeField] protected GameObject fxSelect;
    [SerializeField] protected GameObject fxActivate;

    [Tooltip("seconds")]
    [SerializeField] protected float fxActivateDuration = 0.25f;

    protected FxState fxState = FxState.None;
    #endregion

    public override float RemoveInPlaceDelay => this.fxActivateDuration;

     public override float RemoveFlyingDelay => this.fxActivateDuration;

    #region Overrides

    public override BOFlags GetFlags() => BOFlags.Special | BOFlags.Selectable | BOFlags.CanFall | BOFlags.Booster;

    public override BOFlags1 GetFlags1() => BOFlags1.DoNotShuffle;

    protected override void OnEnableStone()
    {
        this.SetFxState(FxState.Idle);
    }

    /// <summary>
    /// Returns no coroutine, since the switch to the selected effect happens at once.
    /// </summary>
    protected override IEnumerator OnSelected()
    {
        this.SetFxState(FxState.Selected);
        return null;
    }

    protected override void OnDeselected()
    {
        this.SetFxState(FxState.Idle);
    }

    protected override void Activate(IntPosition pos, int selectedIndex = -1)
    {
        this.SetFxState(FxState.Activate);
    }
    #endregion

    /// <summary>
    /// A repeat of the current state returns at once; otherwise one object is switched on and the
    /// other two off.
    /// </summary>
    protected void SetFxState(FxState state)
    {
        if (this.fxState == state)
            return;

        bool idle = false;
        bool select = false;
        bool activate = false;

        this.fxState = state;
        switch (this.fxState)
        {
            case FxState.Idle: { idle = true; break; }
            case FxState.Selected: { select = true; break; }
            case FxState.Activate: { activate = true; break; }
        }

        EnableFx(this.fxIdle, idle);
        EnableFx(this.fxSelect, select);
        EnableFx(this.fxActivate, activate);
    }

    /// <summary>
    /// Missing or destroyed objects are skipped by Unity's null check, and SetActive runs only when
    /// the state actually changes.
    /// </summary>
    protected static void EnableFx(GameObject gameObject, bool enable)
    {
        if (!gameObject)
            return;

        if (gameObject.activeSelf != enable)
            gameObject.SetActive(enable);
    }
}
