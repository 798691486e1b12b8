/// <summary>
/// A neutral Actor standing for the world itself. It has no color, never dies, is not hostile and
/// cannot attack. It ignores damage, healing and turns, and reports an identifier of -1.
/// </summary>
public class World : Actor {

    public World() { }

    public override StoneColor GetColor() { return StoneColor.Null; }
    public override bool WillDie() { return false; }
    public override bool IsDead() { return false; }
    public override bool IsHostile() { return false; }
    public override bool CanAttack() { return false; }
    public override int Identifier() { return -1; }

    /// <summary>
    /// Zero projections mean any damage or heal aimed at the world is predicted to change nothing.
    /// </summary>
    public override int ProjectedDamage(Actor instigator, int damage) { return 0; }
    public override int ProjectedHeal(Actor instigator, int heal) { return 0; }

    public override void WillTakeDamage(Actor instigator, int damage, int flags) { }
    public override void TakeDamage(Actor instigator, int damage, int flags) { }
    public override void GetHeal(Actor instigator, int heal, int flags) { }
    public override void BeginTurn() { }
    public override void EndTurn() { }
    protected override void JustDied(Actor instigator, int overkill) { }

    public override string ToString() { return "World"; }
}
