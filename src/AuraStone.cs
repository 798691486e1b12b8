/*
 * A special board stone that, once activated, gives a heal aura and a damage aura for a set number
 * of turns, either to its own hero or to every hero in the battle. Selection moves the hero
 * particle system under the hero and plays a projectile from the hero to the stone; on arrival it
 * plays the impact effect and the hero particles. Activate sets Triggered on the parent Stone
 * first, so a second activation of the same stone adds no auras.
 */
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class AuraStone : SpecialStone
{
    public enum Radius
    {
        Myself,
        Team,
    }

    [Range(1, 10)]
    public float HealBoost = 1.5f;
    [Range(1, 10)]
    public float DamageBoost = 1.5f;
    [Range(1, 5)]
    public int Turns = 1;
    public Radius ApplyTo = Radius.Team;

    public AuraStone() { }

    public override BOFlags GetFlags() { return BOFlags.Special | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall; }
    public override BOFlags1 GetFlags1() { return BOFlags1.None; }

    protected override void OnEnableStone()
    {
        Stone parentStone = (Stone)parent.Target;
        parentStone.Flags &= ~BOFlags.Toplayer;
    }

    protected override System.Collections.IEnumerator OnSelected()
    {
        if (Hero == null) yield break;

        if (heroesPS.transform.parent != Hero.transform)
        {
            heroesPS.transform.SetParent(Hero.transform, false);
        }

        // The landing callback does nothing if the stone stopped being Active during the flight.
        yield return AnimUtil.ProjectileAnimation(heroProjectile, Hero.transform, transform, delegate ()
        {
            if (this.Active)
            {
                // The impact effect plays here on arrival, and Activate later emits a further
                // burst of 30.
                this.ImpactEffect.Play();
                this.heroesPS.transform.position = this.Hero.transform.position + Vector3.up;
                this.heroesPS.Play();
            }
        });
    }

    protected override void OnDeselected()
    {
    }

    protected override void Activate(Game.Container.IntPosition pos, int selectedIndex = -1)
    {
        Stone parentStone = (Stone)parent.Target;
        Battle battle = GameManager.LevelState.battle;
        // The Triggered bit on the parent Stone guards against stacking auras from repeated
        // activation.
        if ((parentStone.Flags & BOFlags.Triggered) == BOFlags.Triggered) { return; }

        parentStone.Flags |= BOFlags.Triggered;

        if (this.ApplyTo == Radius.Team)
        {
            for (int i = 0, n = battle.heroes.Length; i < n; i++)
            {
                // Each hero gets both auras for the same Turns count, with HealBoost and
                // DamageBoost passed as they are; the Range attributes only limit them in the
                // Inspector.
                battle.heroes[i].AddHealAura(Turns, this.HealBoost);
                battle.heroes[i].AddDamageAura(Turns, this.DamageBoost);
            }
        }
        else
        {
            Hero.AddHealAura(Turns, this.HealBoost);
            Hero.AddDamageAura(Turns, this.DamageBoost);
        }

        ImpactEffect.Emit(30);
    }

    public override void Preview(Game.Container.IntPosition pos)
    {
    }

    public override void ActivateLabel()
    {
        if (this.Hero != null)
        {
            GameManager.FloatingLabelManager.PlayAuraStone(this.Hero);
        }
    }
}
