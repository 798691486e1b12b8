using UnityEngine;

/// <summary>
/// A combatant of the battle: the heroes, the enemies and the neutral World. Damage and heal go
/// through Projected* first (immunity, shields, missing health), then Take*/Get* apply them and
/// call JustDied when health runs out.
/// </summary>
public abstract class Actor : MonoBehaviour
{

    /// <summary>
    /// Damage flag: the hit is a critical strike (logged as CRIT).
    /// </summary>
    protected const int CritFlag = 1;

    public abstract StoneColor GetColor();
    public abstract bool WillDie();
    public abstract bool IsDead();
    public abstract bool IsHostile();
    public abstract bool CanAttack();
    public abstract int Identifier();

    public abstract int ProjectedDamage(Actor instigator, int damage);
    public abstract int ProjectedHeal(Actor instigator, int heal);

    /// <summary>
    /// Announces damage that is about to land (a previewed chain or an attack in flight).
    /// </summary>
    public abstract void WillTakeDamage(Actor instigator, int damage, int flags);
    public abstract void TakeDamage(Actor instigator, int damage, int flags);
    public abstract void GetHeal(Actor instigator, int heal, int flags = 0);

    public virtual void BeginTurn() { }
    public abstract void EndTurn();

    protected abstract void JustDied(Actor instigator, int overkill);
}
