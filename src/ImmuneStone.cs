/*
 * Defines a special stone that grants heroes immunity when activated. Selecting it plays a
 * projectile from the hero to the stone and moves the hero particle system under that hero. On
 * activation the stone picks an immunity type from its color and gives it either to every hero in
 * the battle or only to the hero of that color. The Triggered flag limits this to once per enable.
 */
using System.Collections;
using Game.Container;


using UnityEngine;

[ RequireComponent(typeof(Stone)) ]
public class ImmuneStone : SpecialStone
{
  /// <summary>
  /// Percentage and Turns are passed unchanged to AddImmunity.
  /// </summary>
  [ Range(0f,1f) ] public float Percentage = 1.0f;
  [ Range(1,5) ] public int Turns = 1;
  public Radius ApplyTo = Radius.Team;

  public enum Radius
  {
    Myself,
    Team
  }

  /// <summary>
  /// Only red and purple map to an immunity; any other color yields None.
  /// </summary>
  private Hero.ImmunityType GetTypeByColor( StoneColor color )
  {
    switch ( color ) 
    {
    case StoneColor.Red :
      return Hero.ImmunityType.Shield;
    case StoneColor.Purple :
      return Hero.ImmunityType.Stealth;
    default :
      return global::Hero.ImmunityType.None;
    }
  } 

  public override BOFlags GetFlags()
  {
    return BOFlags.Special | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall; 
  }

  public override BOFlags1 GetFlags1() { return 0u; }

  protected override void OnEnableStone()
  {
    Stone st = parent.Target as Stone;
    // Clearing Triggered lets the stone activate again after it is re-enabled.
    st.Flags &= ~BOFlags.Triggered;
  }

  protected override IEnumerator OnSelected()
  {
    if (Hero == null)
      yield break;

    // The particle system is reparented only when needed. Passing worldPositionStays as false
    // keeps its local offsets under the hero.
    if (heroesPS.gameObject.transform.parent != Hero.transform)
      heroesPS.gameObject.transform.SetParent(Hero.transform, false);

    yield return AnimUtil.ProjectileAnimation( heroProjectile, Hero.transform, gameObject.transform, () => 
    {
      // The callback runs after the projectile arrives, and the effects play only if the stone is
      // still Active at that point.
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
    // The hero lookup runs before the Triggered check, and its result is used only in Myself mode.
    Hero hero = battle.GetHeroByColor(st.color);
    global::Hero.ImmunityType type = GetTypeByColor(st.color);
    
    // A repeated activation returns here without effect.
    if ( (st.Flags & BOFlags.Triggered) == BOFlags.Triggered ) return;
    st.Flags |= BOFlags.Triggered;

    if( ApplyTo == Radius.Team )
    {
      // apply immunity to all
      for ( int i = 0, iend = battle.heroes.Length ; i < iend  ; i++ ) 
        battle.heroes[i].AddImmunity(Turns,Percentage,type);
    }
    else
      hero.AddImmunity( Turns, Percentage, type );

    ImpactEffect.Emit( 30 );
  }

  public override void Preview(IntPosition pos)
  {
  }

  public override void ActivateLabel()
  {
    if (Hero != null)
      GameManager.FloatingLabelManager.PlayImmuneStone( Hero );
  }
}
