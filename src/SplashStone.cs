/*
 * Applies a splash bonus to the hero whose colour matches the stone. When selected, it fires a
 * projectile from that hero to the stone and plays hero effects. When activated, it grants the
 * hero Percentage splash for Turns and marks the stone Triggered. DoSplash is the static step that
 * deals a share of a hit's damage to every enemy in the current wave.
 */
using System.Collections;
using UnityEngine;
using System;

[RequireComponent(typeof(Stone))]
public class SplashStone : SpecialStone
{	
    [Range(0f, 10f)]
	public float Percentage = 0.50f;
    [Range(1, 5)]
    public int Turns = 1;

    public override BOFlags GetFlags()
    {
        return BOFlags.Special | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall;
    }

    public override BOFlags1 GetFlags1()
    {
        return (BOFlags1)0;
    }

    protected override void OnEnableStone()
    {
        Stone stone = (Stone)this.parent.Target;
        // Makes sure the freshly enabled stone does not begin with the Destroyed bit set.
        stone.Flags &= ~BOFlags.Destroyed;
    }

    protected override IEnumerator OnSelected()
    {
        if (this.Hero == null)
        {
            // Without a matching hero no projectile or effects play.
            yield break;
        }
        if (this.heroesPS.transform.parent != this.Hero.transform)
        {
            // Passing false keeps the particle system's local transform values when it moves under
            // the hero.
            this.heroesPS.transform.SetParent(this.Hero.transform, false);
        }

        yield return AnimUtil.ProjectileAnimation(this.heroProjectile, this.Hero.transform, this.transform, () =>
        {
            // Skipped if the stone was deselected before the projectile arrived.
            if (this.Active)
            {
                this.ImpactEffect.Play();
                this.heroesPS.transform.position = this.Hero.transform.position + Vector3.up;
                this.heroesPS.Play();
            }
        });
    }

    protected override void OnDeselected() { }

    protected override void Activate(Game.Container.IntPosition pos, int selectedIndex = -1)
    {
        Stone stone = (Stone)this.parent.Target;
        Battle battle = GameManager.LevelState.battle;
        Hero hero = battle.GetHeroByColor(stone.color);
        // Triggered makes the bonus apply once; the base OnEnable rewrites Flags, so a pooled
        // stone can trigger again.
        if ((stone.Flags & BOFlags.Triggered) == BOFlags.Triggered)
        {
            return;
        }
        stone.Flags |= BOFlags.Triggered;

        hero.AddSplash(this.Turns, this.Percentage);
        this.ImpactEffect.Emit(30);
        this.heroesPS.Stop();
    }

    public override void Preview(Game.Container.IntPosition pos)
    {
    }

	public override void ActivateLabel()
	{
        if (this.Hero != null)
        {
		    GameManager.FloatingLabelManager.PlaySplashStone(this.Hero);
        }
	}

    /// <summary>
    /// Only Blue and Orange have an enemy animation; other colours play nothing.
    /// </summary>
    private static void PlayAnimation(Enemy enemy, StoneColor color)
    {
        if (color == StoneColor.Blue)
        {
            enemy.PlayLightningAnimation();
        }
        else if (color == StoneColor.Orange)
        {
            enemy.PlaySplashAnimation();
        }
    }
	
	public static void DoSplash(Hero instigator, Actor target, int dmg, StoneColor color)
	{
		Battle battle = GameManager.LevelState.battle;
		int wave = battle.currentWave;
		int i, length;
        // A wave with zero or one enemy gets the triple animation.
        bool dramatic = battle.enemies[wave].Length < 2;
        // The cast truncates: dmg 101 with Splash 0.5 gives 50.5, which becomes 50.
        int splashDamage = (int) (dmg * instigator.Splash);
		for( i=0, length=battle.enemies[wave].Length; i<length; i++ ) 
		{
			battle.enemies[wave][i].TakeDamage(instigator, splashDamage, 0);
            if (dramatic)
            {
                // Runs on the instigator, so it plays three animations 0.1 s apart.
                instigator.StartCoroutine(OverlyDramaticAnimation(battle.enemies[wave][i], color));
            }
            else
            {
                PlayAnimation(battle.enemies[wave][i], color);
            }
		}
	}

    private static IEnumerator OverlyDramaticAnimation(Enemy target, StoneColor color)
    {
        PlayAnimation(target, color);
        yield return new WaitForSeconds(0.1f);
        PlayAnimation(target, color);
        yield return new WaitForSeconds(0.1f);
        PlayAnimation(target, color);
    }
}
