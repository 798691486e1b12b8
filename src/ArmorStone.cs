/*
 * A special board stone that, once selected and activated, gives armor either to its own hero or
 * to every hero in the battle. Selection moves the hero particle system under the hero and plays a
 * projectile from the hero to the stone, starting the particles when it lands. Activate marks the
 * parent Stone as Triggered so that later calls give nothing. It then computes one armor amount
 * from the hero's level and applies it, before stopping the particles and emitting the impact
 * burst.
 */
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class ArmorStone : SpecialStone
{
    public enum Radius
    {
        Myself,
        Team,
    }

    [Range(1, 1000)]
    public int BaseArmor = 200;
    [Range(0, 10)]
    public float LevelScaling = 1.25f;
    public Radius ApplyTo = Radius.Team;

    public ArmorStone() { }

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

        // The callback runs when the projectile lands. The Active check skips the particles if the
        // stone was deactivated during the flight.
        yield return AnimUtil.ProjectileAnimation(heroProjectile, Hero.transform, transform, delegate ()
        {
            if (this.Active)
            {
                this.heroesPS.transform.position = this.Hero.transform.position + Vector3.up;
                this.heroesPS.Play(false);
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
        // The sound plays before the Triggered check, so a repeated activation still plays it but
        // gives no armor.
        GameManager.Sound.Play(string.Format(Sound.Game_SpecialAbility, "Yellow"), true);
        if ((parentStone.Flags & BOFlags.Triggered) == BOFlags.Triggered) { return; }

        parentStone.Flags |= BOFlags.Triggered;
        // One amount, based on the selecting Hero's level, goes to every hero when ApplyTo is
        // Team, so Hero must be set here.
        int armor = CalculateArmor();

        if (this.ApplyTo == Radius.Team)
        {
            for (int i = 0, n = battle.heroes.Length; i < n; i++)
            {
                // Each hero gets MaxArmorFromStone with this stone before AddArmor, in that order.
                battle.heroes[i].MaxArmorFromStone(this);
                battle.heroes[i].AddArmor(armor);
            }
        }
        else
        {
            Hero.MaxArmorFromStone(this);
            Hero.AddArmor(armor);
        }

        heroesPS.Stop();
        ImpactEffect.Emit(100);
    }

    public override void Preview(Game.Container.IntPosition pos)
    {
    }

    public override void ActivateLabel()
    {
        if (this.Hero != null)
        {
            GameManager.FloatingLabelManager.PlayArmorStone(this.Hero);
        }
    }

    public int CalculateArmor()
    {
        // Armor grows geometrically with level. BaseArmor 200 and LevelScaling 1.25 at level 2
        // give 200 × 1.5625 = 312.5 before Utils.RoundTo with step 10, and level 0 gives BaseArmor
        // unchanged.
        float f = (float)BaseArmor * Mathf.Pow(this.LevelScaling, Hero.Model.Hero.Level);
        return Utils.RoundTo(f, 10);
    }
}
