/*
 * Base component for pieces on the board. It keeps two flag sets with a one-slot save and restore,
 * and plays DOTween squash-and-stretch animations on two transforms at once: the sprite renderer's
 * and the special renderer's. Each public animation call first completes and kills the running
 * pair through KillOld, records the new BOAnimState in State, then stores a fresh pair in Seq0 and
 * Seq1. Select hands over to a looping idle wobble through a callback, and the killingSeqs flag
 * keeps that callback from restarting idle while sequences are being killed. Throw keeps its own
 * sequence in throwSeq, apart from the state pair.
 */
using System;
using System.Diagnostics;
using DG.Tweening;
using Game.Container;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public abstract class BoardObject : MonoBehaviour
{
    #region Properties
    public SpriteRenderer Sprite => this.Renderer;
    public TextMeshPro SpecialText => this.specialText;

    protected Transform SpriteTransform => this.Renderer.transform;
    protected Transform SpecialTransform => this.SpecialRenderer.transform;

    #endregion

    #region Attributes

    [HideInInspector] public BOAnimState State = BOAnimState.Default;
    /// <summary>
    /// Seq0 always animates the sprite transform and Seq1 the special transform; killing does not
    /// null them, so they can still hold finished sequences.
    /// </summary>
    [HideInInspector] public Sequence Seq0 = null;
    [HideInInspector] public Sequence Seq1 = null;
    [HideInInspector] public Sequence throwSeq = null;

    [Space(20)] public StoneType type;
    [SerializeField] public Sprite sprite;
    [SerializeField] public Sprite spriteSelected;
    [SerializeField] public Texture2D specialTexture;
    [SerializeField] public TextMeshPro specialText;
    [SerializeField] public WeakReference tile;
    [SerializeField] public uint multiplier;
    protected IslandAssets assets;
    protected BOFlags flags;
    protected BOFlags1 flags1;
    protected BOFlags flagsSaved;
    protected BOFlags1 flags1Saved;
    /// <summary>
    /// True only inside KillOld and KillAllAnimations while sequences are being killed, so
    /// SelectionIdle can return when it is reached during that step.
    /// </summary>
    private bool killingSeqs;

    public abstract void Remove(RMFlags flags, int selectedIndex = -1);
    public abstract void MatchNear();
    public abstract void Selected(bool byTouch = false);
    public abstract void Deselected();
    public abstract SpriteRenderer Renderer { get; }
    public abstract SpriteRenderer SpecialRenderer { get; }
    public abstract IslandAssets Assets { get; set; }
    public abstract BOFlags Flags { get; set; }
    public abstract BOFlags1 Flags1 { get; set; }
    public virtual Game.Preset.MovementType MovementType => Game.Preset.MovementType.Normal;

    #endregion

    #region API
    /// <summary>
    /// Works on the backing fields directly, not through the abstract Flags properties; only one
    /// snapshot is kept, so a second SaveFlags overwrites the first.
    /// </summary>
    public void SaveFlags()
    {
        this.flagsSaved = this.flags;
        this.flags1Saved = this.flags1;
    }

    public void RestoreFlags()
    {
        this.flags = this.flagsSaved;
        this.flags1 = this.flags1Saved;
    }

    /// <summary>
    /// True only when every bit of flag is set: asking for Special | Selectable fails if only
    /// Selectable is present, and an empty flag always yields true.
    /// </summary>
    public bool IsFlagged(BOFlags flag) => (this.flags & flag) == flag;

    public void StartFall()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Fall;
        this.Seq0 = this.StartFallAnimation(spriteT);
        this.Seq1 = this.StartFallAnimation(specialT);
    }

    /// <summary>
    /// Kill(true) first jumps a running fall to its end pose, scale (0.7, 1.1) and local Y 0.071,
    /// so the landing bounce starts from there.
    /// </summary>
    public void StopFall()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Default;
        this.Seq0 = this.StopFallAnimation(spriteT);
        this.Seq1 = this.StopFallAnimation(specialT);
    }

    public void StartHint()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Hint;
        this.Seq0 = this.HintAnimation(spriteT);
        this.Seq1 = this.HintAnimation(specialT);
    }

    /// <summary>
    /// Plays no easing back; both scales snap to one right after the hint loop is killed.
    /// </summary>
    public void StopHint()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Default;
        spriteT.localScale = Vector3.one;
        specialT.localScale = Vector3.one;
    }

    /// <summary>
    /// Starts a decaying wobble of about 1.07 s whose final callback hands over to SelectionIdle
    /// and the endless idle loop.
    /// </summary>
    public void Select()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Selected;
        this.Seq0 = this.SelectAnimation(spriteT);
        this.Seq1 = this.SelectAnimation(specialT);
    }

    public void Deselect()
    {
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        this.KillOld();
        this.State = BOAnimState.Default;
        spriteT.localScale = Vector3.one;
        specialT.localScale = Vector3.one;
    }

    #region Shoot

    /// <summary>
    /// A throw still running is completed before the new one starts; the returned sequence ends by
    /// putting the object back at its parent's origin.
    /// </summary>
    public Sequence Throw(Vector3 from, float delay = 1.5f)
    {
        if (this.throwSeq != null)
            this.throwSeq.Kill(true);

        GameManager.Sound.Play(Sound.Enemy_Object_Throw);

        Vector3 pos = this.transform.position;
        return this.throwSeq = AnimUtil.StoneThrowAnimation(this, from, delay)
            .AppendCallback(() =>
            {
                this.transform.localPosition = Vector3.zero;
            });
    }
    #endregion

    /// <summary>
    /// Unlike KillOld, this also completes and kills throwSeq.
    /// </summary>
    public void KillAllAnimations()
    {
        if (this.throwSeq != null)
            this.throwSeq.Kill(true);

        this.killingSeqs = true;
        if (this.Seq0 != null)
            this.Seq0.Kill(true);

        if (this.Seq1 != null)
            this.Seq1.Kill(true);
        this.killingSeqs = false;
    }
    #endregion

    #region Internals

    /// <summary>
    /// Both select sequences end with this callback; the first to reach it kills both with
    /// Kill(false), which stops without jumping to the end, then starts the idle loop on both
    /// transforms.
    /// </summary>
    private void SelectionIdle()
    {
        if (this.killingSeqs)
            return;
        Transform spriteT = this.SpriteTransform;
        Transform specialT = this.SpecialTransform;
        if (this.Seq0 != null)
            this.Seq0.Kill(false);
        if (this.Seq1 != null)
            this.Seq1.Kill(false);
        this.Seq0 = this.IdleAnimation(spriteT);
        this.Seq1 = this.IdleAnimation(specialT);
    }

    /// <summary>
    /// Completing rather than just stopping leaves each transform at the end pose of the killed
    /// sequence before the caller applies its new animation or scale reset.
    /// </summary>
    private void KillOld()
    {
        this.killingSeqs = true;
        if (this.Seq0 != null)
            this.Seq0.Kill(true);
        if (this.Seq1 != null)
            this.Seq1.Kill(true);
        this.killingSeqs = false;
    }

    private Sequence StartFallAnimation(Transform t)
    {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(0.7f, 1.1f, 1f), 0.5f).SetEase(Ease.InOutSine))
            .Join(t.DOLocalMoveY(71f / 1000f, 0.5f).SetEase(Ease.InOutSine))
            .SetEase(Ease.Linear);
    }

    /// <summary>
    /// Landing bounce in four steps of 0.05, 0.15, 0.15 and 0.15 s (0.5 s) ending at unit scale and
    /// local Y 0, then a 0.333 s pause, about 0.833 s in all.
    /// </summary>
    private Sequence StopFallAnimation(Transform t)
    {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(1.17f, 0.9f, 1f), 0.05f).SetEase(Ease.InOutSine))
            .Join(t.DOLocalMoveY(-32f /1000f, 0.05f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(0.86f, 1.08f, 1f), 0.15f).SetEase(Ease.InOutSine))
            .Join(t.DOLocalMoveY(32f /1000f, 0.15f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1.08f, 0.97f, 1f), 0.15f).SetEase(Ease.InOutSine))
            .Join(t.DOLocalMoveY(-8f /1000f, 0.15f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(Vector3.one, 0.15f).SetEase(Ease.InOutSine))
            .Join(t.DOLocalMoveY(0f, 0.15f).SetEase(Ease.InOutSine))
            .AppendInterval((500f - 167f)/1000f)
            .SetEase(Ease.Linear);
    }

    /// <summary>
    /// One cycle pulses to 1.17, dips to 1.08, returns to 1.17 in 1/6 s steps, eases to 1 over 0.5
    /// s and rests 1 s, so the hint repeats every 2 s with no end until it is killed.
    /// </summary>
    private Sequence HintAnimation(Transform t)
    {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(1.17f, 1.17f, 1f), 1f/6f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1.08f, 1.08f, 1f), 0.16666667f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1.17f, 1.17f, 1f), 0.16666667f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetEase(Ease.InOutSine))
            .AppendInterval(1f)
            .SetEase(Ease.Linear)
            .SetLoops(-1);
    }

    private Sequence SelectAnimation(Transform t)
    {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(1.1f, 0.9f, 1f), 0.1f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(0.9f, 1.1f, 1f), 0.1f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1.05f, 0.95f, 1f), 0.13333334f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(0.95f, 1.05f, 1f), 0.13333334f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1.025f, 0.975f, 1f), 0.2f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(0.975f, 1.025f, 1f), 0.2f).SetEase(Ease.InOutSine))
            .Append(t.DOScale(new Vector3(1f, 1f, 1f), 0.2f).SetEase(Ease.InOutSine))
            .AppendCallback(this.SelectionIdle)
            .SetEase(Ease.Linear);
    }

    /// <summary>
    /// Endless loop of 0.4 + 0.578 + 0.33 = 1.308 s per cycle that ends at unit scale, so each
    /// cycle starts where the last one ended.
    /// </summary>
    private Sequence IdleAnimation(Transform t)
    {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(1.041094f, 0.9596123f, 1f), 0.4f).SetEase(Ease.OutQuad))
            .Append(t.DOScale(new Vector3(0.9597155f, 1.027745f, 1f), 0.578f).SetEase(Ease.InOutQuad))
            .Append(t.DOScale(new Vector3(1f, 1, 1f), 0.33f).SetEase(Ease.InQuad))
            .SetEase(Ease.Linear)
            .SetLoops(-1);
    }
    #endregion
}
