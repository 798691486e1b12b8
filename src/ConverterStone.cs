/*
 * Recolors the up to eight stones around this special stone to its own color while it is selected
 * in a chain, and undoes that on deselection. If a hero is set, OnSelected runs ChangeColor over
 * the neighbours after a hero projectile lands; otherwise it runs at once. OnDeselected replays
 * the same neighbour walk with ResetColor. Both walks share three undo stacks and a pool of
 * sparkle systems, so the neighbours must be visited in the same order each time. Activation
 * itself only stops the sparkles.
 */
using DG.Tweening;
using Game.Container;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class ConverterStone : SpecialStone
{
    public Sprite normal;
    public Sprite normalSelected;

	#region Booster

	/// <summary>
	/// Added to a neighbour's tile multiplier minus one, so the default of 1 leaves multipliers
	/// unchanged.
	/// </summary>
	[Range(1, 4)]
	public uint multiplier = 1;

    #endregion

    /// <summary>
    /// Undo history for ChangeColor. A color is pushed for every eligible neighbour, but sprites
    /// only for neighbours that were actually recolored, so ResetColor pops sprites only in that
    /// same case.
    /// </summary>
    private Game.Container.Stack<Sprite> oldSprite = new Game.Container.Stack<Sprite>(8);
    private Game.Container.Stack<Sprite> oldSpriteSelected = new Game.Container.Stack<Sprite>(8);
    private Game.Container.Stack<StoneColor> oldColor = new Game.Container.Stack<StoneColor>(8);

    /// <summary>
    /// sparkleSystemIndex counts how many pool entries have been started since the last
    /// ResetParticles.
    /// </summary>
    private List<ParticleSystem> sparkleSystems = new List<ParticleSystem>(8);
    private int sparkleSystemIndex = 0;

    /// <summary>
    /// Builds the sparkle pool by copying heroesPS eight times under this object, one copy for each
    /// neighbour IterateTiles can visit.
    /// </summary>
    private void Awake()
    {
        var i = 0;
        var c = 8;
		while ( i < c )
        {
            GameObject obj = Instantiate(heroesPS.gameObject);
            obj.transform.SetParent(transform);
            sparkleSystems.Add(obj.GetComponent<ParticleSystem>());
            i++;
        }
    }

    public override BOFlags GetFlags()
	{
		return BOFlags.Special | BOFlags.Selectable | BOFlags.CanFall;
	}

    public override BOFlags1 GetFlags1()
    {
        return 0;
	}

    protected override void OnEnableStone()
    {
        // Clears undo entries left from an earlier enable so that pushes and pops start out
        // balanced.
        oldSprite.Reset();
        oldSpriteSelected.Reset();
        oldColor.Reset();
    }

	protected override IEnumerator OnSelected()
    {
        if ( Hero != null )
        {
            if ( heroesPS.transform.parent != Hero.transform )
            {
                heroesPS.transform.SetParent(Hero.transform, false);
            }
            yield return AnimUtil.ProjectileAnimation(heroProjectile, Hero.transform, transform, () => {
                // The projectile callback can arrive after the stone has left play, so nothing is
                // recolored when Active is false.
                if ( Active == false )
                {
                    return;
                }
                ImpactEffect.Play();
                IterateTiles(ChangeColor);
                heroesPS.transform.position = Hero.transform.position + Vector3.up;
                heroesPS.Play();
                heroesPS.transform.localScale = Vector3.one * 2f;
            });
        }
        else
        {
            IterateTiles(ChangeColor);
        }
    }

    protected override void OnDeselected()
	{
		// An empty color stack means ChangeColor never ran, for example when the projectile landed
		// after deactivation, so there is nothing to undo.
		if ( oldColor.Length() == 0 )
        {
            return;
        }
        // The stacks pop newest first, but the neighbour walk runs in the same order as when they
        // were filled. Reversing them makes each pop return the entry pushed for the same tile.
        oldColor.Reverse();
        oldSprite.Reverse();
        oldSpriteSelected.Reverse();
        IterateTiles(ResetColor);
        ResetParticles();
    }

    protected override void Activate(IntPosition pos, int selectedIndex = -1)
    {
        ResetParticles();
		return;
    }

    public override void Preview(IntPosition pos)
    {
        return;
    }

    public override void ActivateLabel()
    {
        if (Hero != null)
        {
            GameManager.FloatingLabelManager.PlayConverter(Hero);
        }
    }

    private void ResetParticles()
    {
        for(int i = 0; i < sparkleSystemIndex; i++)
        {
            sparkleSystems[i].Stop();
        }
        sparkleSystemIndex = 0;
    }

    private void ChangeColor(Tile tile)
    {
        if(tile.stone == false)
        {
            return;
        }
        if((tile.stone.Flags & BOFlags.Block) == BOFlags.Block)
        {
            return;
        }
        if (tile.IsSelectable() == false)
        {
            return;
        }
        Stone stone = tile.stone as Stone;
        Stone s = parent.Target as Stone;
        // The old color is recorded before the special check so that ResetColor, which pops before
        // the same check, stays aligned tile by tile.
        oldColor.Push(stone.color);

        if ( stone.special )
        {
            return;
        }

        ApplyMultiplierToTile(tile);

        // Stones already in the chain, and stones that already match the converter, keep their
        // look, so no sprite entries are pushed for them.
        if ((stone.Flags & BOFlags.Selected) == BOFlags.Selected || stone.color == s.color)
        {
            return;
        }

        oldSprite.Push(stone.sprite);
        oldSpriteSelected.Push(stone.spriteSelected);

        stone.color = s.color;
        stone.sprite = normal;
        stone.spriteSelected = normalSelected;
        stone.Renderer.sprite = normal;
        stone.UpdateMaterial();

        stone.transform.DOKill(true);
        stone.transform.localScale = Vector3.one;
        stone.transform.DOPunchScale(Vector3.one * 0.25f, 0.25f, 0);

        // Takes the next unused sparkle from the pool; ResetParticles later stops every entry
        // below sparkleSystemIndex.
        ParticleSystem sparkleSystem = sparkleSystems[sparkleSystemIndex];
        sparkleSystem.transform.position = stone.transform.position;
        sparkleSystem.Play();
        GameManager.Sound.Play(Sound.Game_ConverterStone);
        sparkleSystemIndex++;
    }

    private void ResetColor(Tile tile)
    {
        if(tile.stone == false)
        {
            return;
        }
        if ((tile.stone.Flags & BOFlags.Block) == BOFlags.Block)
        {
            return;
        }
        if (tile.IsSelectable() == false)
        {
            return;
        }
        Stone stone = tile.stone as Stone;
        Stone s = parent.Target as Stone;
        // Pops one color per eligible tile to mirror the push in ChangeColor. That original color
        // decides whether sprites were saved for this tile.
        StoneColor color = oldColor.Pop();

        if ( stone.special )
        {
            return;
        }

        ResetMultiplierOnTile(tile);

        if ((stone.Flags & BOFlags.Selected) == BOFlags.Selected || color == s.color)
        {
            return;
        }

        stone.color = color;
        stone.sprite = oldSprite.Pop();
        stone.spriteSelected = oldSpriteSelected.Pop();;
        stone.Renderer.sprite = stone.sprite;
        stone.UpdateMaterial();

        stone.transform.DOKill(true);
        stone.transform.localScale = Vector3.one;
        stone.transform.DOPunchScale(Vector3.one * -0.25f, 0.2f, 1);
    }

    private void ApplyMultiplierToTile(Tile tile)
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

		if ((boardObject.Flags & BOFlags.Clawed) != 0)
		{
			return;
		}

		if (boardObject.type.IsSpecial())
		{
			return;
		}

		uint currentMultiplier = tile.GetMultiplier();
		// Example: a tile multiplier of 2 and a multiplier of 3 give 2 + 3 - 1 = 4. With a
		// multiplier of 1 the new value equals the current one and nothing changes.
		uint newMultiplier = tile.GetMultiplier() + multiplier - 1;

		if (newMultiplier > currentMultiplier)
		{
			Tile.MultiplyStone(boardObject, newMultiplier, true);
		}
	}

	private void ResetMultiplierOnTile(Tile tile)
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

		if ((boardObject.Flags & BOFlags.Clawed) != 0)
		{
			return;
		}

		if (boardObject.type.IsSpecial())
		{
			return;
		}

		// Passes the amount ApplyMultiplierToTile added as a negative offset, for example -2 when
		// multiplier is 3.
		Tile.ResetMultiplier(boardObject, ((int)multiplier - 1) * -1);
	}
    #region TILE_ITERATOR

    private delegate void TileIterator(Tile tile);

    private void IterateTiles(TileIterator fp)
    {
	    Board board = GameManager.LevelState.board;
        Game.Container.IntPosition p = ((this.parent.Target as Stone).tile.Target as Tile).coord;

        // Tiles are stored column by column, so (i, j) is at i * h + j; on a board 9 tiles high,
        // (2, 3) is index 21.
        int x = p.x;
        int y = p.y;
        int w = board.width;
        int h = board.height;
        int i;
        int j;

        // Visits the left column from y - 1 to y + 1, then the cells below and above in this
        // column, then the right column, skipping cells off the board. A corner tile therefore
        // gets only three neighbours visited.
        i = x - 1;
        if (i > -1 && i < w)
        {
            j = y - 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
            j = y;
            if (y > -1 && y < h)
                fp(board.Tiles[i * h + j]);
            j = y + 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
        }

        i = x;
        if (i > -1 && i < w)
        {
            j = y - 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
            j = y + 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
        }

        i = x + 1;
        if (i > -1 && i < w)
        {
            j = y - 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
            j = y;
            if (y > -1 && y < h)
                fp(board.Tiles[i * h + j]);
            j = y + 1;
            if (j > -1 && j < h)
                fp(board.Tiles[i * h + j]);
        }
    }
    #endregion
}
