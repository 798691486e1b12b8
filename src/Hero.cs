using System.Collections.Generic;
using DG.Tweening;
using Game.Model;
using Game.Utils;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// The battle hero, a prefab component built from a team slot (HeroEquip). Stones of its colour
/// charge it: a selected stone previews one shot on the enemy (stage 1), a destroyed stone adds one
/// charge (stage 2). In the hero turn the charge is fired shot by shot at the current enemy; every
/// shot fills the special stone gauge, and the shot after a full gauge throws the hero's special
/// stone onto the board. Healers give every hero one heal charge per selected stone. A dead hero
/// fights on at DeathFactor of its power, its death countdown runs down once per turn, and when it
/// reaches zero the hero comes back by spending one of the battle's lives.
/// </summary>
public class Hero : Actor
{
    public enum ImmunityType
    {
        None,
        Shield,
        Stealth
    }

    public HeroBase hBase;
    /// <summary>
    /// One avatar and one skeleton per evolution (Game.Model.Hero.GetAvatar picks by level).
    /// </summary>
    public Sprite[] avatar;
    public SkeletonDataAsset[] skeletonAnimations;

    [HideInInspector] public StoneColor color;
    [HideInInspector] public Color heroColor;
    [HideInInspector] public Vector3 originalPosition;

    public HeroEquip Model { get; private set; }
    public int CurrentID { get { return Model.HeroIdentifier; } }

    public int Health { get; private set; }
    public int CurrentHealth { get; private set; }
    public int Armor { get; private set; }
    public int AttackPower { get; private set; }
    public int LastDamageAmount { get; private set; }
    public float Charge { get; private set; }
    /// <summary>
    /// Turns a death lasts (from the hero card), and the turns left of the current one.
    /// </summary>
    public int DeathCount { get; private set; }
    public int CurrentDeathCount { get; private set; }
    /// <summary>
    /// Deaths since the battle began or the last paid revive; each one (up to
    /// HeroDieDiminishingReturns) brings the hero back with less health.
    /// </summary>
    public int DieCount { get; set; }

    private int healingPower;
    private CritPRNG crit;
    private bool critical;
    private int chargeStage1;
    private int specialProgress;
    private int maxArmor;
    private int incomingDamage;
    private readonly Dictionary<Hero, int> healCharges = new Dictionary<Hero, int>();

    private int healAuraTurns, damageAuraTurns, immunityTurns, leachTurns, splashTurns;
    private float healBoost = 1f, damageBoost = 1f, immunity, leach, splash;
    private ImmunityType immunityType;

    public void Initialize(HeroEquip model, Transform parent, Vector3 position, float scale)
    {
        Model = model;
        color = model.Hero.Definition.color;
        heroColor = color.ToHeroColor();
        Health = model.HealthBase + model.HealthBonus;
        CurrentHealth = Health;
        AttackPower = model.AttackPowerBase + model.AttackPowerBonus;
        healingPower = model.HealingPowerBase + model.HealingPowerBonus;
        crit = new CritPRNG(model.CritBase + model.CritBonus);
        DeathCount = model.DeathCount;

        transform.SetParent(parent, false);
        transform.position = position;
        transform.localScale = Vector3.one * scale;
        originalPosition = position;

        hBase.lockStone.enabled = !SpecialUnlocked;
        hBase.textDMG.text = CurrentAttackPower.ToString();
        ShowStats(false);
        UpdateView();
    }

    public int CurrentAttackPower
    {
        get { return Mathf.RoundToInt(AttackPower * GameManager.Player.DamageModifier * damageBoost * Potency); }
    }

    public float Leach { get { return leachTurns > 0 ? leach : 0f; } }
    public float Splash { get { return splashTurns > 0 ? splash : 0f; } }

    /// <summary>
    /// The heal waiting in the selected chain, as much of it as the missing health takes.
    /// </summary>
    public int HealSelected
    {
        get
        {
            int heal = 0;
            foreach (var pair in healCharges)
                heal += pair.Value * pair.Key.CurrentHealingPower;
            return ProjectedHeal(this, heal);
        }
    }

    private int CurrentHealingPower
    {
        get { return Mathf.RoundToInt(healingPower * healBoost * Potency); }
    }

    private float Potency
    {
        get { return IsDead() ? GameManager.Cfg.DeathFactor : 1f; }
    }

    private bool SpecialUnlocked
    {
        get { return Model.Hero.Level >= Config.HeroSpecialStoneUnlockLevel; }
    }

    private int SpecialCount
    {
        get { return Model.Hero.Definition.specialCount; }
    }

    public bool IsDD() { return AttackPower > 0; }
    public bool IsHealer() { return healingPower > 0; }

    public bool HasSpecialStoneReady() { return SpecialUnlocked && specialProgress >= SpecialCount; }
    public bool SpecialIsNext() { return HasSpecialStoneReady() && Charge > 0 && !IsDead(); }

    public override StoneColor GetColor() { return color; }
    public override bool IsDead() { return CurrentHealth <= 0; }
    public override bool WillDie() { return CurrentHealth + Armor <= incomingDamage; }
    public override bool IsHostile() { return false; }
    public override bool CanAttack() { return !IsDead() && CurrentAttackPower > 0; }
    public override int Identifier() { return Model.HeroIdentifier; }

    #region Charge
    public void AddChargeStage1(Enemy enemy)
    {
        chargeStage1++;
        enemy.WillTakeDamage(this, CurrentAttackPower, 0);
        UpdateView();
    }

    public void RemoveChargeStage1(Enemy enemy)
    {
        if (chargeStage1 == 0)
            return;
        chargeStage1--;
        enemy.WillTakeDamage(this, -CurrentAttackPower, 0);
        UpdateView();
    }

    public void ResetChargeStage1()
    {
        chargeStage1 = 0;
        healCharges.Clear();
        UpdateView();
    }

    /// <summary>
    /// A stone of the hero's colour has reached it. An effect stone (one that does not explode on
    /// the board) takes effect on arrival; while the hero cannot attack, the stone triggers itself
    /// on the board instead.
    /// </summary>
    public void AddChargeStage2(Stone stone)
    {
        Charge = Mathf.Min(Charge + 1f, GameManager.Cfg.HeroSelectionCap);
        if (stone.special != null && !stone.type.DoesExplode() && CanAttack())
        {
            stone.ActivateLabel();
            stone.ActivateSpecial(null);
        }
    }

    public void AddHealCharge(Hero healer)
    {
        int count;
        healCharges.TryGetValue(healer, out count);
        healCharges[healer] = count + 1;
        UpdateView();
    }

    public void RemoveHealCharge(Hero healer)
    {
        int count;
        if (healCharges.TryGetValue(healer, out count) && count > 0)
            healCharges[healer] = count - 1;
        UpdateView();
    }

    /// <summary>
    /// Rolls the crit for the whole charge: a crit multiplies what is left by CritFactor.
    /// </summary>
    public void PrepareDischarge()
    {
        if (Charge <= 0 || !crit.IsCriticalStrike())
            return;
        GameManager.FloatingLabelManager.PlayCrit(this);
        Charge *= GameManager.Cfg.CritFactor;
        critical = true;
    }

    /// <summary>
    /// Spends one shot with no target (the bonus wave turns it into gold).
    /// </summary>
    public void DischargeOne()
    {
        Charge = Mathf.Max(0f, Charge - 1f);
        critical &= Charge > 0;
    }

    /// <summary>
    /// Fires one shot (a whole charge, or the fraction left) at the target. False when no charge
    /// is left.
    /// </summary>
    public bool DischargeOne(Enemy target)
    {
        if (Charge <= 0)
            return false;

        float shot = Mathf.Min(1f, Charge);
        int flags = critical ? CritFlag : 0;
        if (SpecialIsNext())
        {
            specialProgress = 0;
            BoardObject stone = GameManager.Board.CreateSpecialStone(Model.Hero.Definition.specialGem, color, this);
            if (stone)
                stone.Throw(transform.position, 0f);
        }
        else if (SpecialUnlocked && !IsDead())
        {
            specialProgress++;
        }
        DischargeOne();

        int dmg = Mathf.RoundToInt(CurrentAttackPower * shot);
        LastDamageAmount += target.ProjectedDamage(this, dmg);
        target.TakeDamage(this, dmg, flags);
        if (Leach > 0)
            LeachStone.DoLeach(this, target, dmg);
        if (Splash > 0)
            SplashStone.DoSplash(this, target, dmg, color);

        transform.DOPunchPosition(Vector3.up * 0.3f, 0.2f, 2);
        UpdateView();
        return true;
    }

    /// <summary>
    /// Takes the heal charges this hero got from the healer's stones: each one heals the healer's
    /// healing power.
    /// </summary>
    public bool DischargeHeal(Hero healer)
    {
        int count;
        if (!healCharges.TryGetValue(healer, out count) || count == 0)
            return false;
        healCharges.Remove(healer);
        if (IsDead())
            return false;
        GetHeal(healer, count * healer.CurrentHealingPower);
        return true;
    }

    public void DestoySpecialStoneProgress()
    {
        specialProgress = 0;
        UpdateView();
    }
    #endregion

    #region Buffs
    public void MaxArmorFromStone(ArmorStone stone)
    {
        maxArmor = Mathf.Max(maxArmor, stone.CalculateArmor());
    }

    public void AddArmor(int armor)
    {
        Armor = Mathf.Min(Armor + armor, maxArmor);
        UpdateView();
    }

    public void AddHealAura(int turns, float boost)
    {
        healAuraTurns = Mathf.Max(healAuraTurns, turns);
        healBoost = Mathf.Max(healBoost, boost);
    }

    public void AddDamageAura(int turns, float boost)
    {
        damageAuraTurns = Mathf.Max(damageAuraTurns, turns);
        damageBoost = Mathf.Max(damageBoost, boost);
    }

    public void AddImmunity(int turns, float percentage, ImmunityType type)
    {
        immunityTurns = turns;
        immunity = percentage;
        immunityType = type;
    }

    public void AddLeach(int turns, float percentage)
    {
        leachTurns = turns;
        leach = percentage;
    }

    public void AddSplash(int turns, float percentage)
    {
        splashTurns = turns;
        splash = percentage;
    }
    #endregion

    #region Damage and heal
    /// <summary>
    /// An active Shield or Stealth takes its percentage off the damage; armour is spent later, in
    /// TakeDamage.
    /// </summary>
    public override int ProjectedDamage(Actor instigator, int damage)
    {
        if (immunityTurns > 0 && immunityType != ImmunityType.None)
            damage = (int)(damage * (1f - immunity));
        return damage;
    }

    public override int ProjectedHeal(Actor instigator, int heal)
    {
        return IsDead() ? 0 : Mathf.Min(heal, Health - CurrentHealth);
    }

    public override void WillTakeDamage(Actor instigator, int damage, int flags)
    {
        incomingDamage += ProjectedDamage(instigator, damage);
        UpdateView();
    }

    public override void TakeDamage(Actor instigator, int damage, int flags)
    {
        if (IsDead())
            return;
        incomingDamage = Mathf.Max(0, incomingDamage - damage);
        int dmg = ProjectedDamage(instigator, damage);
        if (dmg <= 0)
        {
            CombatLog.TakeImmuneDamage(this, instigator);
            UpdateView();
            return;
        }

        int absorbed = Mathf.Min(Armor, dmg);
        Armor -= absorbed;
        dmg -= absorbed;
        CurrentHealth -= dmg;
        CombatLog.TakeDamage(this, instigator, dmg, (flags & CritFlag) != 0);
        GameManager.Sound.Play(Sound.Hero_TakeDamage);
        transform.DOPunchScale(Vector3.one * -0.1f, 0.3f);

        Battle battle = GameManager.Battle;
        if (instigator.IsHostile() && battle.OnHeroAttacked != null)
            battle.OnHeroAttacked(this, dmg);

        if (CurrentHealth <= 0)
        {
            int overkill = -CurrentHealth;
            CurrentHealth = 0;
            JustDied(instigator, overkill);
        }
        UpdateView();
    }

    public override void GetHeal(Actor instigator, int heal, int flags = 0)
    {
        if (IsDead())
            return;
        int healed = ProjectedHeal(instigator, heal);
        CurrentHealth += healed;
        CombatLog.TakeHeal(this, instigator, healed, heal - healed);
        if (healed > 0)
            hBase.particleHeal.Play();
        UpdateView();
    }

    protected override void JustDied(Actor instigator, int overkill)
    {
        CombatLog.Died(this, instigator, overkill);
        DieCount++;
        CurrentDeathCount = DeathCount;
        Charge = 0;
        critical = false;
        chargeStage1 = 0;
        healCharges.Clear();
        Armor = 0;
        healAuraTurns = damageAuraTurns = immunityTurns = leachTurns = splashTurns = 0;
        healBoost = damageBoost = 1f;
        GameManager.Sound.Play(Sound.Hero_JustDied);

        Battle battle = GameManager.Battle;
        battle.UpdateHeroStoneMaterial(this);
        if (battle.OnHeroDied != null)
            battle.OnHeroDied(this);
    }
    #endregion

    #region Turns, death and revive
    public override void BeginTurn()
    {
        LastDamageAmount = 0;
    }

    public override void EndTurn()
    {
        incomingDamage = 0;
        if (IsDead() && CurrentDeathCount > 0)
        {
            CurrentDeathCount--;
            GameManager.Sound.Play(Sound.Hero_DeathBump);
        }
        if (--healAuraTurns <= 0) { healAuraTurns = 0; healBoost = 1f; }
        if (--damageAuraTurns <= 0) { damageAuraTurns = 0; damageBoost = 1f; }
        immunityTurns = Mathf.Max(0, immunityTurns - 1);
        leachTurns = Mathf.Max(0, leachTurns - 1);
        splashTurns = Mathf.Max(0, splashTurns - 1);
        UpdateView();
    }

    /// <summary>
    /// A dead hero whose countdown is over comes back by spending a life: the battle flies a heart
    /// into it, and the turn does not end before the heart has arrived. Without a life left the
    /// battle asks for a paid revive instead.
    /// </summary>
    public bool CanBeRevived()
    {
        Battle battle = GameManager.Battle;
        if (!IsDead() || CurrentDeathCount > 0 || !battle.CanBeRevived(this, HeartArrived))
            return false;
        battle.isReviving++;
        return true;
    }

    private void HeartArrived()
    {
        GameManager.Battle.isReviving--;
        hBase.particleHeal.Play();
    }

    /// <summary>
    /// Brings a dead hero back with HeroDieHealthDividend of its health for each death, counting
    /// at most HeroDieDiminishingReturns deaths.
    /// </summary>
    public void Revive()
    {
        if (!IsDead())
            return;
        var cfg = GameManager.Cfg;
        float share = Mathf.Pow(cfg.HeroDieHealthDividend, Mathf.Min(DieCount, cfg.HeroDieDiminishingReturns));
        CurrentHealth = Mathf.Max(1, Mathf.RoundToInt(Health * share));
        CurrentDeathCount = 0;
        GameManager.Sound.Play(Sound.Hero_Revive);
        UpdateView();
    }
    #endregion

    #region View
    public void RefreshAttackDisplayed(Actor target)
    {
        hBase.textDMG.text = target.ProjectedDamage(this, CurrentAttackPower).ToString();
    }

    public void ShowStats(bool show)
    {
        hBase.statBoxCG.alpha = show ? 1f : 0f;
        if (show)
            hBase.statBox.PresentAttributeContainer(Model);
    }

    private void UpdateView()
    {
        float health = Health > 0 ? Health : 1;
        hBase.maskHPBarWhite.fillAmount = CurrentHealth / health;
        hBase.maskHPBar.fillAmount = Mathf.Max(0, CurrentHealth - incomingDamage) / health;
        hBase.textHP.text = CurrentHealth.ToString();
        hBase.maskHPArmor.fillAmount = maxArmor > 0 ? (float)Armor / maxArmor : 0f;
        int heal = HealSelected;
        hBase.textHeal.text = heal > 0 ? "+" + heal : string.Empty;
        hBase.textDeath.text = IsDead() ? CurrentDeathCount.ToString() : string.Empty;
        if (SpecialUnlocked)
        {
            hBase.progressStone.SetProgressDone((float)specialProgress / SpecialCount);
            hBase.progressStone.SetProgressSelection((float)(specialProgress + chargeStage1) / SpecialCount);
        }
    }
    #endregion
}
