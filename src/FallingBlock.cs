
/*
 * Configures a falling, breakable block that needs MatchesRequired hits, and supplies its sprites
 * when one match is enough.
 */
using UnityEngine;

[ RequireComponent(typeof(Block)) ]
public class FallingBlock : SpecialBlock
{
  [ Range(1,5) ] public int MatchesRequired = 1;

  public void Awake()
  {
    Block block = gameObject.GetComponent<Block>();
    parent = new System.WeakReference( block );

    // MatchesRequired is shifted into the hit-count bits at NumOfHitsAsOffset.
    block.Flags = BOFlags.Block | BOFlags.CanFall | BOFlags.Breakable | (BOFlags)((uint)MatchesRequired << BlockExtensions.NumOfHitsAsOffset) | BOFlags.DestroyableStoneOnTop;
  }

  public override void Triggered()
  {
  }

  public override void UpdateAssets()
  {
    Block block = parent.Target as Block;

    // Only a single-hit block gets sprites here, with index 0 left empty.
    if( MatchesRequired == 1 )
    {
      block.spritesLevels = new Sprite[2];
      block.spritesLevels[0] = null;
      block.spritesLevels[1] = block.Assets.BlockFallSprite;
    }
  }
}
