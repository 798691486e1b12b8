
/*
 * Configures a fixed breakable block that needs MatchesRequired hits, or an unbreakable block when
 * that value is 0, and builds its sprites for each level.
 */
using UnityEngine;

[ RequireComponent(typeof(Block)) ]
public class NonFallingBlock : SpecialBlock
{
  [ Range(0,5) ] public int MatchesRequired = 1;

  public void Awake()
  {
    Block block = gameObject.GetComponent<Block>();
    parent = new System.WeakReference( block );

    block.Flags = BOFlags.Block | BOFlags.Breakable | BOFlags.DestroyableStoneOnTop | (BOFlags)((uint)MatchesRequired << BlockExtensions.NumOfHitsAsOffset);
    // With 0 hits required, the Breakable flag is cleared.
    if (0 == MatchesRequired)
      block.Flags &= (~BOFlags.Breakable);
  }

  public override void Triggered()
  {
  }

  public override void UpdateAssets()
  {
    Block block = parent.Target as Block;

    // A block that has a destroy animation keeps its existing sprites.
    if( !string.IsNullOrEmpty( block.destroyAnimation ) ) return;

    // The sprite array has MatchesRequired + 1 entries with index 0 empty; for example, 2 gives
    // null, Block1Sprite, Block2Sprite. Values 4 and 5 leave spritesLevels as it was.
    if( MatchesRequired == 1 )
    {
      block.spritesLevels = new Sprite[2];
      block.spritesLevels[0] = null;
      block.spritesLevels[1] = block.Assets.Block1Sprite;
    }
    else if( MatchesRequired == 2 )
    {
      block.spritesLevels = new Sprite[3];
      block.spritesLevels[0] = null;
      block.spritesLevels[1] = block.Assets.Block1Sprite;
      block.spritesLevels[2] = block.Assets.Block2Sprite;
    }
    else if( MatchesRequired == 3 )
    {
      block.spritesLevels = new Sprite[4];
      block.spritesLevels[0] = null;
      block.spritesLevels[1] = block.Assets.Block1Sprite;
      block.spritesLevels[2] = block.Assets.Block2Sprite;
      block.spritesLevels[3] = block.Assets.Block3Sprite;
    }
    else if( MatchesRequired == 0 )
    {
      // An unbreakable block has a single sprite, at index 0.
      block.spritesLevels = new Sprite[1];
      block.spritesLevels[0] = block.Assets.BlockNSprite;
    }
  }
}
