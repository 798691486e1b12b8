/*
 * This booster clears a full row and column through a board position. While it is part of a chain,
 * it takes the chain's color, preview-selects the tiles of that cross and raises their
 * multipliers. It records each raised tile's earlier value in prevMultipliers so that deselection,
 * or a move to another position, can restore it. On activation it removes or damages each tile in
 * the cross except its own, once per stone because of the Triggered flag.
 */
using DG.Tweening;
using Game.Container;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class DoubleRocketBooster : BoosterStone
{
	#region Booster

	/// <summary>
	/// True while the multipliers around oldPosition are raised; stops SelectMultipliers and
	/// DeselectMultipliers from applying or undoing twice.
	/// </summary>
	private bool wasMultiplied = false;
	private Dictionary<Tile, uint> prevMultipliers = new Dictionary<Tile, uint>();

	[Header("Booster")]
	[Range(1, 4)]
	public uint multiplier = 2;

	private StoneColor chainColor;
	private StoneColor initialBoosterColor;

	#endregion

	#region Fx

	[Header("Fx")]
	public float fxActivateDurationWhenNotLastSelection = 1f;

	#endregion

	private IntPosition oldPosition = IntPosition.Invalid;

	protected override void OnEnableStone()
	{
		base.OnEnableStone();
		Stone stone = (Stone)parent.Target;
		stone.Flags &= ~BOFlags.Block;
		stone.Flags &= ~BOFlags.CanMatch;
		oldPosition = IntPosition.Invalid;
		wasMultiplied = false;
		prevMultipliers.Clear();

		// remember our initial booster color
		initialBoosterColor = ((Stone)parent.Target).color;
	}

	protected override void OnDeselected()
	{
		base.OnDeselected();
		Stone stone = (Stone)parent.Target;
		DeselectPreview(oldPosition);
		chainColor = StoneColor.Null;

		// reset booster color
		stone.color = initialBoosterColor;
	}

	protected override IEnumerator OnSelected()
	{
        base.OnSelected();
		Stone stone = (Stone)this.parent.Target;
		var p = ((Tile)stone.tile.Target).coord;
		Board board = GameManager.LevelState.board;
		// The first selected tile supplies the chain color. The booster's own color is saved first
		// so that OnDeselected can put it back.
		chainColor = board.SelectedTiles[0].GetColor();

		// change booster color
		initialBoosterColor = stone.color;
		stone.color = chainColor;

		Preview(p);
		yield break;
	}

	protected override void Activate(IntPosition pos, int selectedIndex = -1)
	{
		base.Activate(pos, -1);

		Stone stone = (Stone)parent.Target;
		Battle battle = (Battle)GameManager.Battle;

		stone.Flags |= BOFlags.Booster;

		Tile myTile = (Tile)stone.tile.Target;
		IntPosition p1 = myTile.coord;

		if ((stone.Flags & BOFlags.Triggered) == BOFlags.Triggered)
		{
			return;
		}
		stone.Flags |= BOFlags.Triggered;

		Board board = GameManager.LevelState.board;
		Tile lastTileSelected = board.LastTileSelected;
		// If the chain ended on another tile, a copy of the activation effect is shown there and
		// destroyed after fxActivateDurationWhenNotLastSelection seconds.
		if (lastTileSelected != myTile)
		{
			if (fxActivate)
			{
				GameObject fxActivateLastTile = Instantiate(fxActivate, lastTileSelected.transform);
				SetFxState(FxState.Idle);
				DOTween.Sequence()
					.AppendInterval(fxActivateDurationWhenNotLastSelection)
					.AppendCallback(() =>
					{
						Destroy(fxActivateLastTile);
					})
					.Play();
			}
		}

		SelectMultipliers(pos);

		// select tiles
		IterateTiles(pos, (tile) =>
		{
			tile.DeselectedByBomb();

			if (tile.coord == p1)
			{
				return;
			}

			// Empty tiles that are not breakable are left alone. The checks below pick one effect
			// per tile: ghost first, then jelly, then breakable, then a plain removal by bomb.
			if (tile.HasStone() == false && tile.IsFlagged(BOFlags.Breakable) == false)
			{
				return;
			}

			if (tile.IsGhosted())
			{
				tile.stone.Remove(RMFlags.DeGhost, selectedIndex);
			}
			else if (tile.JellyTurns() > 0)
			{
				tile.stone.Remove(RMFlags.DeJelly, selectedIndex);
			}
			else if (tile.IsFlagged(BOFlags.Breakable))
			{
				tile.stone.MatchNear();
			}
			else if (tile.IsSelectable())
			{
				tile.stone.Remove(RMFlags.ByBomb, selectedIndex);
			}
		});
	}

	public override void ActivateLabel()
	{
		if (Hero != null)
		{
			GameManager.FloatingLabelManager.PlayAroundBomb(Hero);
		}
	}

	public override void Preview(IntPosition pos)
    {
		// Moving to a new position clears the old preview, which also restores multipliers and
		// clears wasMultiplied, so SelectMultipliers applies again here.
		if (oldPosition != pos)
		{
			DeselectPreview(oldPosition);
		}

		SelectMultipliers(pos);
		oldPosition = pos;

		IterateTiles(pos, (tile) =>
		{
			SelectPreviewTile(tile, pos);
		});
	}

	private void DeselectPreview(IntPosition pos)
	{
		if (pos == IntPosition.Invalid)
		{
			return;
		}

		IterateTiles(pos, (tile) =>
		{
			DeselectPreviewTile(tile, pos);
		});

		DeselectMultipliers(oldPosition);
	}

	private void SelectPreviewTile(Tile tile, IntPosition pos)
	{
		tile.SelectedByBomb();
		if (tile.HasStone() == false && tile.IsFlagged(BOFlags.Breakable) == false)
		{
			return;
		}

		if (tile.IsSelectable())
		{
			// select can select stones
			if (tile.IsSelectableAsFirst() || tile.IsBooster())
			{
				// select only if not selected
				if (!tile.IsSelected())
				{
					tile.stone.Selected(false);
				}
			}
		}
	}

	private void DeselectPreviewTile(Tile tile, IntPosition pos)
	{
		tile.DeselectedByBomb();

		// Tiles in the chain itself and the booster's own tile keep their selection; only
		// selections made by the preview are undone.
		if (GameManager.Board.IsTileSelected(tile.coord))
		{
			return;
		}

		if (tile.coord == pos)
		{
			return;
		}

		if (tile.HasStone() == false && tile.IsFlagged(BOFlags.Breakable) == false)
		{
			return;
		}

		if (!tile.IsSelectableAsFirst() && !tile.IsBooster())
		{
			return;
		}

		if (tile.IsSelectable())
		{
			tile.stone.Deselected();
		}
	}

	#region MULTIPLIERS

	private void SelectMultipliers(IntPosition pos)
	{
		if (wasMultiplied)
		{
			return;
		}

		wasMultiplied = true;

		// The tile at pos is handled with select true, so the board counts its added selections.
		// When the cross visits it again, the earlier raise makes it fail the comparison, so
		// nothing is counted twice.
		ApplyMultiplierToTile(GameManager.Board.GetTile(pos), true);
		IterateTiles(pos, (tile) =>
		{
			ApplyMultiplierToTile(tile, false);
		});
	}

	private void DeselectMultipliers(IntPosition pos)
	{
		if (!wasMultiplied)
		{
			return;
		}

		wasMultiplied = false;

		ResetMultiplierOnTile(GameManager.Board.GetTile(pos));
		IterateTiles(pos, (tile) =>
		{
			ResetMultiplierOnTile(tile);
		});
	}

	private void ApplyMultiplierToTile(Tile tile, bool select = false)
	{
		var boardObject = tile.stone;
		if (boardObject == null || !tile.IsSelectableAsFirst())
		{
			return;
		}

		if ((boardObject.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply)
		{
			return;
		}

		uint currentMultiplier = tile.GetMultiplier();
		// The target is multiplier - 1 whatever the current value. With the default of 2, a tile
		// at 0 goes to 1 and the board gets one OnTileSelected call; a tile already at 1 or above
		// is left as it is and not recorded.
		uint newMultiplier = multiplier - 1;

		if (newMultiplier > currentMultiplier)
		{
			prevMultipliers[tile] = currentMultiplier;
			Tile.MultiplyStone(boardObject, newMultiplier, false);

			if (select)
			{
				for (int i = 0; i < newMultiplier; i++)
				{
					GameManager.Board.OnTileSelected(tile);
				}
			}
			else if (tile.IsSelected())
			{
				for (int i = 0, j = (int)(newMultiplier - currentMultiplier); i < j; i++)
				{
					GameManager.Board.OnTileSelected(tile);
				}
			}
		}
	}

	private void ResetMultiplierOnTile(Tile tile, bool select = false)
	{
		var boardObject = tile.stone;
		if (boardObject == null || !tile.IsSelectableAsFirst())
		{
			return;
		}

		if ((boardObject.Flags & BOFlags.CanMultiply) != BOFlags.CanMultiply)
		{
			return;
		}

		uint currentMultiplier = tile.GetMultiplier();
		// Only a tile this booster raised is reset, back to the value it had before.
		uint previousMultiplier;
		if (!prevMultipliers.TryGetValue(tile, out previousMultiplier))
		{
			return;
		}
		prevMultipliers.Remove(tile);
		Tile.ResetMultiplier(boardObject, 0);
		if (previousMultiplier > 0)
		{
			Tile.MultiplyStone(boardObject, previousMultiplier, false);
		}
		// Example: a tile raised from 0 to 1 gives added = 1, so one OnTileDeselected call matches
		// the one selection reported when it was raised.
		uint added = currentMultiplier > previousMultiplier ? currentMultiplier - previousMultiplier : 0;

		if (select)
		{
			for (int i = 0; i < added; i++)
			{
				GameManager.Board.OnTileDeselected(tile);
			}
		}
		else if (tile.IsSelected())
		{
			for (int i = 0; i < added; i++)
			{
				GameManager.Board.OnTileDeselected(tile);
			}
		}
	}

	#endregion

	private void IterateTiles(IntPosition pos, System.Action<Tile> action)
	{
		Board board = GameManager.LevelState.board;

		//vertical line
		for (int heightIndex = 0; heightIndex < board.height; ++heightIndex)
		{
			Tile tile = board.GetTile(pos.x, heightIndex);
			action(tile);
		}

		//horizontal line
		for (int widthIndex = 0; widthIndex < board.width; ++widthIndex)
		{
			Tile tile = board.GetTile(widthIndex, pos.y);
			action(tile);
		}
	}
}
