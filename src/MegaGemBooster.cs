/*
 * Implements a booster stone that takes the chain's color and, on activation, removes the eligible
 * stones of that color across the board. While it is selected it previews the effect: it raises
 * multipliers on those tiles, remembering each tile's previous value in prevMultipliers, and shows
 * their stones as selected. Deselecting, or moving the preview, restores the old multipliers and
 * clears the selected look. Activate marks the stone Triggered, applies multipliers if the preview
 * has not already done so, and removes plain selectable stones.
 */
using System.Collections;
using System.Collections.Generic;

using Game.Container;
using Container = Game.Container;
using Game.Utils;
using Game.Model;

using UnityEngine;

[ RequireComponent(typeof(Stone)) ]
public class MegaGemBooster : BoosterStone
{
  [ Header("Booster") ]
  [ Range(1,12) ] public int width = 2;
  [ Range(1,4) ]  public uint multiplier = 2;

  /// <summary>
  /// Keeps SelectMultipliers and DeselectMultipliers paired, so multipliers are raised at most once
  /// before being restored.
  /// </summary>
  bool wasMultiplied = false;
  /// <summary>
  /// The multiplier each tile had before ApplyMultiplierToTile raised it. Only tiles listed here
  /// are restored.
  /// </summary>
  Dictionary< Tile, uint > prevMultipliers = new Dictionary< Tile, uint >();

  Container.IntPosition oldPosition = Container.IntPosition.Invalid;
  /// <summary>
  /// The booster's tile as first seen in OnSelected; IterateTiles lets this one booster tile
  /// through its booster filter.
  /// </summary>
  Container.IntPosition boosterPosition = Container.IntPosition.Invalid;

  StoneColor chainColor;
  StoneColor initialBoosterColor;

  protected override void OnEnableStone()
  {
    base.OnEnableStone();

    var st = parent.Target as Stone;
    st.Flags &= ~BOFlags.Triggered;
    st.Flags &= ~BOFlags.Booster;

    oldPosition = Container.IntPosition.Invalid;

    wasMultiplied = false;
    // Clearing the stored multipliers stops a reused stone from restoring values left over from an
    // earlier use.
    prevMultipliers.Clear();
    initialBoosterColor = (parent.Target as Stone).color;
  }

  protected override void OnDeselected()
  {
    base.OnDeselected();

    Stone st = parent.Target as Stone;

    DeselectPreview( oldPosition );

    chainColor = StoneColor.Null;
    st.color = initialBoosterColor;
  }

  protected override IEnumerator OnSelected()
  {
    base.OnSelected();

    Stone st = parent.Target as Stone;
    Container.IntPosition pos = (st.tile.Target as Tile).coord;

    Board board = GameManager.LevelState.board;
    // Requires at least one selected tile; that tile's color becomes the color this booster
    // gathers.
    chainColor = board.SelectedTiles[0].GetColor();
    initialBoosterColor = st.color;
    st.color = chainColor;

    if( boosterPosition == Container.IntPosition.Invalid )
      boosterPosition = pos;

    Preview( pos );
    yield break;
  }

  protected override void Activate(IntPosition pos, int selectedIndex = -1)
  {
    base.Activate(pos);

    Stone stone = parent.Target as Stone;
    Container.IntPosition otherPos = ( stone.tile.Target as Tile ).coord;

    (parent.Target as Stone).Flags |= BOFlags.Booster;

    Battle battleData = GameManager.Battle;

    // skip triggered boosters ( triggered by other bombs or aoe match)
    if ( ( ((Stone)parent.Target).Flags & BOFlags.Triggered ) == BOFlags.Triggered )
    {
      return;
    }
    ((Stone)parent.Target).Flags |= BOFlags.Triggered;

    // Does nothing if Preview has already raised the multipliers.
    SelectMultipliers( pos );

    // remove stones around
    IterateTiles( pos, tile => 
    {
      tile.DeselectedByBomb();

      // The booster's own tile is skipped even though IterateTiles lets it through.
      if( tile.coord == otherPos )
        return;

      // Stones on blocks, boosters, and ghosted or jellied tiles are left on the board.
      if( !tile.stone ) return;

      if( tile.HasBlock() ) return;

      if( tile.IsBooster() ) return;

      if( tile.IsGhosted() ) return;
      if( tile.JellyTurns() > 0 ) return;

      if( tile.IsSelectableAsFirst() && tile.IsSelectable() )
      {
        tile.stone.Remove( RMFlags.ByBomb, selectedIndex);
      }
    } );
  }

  public override void ActivateLabel()
  {
    if (Hero != null)
      GameManager.FloatingLabelManager.PlayAroundBomb(Hero);
  }

  public override void Preview(IntPosition pos)
  {
    if( oldPosition != pos )
    {
      DeselectPreview( oldPosition );
    }

    // Guarded by wasMultiplied, so repeated previews do not raise the multipliers a second time.
    SelectMultipliers( pos );

    oldPosition = pos;

    IterateTiles( pos, tile => SelectPreviewTile( tile, pos ) );
  }

  private void DeselectPreview( IntPosition pos )
  {
    if( pos == Container.IntPosition.Invalid ) return;

    IterateTiles( pos, tile => DeselectPreviewTile( tile, pos ) );

    // Multipliers are restored starting from oldPosition, the last previewed tile.
    DeselectMultipliers( oldPosition );
  }

  private void SelectPreviewTile( Tile tile, IntPosition pos )
  {
    tile.SelectedByBomb();

    if( !tile.stone ) return;
    if( !tile.IsSelectableAsFirst() ) return;
    if( tile.IsGhosted() ) return;
    if( tile.JellyTurns() > 0 ) return;
    if( tile.IsBooster() ) return;

    if( tile.IsSelectable() && tile.IsSelectableAsFirst() && !tile.IsSelected() )
    {
      tile.stone.Selected( false );
    }
  }

  private void DeselectPreviewTile( Tile tile, IntPosition pos )
  {
    tile.DeselectedByBomb();

    if( GameManager.Board.IsTileSelected( tile.coord ) ) return;
    if( tile.coord == pos ) return;

    if( !tile.stone ) return;

    if( !tile.IsSelectableAsFirst() ) return;

    if( tile.IsGhosted() ) return;
    if( tile.JellyTurns() > 0 ) return;
    if( tile.IsBooster() ) return;

    if( tile.IsSelectable() )
    {
      tile.stone.Deselected();
    }
  }

  private void SelectMultipliers( IntPosition pos )
  {
    if( wasMultiplied ) return;

    wasMultiplied = true;
    ApplyMultiplierToTile( GameManager.Board.GetTile( pos ), true );
    IterateTiles( pos, tile => ApplyMultiplierToTile( tile ) );
  }

  private void DeselectMultipliers( IntPosition pos )
  {
    if( !wasMultiplied ) return;

    wasMultiplied = false;
    ResetMultiplierOnTile( GameManager.Board.GetTile( pos ) );
    IterateTiles( pos, tile => ResetMultiplierOnTile( tile ) );
  }

  private void ApplyMultiplierToTile( Tile tile, bool select = false )
  {
    BoardObject obj = tile.stone;

    if( obj == null || !tile.IsSelectableAsFirst() ) return;
    if( (obj.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply ) return;
    if( (obj.Flags & BOFlags.Clawed) != 0 ) return;
    // Clawed, special and booster stones keep their multiplier.
    if( obj.type.IsSpecial() ) return;
    if( obj.type.IsBooster() ) return;

    uint tileMult = tile.GetMultiplier();
    uint desiredMult = multiplier - 1;

    if( desiredMult > tileMult )
    {
      // The old value is stored only when the multiplier is actually raised, so
      // ResetMultiplierOnTile ignores tiles it never changed.
      prevMultipliers[ tile ] = tileMult;
      Tile.MultiplyStone( obj, desiredMult ); 

      if( select )
      {
        for( uint i = 0; i < desiredMult; ++i )
          GameManager.Board.OnTileSelected( tile );
      }
      else
      {
        if( tile.IsSelected() )
        {
          int diff = (int)(desiredMult - tileMult);
          for( int i = 0; i < diff; ++i ) GameManager.Board.OnTileSelected( tile );
        }
      }
    }
  }

  private void ResetMultiplierOnTile( Tile tile, bool select = false )
  {
    BoardObject obj = tile.stone;

    if( obj == null || !tile.IsSelectableAsFirst() ) return;
    if( (obj.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply ) return;
    if( (obj.Flags & BOFlags.Clawed) != 0 ) return;
    if( obj.type.IsSpecial() ) return;
    if( obj.type.IsBooster() ) return;

    uint tileMult = tile.GetMultiplier();
    uint prevMult;
    // A tile with no stored value was not raised by this booster and is left alone.
    if( !prevMultipliers.TryGetValue( tile, out prevMult ) ) return;
    prevMultipliers.Remove( tile );

    Tile.ResetMultiplier( obj, 0 );
    if( prevMult > 0 ) Tile.MultiplyStone( obj, prevMult );
    // For example, a stored value of 1 raised to 2 by multiplier 3 gives added 1, so one
    // OnTileDeselected undoes the single step that the apply path reported for a selected tile.
    uint added = tileMult > prevMult ? tileMult - prevMult : 0;

    if( select )
    {
      for( uint i = 0; i < added; ++i ) GameManager.Board.OnTileDeselected( tile );
    }
    else
    {
      if( tile.IsSelected() )
      {
        for( uint i = 0; i < added; ++i ) GameManager.Board.OnTileDeselected( tile );
      }
    }

  }

  private void IterateTiles( IntPosition pos, System.Action< Tile > action)
  {
    Board board = GameManager.LevelState.board;

    // Works on the tiles the board returns for chainColor with CanFall, so preview and activation
    // cover the same set rather than a random pick.
    var validTiles = board.GetTilesOfColor( chainColor, BOFlags.CanFall );
    foreach( Tile tile in validTiles )
    {
      // Other boosters are excluded but this booster's own tile passes; ghosted, jellied and
      // clawed tiles are skipped.
      if( !tile.IsBooster() || tile.coord ==  this.boosterPosition )
      {
        if( tile.IsGhosted() ) continue;
        if( tile.JellyTurns() > 0 ) continue;
        if( tile.IsClawed() ) continue;

        action( tile );
      }
    }
  }
}
