/*
 * Bomb special stone that acts on a line or an area of tiles around its position, chosen by
 * direction and width. Selecting it previews that area and raises the multipliers of plain stones
 * in range, keeping each earlier value in prevMultipliers; deselecting or moving the preview
 * undoes both. Activation de-ghosts, de-jellies, hits blocks or removes stones across the same
 * tiles and starts the line or area animation. IterateTiles alone decides which tiles are in
 * range, so preview, multipliers and activation cover the same set. Around with width 12 covers
 * the whole board and skips multipliers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Container;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class BombStone : SpecialStone
{
    #region Attributes
    [SerializeField] public BombDirection direction;

    /// <summary>
    /// Keeps multipliers from being raised twice for one preview; SelectMultipliers sets it, and
    /// DeselectMultipliers and OnEnableStone clear it.
    /// </summary>
    private bool wasMultiplied;
    /// <summary>
    /// Per tile, the multiplier it had before this bomb raised it; only raised tiles get an entry,
    /// which the reset uses to restore the value and to count deselections.
    /// </summary>
    private Dictionary<Tile, uint> prevMultipliers = new Dictionary<Tile, uint>();

    [Range(1, 12)]
    [SerializeField] public int width = 2;

    /// <summary>
    /// The bomb's own value, which hides the inherited BoardObject.multiplier; tiles are raised to
    /// multiplier - 1, so a value of 1 changes nothing.
    /// </summary>
    [Range(1, 4)]
    [SerializeField] public uint multiplier = 2;

    /// <summary>
    /// Center of the current preview, or Invalid when nothing is previewed.
    /// </summary>
    private IntPosition oldPosition = IntPosition.Invalid;
    #endregion

    #region Overrides

    public override BOFlags GetFlags() => BOFlags.Special | BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall | BOFlags.CanMultiply;

    /// <summary>
    /// Width 12 is the top of the Range, and such a bomb is kept out of shuffles.
    /// </summary>
    public override BOFlags1 GetFlags1()
    {
        if (this.width == 12)
            return BOFlags1.DoNotShuffle;

        return 0;
    }

    /// <summary>
    /// The parent Stone loses CanFall and CanMultiply, and preview tracking starts empty so nothing
    /// stale is undone later.
    /// </summary>
    protected override void OnEnableStone()
    {
        Stone stone = (Stone)this.parent.Target;
        stone.Flags &= ~(BOFlags.CanFall);
        stone.Flags &= ~(BOFlags.CanMultiply);
        this.oldPosition = IntPosition.Invalid;
        this.wasMultiplied = false;
        this.prevMultipliers.Clear();
    }

    protected override void OnDeselected()
    {
        this.DeselectPreview(this.oldPosition);
    }

    /// <summary>
    /// Without a hero the preview shows at once; with one, a projectile flies from the hero to the
    /// bomb first, and preview and effects appear only if the bomb is still active and not yet
    /// marked Booster when it lands.
    /// </summary>
    protected override IEnumerator OnSelected()
    {
        Stone stone = (Stone)this.parent.Target;
        IntPosition pos = ((Tile)stone.tile.Target).coord;

        if (this.Hero == null)
        {
            this.Preview(pos);
            yield break;
        }

        if (this.heroesPS.transform.parent != this.Hero.transform)
            this.heroesPS.transform.SetParent(this.Hero.transform, false);

        // Stored before the projectile, so OnDeselected works on this position even if the
        // callback never shows the preview.
        this.oldPosition = pos;
        yield return AnimUtil.ProjectileAnimation(this.heroProjectile,
            this.Hero.transform, transform,
            () =>
            {
                BOFlags flags = ((Stone)this.parent.Target).Flags;
                if (this.Active && (flags & BOFlags.Booster) == 0)
                {
                    this.Preview(this.oldPosition);

                    this.heroesPS.transform.position = Hero.transform.position + Vector3.up;
                    this.heroesPS.Play();
                    this.heroesPS.transform.localScale = Vector3.one * 2f;

                    this.ImpactEffect.Emit(30);
                }
            });
    }

    /// <summary>
    /// Booster is set before the Triggered check, so repeat calls still mark it, but everything
    /// below runs only on the first call.
    /// </summary>
    protected override void Activate(IntPosition pos, int selectedIndex = -1)
    {
        Stone stone = this.parent.Target as Stone;
        Board board = GameManager.LevelState.board;
        Battle battle = GameManager.Battle;
        Hero hero = stone != null ? battle.GetHeroByColor(stone.color) : null;

        ((Stone)this.parent.Target).Flags |= BOFlags.Booster;
        IntPosition coord = (stone.tile.Target as Tile).coord;

        if ((((Stone)this.parent.Target).Flags & BOFlags.Triggered) == BOFlags.Triggered)
            return;

        ((Stone)this.parent.Target).Flags |= BOFlags.Triggered;

        // Skipped if the preview already raised the multipliers.
        this.SelectMultipliers(pos);

        // The bomb's own tile is skipped; for the others only the first matching case applies:
        // block through MatchNear, then ghost, then jelly, and a plain selectable stone is removed
        // ByBomb.
        this.IterateTiles(pos, (tile) =>
        {
            tile.DeselectedByBomb();
            if (tile.coord == coord)
                return;
            if (!tile.stone)
                return;

            if (tile.HasBlock())
                ((Block)tile.stone).MatchNear();
            else if (tile.IsGhosted())
                tile.stone.Remove(RMFlags.DeGhost, selectedIndex);
            else if (tile.JellyTurns() > 0)
                tile.stone.Remove(RMFlags.DeJelly, selectedIndex);
            else if (tile.IsSelectableAsFirst() && tile.IsSelectable())
                tile.stone.Remove(RMFlags.ByBomb, selectedIndex);
        });

        // left counts tiles toward higher coordinates and right toward lower ones, each capped by
        // width and the board edge: width 2 on an 8-wide board at x = 6 gives left 1, right 2. The
        // sound plays even without a hero; the animation needs one.
        if (this.direction != BombDirection.Around)
        {
            int left = 0;
            int right = 0;

            if (this.direction == BombDirection.Horizontal)
            {
                left = Mathf.Min(this.width, board.width - 1 - pos.x);
                right = Mathf.Min(this.width, pos.x);

                GameManager.Sound.Play(Sound.Game_Bomb_Horizontal);
            }
            else if (this.direction == BombDirection.Vertical)
            {
                left = Mathf.Min(this.width, board.height - 1 - pos.y);
                right = Mathf.Min(this.width, pos.y);

                GameManager.Sound.Play(Sound.Game_Bomb_Vertical);
            }

            if (hero != null)
                board.AnimateLineBomb(hero.heroColor, pos, this.direction, left, right);
        }
        else if (hero != null)
        {
            board.AnimateAroundBomb(hero.heroColor, pos, this.direction);
            GameManager.Sound.Play(Sound.Game_Bomb_Around);
        }
    }

    public override void ActivateLabel()
    {
        if (this.Hero != null)
        {
            if (this.direction == BombDirection.Around)
                GameManager.FloatingLabelManager.PlayAroundBomb(this.Hero);
            else if (this.direction == BombDirection.Horizontal)
                GameManager.FloatingLabelManager.PlayHorizontalBomb(this.Hero);
            else if (this.direction == BombDirection.Vertical)
                GameManager.FloatingLabelManager.PlayVerticalBomb(this.Hero);
        }
    }

    /// <summary>
    /// Moving the preview first undoes the old one, which also clears wasMultiplied so the new
    /// range can be raised.
    /// </summary>
    public override void Preview(IntPosition pos)
    {
        if (this.oldPosition != pos)
            DeselectPreview(this.oldPosition);

        this.SelectMultipliers(pos);
        this.oldPosition = pos;
        this.IterateTiles(pos, (tile) =>
        {
            this.SelectPreviewTile(tile, pos);
        });
    }


    private void DeselectPreview(IntPosition pos)
    {
        if (pos == IntPosition.Invalid)
            return;

        this.IterateTiles(pos, (tile) =>
        {
            this.DeselectPreviewTile(tile, pos);
        });

        DeselectMultipliers(this.oldPosition);
    }

    private void SelectPreviewTile(Tile tile, IntPosition pos)
    {
        tile.SelectedByBomb();

        if (!tile.stone)
            return;

        if (!tile.IsSelectableAsFirst())
            return;

        if (tile.IsSelectable())
            tile.stone.Selected(false);
    }

    /// <summary>
    /// Tiles still in the board's selection and the bomb's own tile keep their stones selected.
    /// </summary>
    private void DeselectPreviewTile(Tile tile, IntPosition pos)
    {
        tile.DeselectedByBomb();
        if (GameManager.Board.IsTileSelected(tile.coord))
            return;

        if (tile.coord == pos)
            return;

        if (!tile.stone)
            return;

        if (!tile.IsSelectableAsFirst())
            return;

        if (tile.IsSelectable())
            tile.stone.Deselected();
    }

    public void UpdateHeroes() { }

    #endregion

    private bool IsAllBomb() => this.direction == BombDirection.Around && this.width == 12;

    #region Multipliers
    /// <summary>
    /// The center tile goes first with select set, so it gets newMull OnTileSelected calls whether
    /// or not it is selected; IterateTiles then reaches it again.
    /// </summary>
    private void SelectMultipliers(IntPosition pos)
    {
        if (this.IsAllBomb())
            return;

        if (this.wasMultiplied)
            return;

        this.wasMultiplied = true;
        this.ApplyMultiplierToTile(GameManager.Board.GetTile(pos), true);

        this.IterateTiles(pos, (tile) =>
        {
            this.ApplyMultiplierToTile(tile);
        });
    }

    private void DeselectMultipliers(IntPosition pos)
    {
        if (this.IsAllBomb())
            return;

        if (!this.wasMultiplied)
            return;

        this.wasMultiplied = false;
        this.ResetMultiplierOnTile(GameManager.Board.GetTile(pos));

        this.IterateTiles(pos, (tile) =>
        {
            this.ResetMultiplierOnTile(tile);
        });
    }

    /// <summary>
    /// Multiplier 3 gives newMull 2: a tile at 0 stores 0, has MultiplyStone called with 2 and, if
    /// selected, gets 2 OnTileSelected calls, while a tile at 1 stores 1 and gets 1 call. Values
    /// are only ever raised.
    /// </summary>
    private void ApplyMultiplierToTile(Tile tile, bool select = false)
    {
        BoardObject bo = tile.stone;
        if (!bo || !tile.IsSelectableAsFirst())
            return;

        if ((bo.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply)
            return;

        if ((bo.Flags & BOFlags.Clawed) != 0)
            return;

        if (bo.type.IsSpecial())
            return;

        uint currMull = tile.GetMultiplier();
        uint newMull = this.multiplier - 1;

        if (newMull > currMull)
        {
            this.prevMultipliers[tile] = currMull;
            Tile.MultiplyStone(bo, newMull);

            if (select)
            {
                for (int i = 0; i < newMull; ++i)
                    GameManager.Board.OnTileSelected(tile);
            }
            else if (tile.IsSelected())
            {
                int times = (int)(newMull - currMull);
                for (int i = 0; i < times; ++i)
                    GameManager.Board.OnTileSelected(tile);
            }
        }
    }

    /// <summary>
    /// Same checks as ApplyMultiplierToTile, so a stone whose state changed since it was raised
    /// keeps its raised value and its entry.
    /// </summary>
    private void ResetMultiplierOnTile(Tile tile, bool select = false)
    {
        BoardObject bo = tile.stone;
        if (!bo || !tile.IsSelectableAsFirst())
            return;

        if ((bo.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply)
            return;

        if ((bo.Flags & BOFlags.Clawed) != 0)
            return;

        if (bo.type.IsSpecial())
            return;

        // Read before the reset, so the same count of deselections undoes what was added; a tile
        // this bomb did not raise is left alone, and a raised one gets its earlier value back.
        uint oldMul = tile.GetMultiplier();
        uint prevMul;
        if (!this.prevMultipliers.TryGetValue(tile, out prevMul))
            return;
        this.prevMultipliers.Remove(tile);
        Tile.ResetMultiplier(bo);
        if (prevMul > 0)
            Tile.MultiplyStone(bo, prevMul);
        // A tile raised from 0 to 2 gives oldMul 2 and prevMul 0, so two OnTileDeselected calls
        // follow.
        uint added = oldMul > prevMul ? oldMul - prevMul : 0;

        if (select)
        {
            for (int i = 0; i < added; ++i)
                GameManager.Board.OnTileDeselected(tile);
        }
        else if (tile.IsSelected())
        {
            for (int i = 0; i < added; ++i)
                GameManager.Board.OnTileDeselected(tile);
        }
    }
    #endregion

    /// <summary>
    /// Visits each tile in range once, center included: Horizontal walks row pos.y from max(x -
    /// width, 0) to min(x + width, board width - 1), so width 2 at x = 1 on an 8-wide board covers
    /// x 0 to 3; Vertical does the same on column pos.x.
    /// </summary>
    private void IterateTiles(IntPosition pos, Action<Tile> action)
    {
        int i, end;
        Tile tile, center;
        Board b = GameManager.LevelState.board;

        if (this.direction == BombDirection.Horizontal)
        {
            end = Mathf.Min(pos.x + width + 1, b.width);
            for (i = Mathf.Max(pos.x - width, 0); i < end; ++i)
            {
                tile = b.GetTile(i, pos.y);
                action(tile);
            }
        }
        else if (this.direction == BombDirection.Vertical)
        {
            end = Mathf.Min(pos.y + width + 1, b.height);
            for (i = Mathf.Max(pos.y - width, 0); i < end; ++i)
            {
                tile = b.GetTile(pos.x, i);
                action(tile);
            }
        }
        else if (this.direction == BombDirection.Around)
        {
            // Width 12 visits every tile in the board's unordered storage; smaller widths use
            // IterateSurroundingTilesN, whose callback returns true for each tile.
            if (this.width == 12)
            {
                for (i = 0, end = b.GetAmountOfTiles(); i < end; ++i)
                    action(b.GetTileUnordered(i));
            }
            else
            {
                center = b.GetTile(pos);
                b.IterateSurroundingTilesN(center, this.width, (t) =>
                {
                    action(t);
                    return true;
                });
            }
        }
    }
}
