/*
 * When activated, this special stone puts a damage-over-time effect on enemies for Turns turns,
 * worth the hero's attack power times Multiplier. It hits either every living enemy of the current
 * wave or only the current enemy. Selection only plays a hero projectile and a particle effect.
 */
using Game.Container;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class DotStone : SpecialStone
{
	public enum Radius
	{
		Target, Wave
	}

	[Range(0, 12)]
	public int Multiplier = 8;

	[Range(0, 10)]
	public int Turns = 4;

	public Radius ApplyTo = Radius.Wave;

	public override BOFlags GetFlags()
	{
		return BOFlags.Special | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall;
	}

	public override BOFlags1 GetFlags1()
    {
        return 0;
	}

    protected override void OnEnableStone()
    {
        Stone stone = parent.Target as Stone;
        // Clears Block on the parent stone at each enable, so that flag does not carry into play.
        stone.Flags &= ~BOFlags.Block;
    }

    protected override IEnumerator OnSelected()
    {
        if (Hero == null)
        {
            yield break;
        }
        if (heroesPS.transform.parent != Hero.transform)
        {
            heroesPS.transform.SetParent(Hero.transform, false);
        }
        yield return AnimUtil.ProjectileAnimation(heroProjectile, Hero.transform, transform, () => {
            if ( Active == false )
            {
                return;
            }
            heroesPS.transform.position = Hero.transform.position + Vector3.up;
            heroesPS.Play(false);
        });
    }

    protected override void OnDeselected()
	{
		return;
	}

    protected override void Activate(IntPosition pos, int selectedIndex = -1)
    {
        Log.d(" !!! DOT STONE !!! ");
        Stone stone = (Stone)parent.Target;
        Battle battle = GameManager.LevelState.battle;

        // Triggered makes the effect run at most once per stone. It is set before the hero check,
        // so a stone without a hero is also spent.
        if ((stone.Flags & BOFlags.Triggered) == BOFlags.Triggered)
        {
            return;
        }
        stone.Flags |= BOFlags.Triggered;

        if (Hero == null)
        {
            return;
        }
        int wave = battle.currentWave;
        // Example: an attack power of 25 with the default Multiplier of 8 gives 200 damage, which
        // AddDot applies over the default 4 Turns.
        int dmg = Hero.CurrentAttackPower * Multiplier;

        GameManager.Sound.Play(Sound.Game_StunStone);

        if (ApplyTo == Radius.Wave)
        {
            for (int i = 0, j = battle.enemies[wave].Length; i < j; ++i)
            {
                // Null slots and dead enemies in the wave array are skipped.
                Enemy e = battle.enemies[wave][i];
                if (e != null && e.IsDead() == false)
                    e.AddDot(dmg, Turns);
            }
        }
        else
        {
            Enemy enemy = battle.GetCurrentEnemy();
            if (enemy != null)
            {
                enemy.AddDot(dmg, Turns);
            }
        }
    }

    public override void Preview(IntPosition pos)
	{
		return;
	}

	public override void ActivateLabel()
	{
		if (Hero != null)
		{
			GameManager.FloatingLabelManager.PlayPoisonStone(Hero);
		}
	}
}
