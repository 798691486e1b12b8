/*
 * Runs a board stone's colour, selection, removal animations and material. Removal happens in two
 * steps. Remove marks the stone, fires exploding specials and queues a StoneRemoval. ExecRemove
 * spreads MatchNear to straight neighbours and walls, then shrinks the stone in place or flies it
 * and its multiplied copies to the hero. FlyAnimCompleted reports the stone to the board and
 * returns it to the pool. Selection sets the flags, calls the board's callbacks once per
 * multiplied copy and forwards to the SpecialStone.
 */
using UnityEngine;
using Game.Container;
using System;
using DG.Tweening;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// Stones are the second type of board objects.
/// </summary>
public class Stone : BoardObject
{
    /// <summary>
    /// These are shared by every stone and stay null until LoadStoneMaterials runs.
    /// </summary>
    static Material liveStoneMaterial;
    static Material deadStoneMaterial;
    static Material colorStoneMaterial;
    static int colorPropertyID;

    [BitMask(typeof(StoneColor))]
    public StoneColor color;
    public SpecialStone special;
    public SpriteRenderer srenderer;
    public SpriteRenderer srenderer1;
    public SpriteRenderer srendererAdditive;

    /// <summary>
    /// Set from RMFlags.ByBomb during removal and read by ActivateSpecial to pick the target tile.
    /// </summary>
    private bool destroyedByBomb;

    //################################
    // Static methods
    //################################
    #region Static methods
    public static void LoadStoneMaterials()
    {
        // Must run before any stone is enabled, because OnEnable calls UpdateMaterial, which
        // assigns these materials.
        Stone.liveStoneMaterial = GameManager.GetContent.GetMaterial("StoneMaterial");
        Stone.deadStoneMaterial = GameManager.GetContent.GetMaterial("StoneMaterialDead");
        Stone.colorStoneMaterial = GameManager.GetContent.GetMaterial("ColorStoneMaterial");
        // Caching the ID means SetStoneColor does no string lookup.
        Stone.colorPropertyID = Shader.PropertyToID("_TintColor");
    }
    #endregion

    override public Game.Preset.MovementType MovementType
    {
        get { return Game.Preset.MovementType.Normal; }
    }

    //################################
    // Implements interface
    //################################
    #region Implements interface
    private void UpdateAssets()
    {
    }

    void OnEnable()
    {
        // Resets a pooled stone's renderer. Flags are replaced wholesale and multiplier is zeroed.
        this.srenderer.sortingOrder = 111;
        this.srenderer.sprite = this.sprite;
        this.srenderer.transform.localScale = Vector3.one;
        this.srenderer.transform.localPosition = Vector3.zero;
        this.srenderer.transform.rotation = Quaternion.identity;
        // The SpecialStone on the same object also assigns Flags in its OnEnable, so the final
        // flags depend on which runs last.
        this.flags = BOFlags.Selectable | BOFlags.SelectableAsFirst | BOFlags.CanFall | BOFlags.CanMultiply;
        this.multiplier = 0;
        UpdateMaterial();
    }

    void OnDisable()
    {
        // tile is a weak reference. Clearing the tile's stone slot keeps the board from pointing
        // at a pooled stone.
        if (this.tile == null)
        {
            return;
        }
        if (this.tile.IsAlive)
        {
            Tile matrixTile = this.tile.Target as Tile;
            if (matrixTile != null)
            {
                matrixTile.stone = null;
            }
        }

        this.tile = null;
    }
	#endregion

    //################################
    // Interface section
    //################################
    #region Interface section
    void PlayBlockDestroy(string final = null)
    {
        string[] frames = new string[] { "explosion_block-1", "explosion_block-2", "explosion_block-3", "explosion_block-4" };
        if (final == null)
        {
            // With no final sprite, the renderer is left showing the animation's last frame.
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer);
        }
        else
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer, () =>
            {
                this.SpecialRenderer.sprite = GameManager.GetContent.GetSprite(final);
            });
        }
    }

    void PlayJellyDestroy(string final = null, UnityAction cb = null)
    {
        string[] frames = new string[] { "jelly_explosion-1", "jelly_explosion-2", "jelly_explosion-3", "jelly_explosion-4" };
        if (final == null)
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer, cb);
        }
        else
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer, () =>
            {
                this.SpecialRenderer.sprite = GameManager.GetContent.GetSprite(final);
                // The callback runs after the final sprite is set, and only once the animation
                // ends.
                if (cb != null)
                    cb();
            });
        }
    }

    void PlayMetalDestroy(string final = null)
    {
        string[] frames = new string[] { "metal_explosion-1", "metal_explosion-2", "metal_explosion-3", "metal_explosion-4" };
        if (final == null)
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer);
        }
        else
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer, () =>
            {
                this.SpecialRenderer.sprite = GameManager.GetContent.GetSprite(final);
            });
        }
    }

    void PlayFurDestroy(string final = null)
    {
        string[] frames = new string[] { "fur_explosion-1", "fur_explosion-2", "fur_explosion-3", "fur_explosion-4" };
        if (final == null)
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer);
        }
        else
        {
            AnimUtil.PlayGenericSpriteAnimation(frames, this.SpecialRenderer, () =>
            {
                this.SpecialRenderer.sprite = GameManager.GetContent.GetSprite(final);
            });
        }
    }

    void PlayFlash(float time)
    {
        if (!this.srendererAdditive)
        {
            return;
        }
        this.srendererAdditive.sortingOrder = 140;
        this.srendererAdditive.sortingLayerName = "Stones";
        this.srendererAdditive.sprite = GameManager.GetContent.GetSprite("white_particle");
        // Brightens the stone's colour and lowers alpha by 0.6.
        this.srendererAdditive.color = color.ToColor() + new Color(0.35f, 0.35f, 0.35f, -0.6f);

        // Grows over 0.3 s, then shrinks over the rest of time, so time 1.0 gives 0.3 s up and 0.7
        // s down. The renderer is reset when done.
        DOTween.Sequence()
            .Append(this.srendererAdditive.transform.DOScale(3f, 0.3f).SetEase(Ease.OutQuart))
            .Append(this.srendererAdditive.transform.DOScale(0f, time - 0.3f))
            .OnComplete(() =>
            {
                this.srendererAdditive.transform.localScale = Vector3.one;
                this.srendererAdditive.color = Color.white;
                this.srendererAdditive.sprite = null;
            });
    }

    public override void Remove(RMFlags flags, int selectedIndex = -1)
    {
        bool immediately = (flags & RMFlags.Immediately) != 0;
        bool byBomb = (flags & RMFlags.ByBomb) != 0;
        bool deGhost = (flags & RMFlags.DeGhost) != 0;
        bool deJelly = (flags & RMFlags.DeJelly) != 0;

        // Immediate removal skips marking, animation and the remover queue.
        if (immediately)
        {
            TileGenerator.PutIntoPool(gameObject);
            return;
        }

        // De-ghost and de-jelly removals skip the MarkedForRemove guard and special activation,
        // but are still deselected and queued.
        if (!deGhost && !deJelly)
        {
            // MarkedForRemove makes repeated Remove calls no-ops until OnEnable resets the flags.
            if ((this.Flags & BOFlags.MarkedForRemove) != 0)
            {
                return;
            }
            this.Flags |= BOFlags.MarkedForRemove;
            destroyedByBomb = byBomb;
            Tile matrixTile = this.tile.Target as Tile;

            if (special)
            {
                AnimUtil.PlayRingAnimation(matrixTile.AnimSprite);

                // Only specials whose type DoesExplode fire here, at marking time.
                if (this.type.DoesExplode())
                {
                    ActivateLabel();
                    ActivateSpecial(matrixTile, selectedIndex);
                }
            }
        }
        
        Deselect();
        // The rest of removal is deferred to the board's remover, which receives the same flags
        // and index.
        GameManager.Board.StoneRemover.EnqueueRemove(new StoneRemoval(this, flags, selectedIndex));
    }

    public virtual void ExecRemove(RMFlags flags)
    {
        bool immediately = (flags & RMFlags.Immediately) == RMFlags.Immediately;
        bool byBomb = (flags & RMFlags.ByBomb) == RMFlags.ByBomb;
        bool deGhost = (flags & RMFlags.DeGhost) == RMFlags.DeGhost;
        bool deJelly = (flags & RMFlags.DeJelly) == RMFlags.DeJelly;

        Board board = GameManager.Board;
        Battle battle = GameManager.Battle;

        // Peels one covering layer through MatchNear; the stone is not destroyed.
        if (deGhost || deJelly) {
            MatchNear();
            return;
        }

        // The Destroyed guard lets the destroy path run only once.
        if ((this.Flags & BOFlags.Destroyed) == BOFlags.Destroyed)
        {
            return;
        }
        this.Flags |= BOFlags.Destroyed;

        destroyedByBomb = byBomb;

        if (immediately)
        {
            TileGenerator.PutIntoPool(gameObject);
            return;
        }

        Tile matrixTile = this.tile.Target as Tile;

        // A clawed stone survives: the claw is stripped, Destroyed and MarkedForRemove are cleared
        // so it can be removed again later, and DeClaw is set.
        if ((this.Flags & BOFlags.Clawed) == BOFlags.Clawed)
        {
            this.Flags &= ~(BOFlags.Clawed | BOFlags.Destroyed | BOFlags.MarkedForRemove);
            this.Flags |= BOFlags.DeClaw;
            this.srenderer.sprite = sprite;
            this.PlayMetalDestroy();
            this.Deselect();
            return;
        }
        else
        {
            // Only straight neighbours get MatchNear; diagonals and empty tiles are skipped, and
            // the callback returns true in every case.
            board.IterateSurroundingTilesWithWalls(matrixTile, (t, d) =>
            {
                if (!t || !t.stone)
                    return true;
                if (!d.IsStraight())
                    return true;
                t.stone.MatchNear();
                return true;
            });

            // Each of the four wall slots that holds a wall gets MatchNear too.
            Wall[] walls = board.GetWalls(matrixTile.coord);
            if (walls[0])
            {
                walls[0].MatchNear();
            }
            if (walls[1])
            {
                walls[1].MatchNear();
            }
            if (walls[2])
            {
                walls[2].MatchNear();
            }
            if (walls[3])
            {
                walls[3].MatchNear();
            }
        }
        board.StoneToBeDestroyed(this);

        // If no hero of this colour is active, the stone shrinks for 0.25 s and finishes. A
        // non-exploding special fires 1.25 s later with no tile, so ActivateSpecial falls back to
        // the last selected tile or a null position.
        if (!battle.HasHeroActive(this.color))
        {
            // hero is dead, just blow it up
            Vector3 endScale = new Vector3(0f, 0f, 0f);
            transform.DOScale(endScale, 0.25f).SetEase(Ease.InBack, 1.6f).OnComplete(FlyAnimCompleted);

            if (special && !type.DoesExplode())
            {
                ActivateLabel();
                Utils.DispatchAfter0(GameManager.Board, () => ActivateSpecial(null, -1), 1.25f);
            }
            return;
        }

        float delay = 0;
        
        Vector3 start = this.gameObject.transform.position;

        Vector3 dest = battle.StoneDestination(this.color);

        // Stops the counter's tweens without completing them before the fly starts.
        DOTween.Kill(specialText, false);

        if ((this.Flags & BOFlags.RemoveInPlace) != 0)
        {
            
            // A RemoveInPlaceDelay of 1.0 gives a 0.75 s wait then a 0.25 s shrink. Any delay of
            // 0.25 or less means no wait.
            float sdelay = (special ? special.RemoveInPlaceDelay : 0f);
            float delayScaleToSmallerBeforePop = Mathf.Max(0f, sdelay - 0.25f);
            DOTween.Sequence()
                .AppendInterval(delayScaleToSmallerBeforePop)
                .Append(this.srenderer.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack, 1.6f))
                .AppendCallback(FlyAnimCompleted);
        }
        else
        {
            // do flying animation + special stuff                          
            delay += (special ? special.RemoveFlyingDelay : 0f);

            // animate the multiplied copies of the stone
            if (this.multiplier > 0)
            {
                for (int i = 0; i < this.multiplier; i++)
                {
                    SpriteRenderer cloned = SpriteFromPool(this.gameObject.transform.position);
                    cloned.sprite = this.srenderer.sprite;
                    board.StoneToBeDestroyed(this);
                    specialText.transform.DOPunchScale(Vector3.up * -0.5f, 0.2f, 2, 1).SetDelay(delay);

                    FlyAnim(cloned, start, dest, delay, () => PutSpriteIntoPool(cloned));

                    delay += 0.25f;
                }
            }

            //animate the last stone               
            FlyAnim(this.srenderer, start, dest, delay, () => FlyAnimCompleted());
        }
    }

    public override void MatchNear()
    {
        // A ghosted stone loses one ghost layer, becomes selectable again, and returns before any
        // jelly is handled.
        if ((this.Flags & BOFlags.Ghosted) == BOFlags.Ghosted)
        {
            this.Flags &= ~(BOFlags.Ghosted);
            this.Flags |= BOFlags.Selectable | BOFlags.SelectableAsFirst;
            this.Renderer.sprite = sprite;
            this.PlayMetalDestroy();
            return;
        }

        if ((this.Flags & BOFlags.Jelly) != 0)
        {
            // With count 2, final is "stone_special_jelly1", Jelly is cleared and (2-1)<<27 is
            // OR-ed into Flags. With count 1 the stone becomes selectable, and CanFall is only
            // added after the animation ends. Any other count changes nothing.
            int jellyTurnCount = ((Tile)this.tile.Target).JellyTurns();
            string final = string.Format("stone_special_jelly{0}", jellyTurnCount - 1);
            if (jellyTurnCount == 2)
            {
                this.Flags &= ~(BOFlags.Jelly);
                this.Flags |= (BOFlags)((int)jellyTurnCount - 1 << 27);
                this.PlayJellyDestroy(final);
            }
            else if (jellyTurnCount == 1)
            {
                this.Flags &= ~(BOFlags.Jelly);
                this.Flags |= BOFlags.Selectable | BOFlags.SelectableAsFirst;
                this.PlayJellyDestroy(null, () =>
                {
                    this.Flags |= BOFlags.CanFall;
                });
            }
        }
    }

    SpriteRenderer SpriteFromPool(Vector3 pos)
    {
        // Creates a plain GameObject carrying just a SpriteRenderer; PutSpriteIntoPool destroys
        // it.
        GameObject stoneGo = new GameObject();
        SpriteRenderer stoneSprite = stoneGo.AddComponent<SpriteRenderer>();
        stoneGo.transform.position = pos;
        return stoneSprite;
    }

    void PutSpriteIntoPool(SpriteRenderer renderer)
    {
        GameManager.Board.StoneDestroyed(this);
        Destroy(renderer.gameObject);
    }

    void FlyAnim(SpriteRenderer renderer, Vector3 start, Vector3 dest, float delay, TweenCallback completed)
    {
        GameObject go = renderer.gameObject;
        Transform transf = renderer.transform;

        // Travel speed is 12 units per second: a 6-unit flight takes 0.5 s.
        float duration = ((dest - start).magnitude / 12f);

        //set sorting order for additive and moving animation
        renderer.sortingOrder = 130;
        renderer.sortingLayerName = "Stones";

        go.transform.position = start;
        PlayFlash(duration);

        // Spins once per 1.5 s without end until the move finishes. Every tween uses this stone as
        // its Id, so FlyAnimCompleted's Kill reaches them.
        Tween rotation = transf
            .DOLocalRotate(new Vector3(0, 0, 360), 1.5f, RotateMode.FastBeyond360)
            .SetDelay(delay)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
            .SetId(this);

        DOTween.Sequence()
        .SetDelay(delay)
        .Append(transf.DOScale(1.5f, 0.25f))
        .Append(transf.DOScale(0.5f, duration - 0.25f))
        .SetId(this);

        DOTween.Sequence()
        .SetDelay(delay)
        .AppendCallback(() =>
        {
            // when the flying animation starts
            // update the stone counter
            if (specialText.text.Length > 0)
            {
                // The counter reads "xN": Substring(1) drops the x, so "x3" becomes "x2" and "x1"
                // becomes empty.
                int count = int.Parse(specialText.text.Substring(1)) - 1;
                specialText.text = count == 0 ? string.Empty : string.Format("x{0}", count);
            }
        })
        .Append(transf.DOMove(dest, duration).SetEase(Ease.InBack, 0.1f))
        .SetId(this)
        .OnComplete(() =>
        {
            rotation.Kill();
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            completed();
        });
    }

    void FlyAnimCompleted()
    {
        GameManager.Board.StoneDestroyed(this);
        TileGenerator.PutIntoPool(gameObject);
        // Passing true completes any tweens still tagged with this stone before killing them.
        DOTween.Kill(this, true);
    }

    public override void Selected(bool byTouch = false)
    {
        Board board = GameManager.Board;

        if ((this.Flags & BOFlags.Ghosted) == BOFlags.Ghosted)
        {
            return;
        }

        if (byTouch)
        {
            // Set before the already-selected check, so touching a selected stone still records
            // the touch.
            this.Flags1 |= BOFlags1.SelectedByTouch;
        }

        if ((this.Flags & BOFlags.Selected) == BOFlags.Selected)
        {
            return;
        }
        this.Flags |= BOFlags.Selected;

        if (board.OnTileSelected != null)
        {
            // Multiplier 2 fires the callback three times, once per copy the stone counts as.
            int n = (int)this.multiplier + 1;
            for (int i = 0; i < n; i++)
            {
                board.OnTileSelected((Tile)this.tile.Target);
            }
        }
        Select();

        srenderer.sprite = spriteSelected;

        if (special)
        {
            special.Selected();
        }
    }

    public override void Deselected()
    {
        Board board = GameManager.Board;

        if ((this.Flags & BOFlags.Ghosted) == BOFlags.Ghosted)
        {
            return;
        }
        // An unselected stone returns here, so its special's Deselected is not called.
        if ((this.Flags & BOFlags.Selected) == 0)
        {
            return;
        }
        this.Flags &= ~(BOFlags.Selected);
        this.Flags1 &= ~BOFlags1.SelectedByTouch;

        if (board.OnTileDeselected != null)
        {
            int n = (int)this.multiplier + 1;
            for (int i = 0; i < n; i++)
            {
                board.OnTileDeselected((Tile)this.tile.Target);
            }
        }
        Deselect();

        srenderer.sprite = sprite;

        if (special)
        {
            special.Deselected();
        }
    }

    public void ActivateSpecial(Tile currentTile, int selectedIndex = -1)
    {
        Board board = GameManager.Board;
        Battle battle = GameManager.Battle;
        // A stone removed by a bomb and not touch-selected aims at its own tile; otherwise it aims
        // at the last selected tile. If that is null it uses currentTile, and if both are null it
        // passes IntPosition.Null.
        Tile t = (this.destroyedByBomb && ((Flags1 & BOFlags1.SelectedByTouch) == 0)) ? currentTile : board.LastTileSelected;

        Enemy enemy = battle.GetCurrentEnemy();
        if (enemy != null)
        {
            enemy.PlaySplashAnimation();
        }

        if (t == null)
        {
            t = currentTile;
        }

        this.special.ActivateSpecialStone((t == null ? Game.Container.IntPosition.Null : t.coord), selectedIndex);
        this.special.PlayActivateSound();
    }

	public void ActivateLabel()
	{
		Battle battle = GameManager.Battle;
		Hero hero = battle.GetHeroByColor(this.color);
        // The label shows only when the hero's definition names this stone type as its specialGem.
        if (hero != null && hero.Model.Hero.Definition.specialGem == this.type && this.special != null)
        {
			this.special.ActivateLabel();
		}
	}

    #endregion

    #region Stone material
    public void UpdateMaterial(Hero hero = null)
    {
        // Ghosted stones always use the live material. Otherwise a matching hero picks the dead or
        // live material. Without a battle or hero, a ColorStone gets the colour material and any
        // other type keeps its current one.
        if ((this.flags & BOFlags.Ghosted) != 0)
        {
            this.srenderer.sharedMaterial = Stone.liveStoneMaterial;
            return;
        }

        if (GameManager.Battle != null)
        {
            if (hero == null)
            {
                hero = GameManager.Battle.GetHeroByColor(color);
            }
            if (hero != null)
            {
                this.srenderer.sharedMaterial = hero.IsDead() ? Stone.deadStoneMaterial : Stone.liveStoneMaterial;
                return;
            }
        }

        if (type == StoneType.ColorStone)
        {
            this.srenderer.sharedMaterial = Stone.colorStoneMaterial;
            return;
        }
    }

    public void SetStoneColor(Color color)
    {
        // sharedMaterial is shared, so the tint changes every renderer using that material.
        this.srenderer.sharedMaterial.SetColor(Stone.colorPropertyID, color);
    }

	#endregion

    #region Properties
    public override SpriteRenderer Renderer
    {
        get { return this.srenderer; }
    }

    public override SpriteRenderer SpecialRenderer
    {
        get
        {
            return this.srenderer1;
        }
    }

    public override IslandAssets Assets
    {
        get { return this.assets; }
        set
        {
            this.assets = value;
            // UpdateAssets has no body, so setting Assets only stores the value.
            UpdateAssets();
        }
    }

    public override BOFlags Flags
    {
        get { return this.flags; }
        set
        {
            this.flags = value;
        }
    }

    public override BOFlags1 Flags1
    {
        get { return this.flags1; }
        set { this.flags1 = value; }
    }
    #endregion
}
