/*
 * Defines a special stone that, when activated, gives the hero of its color a leach effect for
 * Turns turns, once per enable. It also provides DoLeach, which turns damage dealt into healing
 * for that hero. Selecting it plays the same hero-to-stone projectile and particle effects as
 * ImmuneStone.
 */
using System.Collections;
using Game.Container;


using UnityEngine;

[ RequireComponent(typeof(Stone)) ]
public class LeachStone : SpecialStone
{
  /// <summary>
  /// Passed to AddLeach; the range allows values up to 10.
  /// </summary>
  [ Range(0f,10f) ] public float Percentage = 0.1f;
  [ Range(1,5) ] public int Turns = 1;

  public override BOFlags GetFlags()
  {
    return BOFlags.CanFall | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.Special;
  }

  public override BOFlags1 GetFlags1() { return 0u; }

  protected override void OnEnableStone()
  {
    Stone st = parent.Target as Stone;
    st.Flags &= ~BOFlags.Triggered;
  }

  protected override IEnumerator OnSelected()
  {
    if (Hero == null)
      yield break;

    if (heroesPS.gameObject.transform.parent != Hero.transform)
      heroesPS.gameObject.transform.SetParent(Hero.transform, false);

    yield return AnimUtil.ProjectileAnimation( heroProjectile, Hero.transform, gameObject.transform, () => 
    {
      if( Active )
      {
        ImpactEffect.Play();
        heroesPS.gameObject.transform.position = Hero.transform.position + Vector3.up;
        heroesPS.Play();
      }
    } );
  }

  protected override void OnDeselected()
  {
  }

  protected override void Activate(IntPosition pos, int selectedIndex = -1)
  {
    Stone st = parent.Target as Stone;
    Battle battle = GameManager.LevelState.battle;
    Hero hero = battle.GetHeroByColor(st.color);
    if ( (st.Flags & BOFlags.Triggered) == BOFlags.Triggered ) return;
    // Marks the stone so that a repeated Activate returns early.
    st.Flags |= BOFlags.Triggered;
    
    hero.AddLeach( Turns, Percentage );

    ImpactEffect.Emit( 30 );
    // Stops the hero particles started in OnSelected.
    heroesPS.Stop();
  }
  
  public override void Preview(IntPosition pos)
  {
  }
  
  public override void ActivateLabel()
  {
    if (Hero != null)
      GameManager.FloatingLabelManager.PlayLeachStone( Hero );
  }
  
  /// <summary>
  /// Heals the instigator by dmg times its Leach value, truncated; for example, 50 damage with
  /// Leach 0.1 heals 5. A dead instigator gets nothing, and the target is cast to Enemy to play the
  /// animation.
  /// </summary>
  public static void DoLeach( Hero instigator, Actor target, int dmg )
  {
    if( instigator.IsDead() ) return;

    int healAmount = (int)( dmg * instigator.Leach );

    (target as Enemy).PlayLeachAnimation( healAmount );

    instigator.GetHeal( instigator, healAmount );
  }
}
