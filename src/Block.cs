/*
 * A board obstacle whose level is stored in bits of its BOFlags. Each nearby match lowers the
 * level by one and shows the matching sprite, and the block is removed when the level reaches
 * zero. Awake caches the renderers of the child objects Sprite and AnimSprite and sets flags to
 * Block, and Start shows the sprite for the level bits set by then. The CanMultiply bit marks the
 * block as hit for the current selection, so MatchNear and DestroyBlock act at most once until the
 * board's next selection clears it. Removal triggers the attached SpecialBlock, notifies the board
 * and destroys the object after one second.
 */
using UnityEngine;

public class Block : BoardObject {
	public SpecialBlock special;
	public Sprite[] spritesLevels;
	public string destroyAnimation;

	SpriteRenderer srenderer;
	SpriteRenderer animSprite;

	public Block() {}

	public void Awake()
	{
		Board b = GameManager.LevelState.board;
		// Subscribes on the shared board so every new selection clears CanSelectUnder and the hit mark
		// (CanMultiply) of the last turn.
		b.OnStartedSelection += StartedSelection;

		GameObject go = this.transform.Find ("Sprite").gameObject;
		this.srenderer = go.GetComponent<SpriteRenderer> ();
		go = this.transform.Find ("AnimSprite").gameObject;
		this.animSprite = go.GetComponent<SpriteRenderer> ();
		this.flags = BOFlags.Block;
	}

	public void Start()
	{
		// The level is the BOFlags.Level bits shifted down by LevelShift and indexes
		// spritesLevels, so the array needs an entry for every level used.
		int level = (int)(this.flags & BOFlags.Level) >> (int)BOFlags.LevelShift;

		this.srenderer.sprite = this.spritesLevels [level];
	}

	private void UpdateAssets()
	{
		if (this.special != null)
			this.special.UpdateAssets ();
	}

	public override void Remove(RMFlags flags, int selectedIndex = 0)
	{
		// Immediate removal skips the special block. Any other removal triggers it multiplier + 1
		// times; for example, multiplier 2 gives three calls.
		bool immediate = (flags & RMFlags.Immediately) == RMFlags.Immediately;
		Board b = GameManager.LevelState.board;
		if((this.Flags & BOFlags.Booster) == BOFlags.Booster)
		{
			b.SpreadingBlockDestroyed ();
		}

		if(!immediate)
		{
			for(uint i = this.multiplier + 1, n = 0; n < i; n++)
			{
				this.special.Triggered ();
			}
		}

		if(b.OnObjectDestroyed != null)
			b.OnObjectDestroyed (this);
		// The sprite is cleared at once, but destruction waits one second so the break frames on
		// AnimSprite can play.
		this.srenderer.sprite = null;
		GameObject.Destroy (this.gameObject, 1f);
	}

	public override void MatchNear()
	{
		// A block already hit in this selection ignores further calls, so repeated matches lower
		// it only once per selection.
		if((flags & BOFlags.CanMultiply) == BOFlags.CanMultiply) { return; }
		// A block without a SpecialBlock is never damaged and never gets the hit mark.
		if (!this.special) { return; }
		flags |= BOFlags.CanMultiply;
		int level = (int)(this.flags & BOFlags.Level) >> (int)BOFlags.LevelShift;
		// A block already at level 0 keeps the hit mark but changes no further.
		if (level == 0) { return; }
		level--;
		this.flags &= ~BOFlags.Level;
		// The new level is written back masked to three bits. For example, level 2 becomes 1 and
		// shows spritesLevels[1], while level 1 becomes 0 and the block is removed.
		this.flags |= (BOFlags)((level & 0x7) << (int)BOFlags.LevelShift);
		if(this.destroyAnimation.Length > 0)
		{
			this.PlayAnimation (this.destroyAnimation);
		}
		else
		{
			this.PlayAnimation ("BlockDestroy");
		}
		if(level == 0)
			Remove (RMFlags.None);
		else
			this.srenderer.sprite = this.spritesLevels[level];
	}

	public override void Selected(bool byTouch = false)
	{
	}

	public override void Deselected()
	{
	}

	public override SpriteRenderer Renderer
	{
		get { return srenderer; }
	}

	public override SpriteRenderer SpecialRenderer
	{
		get { return animSprite; }
	}

	public override IslandAssets Assets
	{
		get
		{
			return assets;
		}
		set
		{
			this.assets = value;
			this.UpdateAssets ();
		}
	}

	public override BOFlags Flags
	{
		get
		{
			return flags;
		}
		set
		{
			this.flags = value;
		}
	}

	public override BOFlags1 Flags1
	{
		get
		{
			return flags1;
		}
		set
		{
			this.flags1 = value;
		}
	}

	// Callbacks
	void StartedSelection(Tile tile)
	{
		this.flags = this.flags & (~(BOFlags.CanSelectUnder | BOFlags.CanMultiply));
	}

    /// <summary>
    /// Unlike MatchNear, this removes the block outright whatever its level above zero. It uses the
    /// same once-per-selection hit mark.
    /// </summary>
    public void DestroyBlock()
    {
        if ((flags & BOFlags.CanMultiply) == BOFlags.CanMultiply) { return; }
        if (!this.special) { return; }
        flags |= BOFlags.CanMultiply;
        int level = (int)(this.flags & BOFlags.Level) >> (int)BOFlags.LevelShift;
        if (level == 0) { return; }

        if (this.destroyAnimation.Length > 0)
        {
            this.PlayAnimation(this.destroyAnimation);
        }
        else
        {
            this.PlayAnimation("BlockDestroy");
        }

        Remove(RMFlags.None);
    }

    private void PlayBlockBreakSound()
    {
        // Block and DoubleBlock each have their own break sound, and every other type uses the
        // broken-stone sound.
        if(this.type == StoneType.Block)
        {
            GameManager.Sound.Play(Sound.Game_BoxBreak, true);
        }
        else if (this.type == StoneType.DoubleBlock)
        {
            GameManager.Sound.Play(Sound.Game_BoxBreak_Metal, true);
        }
        else
        {
            GameManager.Sound.Play(Sound.Game_StoneBroken, true);
        }
    }

    // Animations
    private void PlayAnimation(string anim)
	{
		// An animation name other than these four plays neither frames nor sound.
		if (anim.Equals ("BlockDestroy"))
        {
			this.PlayBlockDestroy ();
            PlayBlockBreakSound();
        }
        else if (anim.Equals ("SpiderwebDestroy"))
        {
			this.PlaySpiderWebDestroy ();
            PlayBlockBreakSound();
        }
        else if (anim.Equals ("OgrerockDestroy"))
        {
            this.PlayOgreRockDestroy();
            GameManager.Sound.Play(Sound.Game_StoneBroken, true);
        }
        else if (anim.Equals ("DragoneggDestroy"))
        {
            this.PlayDragoneggDestroy();
            GameManager.Sound.Play(Sound.Game_BoxBreak_Egg, true);

        }
    }

    private void PlayBlockDestroy()
	{
		// Each destroy animation is four sprite names played in order on AnimSprite.
		string[] sprites = {"explosion_block-1", "explosion_block-2", "explosion_block-3", "explosion_block-4"};

		AnimUtil.PlayGenericSpriteAnimation(sprites, animSprite);
	}

	private void PlaySpiderWebDestroy()
	{
		string[] sprites = {"spiderweb-1", "spiderweb-2", "spiderweb-3", "spiderweb-4"};

		AnimUtil.PlayGenericSpriteAnimation(sprites, animSprite);
	}

	private void PlayOgreRockDestroy()
	{
		string[] sprites = {"ogrerock-1", "ogrerock-2", "ogrerock-3", "ogrerock-4"};

		AnimUtil.PlayGenericSpriteAnimation (sprites, animSprite);
	}

	private void PlayDragoneggDestroy()
	{
		string[] sprites = {"dragonegg-1", "dragonegg-2", "dragonegg-3", "dragonegg-4"};

		AnimUtil.PlayGenericSpriteAnimation (sprites, animSprite);
	}
}
