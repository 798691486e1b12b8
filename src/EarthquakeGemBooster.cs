/*
 * Implements a booster stone that, when activated at the end of a chain, hits a random set of up
 * to explosionSize eligible tiles across the whole board and then staggers the resulting removals
 * by distance. OnSelected gives the booster the color of the first selected tile, and OnDeselected
 * restores the color it had before. Activate marks the stone Triggered so it runs only once per
 * enable. It then raises multipliers on the chosen tiles while removing or damaging them, and
 * registers itself with the board's StoneRemover. The remover can then call Sort, which orders the
 * entries by squared distance from the booster's tile and assigns their delays in small groups.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Game.Container;
using Container = Game.Container;
using Game.Utils;
using Game.Model;


using Random = UnityEngine.Random;

using UnityEngine;
using DG.Tweening;

[ RequireComponent(typeof(Stone)) ]
public class EarthquakeGemBooster : BoosterStone, IStoneRemoveSorter
{
  /// <summary>
  /// Delay in seconds given to an entry in Sort that opens a new distance group or that overflows
  /// its group.
  /// </summary>
  const float SEQ_DELAY = 0.2f;
  /// <summary>
  /// Width of a distance group in Sort: rounded squared distances are divided by this, so distances
  /// 0 to 2 share group 0 and 3 to 5 share group 1.
  /// </summary>
  const int SEQ_ORDER_GROUP = 3;
  /// <summary>
  /// Repeat limit within one distance group. The counter trips only when it exceeds this value, so
  /// the fifth repeat is the one that gets SEQ_DELAY.
  /// </summary>
  const int SEQ_COUNT = 4;

  [ Header("Booster") ]
  [ Range(1,12) ] public int minExplosion = 7;
  [ Range(1,12) ] public int maxExplosion = 10;
  /// <summary>
  /// Tiles are raised to multiplier - 1, so 1 adds nothing and the default 2 gives a tile
  /// multiplier of 1.
  /// </summary>
  [ Range(1,4) ]  public uint multiplier = 2;

  /// <summary>
  /// Guards against applying multipliers twice.
  /// </summary>
  bool wasMultiplied = false;

  /// <summary>
  /// Tile last passed to Preview, or Invalid when there is none; OnDeselected hands it to
  /// DeselectPreview.
  /// </summary>
  Container.IntPosition oldPosition = Container.IntPosition.Invalid;

  /// <summary>
  /// Color of the first selected tile, copied onto the booster while it is part of a chain.
  /// </summary>
  StoneColor chainColor;

  /// <summary>
  /// Booster color that OnDeselected puts back.
  /// </summary>
  StoneColor initialBoosterColor;

  /// <summary>
  /// Maximum number of tiles IterateTiles hands to its action. It is rolled again on each enable.
  /// </summary>
  int explosionSize;

  protected override void OnEnableStone()
  {
    base.OnEnableStone();

    // Clearing both flags lets a reused stone pass the Triggered check in Activate again.
    var st = parent.Target as Stone;
    st.Flags &= ~BOFlags.Triggered;
    st.Flags &= ~BOFlags.Booster;

    oldPosition = Container.IntPosition.Invalid;

    wasMultiplied = false;
    initialBoosterColor = (parent.Target as Stone).color;
    explosionSize = Random.Range( minExplosion, maxExplosion );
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
    // Assumes at least one tile is already selected. The booster takes that tile's color so that
    // it counts as part of the chain.
    chainColor = board.SelectedTiles[0].GetColor();
    initialBoosterColor = st.color;
    st.color = chainColor;

    Preview( pos );
    yield break;
  }

  protected override void Activate(IntPosition pos, int selectedIndex = -1)
  {
    base.Activate(pos);

    Stone stone = parent.Target as Stone;
    Container.IntPosition otherPos = ( stone.tile.Target as Tile ).coord;

    Battle battleData = GameManager.Battle;

    (parent.Target as Stone).Flags |= BOFlags.Booster;

    // skip triggered boosters ( triggered by other bombs or aoe match)
    if ( ( ((Stone)parent.Target).Flags & BOFlags.Triggered ) == BOFlags.Triggered )
    {
      return;
    }
    ((Stone)parent.Target).Flags |= BOFlags.Triggered;

    // The guard is read once before the loop, so the lambda below applies multipliers only on the
    // first activation.
    bool applyMult = !wasMultiplied;
    if( applyMult )
    {
      wasMultiplied = true;
      // The booster's own tile uses the select path, which reports every added multiplier step to
      // the board through OnTileSelected.
      ApplyMultiplierToTile( GameManager.Board.GetTile( pos ), true );
    }

    // remove stones around
    IterateTiles( pos, tile => 
    {
      // Multipliers are applied in the same pass as the removal because IterateTiles picks its
      // tiles at random; a separate call would raise a different set of tiles than the one
      // removed.
      if( applyMult ) ApplyMultiplierToTile( tile );
      tile.DeselectedByBomb();

      // The booster's own tile is left alone. otherPos is read from the stone's current tile, not
      // taken from pos.
      if( tile.coord == otherPos )
        return;

      // A ghosted tile only loses its ghost and a jellied tile only loses its jelly, so the stone
      // itself stays for that hit.
      if( tile.IsGhosted() )
      {
        tile.stone.Remove( RMFlags.DeGhost, selectedIndex );
        return;
      }

      if( tile.JellyTurns() > 0 )
      {
        tile.stone.Remove( RMFlags.DeJelly, selectedIndex);
        return;
      }

      // Breakable blocks are not removed here; they are handed to MatchNear instead.
      if( tile.IsSelectable() )
      {
        tile.stone.Remove( RMFlags.ByBomb, selectedIndex);
      }
      else if( tile.HasBlock() && tile.IsFlagged( BOFlags.Breakable ) )
      {
        // match near
        tile.stone.MatchNear();
      }

    },true);

    // Registering as a sorter lets Sort reorder and delay the removals queued above.
    GameManager.Board.StoneRemover.AddSorter( this );

    FXUtils.CameraShake(2.0f);
    GameManager.Sound.Play(Sound.Game_Bomb_Around, true);
  }

  public override void ActivateLabel()
  {
    // No label is shown when there is no hero.
    if (Hero != null)
      GameManager.FloatingLabelManager.PlayAroundBomb(Hero);
  }

  public override void Preview(IntPosition pos)
  {
    // Moving the preview to another tile clears the previous one first. DeselectPreview returns at
    // once when given Invalid.
    if( oldPosition != pos )
    {
      DeselectPreview( oldPosition );
    }

    oldPosition = pos;
  }

  private void DeselectPreview( IntPosition pos )
  {
    if( pos == Container.IntPosition.Invalid ) return;
  }

  private void SelectPreviewTile( Tile tile, IntPosition pos )
  {
    // Always marks the tile as in the bomb area, and calls Selected(false) only on an eligible
    // stone that is not already selected.
    tile.SelectedByBomb();

    if( tile.stone == null ) return;

    if( tile.IsSelectable() && tile.IsSelectableAsFirst() && !tile.IsSelected() )
    {
      tile.stone.Selected( false );
    }
  }

  private void DeselectPreviewTile( Tile tile, IntPosition pos )
  {
    tile.DeselectedByBomb();

    // Tiles that are really in the chain, and the booster's own tile, keep their selected look.
    if( GameManager.Board.IsTileSelected( tile.coord ) ) return;
    if( tile.coord == pos ) return;

    if( !tile.IsSelectableAsFirst() ) return;

    if( tile.IsSelectable() )
    {
      tile.stone.Deselected();
    }
  }

  private void SelectMultipliers( IntPosition pos )
  {
    // wasMultiplied keeps SelectMultipliers and DeselectMultipliers paired, so each runs at most
    // once before the other.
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

    uint tileMult = tile.GetMultiplier();
    // For example, multiplier 3 gives desiredMult 2, and a tile already at 2 or more is left
    // unchanged. Multiplier 1 gives 0, which never exceeds a uint, so nothing happens.
    uint desiredMult = multiplier - 1;

    if( desiredMult > tileMult )
    {
      Tile.MultiplyStone( obj, desiredMult ); 

      if( select )
      {
        // The select path reports every step of desiredMult, for example two OnTileSelected calls
        // for desiredMult 2.
        for( uint i = 0; i < desiredMult; ++i ) GameManager.Board.OnTileSelected( tile );
      }
      else
      {
        if( tile.IsSelected() )
        {
          // Otherwise only a tile already in the chain reports, and only the difference: a tile
          // raised from 1 to 2 reports once.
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

    uint tileMult = tile.GetMultiplier();

    // Resets the tile to 0 whatever its value was before, then reports tileMult deselection steps.
    Tile.ResetMultiplier( obj, 0 );

    if( select )
    {
      for( uint i = 0; i < tileMult; ++i ) GameManager.Board.OnTileDeselected( tile );
    }
    else
    {
      if( tile.IsSelected() )
      {
        for( uint i = 0; i < tileMult; ++i ) GameManager.Board.OnTileDeselected( tile );
      }
    }
  }
  
  private void IterateTiles( IntPosition pos, Action< Tile > action, bool activate = false)
  {
    var allowedTiles = new List<Tile>();

    Board board = GameManager.LevelState.board;

    // Currently selected tiles are excluded, so the chain itself is never part of the blast.
    var rest = new List<Tile>(board.SelectedTiles);

    for( int j = 0; j < board.GetAmountOfTiles(); ++j)
    {
      Tile t = board.GetTileUnordered( j );
      if (rest.Contains(t))
        continue;
      
      // Candidates are tiles holding a non-booster stone, or any tile holding a block. The two
      // checks below narrow these further.
      if ( (t.HasStone() && !t.IsBooster()) || t.HasBlock() )
      {
        bool specialBlock = t.IsFlagged(BOFlags.Breakable);

        // no stone is allowed to be on a special block and any other pressentable
        if ( t.HasStone() && (!t.IsSelectable() || !t.IsSelectableAsFirst() || t.IsBooster()) ) continue;
        
        // current block removement only deal with block not change level, other path get it fail so not allow it ( use flag for special block )
        if ( t.HasBlock() && !specialBlock ) continue;

        allowedTiles.Add(t);
      }
    }

    // When there are no more eligible tiles than explosionSize, every one is hit; for example, 5
    // eligible tiles with size 8 are all hit.
    if (allowedTiles.Count <= explosionSize)
    {
      foreach (Tile t in allowedTiles)
        action(t);

      return;
    }

    // Otherwise explosionSize tiles are picked at random. Each pick is removed from the list, so
    // no tile is hit twice; 20 eligible tiles with size 8 gives 8 distinct tiles.
    for( int j = 0; j < explosionSize; ++j)
    {
      int rnd = MersenneTwister.generate_uniformi(0, allowedTiles.Count - 1);
      action( allowedTiles[rnd] );
      allowedTiles.RemoveAt(rnd);
    }
  }

  public int Priority
  {
    get
    {
      // Gives 101 while the booster stone carries the Selected flag, and 100 otherwise.
      return 100 + DynamicPriority();
    }
  }

  public StoneRemoveSequence Sort(StoneRemoveSequence seq)
  {
    if(seq==null)
      return null;

    // Sorting and delays are applied to ret, which is built from seq.
    StoneRemoveSequence ret = new StoneRemoveSequence(seq);
    Stone activator = parent.Target as Stone;
    if(!activator || !activator.tile.IsAlive)
    {
      return null; //Bomb trigerred by other bomb => activator is gone
    }

    Container.IntPosition activationPos = (activator.tile.Target as Tile).coord;
    // Squared distances are computed once per entry, so the comparison below only looks them up.
    Dictionary<StoneRemoveSeqEntry, float> stoneDistSqd = new Dictionary<StoneRemoveSeqEntry, float>();
    foreach (StoneRemoveSeqEntry nextSeqEntry in seq)
      stoneDistSqd[nextSeqEntry] = StoneDistanceSqd(activationPos, nextSeqEntry.Stone);
    // Sorts in ascending order of rounded squared distance, so nearer stones come first.
    ret.Sort( (a,b) => (StoneDistanceOrder(stoneDistSqd, a) - StoneDistanceOrder(stoneDistSqd, b)) );

    int curDistRound = 0;
    int curDistRoundRepCount = 0;
    foreach (StoneRemoveSeqEntry nextSeqEntry in ret)
    {
      // The delay is reset for every entry, so each entry gets either 0 or SEQ_DELAY. For example,
      // rounded distances 1, 2, 4, 5, 9 fall into groups 0, 0, 1, 1, 3 and receive delays 0, 0,
      // 0.2, 0, 0.2.
      float seqDelay = 0.0f;
      int distRound = StoneDistanceOrder(stoneDistSqd, nextSeqEntry) / SEQ_ORDER_GROUP;
      if( distRound > curDistRound )
      {
        curDistRoundRepCount = 0;
        curDistRound = distRound;
        seqDelay += SEQ_DELAY;
      }
      else
      {
        curDistRoundRepCount++;
        // Within one group, the repeat that pushes the count past SEQ_COUNT gets SEQ_DELAY and
        // restarts the count.
        if( curDistRoundRepCount > SEQ_COUNT )
        {
          curDistRoundRepCount = 0;
          seqDelay += SEQ_DELAY;
        }
      }

      nextSeqEntry.Delay = seqDelay;
    }

    return ret;
  }

  protected static float StoneDistanceSqd(Container.IntPosition pos0, Stone stone)
  {
    // Squared Euclidean distance between tile coordinates; for example, from (2,3) to (4,4) it is
    // 4 + 1 = 5.
    Container.IntPosition pos1 = (stone.tile.Target as Tile).coord;
    float xDiff = pos1.x - pos0.x;
    float yDiff = pos1.y - pos0.y;
    return  xDiff * xDiff + yDiff * yDiff;
  }

  protected static int StoneDistanceOrder(Dictionary<StoneRemoveSeqEntry, float> stoneDistSqd, StoneRemoveSeqEntry seqEntry)
  {
    // A null input, or an entry missing from the map, yields Int32.MaxValue, which sorts last and
    // lands in the highest group.
    if(stoneDistSqd==null || seqEntry == null)
      return System.Int32.MaxValue;

    float dist;
    if(!stoneDistSqd.TryGetValue(seqEntry, out dist))
      return System.Int32.MaxValue;

    // Adding 0.5 before the cast rounds the nonnegative distance to the nearest integer, so 4.6
    // becomes 5.
    return (int)(dist+0.5f);
  }

  protected int DynamicPriority()
  {
    Stone st = parent.Target as Stone;
    // A missing stone or a dead tile adds nothing to the priority.
    if( !st || !st.tile.IsAlive ) return 0;

    int score = 0;
    if( (st.Flags & BOFlags.Selected) != 0 ) score = 1;

    return score;
  }
}
