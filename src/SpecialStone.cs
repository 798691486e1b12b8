/*
 * A component that adds a special ability to the Stone on the same GameObject, keeping only a weak
 * reference to that stone. On enable it clears its state, writes the subclass's flag sets into the
 * stone and then calls OnEnableStone. Selected and Deselected toggle Active and start or stop the
 * subclass's OnSelected coroutine. ActivateSpecialStone always runs Preview before Activate. Hero
 * looks up the hero matching the stone's colour the first time it is needed.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The base class for all special stone types that utilize Special classes
/// </summary>
[RequireComponent(typeof(Stone))]
public abstract class SpecialStone : MonoBehaviour
{
    public ParticleSystem heroesPS;
    public Transform heroProjectile;
    public ParticleSystem ImpactEffect;
    public ParticleSystem flashPS;

    /// <summary>
    /// Reassigned in every OnEnable; Hero, PlayActivateSound and subclasses reach the stone through
    /// Target.
    /// </summary>
    public WeakReference parent;

    /// <summary>
    /// Kept so a second Selected stops the previous OnSelected run instead of running two at once.
    /// </summary>
    private Coroutine stoneSelectCoroutine;
    private bool _active;

    /// <summary>
    /// True from Selected until Deselected or the next OnEnable; subclasses read it inside delayed
    /// callbacks so an animation that lands after deselection has no effect.
    /// </summary>
    public bool Active
    {
        get { return _active; }
        internal set
        {
            _active = value;
        }
    }

    Sequence lastSequence;
    Hero hero;

    public Hero Hero
    {
        get
        {
            if (this.hero == null)
            {
                // Returns null when the stone is gone or no hero has that colour, and the lookup
                // is tried again on the next access.
                Stone stone = (Stone)this.parent.Target;
                if (stone != null)
                {
                    // The hero is cached after the first successful lookup and not refreshed until
                    // the stone is enabled again, even if the stone's colour changes earlier.
                    this.hero = GameManager.Battle.GetHeroByColor(stone.color);
                }
            }
            return this.hero;
        }
    }

    public abstract BOFlags GetFlags();
    public abstract BOFlags1 GetFlags1();

    public virtual float RemoveInPlaceDelay
    {
        get { return 0.0f; }
    }

    public virtual float RemoveFlyingDelay
    {
        get { return 0.0f; }
    }

    public abstract void Preview(Game.Container.IntPosition pos);
    public abstract void ActivateLabel();

    protected abstract void OnEnableStone();
    protected abstract IEnumerator OnSelected();
    protected abstract void OnDeselected();
    protected abstract void Activate(Game.Container.IntPosition pos, int selectedIndex);

    void OnEnable()
    {
        this.Active = false;
        // The hero cache is cleared so a pooled stone re-enabled with a new colour looks up its
        // hero again.
        this.hero = null;
        Stone stone = gameObject.GetComponent<Stone>();
        this.parent = new WeakReference(stone);
        if (stone != null)
        {
            stone.Flags = GetFlags();
            stone.Flags1 = GetFlags1();
        }

        // Runs after the flags are written, so a subclass can adjust the stone's fresh flags here.
        OnEnableStone();
    }

    public void ActivateSpecialStone(Game.Container.IntPosition pos, int selectedIndex = -1)
    {
        this.Preview(pos);
        this.Activate(pos, selectedIndex);
        if (this.heroesPS)
        {
            this.heroesPS.Stop();
        }
    }

    public void Selected()
    {
        this.Active = true;
        if (this.stoneSelectCoroutine != null)
        {
            StopCoroutine(this.stoneSelectCoroutine);
        }
        this.stoneSelectCoroutine = StartCoroutine(OnSelected());
    }

    public void Deselected()
    {
        this.Active = false;
        if (this.stoneSelectCoroutine != null)
        {
            StopCoroutine(this.stoneSelectCoroutine);
            // Passing true completes the projectile's tweens before killing them; this only
            // happens if a selection coroutine was ever started.
            DOTween.Kill(this.heroProjectile, true);
        }
        if (this.heroesPS)
        {
            this.heroesPS.Stop();
        }
        // Plays on every call, even when the stone was never selected.
        GameManager.Sound.Play(Sound.Game_SpecialDeselect, true);
        OnDeselected();
    }

    public void PlayActivateSound()
    {
        Stone stone = (Stone)this.parent.Target;
        // Needs the stone to still be alive, because stone.color is read without a null check.
        GameManager.Sound.PlaySequence(Utils.GetColoredSound(Sound.Game_SpecialAbility, stone.color), -1);
    }

    public void PlayFlashAnimation()
    {
        if (this.flashPS != null)
            this.flashPS.Play();
    }
}
