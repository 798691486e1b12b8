/*
 * Special stone that, once activated, stuns the first living enemy of the current battle wave for
 * Turns turns. Selecting it fires a projectile from the hero to the stone, which plays the impact
 * and hero particles on landing if the stone is still active. The Triggered flag on the parent
 * Stone makes activation happen only once.
 */
using System.Collections;
using Game;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class StunStone : SpecialStone
{
    /// <summary>
    /// The inspector limits this to 1..5 turns.
    /// </summary>
    [Range(1f, 5f)]
    public int Turns = 1;

    #region BaseOverrides

    public override BOFlags GetFlags()
    {
        return BOFlags.Special |
               BOFlags.Selectable |
               BOFlags.SelectableAsFirst |
               BOFlags.CanFall;
    }

    public override BOFlags1 GetFlags1()
    {
        return BOFlags1.None;
    }

    /// <summary>
    /// Reset Flags to prevent combos on clear.
    /// </summary>
    protected override void OnEnableStone()
    {
        Stone parent = (Stone)this.parent.Target;
        // Clears only the NoVertical and NoHorizontal bits and keeps every other flag.
        parent.Flags &= unchecked((BOFlags)(~(BOFlags.NoVertical | BOFlags.NoHorizontal)));
    }

    protected override IEnumerator OnSelected()
    {
        if (Hero == null)
            yield break;

        // Reparents the particle system to the hero only once, keeping its local transform.
        if (heroesPS.transform.parent != Hero.transform)
            heroesPS.transform.SetParent(Hero.transform, false);

        yield return AnimUtil.ProjectileAnimation(heroProjectile, Hero.transform, transform, () =>
        {
            // The callback runs after the flight, so the effects play only if the stone is still
            // Active then.
            if (Active)
            {
                ImpactEffect.Play();

                heroesPS.transform.position = Hero.transform.position + Vector3.up;
                heroesPS.Play();
            }
        });
    }

    protected override void OnDeselected()
    {
    }

    /// <summary>
    /// Activate the stun effect on the first not dead enemy.
    /// </summary>
    protected override void Activate(Game.Container.IntPosition pos, int selectedIndex = -1)
    {
        Stone parent = (Stone)this.parent.Target;
        Battle battle = GameManager.LevelState.battle;

        if ((parent.Flags & BOFlags.Triggered) == BOFlags.Triggered)
            return;
        parent.Flags |= BOFlags.Triggered;

        int waveIndex = battle.currentWave;
        // Stops at the first enemy that takes the stun. If every enemy is null or dead, nothing is
        // stunned, but the sound still plays.
        for (int i = 0, count = battle.enemies[waveIndex].Length; i < count; i++)
        {
            if (ApplyStun(battle.enemies[waveIndex][i]))
                break;
        }

        GameManager.Sound.Play(Sound.Game_StunStone, true);
    }

    public override void Preview(Game.Container.IntPosition pos)
    {
    }

    public override void ActivateLabel()
    {
        if (Hero != null)
            GameManager.FloatingLabelManager.PlayStunStone(Hero);
    }

    #endregion

    private bool ApplyStun(Enemy enemy)
    {
        // Returning false lets the loop move on. On success it emits 30 impact particles and stops
        // the hero particles.
        if (enemy == null || enemy.IsDead())
            return false;

        enemy.Stun(Turns);
        ImpactEffect.Emit(30);
        heroesPS.Stop();

        return true;
    }
}
