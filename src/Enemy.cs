/*
 * Keeps a monster's health, turn countdown, stun, poison and projected damage, and mirrors them on
 * its health bar and turn label. Initialize must run first, because every other member reads
 * Definition. Damage comes in two steps: WillTakeDamage adds the expected hit to projectedDamage,
 * which WillDie and the front health fill read, and TakeDamage then lowers health and takes the
 * dealt amount back out of the projection. EndTurn clears the projection and either spends a stun
 * turn or counts the countdown down toward 1, where WillAttack turns true and Attack starts it
 * over.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Model;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A monster of a wave, a prefab component built from the wave's entry. Its stats are the monster
/// definition plus the wave's overrides. It attacks when its turn countdown reaches 1, then the
/// countdown starts over; a stun freezes the countdown. Stones of a colour in its immunity mask do
/// it no damage. Poison (damage over time) ticks once per enemy turn.
/// </summary>
public class Enemy : Actor
{
    public SkeletonDataAsset skeletonAnimation;
    public TextMeshPro TurnLabel;
    public TextMeshPro healthLabel;
    public GameObject healthBar;
    public Image healthFill;
    public Image projectedFill;
    public SpriteRenderer immunityIcon;
    public ParticleSystem leachEffect;
    public ParticleSystem lightningEffect;
    public ParticleSystem splashEffect;

    public MonsterDefinition Definition { get; private set; }
    public int Health { get; private set; }
    public int CurrentHealth { get; private set; }
    public int AttackPower { get; private set; }
    public int CurrentTurn { get; private set; }

    private int countdown;
    private int stunTurns;
    private int projectedDamage;
    private Sequence immunityPulse;
    /// <summary>
    /// DotTick sums the damage of every entry before it drops the spent ones.
    /// </summary>
    private readonly List<int[]> dots = new List<int[]>(); // { damage, turns left }

    public void Initialize(WaveEnemy model, Transform parent, Vector3 position, float scale)
    {
        Definition = GameManager.Get.MonsterWithID(model.monsterID);
        AttackPower = Definition.attackPower + model.attackPowerOverride;
        // Clamped to at least 1, so an override that cancels the base turns still leaves a
        // countdown; for example, 3 turns with an override of -5 gives 1.
        countdown = Mathf.Max(1, Definition.turns + model.turnsOverride);
        CurrentTurn = countdown;
        UpdateHealth(model, 1f);

        transform.SetParent(parent, false);
        transform.position = position;
        transform.localScale = Vector3.one * scale;
        immunityIcon.gameObject.SetActive(Definition.immunity != 0);
        ShowEnemyHealthBar(false);
    }

    public void UpdateHealth(WaveEnemy model, float balanceFactor)
    {
        // Base plus override is scaled and rounded: 100 plus 20 at a factor of 1.5 gives 180.
        // Current health is reset to full, so a call in mid-fight also heals the enemy.
        Health = Mathf.RoundToInt((Definition.health + model.healthOverride) * balanceFactor);
        CurrentHealth = Health;
        UpdateView();
    }

    public override StoneColor GetColor() { return StoneColor.Null; }
    public override bool IsDead() { return CurrentHealth <= 0; }
    public override bool WillDie() { return CurrentHealth <= projectedDamage; }
    public override bool IsHostile() { return true; }
    /// <summary>
    /// Stunned enemies and enemies with zero attack power cannot attack, and this also keeps
    /// WillAttack false.
    /// </summary>
    public override bool CanAttack() { return stunTurns == 0 && AttackPower > 0; }
    public override int Identifier() { return Definition.Identifier; }

    public bool WillAttack()
    {
        return !IsDead() && CanAttack() && CurrentTurn <= 1;
    }

    /// <summary>
    /// Strikes the hero, then throws each of the monster's blocks whose creation chance (in
    /// percent) comes up onto the board, and starts its countdown over.
    /// </summary>
    public IEnumerator Attack(Hero target)
    {
        GameManager.Sound.Play(Sound.Enemy_ProjectileShot);
        // The hit is announced before the punch tween and dealt only after the tween finishes.
        target.WillTakeDamage(this, AttackPower, 0);
        yield return transform.DOPunchPosition(Vector3.down * 0.5f, 0.4f, 2).WaitForCompletion();
        GameManager.Sound.Play(Sound.Enemy_ProjectileHit);
        target.TakeDamage(this, AttackPower, 0);

        Board board = GameManager.Board;
        foreach (var block in Definition.blocks)
        {
            // Range(0, 100) gives 0 to 99, so a creation chance of 30 passes on 30 of 100 rolls.
            // Assets the board does not count as special blocks are skipped.
            if (UnityEngine.Random.Range(0, 100) >= block.creation || !board.IsSpecialBlock(block.asset))
                continue;
            Sequence thrown = null;
            // When the callback hands back a tween, the next block waits for it to finish;
            // otherwise the loop goes on at once.
            board.CreateSpecialBlock(block.asset, s => thrown = s);
            if (thrown != null)
                yield return thrown.WaitForCompletion();
        }
        // EndTurn counts this back down to the full countdown.
        CurrentTurn = countdown + 1;
    }

    public void Stun(int turns)
    {
        // Stuns do not add up: the longer one wins, so 2 turns left followed by Stun(1) stays at
        // 2.
        stunTurns = Mathf.Max(stunTurns, turns);
    }

    public void AddDot(int damage, int turns)
    {
        dots.Add(new[] { damage, turns });
    }

    /// <summary>
    /// Deals one turn of every poison on the enemy; true when something was dealt.
    /// </summary>
    public bool DotTick()
    {
        if (IsDead() || dots.Count == 0)
            return false;
        int damage = 0;
        // The loop runs backwards so that RemoveAt does not shift entries still to be visited. A
        // poison still deals damage on the tick that brings it to 0; for example, {5, 1} and {3,
        // 2} deal 8 and leave {3, 1}.
        for (int i = dots.Count - 1; i >= 0; i--)
        {
            damage += dots[i][0];
            if (--dots[i][1] <= 0)
                dots.RemoveAt(i);
        }
        // All the poison lands as one hit from the world actor, so immunity is checked against
        // that actor's colour.
        TakeDamage(GameManager.Battle.WorldActor, damage, 0);
        return true;
    }

    public override int ProjectedDamage(Actor instigator, int damage)
    {
        // A bitwise test against the immunity mask: a Red instigator (4) against Red|Blue (5)
        // gives 4, so the damage is 0.
        return (instigator.GetColor() & Definition.immunity) != 0 ? 0 : damage;
    }

    public override int ProjectedHeal(Actor instigator, int heal)
    {
        // Capped at missing health, so a heal of 30 at 90 of 100 heals 10.
        return IsDead() ? 0 : Mathf.Min(heal, Health - CurrentHealth);
    }

    public override void WillTakeDamage(Actor instigator, int damage, int flags)
    {
        projectedDamage = Mathf.Max(0, projectedDamage + ProjectedDamage(instigator, damage));
        UpdateView();
    }

    public void ResetProjectedDamage()
    {
        projectedDamage = 0;
        UpdateView();
    }

    public override void TakeDamage(Actor instigator, int damage, int flags)
    {
        if (IsDead())
            return;
        int dmg = ProjectedDamage(instigator, damage);
        // An immune hit changes neither health nor the projection; it is only logged.
        if (dmg <= 0)
        {
            CombatLog.TakeImmuneDamage(this, instigator);
            return;
        }

        CurrentHealth -= dmg;
        projectedDamage = Mathf.Max(0, projectedDamage - dmg);
        CombatLog.TakeDamage(this, instigator, dmg, (flags & CritFlag) != 0);
        GameManager.Sound.Play(Sound.Enemy_TakeDamage);
        transform.DOPunchScale(Vector3.one * 0.1f, 0.2f);

        if (CurrentHealth <= 0)
        {
            // Health has already gone negative here: 20 damage at 15 health leaves -5, so the
            // overkill is 5 before health is clamped.
            int overkill = -CurrentHealth;
            CurrentHealth = 0;
            JustDied(instigator, overkill);
        }
        UpdateView();
    }

    public override void GetHeal(Actor instigator, int heal, int flags = 0)
    {
        int healed = ProjectedHeal(instigator, heal);
        CurrentHealth += healed;
        CombatLog.TakeHeal(this, instigator, healed, heal - healed);
        UpdateView();
    }

    protected override void JustDied(Actor instigator, int overkill)
    {
        CombatLog.Died(this, instigator, overkill);
        GameManager.Sound.Play(Sound.Enemy_JustDied);
        dots.Clear();
        SetImmunityPulse(false);
        ShowEnemyHealthBar(false);
        TurnLabel.gameObject.SetActive(false);
        // The object stays active until the shrink tween ends.
        transform.DOScale(0f, 0.4f).SetEase(Ease.InBack).OnComplete(() => gameObject.SetActive(false));

        Battle battle = GameManager.Battle;
        if (battle.OnEnemyDefeated != null)
            battle.OnEnemyDefeated(this);
    }

    public override void EndTurn()
    {
        projectedDamage = 0;
        // The countdown stops at 1, so an enemy that was stunned or had no attack power at 1 stays
        // ready until it attacks.
        if (stunTurns > 0)
            stunTurns--;
        else if (CurrentTurn > 1)
            CurrentTurn--;
        UpdateView();
    }

    #region View
    public void ShowEnemyHealthBar(bool show)
    {
        healthBar.SetActive(show);
    }

    public Tween ShowEnemyIntroduction()
    {
        return transform.DOPunchScale(Vector3.one * 0.2f, 0.5f);
    }

    public void ShowFirstWaveAnimation()
    {
        ShowEnemyIntroduction();
        ShowEnemyHealthBar(true);
    }

    /// <summary>
    /// Pulses the immunity icon while the selected colour is one the enemy is immune to; the
    /// battle repeats the call every frame, so only a change starts or stops the pulse.
    /// </summary>
    public void SetImmunityPulse(bool on)
    {
        // A live tween reference is the only record of the pulse state.
        if (on == (immunityPulse != null))
            return;
        if (on)
        {
            immunityPulse = AnimUtil.Pulse(immunityIcon.transform, 1.3f, 0.3f);
        }
        else
        {
            // Kill(true) completes the tween first, which leaves the icon at its end scale.
            immunityPulse.Kill(true);
            immunityPulse = null;
        }
    }

    public void PlayLeachAnimation(int amount)
    {
        // The particle count follows the amount but is clamped to 1 to 30, so an amount of 100
        // emits 30.
        leachEffect.Emit(Mathf.Clamp(amount, 1, 30));
    }

    public void PlayLightningAnimation()
    {
        lightningEffect.Play();
    }

    public void PlaySplashAnimation()
    {
        splashEffect.Play();
    }

    private void UpdateView()
    {
        // A maximum health of 0 is treated as 1 to avoid dividing by zero.
        float health = Health > 0 ? Health : 1;
        projectedFill.fillAmount = CurrentHealth / health;
        // The gap between the two fills is the projected hit: 60 of 100 with 20 projected gives
        // 0.6 and 0.4.
        healthFill.fillAmount = Mathf.Max(0, CurrentHealth - projectedDamage) / health;
        healthLabel.text = CurrentHealth.ToString();
        TurnLabel.text = stunTurns > 0 ? "-" : CurrentTurn.ToString();
    }
    #endregion
}
