/*
 * Defines a breakable, falling potion block that takes one hit. When triggered it shows a
 * health-restored label and, 1.5 seconds later, heals every hero by HealPercentage.
 */
using DG.Tweening;

using UnityEngine;

[ RequireComponent(typeof(Block)) ]
public class HealthPotion : SpecialBlock
{
  /// <summary>
  /// Fraction passed to HealAllHeroesByPercentage, from 0 to 1.
  /// </summary>
  [ Range(0f,1f) ] public float   HealPercentage = 0.2f;

  public void Awake()
  {
    Block block = gameObject.GetComponent<Block>();
    parent = new System.WeakReference( block );

    block.Flags = BOFlags.Block | BOFlags.Breakable | BOFlags.Potion | BOFlags.CanFall | BOFlags.DestroyableStoneOnTop | (BOFlags)(1u << BlockExtensions.NumOfHitsAsOffset);
  }

  public override void Triggered()
  {
    GameManager.FloatingLabelManager.PlayHealthRestoreAnimation( "health_restored" );
    DOTween.Sequence().AppendInterval( 1.5f ).AppendCallback( () =>
    {
      GameManager.Battle.HealAllHeroesByPercentage( HealPercentage );
    } );
  }

  public override void UpdateAssets()
  {
  }
}
