/*
 * Runs a Unity match board where the player drags a chain across neighbouring stones that share a
 * colour. Tiles are stored column by column at index x * height + y; FixedUpdate lets stones fall
 * and refills the top row, and Update draws the chain lines and dims stones that can't continue
 * it. Pointer input goes through GetCurrentTile into the selectedTiles and selectedSpecials
 * stacks. Releasing a chain of at least minimumSelection tiles pauses the board and
 * DeselectRoutine removes the stones; UnpauseAfter later resumes play, grows spreading blocks and
 * raises OnCurrentTurnEnded. Two coroutines started by BoardCreated act only while the board is
 * still: one searches for a possible match and shuffles or forces one when none exists, the other
 * shakes that match as a hint. CreateLevel must run first, because the board stays paused from
 * Awake until CreateBoard calls BoardCreated.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Container;

public delegate void StartedSelectionAction(Tile tile);
/// <summary>
/// Raised by StoppedSelection with the number of tiles in the released chain and how many of them
/// report IsStatic; it fires for chains that were too short as well, after they are deselected.
/// </summary>
public delegate void StoppedSelectionAction(int selection, int statics);
public delegate void TileSelectedAction(Tile tile);
public delegate void TileDeselectedAction(Tile tile);
public delegate void StoneToBeDestroyedAction(Stone stone);
public delegate void CurrentTurnEndedAction();
public delegate void ObjectDestroyedAction(BoardObject stone);
public delegate void SpecialStoneCreatedAction(Tile tile);

/// <summary>
/// The game's main logic.
/// </summary>
public class Board : MonoBehaviour
{
    /// <summary>
    /// Set by ResetSelection to whether the chain just cleared held any special stones; being
    /// static, it is one value shared by every Board instance.
    /// </summary>
    public static bool isSpecialAttack = false;

    /// <summary>
    /// The events are plain delegate fields, so each raise site tests for null before invoking;
    /// assigning with = rather than += replaces listeners added earlier.
    /// </summary>
    public StartedSelectionAction OnStartedSelection;
    public StoppedSelectionAction OnStoppedSelection;
    public TileSelectedAction OnTileSelected;
    public TileDeselectedAction OnTileDeselected;
    public StoneToBeDestroyedAction OnStoneToBeDestroyed;
    public CurrentTurnEndedAction OnCurrentTurnEnded;
    public ObjectDestroyedAction OnObjectDestroyed;
    public SpecialStoneCreatedAction OnSpecialStoneCreated;

    /// <summary>
    /// Shared game state taken from GameManager in Awake; gs.match holds the possible match found
    /// by HasMatchesRoutine and gs.hasMatches says whether one exists.
    /// </summary>
    GameState gs = null;
    /// <summary>
    /// End tile of the most recent chain, saved by ResetSelection so LastTileSelected can still
    /// answer after the selection stack is emptied.
    /// </summary>
    Tile _lastTileBackup = null;

    /// <summary>
    /// Copied from the static MINIMUM_SELECTION when the component is constructed; changing the
    /// static afterwards does not affect a board that already exists.
    /// </summary>
    int _minimumSelection = MINIMUM_SELECTION;
    public static int MINIMUM_SELECTION = 3;
    public int width = 0;
    public int height = 0;
    public int levelid = 0;
    public StoneColor colors = StoneColor.Null;

    /// <summary>
    /// The board starts paused and moving; only BoardCreated clears paused, which keeps FixedUpdate
    /// away from boardTiles and the caches until CreateBoard has allocated them.
    /// </summary>
    bool paused = true;
    bool m_BoardInputEnabled = true;
    bool moving = true;

    /// <summary>
    /// Number of stones whose Moving flag is set, kept by SetObjectMoving; FixedUpdate treats the
    /// board as moving while this is above zero.
    /// </summary>
    int stonesMoving = 0;
    /// <summary>
    /// Reset when a chain starts and raised when a spreading block is destroyed or a booster block
    /// is thrown in; any non-zero value makes ProcessSpreadingBlocks skip growth at the end of that
    /// turn.
    /// </summary>
    int spreadingBlocksDestroyed = 0;

    /// <summary>
    /// Seconds since the last chain start or pause change, advanced in Update; ShowHintRoutine only
    /// shows a hint after it passes five.
    /// </summary>
    float lastAction;

    /// <summary>
    /// Level tile descriptions, indexed like boardTiles by x * height + y.
    /// </summary>
    TileInfo[] m_Tiles = null;
    /// <summary>
    /// Playable tiles in column-major order: tile (x, y) is at x * height + y, so on a board of
    /// height 9 the tile (3, 8) is index 27 + 8 = 35.
    /// </summary>
    Tile[] boardTiles = null;

    /// <summary>
    /// Wall objects created by CreateBoard, indexed like the tiles; a wall between two tiles is
    /// filed once, under the lower tile for horizontal walls and the left tile for vertical ones.
    /// </summary>
    Wall[] wallVertical = null;
    Wall[] wallHorizontal = null;

    GameObject tilesFolder;
    GameObject linesFolder;

    /// <summary>
    /// Tiles of the chain being dragged, in selection order; the top of the stack is the tile the
    /// chain currently ends on.
    /// </summary>
    Game.Container.Stack<Tile> selectedTiles;
    /// <summary>
    /// Special stones met along the chain, pushed together with their tiles so they can show
    /// previews and be popped when the chain steps back.
    /// </summary>
    Game.Container.Stack<SpecialStone> selectedSpecials;

    /// <summary>
    /// LineRenderers reused from frame to frame, one per segment of the chain; entries are only
    /// ever added.
    /// </summary>
    List<LineRenderer> lines = new List<LineRenderer>();

    StoneRemover stoneRemover = new StoneRemover();

    BoardOverlay overlay = null;

    PoolSystem<TileParticles> tileParticles;

    public BoardTutorial m_BoardTutorial;

    /// <summary>
    /// Per-tile gravity target from the move pass of FixedUpdate; when still valid, the landing
    /// pass reads it instead of calling NextTileGravity again.
    /// </summary>
    private struct TileCache {
        public Tile tile;
        public bool valid;
    }
    TileCache[] tileCache = null;

    /// <summary>
    /// Per-tile memo for HasStraightPathUp within one fixed step: -1 unknown, 0 blocked, 1 open;
    /// FixedUpdate resets every entry to -1 at its end.
    /// </summary>
    sbyte[] straightPathCache = null;
    
    /// <summary>
    /// Per-tile wall sides written by IsWalled; FixedUpdate resets every entry to (TileSide)(-1) at
    /// the end of each step.
    /// </summary>
    TileSide[] walledCache = null;

    Material lineMaterial = null;

    /// <summary>
    /// Endless tween scrolling the line texture while a chain of two or more tiles is drawn; null
    /// while no chain line is shown.
    /// </summary>
    Tween lineTween = null;
    Tween lineWidthTween = null;

    Material liveStoneMaterial = null;
    Material deadStoneMaterial = null;

    /// <summary>
    /// Width currently applied to the chain lines, animated toward lineWidthTarget by
    /// lineWidthTween via the LineWidth setter.
    /// </summary>
    float lineWidth = 1.0f;
    float lineWidthTarget = 1.0f;

    IslandAssets m_Assets = null;

    public bool hasTouchScreen {
        get {
            return gs.hasTouchScreen;
        }
    }

    public bool hasMatches {
        get {
            return gs.hasMatches;
        }
    }

    public Tile[] Tiles {
        get {
            return boardTiles;
        }
    }

    public int NumTilesSelected {
        get {
            return selectedTiles.Length();
        }
    }

    /// <summary>
    /// Returns the chain's end tile while a chain is being dragged, otherwise the end tile of the
    /// previous chain, and null before any chain has ended.
    /// </summary>
    public Tile LastTileSelected {
        get {
            if (selectedTiles.Length() > 0)
                return selectedTiles.Peek();
            return _lastTileBackup;
        }
    }

    /// <summary>
    /// Exposes the backing array itself; only the first NumTilesSelected entries belong to the
    /// current chain.
    /// </summary>
    public Tile[] SelectedTiles {
        get {
            return selectedTiles.arr;
        }
    }

    /// <summary>
    /// The minimum amount of gems to match.
    /// </summary>
    public int minimumSelection {
        get {
            return _minimumSelection;
        }
        // A new size drops the known possible match and gives gs.match a fresh stack of that
        // capacity, so the next HasMatchesRoutine pass searches again.
        set {
            _minimumSelection = value;
            gs.hasMatches = false;
            gs.match = new Game.Container.Stack<Tile>(_minimumSelection);
        }
    }

    public float LineWidth {
        get { return lineWidth; }
        // Returns early only when the shown width already equals the value; otherwise any running
        // width tween is killed, so two tweens never write lineWidth, and a new one-second tween
        // starts from the current width.
        set {
            if (lineWidth == value)
                return;
            lineWidthTarget = value;
            if (lineWidthTween != null)
                lineWidthTween.Kill();
            lineWidthTween = DOTween.To(() => lineWidth, (w) => lineWidth = w, lineWidthTarget, 1);
        }
    }

    public StoneRemover StoneRemover {
        get {
            return stoneRemover;
        }
    }

    public bool Paused {
        get {
            return paused;
        }
    }

    public bool BoardInputEnabled {
        get { return m_BoardInputEnabled; }
        set { m_BoardInputEnabled = value; }
    }

    public BoardOverlay Overlay {
        get {
            return overlay;
        }
    }

    public bool Moving {
        get {
            return moving;
        }
    }
    /// <summary>
    /// Called when a spreading block is destroyed; the non-zero count stops ProcessSpreadingBlocks
    /// from growing blocks this turn.
    /// </summary>
    public void SpreadingBlockDestroyed() { spreadingBlocksDestroyed++; }

    /// <summary>
    /// Assets that have already been loaded beforehand
    /// and will be used to generate board objects from.
    /// </summary>
    /// <value>The assets.</value>
    public IslandAssets Assets {
        // Must be set before CreateLevel, which passes these assets to TileGenerator.Init and to
        // every tile it builds.
        set { m_Assets = value; }
    }
    //
    // Methods
    //
    /// <summary>
    /// Called before the first frame update; saving the GameState, preparing 
    /// the GameState and centering the camera.
    /// </summary>
    void Awake()
    {
        // Builds a pool of particle effects used by AnimateLineBomb and AnimateAroundBomb; the
        // prototype is moved under a new child of the board and the pool is created with a size
        // argument of 5.
        lastAction = 0.0f;
        var particlePrototype = GameManager.GetContent.GetItem<TileParticles>("TileParticles");
        var particleFolder = new GameObject("TileParticles").transform;
        particleFolder.SetParent(transform, false);
        particlePrototype.transform.SetParent(particleFolder);
        tileParticles = new PoolSystem<TileParticles>(particlePrototype, 5, particleFolder);


        // Resets the shared hint state so a match left over from an earlier board is not reused;
        // the stack capacity follows minimumSelection.
        gs = GameManager.GameState;
        gs.hasMatches = false;
        gs.match = new Game.Container.Stack<Tile>(minimumSelection);
        moving = true;
        paused = true;

        // The overlay is looked up in the scene rather than created; SetPaused and PositionBoard
        // use it without testing for null, so a BoardOverlay must be present.
        overlay = FindObjectOfType<BoardOverlay>();
        
        // PositionBoard reruns whenever the camera reports a resolution change; OnDestroy removes
        // the listener again.
        GameManager.MainCamera.AddResolutionListener(PositionBoard);

    }

    /// <summary>
    /// Undoes what Awake and play set up: brightens the overlay if it still exists, removes the
    /// resolution listener and destroys any running tutorial.
    /// </summary>
    void OnDestroy()
    {
        if (overlay != null)
            overlay.Brighten();
        GameManager.MainCamera.RemoveResolutionListener(PositionBoard);
        if (m_BoardTutorial != null)
            m_BoardTutorial.Destroy();
    }

    /// <summary>
    /// FixedUpdate is called every fixed framerate frame, if the MonoBehaviour is enabled.
    /// This is where all game logic is happening. Procedure:
    /// 1. Retreive input from device
    /// 2. Spawn new stones at the top of the board if there are any free tiles
    /// 3. For every tile: If it has a stone falling, try to move it down. 
    /// 4. Invalidate the cache for tiles where stones couldn't fall down
    /// 5. Check if a stone has finished its falling animation
    /// 6. Clear the straightPathCache
    /// </summary>
    void FixedUpdate()
    {
        // While paused nothing falls or refills, and the path and wall caches keep their last
        // values until the next unpaused step.
        if (paused)
            return;

        // Input runs before gravity; the control methods return at once while the moving flag left
        // by the previous step is set.
        if (m_BoardInputEnabled) {
            if (hasTouchScreen) {
                TouchControls();
            } else
                DesktopControls();
        }

        // Set before the passes so anything reading Moving during the step sees true; the real
        // value is computed after the landing pass.
        moving = true;

        // 2. Spawn new stones
        SpawnStones();

        // 3. Move stones down
        int i = 0;
        int tiles;
        int movings = 0;
        tiles = boardTiles.Length;

        Tile possibleDest, fromNext;

        // Move pass over column-major order, each column bottom to top. A stone moving straight
        // down or to the left column lands on an index already passed; one moving to the right
        // column is visited again later, but MoveStone rejects it because it is now flagged
        // Moving.
        for (; i < tiles; ++i)
        {
            // Tiles with nothing falling get no cached target; the landing pass skips them as
            // well.
            if (!boardTiles[i].HasFallingStoneOrBlock())
            {
                tileCache[i].valid = false;
                continue;
            }

            possibleDest = tileCache[i].tile = NextTileGravity(boardTiles[i]);
            tileCache[i].valid = true;

            // A stone moves only when a target exists, differs from its own tile and MoveStone
            // accepts it; a moved stone's cached target is invalidated because it was computed for
            // its old tile.
            if (possibleDest != null && possibleDest != boardTiles[i] && MoveStone(boardTiles[i], possibleDest))
            {
                movings++;
                tileCache[i].valid = false;
            }
        }

        // 4. Spawn new stones
        SpawnStones();

        // 5. Check if a stone has finished its falling animation
        i = 0;
        tiles = boardTiles.Length;

        // Landing pass: a falling stone stops its fall animation once it is not in flight and has
        // nowhere further to go, either because it is on the bottom row or because NextTileGravity
        // finds no target; while the stone in its target tile is still in flight, the check waits.
        for (; i < tiles; ++i)
        {
            Tile boardTile = boardTiles[i];
            if (!boardTile.HasFallingStoneOrBlock())
                continue;
            // Tile directly below; null on the bottom row, where NextTileGravity also returns
            // null, so a stone that stopped moving there ends its fall.
            possibleDest = GetTile(boardTile.coord.x, boardTile.coord.y - 1);
            if (!boardTile || !boardTile.stone || ObjectMoving(boardTile.stone))
                continue;
            if (tileCache[i].valid)
                fromNext = tileCache[i].tile;
            else
                fromNext = NextTileGravity(boardTile);
            if (fromNext && fromNext.stone && ObjectMoving(fromNext.stone))
                continue;
            if (!possibleDest || !fromNext)
                AnimTriggerEnd(boardTile);
        }

        // The board counts as moving while any stone changed tile this step or any stone is still
        // sliding; input and both watcher coroutines wait on this flag.
        moving = (movings > 0) || (stonesMoving > 0);

        i = 0;
        tiles = boardTiles.Length;

        // Path and wall results only describe this step's layout, so every entry is wiped before
        // the next step.
        for (; i < tiles; ++i) {
            // 6. Clean the straightPathCache
            straightPathCache[i] = -1;
            walledCache[i] = (TileSide)(-1);
        }
    }

    /// <summary>
    /// Runs every rendered frame, separate from the fixed step: advances the idle timer, calls the
    /// StoneRemover's per-frame update with this board, and redraws the chain and the dimming.
    /// </summary>
    void Update() {
        lastAction += Time.deltaTime;
        stoneRemover.Update(this);
        DrawSelection();
        DrawFadeOut();
    }

    /// <summary>
    /// Spawns stones in the top row.
    /// </summary>
    void SpawnStones()
    {
        // Every column whose top tile is empty gets a new random stone, placed one tile height
        // above the board and slid down; the tile owns the stone at once, so board logic treats it
        // as placed while it animates.
        for(int k = 0, n = width; k < n; ++k) {
            // The top tiles are regularly arrayed at indices height - 1 + height * k with k in [0..n].
            Tile t = boardTiles[height - 1 + (height * k)];
            if(t.stone)
                continue;
            Vector3 pos = t.transform.position;
            pos.y += Config.TileSizeY;
            t.stone = TileGenerator.NewRandomStone(t, pos, colors);
            AnimTriggerStart(t.stone);
            // The Moving flag keeps MoveStone from touching the new stone until the slide's finish
            // callback clears it and decrements stonesMoving.
            SetObjectMoving(t.stone, true);
            StartCoroutine(MoveStoneRoutine(t.stone, t.transform.position, (stone) => { SetObjectMoving(stone, false); }));
        }

    }

    /// <summary>
    /// Returns if the board is paused.
    /// </summary>
    /// <returns>Whether the board is paused.</returns>
    public bool IsPaused()
    {
        return paused;
    }

    /// <summary>
    /// Draws a line between p1 and p2 with a certain width. Used only to draw the lines while having gizmos, not UI lines.
    /// </summary>
    /// <param name="p1">P1.</param>
    /// <param name="p2">P2.</param>
    /// <param name="width">Width.</param>
    public static void DrawLine(Vector3 p1, Vector3 p2, float width)
    {
        // The width becomes a count of one-pixel gizmo lines; a width rounding up to 1 draws the
        // plain segment.
        int count = Mathf.CeilToInt(width);
        if (count == 1)
            Gizmos.DrawLine(p1, p2);
        else
        {
            Camera c = Camera.current;
            if (c == null)
            {
                return;
            }
            // The offset axis is perpendicular to both the segment and the direction to the scene
            // camera, so the copies spread sideways on screen.
            Vector3 v1 = (p2 - p1).normalized;
            Vector3 v2 = (c.transform.position - p1).normalized;
            Vector3 n = Vector3.Cross(v1, v2);
            for (int i = 0; i < count; i++)
            {
                // Offsets run evenly from -0.5/width to +0.5/width times n; for width 10 the ten
                // copies sit from -0.05n to +0.05n.
                Vector3 o = n * (((float)i / ((float)count - 1.0f) - .5f) / width);
                Gizmos.DrawLine(p1 + o, p2 + o);
            }
        }
    }

    /// <summary>
    /// Draws the chain as one LineRenderer per pair of consecutive selected tiles, with texture
    /// speed and width stepping up at the Config combo thresholds and colour shifting toward each
    /// stone's hero colour as the chain grows.
    /// </summary>
    void DrawSelection()
    {
        Vector3 a, b;
        LineRenderer line;

        // Adds line objects from content when the chain has more tiles than there are lines; new
        // lines are parented under linesFolder and drawn on the Stones sorting layer at order 110.
        if (selectedTiles.ptr > lines.Count)
        {
            GameObject line_prefab;
            for (int l = 0, m = (selectedTiles.ptr - lines.Count - 1); l < m; ++l)
            {
                line_prefab = GameManager.GetContent.GetItem("Line");
                line_prefab.transform.SetParent(linesFolder.transform);
                line = line_prefab.GetComponent<LineRenderer>();
                line.sortingLayerName = "Stones";
                line.sortingOrder = 110;
                lines.Add(line);
            }
        }

        // A chain line needs at least two tiles, that is one segment.
        if (selectedTiles.ptr - 1 > 0)
        {
            // The first line's shared material is animated, so every line using that material
            // scrolls in step.
            if (lineMaterial == null)
            {
                lineMaterial = lines[0].sharedMaterial;
            }
            if (lineTween == null)
            {
                lineMaterial.mainTextureOffset = Vector2.zero;
                // Scrolls the texture offset by one unit per second in an endless linear loop; the
                // tiers below raise its timeScale.
                lineTween = lineMaterial.DOOffset(-Vector2.right, 1).SetLoops(-1).SetEase(Ease.Linear);
            }
            // Tiers by chain length: below ComboNice, below ComboAwesome, below ComboEpic, and
            // anything longer, each scrolling faster and drawing wider than the one before.
            if (selectedTiles.ptr < Config.ComboNice)
            {
                lineTween.timeScale = 1.75f;
                LineWidth = 1.8f;
            }
            else if (selectedTiles.ptr < Config.ComboAwesome)
            {
                lineTween.timeScale = 2.0f;
                LineWidth = 2.2f;
            }
            else if (selectedTiles.ptr < Config.ComboEpic)
            {
                lineTween.timeScale = 2.25f;
                LineWidth = 2.5f;
            }
            else
            {
                lineTween.timeScale = 2.5f;
                LineWidth = 2.75f;
            }
        }
        else if (lineTween != null)
        {
            // When the chain shrinks to one tile or none, the scroll and width tweens stop and the
            // width snaps back to 1 without animation.
            lineTween.Kill();
            lineTween = null;
            lineWidthTween.Kill();
            lineWidth = 1.0f;
        }
        // Disable all
        for (int i = 0, tiles = lines.Count; i < tiles; ++i)
            lines[i].enabled = false;

        // Colour strength grows with chain length and saturates at eight tiles: four selected
        // tiles give 0.5, so segments sit halfway between normal and hero colour.
        float strength = Mathf.Min(1.0f, selectedTiles.ptr / 8.0f);
        for (int i = 0, tiles = selectedTiles.ptr - 1; i < tiles; ++i)
        {
            line = lines[i];
            a = selectedTiles.arr[i].transform.position;
            b = selectedTiles.arr[i + 1].transform.position;
            // Both ends of each segment are placed at z = -1 whatever depth the tiles have.
            a.z = b.z = -1;
            line.widthMultiplier = LineWidth;
            // Only the start colour is set, taken from the segment's first tile.
            line.startColor = Color.Lerp(selectedTiles.arr[i].GetColor().ToColor(), selectedTiles.arr[i].GetColor().ToHeroColor(), strength);
            line.SetPosition(0, a);
            line.SetPosition(1, b);
            line.enabled = true;
        }
    }

    /// <summary>
    /// Sets every stone to full or half alpha depending on whether it could continue the current
    /// chain; the colour mask decides which coloured stones stay bright.
    /// </summary>
    void DrawFadeOut()
    {
        int i, tiles;

        Color hint = new Color(1, 1, 1, 0.5f);
        Color white = new Color(1, 1, 1, 1);

        StoneColor flags = StoneColor.Blue | StoneColor.Green | StoneColor.Red | StoneColor.Yellow | StoneColor.Purple | StoneColor.Orange;
        int selectedTilesLength = selectedTiles.Length();

        // During a chain the mask is the colour of the end tile, so a multi-colour end stone keeps
        // every colour it carries bright. With no chain the mask is all six colours, so stones of
        // those colours and colourless stones show at full alpha.
        if (selectedTilesLength > 0)
            flags = selectedTiles.arr[selectedTiles.Length() - 1].GetColor();

        for (i = 0, tiles = boardTiles.Length; i < tiles; i++)
        {
            SpriteRenderer objRenderer = boardTiles[i].GetStoneRenderer();

            if (objRenderer)
            {
                // Order matters: selected stones always stay bright, colourless stones dim only
                // during a chain, and ghosted stones of a matching colour are dimmed during a
                // chain as well.
                if (boardTiles[i].IsSelected())
                {
                    objRenderer.color = white;
                }
                else if (boardTiles[i].GetColor() == StoneColor.Null)
                {
                    if (selectedTilesLength > 0)
                        objRenderer.color = hint;
                    else
                        objRenderer.color = white;
                }
                else if ((boardTiles[i].GetColor() & flags) > 0)
                {
                    if (boardTiles[i].IsGhosted() && selectedTilesLength > 0)
                        objRenderer.color = hint;
                    else
                        objRenderer.color = white;
                }
                else
                    objRenderer.color = hint;
            }
        }
    }

    /// <summary>
    /// Editor view of the possible match found by HasMatchesRoutine, drawn as thick yellow gizmo
    /// lines when it is long enough.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (gs.hasMatches && gs.match.Length() >= minimumSelection)
            DrawMatch(gs.match, 0.2f);
    }

    void DrawMatch(Game.Container.Stack<Tile> match, float pixelOffset = 0.0f)
    {
        int i, tiles;
        // Every segment is shifted by half the offset in x and the full offset in y; the 0.2 used
        // by OnDrawGizmos gives (0.1, 0.2).
        Vector3 pixelVec = new Vector3(pixelOffset / 2.0f, pixelOffset, 0);
        for (i = 0, tiles = match.Length() - 1; i < tiles; ++i)
        {

            Tile a, b;
            a = match.arr[i];
            b = match.arr[i + 1];
            DrawLine(a.transform.position + pixelVec, b.transform.position + pixelVec, 10);
        }
    }

    /// <summary>
    /// Resets the position of the board taken off hold.
    /// </summary>
    void ResetBoardSprites()
    {
        // Snaps every stone back onto its tile's origin, dropping any offset left by an animation.
        for (int i = 0, tiles = boardTiles.Length; i < tiles; ++i)
        {
            Tile tile = boardTiles[i];
            if (tile.HasStone())
                tile.stone.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Depth-first search that extends match from tile with neighbours of a compatible colour and
    /// returns true once match holds target tiles. Each candidate is tagged MatchLevel = level + 1;
    /// a failed candidate at that depth is popped before the next is pushed, and once a deeper tile
    /// sits on top the search keeps that chain and stops. With target -1 the length never equals
    /// the target, so the search ends only when candidates run out and leaves the chain it found in
    /// match.
    /// </summary>
    private bool DetectSingleMatch(Tile tile, Game.Container.Stack<Tile> match, int target, int level, List<Game.Container.Stack<Tile>> forbidden = null, bool trace = false)
    {
        bool success = false;

        if(trace)
            Debug.Log(level + " - DetectSingleMatch: testing " + tile.ToString());

        // Guard against a depth already equal to the target; levels start at 0, so a target of -1
        // never triggers it.
        if (level == target)
        {
            if (trace)
                Debug.Log(level + " - DetectSingleMatch: stop " + tile.ToString() + " : target level reached.");
            return false;
        }

        // A chain whose first tile may not start a selection is rejected at once.
        if(match.Length() > 0 && !match.arr[0].IsSelectableAsFirst()) {
            if(trace)
                Debug.Log(level + " - DetectSingleMatch: stop " + tile.ToString() + " : first stone is not selectable.");
            return false;
        }

        // Blocks can neither join a chain nor be searched through.
        if (tile.HasBlock())
        {
            if (trace)
                Debug.Log(level + " - DetectSingleMatch: stop " + tile.ToString() + " : is block.");
            return false;
        }

        Stone stone = (Stone)tile.stone;

        // If the match stack is empty, compare our colors to the tile's color
        // If we already pushed stones, compare color to these stones
        Stone matchStone = match.Length() > 0 ? (Stone)match.arr[0].stone : stone;

        // Candidates are compared by bit AND with the chain's first stone, so a stone whose colour
        // shares any bit with that colour qualifies.
        StoneColor initialMatchColor = matchStone.color;
        if(trace)
            Debug.Log(level + " - DetectSingleMatch: Search arround " + tile.ToString() + " to get a " + initialMatchColor.ToString() + "-compatible stone.");
        // Neighbours arrive in IterateSurroundingTiles order and are skipped when a wall blocks
        // the step or they sit in a stack of forbidden; the lambda returns true to try the next
        // neighbour and false to stop.
        IterateSurroundingAvailableTilesWithWalls(tile, forbidden, (t, dir) => {

            if(trace)
                Debug.Log(level + " - DSM-SubAction: testing " + t.ToString());

            // A tile already in the chain can't be used twice.
            if (TileStackContains(match, t))
            {
                if (trace)
                    Debug.Log(level + " - DSM-SubAction: stop " + t.ToString() + " : already parsed");
                return true;
            }

            if (!t.HasStone())
            {
                if (trace)
                    Debug.Log(level + " - DSM-SubAction: stop " + t.ToString() + " : no stones");
                return true;
            }

            if (!t.IsSelectable())
            {
                if (trace)
                    Debug.Log(level + " - DSM-SubAction: stop " + t.ToString() + " : not selectable");
                return true;
            }

            // A converter can't join a chain that already holds a stone flagged Special.
            if(TileStackContainsFlags(match, BOFlags.Special) && t.HasStoneOfType(StoneType.Converter)) {
                if(trace)
                    Debug.Log(level + " - DSM-SubAction: stop " + t.ToString() + " : Special Converter");
                return true;
            }

            if(trace)
                Debug.Log(level + " - DSM-SubAction: " + t.ToString() + " passed first filter");


            stone = (Stone)t.stone;

            // Compare the color
            if ((initialMatchColor & stone.color) != 0)
            {
                // This tile is a candidate and belongs on the next matchlevel
                t.MatchLevel = level + 1;
                // If a previous candidate at this depth failed, it is still on top with this
                // level; popping it lets the new candidate take its place.
                if (match.Peek().MatchLevel == level + 1)
                    match.Pop();

                match.Push(t);
                // Reaching the target length ends the search with success; otherwise the candidate
                // becomes the new end and the search recurses one level deeper.
                if (match.Length() == target)
                {
                    success = true;
                }
                else
                {
                    if (trace)
                        Debug.Log(level + " - DSM-SubAction: " + t.ToString() + " allows to recurse with it...");
                    // There is one obstacle left to make a match, recurse back one more level
                    success = DetectSingleMatch(t, match, target, level + 1, forbidden, trace);
                }
                // When a deeper tile now sits on top, the deeper call left its chain in place, so
                // no more neighbours are tried at this level; success set by the deeper call is
                // still returned.
                if (match.Peek().MatchLevel != level + 1)
                    return false;
                // Don't iterate over the rest of the stones arround if a match was found
                return !success;
            }
            if (trace)
                Debug.Log(level + " - DSM-SubAction: " + t.ToString() + " does not match color (" + stone.color.ToString() + "/" + initialMatchColor + ").");
            // Keep testing the other stones
            return true;
        }, trace);
        return success;
    }

    /// <summary>
    /// Tries each tile that holds a selectable stone allowed to start a chain, in board order, and
    /// returns true at the first from which DetectSingleMatch builds minimumSelection tiles,
    /// leaving that chain in match. With minimumSelection 3, the start, one neighbour and one
    /// neighbour of that neighbour are enough.
    /// </summary>
    public bool FindMatch(Tile[] tiles, Game.Container.Stack<Tile> match, bool trace=false)
    {
        if(trace)
            Debug.Log("FindMatch: START ----------------------------");
        for (int i = 0, n = tiles.Length; i < n; ++i)
        {
            Tile t = tiles[i];
            if(trace)
                Debug.Log("FindMatch: testing " + t.ToString());
            if (!t.stone)
                continue;
            if (!t.IsSelectable())
                continue;
            if (!t.IsSelectableAsFirst()) {
                continue;
            }

            if (trace)
                Debug.Log("FindMatch: Try matching with " + t.ToString());
            match.Reset();
            match.Push(t);
            t.MatchLevel = 0;
            if (DetectSingleMatch(t, match, minimumSelection, 0, null, trace))
            {
                if(trace)
                    Debug.Log("FindMatch: END : TRUE ----------------------------");
                return true;
            }
            if (trace)
                Debug.Log("FindMatch: NO MATCH, continue...");
        }
        if(trace)
            Debug.Log("FindMatch: END : FALSE ----------------------------");
        return false;
    }

    /// <summary>
    /// Runs an unbounded DetectSingleMatch from each selectable stone and copies the longest chain
    /// seen into match, keeping the earlier start on ties; returns whether that chain reaches
    /// minimumSelection.
    /// </summary>
    bool FindLongestMatch(Tile[] tiles, Game.Container.Stack<Tile> match)
    {
        int i, n;
        Tile t;

        // Scratch stack sized to the whole board, allocated on every call.
        Game.Container.Stack<Tile> test = new Game.Container.Stack<Tile>(tiles.Length);

        match.Reset();

        for (i = 0, n = tiles.Length; i < n; i++)
        {
            t = tiles[i];

            if (!t.stone)
                continue;

            if (!t.IsSelectable())
                continue;

            test.Reset();
            test.Push(t);
            t.MatchLevel = 0;
            DetectSingleMatch(t, test, -1, 0);
            if (test.Length() > match.Length())
                match.CopyFrom(test);
        }

        return match.Length() >= minimumSelection;
    }

    /// <summary>
    /// Collects separate chains: each start tile not already in an earlier chain searches with the
    /// earlier chains as forbidden tiles, and chains of at least minLength are stored. Shorter
    /// chains are dropped and their tiles stay open to later starts.
    /// </summary>
    public List<Game.Container.Stack<Tile>> FindMatchLists(Tile[] tiles, int minLength = 3)
    {
        int i, tilesamount;
        int cpt = 0;
        Tile t;

        List<Game.Container.Stack<Tile>> matches = new List<Game.Container.Stack<Tile>>();

        Game.Container.Stack<Tile> test = new Game.Container.Stack<Tile>(tiles.Length);

        for (i = 0, tilesamount = tiles.Length; i < tilesamount; i++)
        {
            t = tiles[i];

            if (!t.stone)
                continue;

            if (!t.IsSelectable())
                continue;

            if (!t.IsSelectableAsFirst()) {
                continue;
            }

            if(AlreadyListed(t, matches))
                    continue;

            test.Reset();
            test.Push(t);
            t.MatchLevel = 0;

            DetectSingleMatch(t, test, -1, 0, matches);

            if (test.Length() >= minLength)
            {
                cpt++;
                // A copy is stored because test is reset and reused for the next start tile.
                Game.Container.Stack<Tile> newMatches = new Game.Container.Stack<Tile>(test.Length());
                newMatches.CopyFrom(test);
                matches.Add(newMatches);
            }
        }

        return matches;
    }

    /// <summary>
    /// True when any stack in matches contains tile; a null list means nothing is listed.
    /// </summary>
    bool AlreadyListed(Tile tile, List<Game.Container.Stack<Tile>> matches)
    {
        if (matches == null)
            return false;
        int idx = matches.FindIndex(x => TileStackContains(x, tile));
        return idx > -1;
    }

    /// <summary>
    /// Lists tiles holding a stone of the given colour whose stone flags share at least one bit
    /// with the mask passed as exclude.
    /// </summary>
    public List<Tile> GetTilesOfColor(StoneColor color, BOFlags exclude = (BOFlags)0) {
        int i, n;
        Tile t;
        List<Tile> res = new List<Tile>();
        for (i = 0, n = boardTiles.Length; i < n; ++i) {
            t = boardTiles[i];
            if(!t.HasStoneOfColor(color))
                continue;
            if((t.stone.Flags & exclude) != 0)
                res.Add(t);
        }
        return res;
    }

    /// <summary>
    /// First rescue step of CreateMatch: finds a start tile of the colour that can fall, may begin
    /// a chain and has one same-coloured neighbour. A further neighbour of that start then gets a
    /// stone of the colour, either by swapping in an existing stone from elsewhere (create false)
    /// or by replacing its stone with a new normal one (create true). The scan stops at the first
    /// success.
    /// </summary>
    private bool TryPairMatch(StoneColor color, Tile[] tiles, Game.Container.Stack<Tile> match, bool create) {
        bool success = false;

        for(int i = 0, n = tiles.Length; !success && i < n ; ++i) {
            Tile a = tiles[i];
            if(!a.HasStone())
                continue;
            if(!a.IsSelectableAsFirst())
                continue;
            if(!a.CanFall())
                continue;
            Stone s1 = (Stone)a.stone;
            if((s1.color & color) == 0)
                continue;

            match.Reset();
            match.Push(a);
            a.MatchLevel = 0;
            // The pair target of 2 only asks for one same-coloured neighbour of a.
            if(DetectSingleMatch(a, match, 2, 0)) {

                IterateSurroundingTilesWithWalls(a, (t, d) => {
                    if(TileStackContains(match, t))
                        return true;

                    if(!t.HasStone())
                        return true;

                    // The candidate list is rebuilt for each neighbour, and the scan picks the
                    // first tile of the colour that is not already in the pair.
                    List<Tile> tilesWithColor = GetTilesOfColor(color, (BOFlags)0);
                    int j = 0;
                    for(int m = tilesWithColor.Count; j < m; ++j) {
                        if(!TileStackContains(match, tilesWithColor[j]))
                            break;
                    }
                    // Without create, running out of spare tiles of the colour stops the neighbour
                    // loop.
                    if(j == tilesWithColor.Count && !create)
                        return false;
                    if(create) {
                        // Special stones are never overwritten; the next neighbour is tried
                        // instead.
                        if(t.IsSpecial())
                            return true;
                        t.stone.Remove(RMFlags.Immediately);
                        t.stone = TileGenerator.NewStone(t, StoneType.Normal, color, colors, (BOFlags)0);
                    }
                    else
                        SwapStones(t, tilesWithColor[j], false);

                    // One filled neighbour is enough: success ends both the neighbour loop and the
                    // outer scan.
                    success = true;
                    return false;
                });
            }
        }
        return success;
    }

    /// <summary>
    /// Second rescue step: for each listed tile of the colour, swaps a second tile of that colour
    /// into a free neighbour and a third into a neighbour of that neighbour, so the three form a
    /// chain. Partners are taken cyclically from the list: with five tiles and i = 4 they are
    /// colored[0] and colored[1].
    /// </summary>
    private bool TryMovingMatch(StoneColor color, Tile[] tiles, Game.Container.Stack<Tile> match) {

        Tile pick;
        bool success = false;
        List<Tile> colored = GetTilesOfColor(color, BOFlags.CanFall);

        for(int i = 0, n = colored.Count; !success && i < n ; ++i) {
            Tile a = colored[i];
            match.Reset();
            match.Push(a);

            IterateSurroundingTilesWithWalls(a, (t,d) => {
                if(TileStackContains(match, t))
                    return true;

                if(!t.HasStone())
                    return true;

                if(!t.CanFall())
                    return true;

                if(TileStackContainsFlags(match, BOFlags.Special) && t.HasStoneOfType(StoneType.Converter)) {
                    return true;
                }

                // After the swap t holds the partner's stone, so the chain continues from t.
                pick = colored[(i + 1) % n];
                SwapStones(pick, t, false);

                match.Push(pick);
                // Next matchpoint.
                IterateSurroundingTilesWithWalls(t, (t1, d1) => {
                    if(TileStackContains(match, t1))
                        return true;
                    if(!t1.HasStone())
                        return true;
                    if(!t1.CanFall())
                        return true;
                    if(TileStackContainsFlags(match, BOFlags.Special) && t.HasStoneOfType(StoneType.Converter)) {
                        return true;
                    }

                    pick = colored[(i + 2) % n];
                    SwapStones(pick, t1, false);
                    match.Push(pick);
                    success = true;
                    return false;
                });

                // Other neighbours of a are tried only while no third stone was placed; a swap
                // already made into t stays in place.
                return !success;
            });
        }

        return success;
    }

    /// <summary>
    /// Fourth rescue step: starting from the first tile with a stone, repaints one neighbour and
    /// one neighbour of that neighbour to the start's colour by replacing their stones with new
    /// normal stones, skipping special stones.
    /// </summary>
    private bool MagicMatch(Tile[] tiles, Game.Container.Stack<Tile> match) {
        bool success = false;

        for(int i = 0, n = tiles.Length; !success && i < n ; ++i) {
            Tile a = tiles[i];
            if(!a.HasStone())
                continue;

            match.Reset();
            match.Push(a);
            StoneColor color = ((Stone)a.stone).color;
            IterateSurroundingTilesWithWalls(a, (t, d) => {
                if(TileStackContains(match, t))
                    return true;

                if(!t.HasStone())
                    return true;

                if(t.IsSpecial())
                    return true;

                t.stone.Remove(RMFlags.Immediately);
                t.stone = TileGenerator.NewStone(t, StoneType.Normal, color, colors, (BOFlags)0);

                match.Push(t);

                // Next matchpoint.
                IterateSurroundingTilesWithWalls(t, (t1, d1) => {
                    if(TileStackContains(match, t1))
                        return true;
                    if(!t1.HasStone())
                        return true;
                    if(t1.IsSpecial())
                        return true;

                    t1.stone.Remove(RMFlags.Immediately);
                    t1.stone = TileGenerator.NewStone(t1, StoneType.Normal, color, colors, (BOFlags)0);


                    match.Push(t1);
                    success = true;
                    return false;
                });
                return !success;
            });
        }
        return success;
    }

    /// <summary>
    /// Try removing a Block in place of a normal Match.
    /// </summary>
    private bool TryRemovingBlocks(Tile[] tiles, Game.Container.Stack<Tile> match) {
        // Scans rows from the top down and columns left to right within a row, removes the first
        // block of type Block, DoubleBlock, SpreadingBlock or FallingBlock and reports true; other
        // block types stay.
        int i, n;
        int h = height - 1;
        for(; h > -1; --h) {
            for(i = 0, n = width; i < n; ++i) {
                // Index x * height + h walks across one row.
                Tile t = tiles[i * height + h];
                if(t.HasBlock()) {
                    if(t.stone.type == StoneType.Block
                        || t.stone.type == StoneType.DoubleBlock
                        || t.stone.type == StoneType.SpreadingBlock
                        || t.stone.type == StoneType.FallingBlock) {
                        t.stone.Remove(RMFlags.Immediately);
                        t.stone = null;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Forces a playable move after shuffling failed, trying steps in order: pair match by
    /// swapping, moving match by swapping, pair match by creating stones, then MagicMatch. If
    /// MagicMatch fails it removes one block and returns; only when no block is removable and
    /// MagicMatch fails again does it pause and report the battle lost. True comes only from the
    /// three earlier steps; on false the caller checks again on the next frame.
    /// </summary>
    private bool CreateMatch(Tile[] tiles, Game.Container.Stack<Tile> match) {

        Tile t;
        Stone s;
        int i, n;
        // Counts stones per colour bit in Blue, Green, Red, Yellow, Purple, Orange order; a
        // multi-colour stone counts toward every colour it carries.
        int[] colorCount = new int[6];
        for(i = 0, n = tiles.Length; i < n; ++i) {
            t = tiles[i];
            if(!t.HasStone())
                continue;
            s = (Stone)t.stone;
            if((s.color & StoneColor.Blue) == StoneColor.Blue)
                colorCount[0]++;
            if((s.color & StoneColor.Green) == StoneColor.Green)
                colorCount[1]++;
            if((s.color & StoneColor.Red) == StoneColor.Red)
                colorCount[2]++;
            if((s.color & StoneColor.Yellow) == StoneColor.Yellow)
                colorCount[3]++;
            if((s.color & StoneColor.Purple) == StoneColor.Purple)
                colorCount[4]++;
            if((s.color & StoneColor.Orange) == StoneColor.Orange)
                colorCount[5]++;
        }

        // Try simple matching
        Log.d("Try pair match");
        n = tiles.Length;
        for(i = 0; i < 6; ++i) {

            // Count index i is paired with the colour (StoneColor)(1 << i); colours with fewer
            // than three stones are skipped for the swap-based steps, which need spare stones of
            // that colour.
            if(colorCount[i] > 2 && TryPairMatch((StoneColor)(1 << i), tiles, match, false))
                return true;
        }

        Log.d("Try moving match");

        for(i = 0; i < 6; ++i) {

            if(colorCount[i] > 2 && TryMovingMatch((StoneColor)(1 << i), tiles, match))
                return true;
        }

        Log.d("Try pair match by creating");


        // Creating stones needs no spare stones, so every colour is tried.
        for(i = 0; i < 6; ++i) {
            if(TryPairMatch((StoneColor)(1 << i), tiles, match, true))
                return true;
        }

        Log.d("Try magic match");

        if(!MagicMatch(tiles, match)) {
            Log.w("Could not create a magic match. Try removing blocks.");
            if(TryRemovingBlocks(tiles, match))
                return false;
            
            if(!MagicMatch(tiles, match)) {
                Log.e("Could not create new magic match. Aborting.");
                SetPaused(true, true);
                GameManager.Battle.GameLost();
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Randomly permutes the stones that are selectable, can fall and aren't marked DoNotShuffle,
    /// leaving every other tile as it is; moved stones glide to their new tiles over half a second.
    /// The known hint is cleared first and its shake stopped, since its tiles are about to change.
    /// </summary>
    public void ShuffleTiles(Tile[] tiles) {
        BOFlags needed = BOFlags.Selectable | BOFlags.CanFall;
        BOFlags1 forbidden = BOFlags1.DoNotShuffle;

        int idx;
        int[] idxList = new int[tiles.Length];

        Log.d("ShuffleTiles()");

        int i;
        // gs.match counts as a hint only when it holds exactly minimumSelection tiles, the same
        // test the hint code uses.
        if(gs.match.Length() == minimumSelection) {
            for(i = 0; i < minimumSelection; ++i) {
                AnimResetHint(gs.match.arr[i]);
            }
        }
        gs.hasMatches = false;
        gs.match.Reset();
        if(gs.longestMatch != null)
            gs.longestMatch.Reset();

        i = 0;
        int n;
        int ptr = 0;
        for(n = tiles.Length; i < n; ++i) {
            if(tiles[i].stone && ((tiles[i].stone.Flags & needed) == needed)
                && ((tiles[i].stone.Flags1 & forbidden) != forbidden)) {
                idxList[ptr++] = i;
            }
        }
        n = ptr;
        // Fisher-Yates backwards
        for(i = n - 1; i > 0; --i) {
            // Backward Fisher–Yates over the eligible indices: position i swaps with a random
            // position in [0, i], so with uniform random numbers each ordering of the eligible
            // stones is equally likely.
            idx = UnityEngine.Random.Range(0, i + 1);
            SwapStones(tiles[idxList[idx]], tiles[idxList[i]], true);
        }

    }

    /// <summary>
    /// Completes every stone's running tweens at once (DOKill with complete), so animated shuffle
    /// swaps end on their tiles before CreateMatch rearranges stones.
    /// </summary>
    private void KillShuffleAnimation(Tile[] tiles) {
        for(int i = 0, n = tiles.Length; i < n; ++i) {
            if(tiles[i].stone != null) {
                tiles[i].stone.transform.DOKill(true);
            }
        }
    }

    /// <summary>
    /// Watches for boards with no move: whenever the board is still and unpaused it searches for a
    /// possible match and stores it as the hint. With none it plays the shuffle cue, shuffles up to
    /// eight times and then forces a match with CreateMatch. After a pass it waits one second,
    /// except after CreateMatch returned false, when it checks again on the next frame.
    /// </summary>
    IEnumerator HasMatchesRoutine()
    {
        while (true)
        {
            while (moving || paused)
                yield return null;
            gs.hasMatches = FindMatch(boardTiles, gs.match);

            if (!gs.hasMatches)
            {
                Log.w("No Matches!");
                GameManager.Sound.Play(Sound.Shuffle, true);
                GameManager.Battle.PlayShuffleLabelAnimation("shuffle");

                int tries = 0;
                // FindMatch runs before the try limit is tested, so the board is searched once
                // more after the eighth shuffle.
                while (!(gs.hasMatches = FindMatch(boardTiles, gs.match)) && tries < 8)
                {
                    ShuffleTiles(boardTiles);
                    tries++;
                }

                if (!gs.hasMatches)
                {
                    Log.w("Shuffle FAILED!");
                    KillShuffleAnimation(boardTiles);
                    if(!CreateMatch(boardTiles, gs.match)) {
                        Log.w("Creating matches failed");
                        yield return null;
                        continue;
                    }

                }
            }
            yield return new WaitForSeconds(1.0f);
        }


    }

    /// <summary>
    /// Shows the hint once the player has been idle for more than five seconds with the board
    /// still, no chain in progress and a full hint in gs.match. Each hint stone starts shaking only
    /// from its idle state; the hint sound plays when a shake starts and again every four seconds
    /// while the hint stays up.
    /// </summary>
    IEnumerator ShowHintRoutine()
    {

        bool soundPlayed = false;
        float lastSound = 0.0f;
        while (true)
        {
            // Unscaled time keeps the sound interval independent of Time.timeScale, while
            // lastAction advances by scaled time in Update.
            lastSound += Time.unscaledDeltaTime;
            yield return null;

            while (moving || paused)
                yield return null;
            while (selectedTiles.Length() > 0)
                yield return null;

            if (!(lastAction > 5.0f))
                continue;

            if(gs.match.Length() != minimumSelection)
                continue;

            soundPlayed = false;
            for (int i = 0; i < minimumSelection; ++i)
            {
                // The sound plays at most once per pass, and only if a stone actually entered the
                // hint state.
                if (AnimTriggerHint(gs.match.arr[i]) && !soundPlayed)
                {
                    soundPlayed = true;
                    lastSound = 0;
                    GameManager.Sound.Play(Sound.Hint, true);
                }
            }

            if (lastSound > 4.0f)
            {
                lastSound = 0;
                GameManager.Sound.Play(Sound.Hint, true);
            }
        }
    }

    /// <summary>
    /// Returns every stone of the current hint to idle if it is shaking.
    /// </summary>
    public void StopHintAnimation() {
        if(gs.match.Length() == minimumSelection) {
            for(int i = 0; i < minimumSelection; ++i) {
                AnimResetHint(gs.match.arr[i]);
            }
        }
    }

    /// <summary>
    /// Relays stone removal to OnStoneToBeDestroyed listeners; StoneDestroyed below does the same
    /// for OnObjectDestroyed.
    /// </summary>
    public void StoneToBeDestroyed(Stone stone) {
        if(OnStoneToBeDestroyed != null)
            OnStoneToBeDestroyed(stone);
    }
    public void StoneDestroyed(Stone stone) {
        if(OnObjectDestroyed != null)
            OnObjectDestroyed(stone);
    }


    /// <summary>
    /// Linear scan over the live part of the stack, indices below ptr, comparing tile references.
    /// </summary>
    bool TileStackContains(Game.Container.Stack<Tile>  s, Tile t) {
        
        for(int i = 0, n = s.ptr; i < n; ++i) {
            if(s.arr[i] == t)
                return true;
        }
        return false;
    }

    bool TileStackContainsType(Game.Container.Stack<Tile>  s, StoneType type) {

        for(int i = 0, n = s.ptr; i < n; ++i) {
            if(s.arr[i].HasStoneOfType(type))
                return true;
        }
        return false;
    }
    /// <summary>
    /// True when any tile in the live part of the stack reports IsOfType for the given flags.
    /// </summary>
    bool TileStackContainsFlags(Game.Container.Stack<Tile>  s, BOFlags f) {

        for(int i = 0, n = s.ptr; i < n; ++i) {
            if(s.arr[i].IsOfType(f))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Swaps the two stones from tiles 'lhs' and 'rhs'.
    /// </summary>
    /// <param name="lhs">Lhs.</param>
    /// <param name="rhs">Rhs.</param>
    void SwapStones(Tile lhs, Tile rhs, bool animated=false)
    {
        // Both tiles must hold a stone. Each stone's weak back-reference and transform parent
        // switch to its new tile and its running animations are killed; it then either tweens
        // there over half a second or jumps there at once.
        BoardObject tmp = lhs.stone;

        lhs.stone = rhs.stone;
        rhs.stone = tmp;
        lhs.stone.tile = new System.WeakReference(lhs);
        rhs.stone.tile = new System.WeakReference(rhs);

        lhs.stone.transform.SetParent(lhs.transform);
        rhs.stone.transform.SetParent(rhs.transform);

        lhs.stone.KillAllAnimations();
        rhs.stone.KillAllAnimations();

        if(animated) {
            lhs.stone.transform.DOKill();
            rhs.stone.transform.DOKill();

            lhs.stone.transform.DOMove(lhs.transform.position, 0.5f);
            rhs.stone.transform.DOMove(rhs.transform.position, 0.5f);
        }
        else {
            lhs.stone.transform.position = lhs.transform.position;
            rhs.stone.transform.position = rhs.transform.position;
        }
    }


    /// <summary>
    /// Starts the stone's falling animation if it isn't already falling.
    /// </summary>
    void AnimTriggerStart(BoardObject stone)
    {
        // AnimFalling is set even while another animation plays; the fall animation itself starts
        // only from the idle (Null) state.
        if((stone.Flags & BOFlags.AnimFalling) == BOFlags.AnimFalling)
            return;
        stone.Flags |= BOFlags.AnimFalling;
        if(stone.State != BOAnimState.Null)
            return;
        stone.StartFall();

    }

    void AnimTriggerEnd(Tile tile)
    {
        // Mirror of AnimTriggerStart: clears AnimFalling and stops the fall animation only if it
        // is the one playing; the tile must hold a stone.
        BoardObject stone = tile.stone;
        if((stone.Flags & BOFlags.AnimFalling) == 0)
            return;
        stone.Flags &= ~BOFlags.AnimFalling;
        if(stone.State != BOAnimState.Fall)
            return;
        stone.StopFall();
    }


    /// <summary>
    /// Stops the stone's hint animation.
    /// </summary>
    /// <param name="tile">The tile that contains the stone</param>
    void AnimResetHint(Tile tile)
    {
        BoardObject stone = tile.stone;
        if(stone == null)
            return;
        if(stone.State != BOAnimState.Hint)
            return;
        stone.StopHint();
    }

    /// <summary>
    /// Trigger the stone's Shake animation if we are currently in Idle state.
    /// </summary>
    /// <returns>If the state changed</returns>
    /// <param name="tile">The tile that contains the stone</param>
    bool AnimTriggerHint(Tile tile)
    {
        // Only an idle stone starts shaking; the tile must hold a stone, and the return value lets
        // ShowHintRoutine play the sound once.
        BoardObject stone = tile.stone;
        if(stone.State != BOAnimState.Null)
            return false;
        stone.StartHint();
        return true;
    }

    /// <summary>
    /// Moves the object in a straight line at Config.TileFallSpeed units per second: a distance of
    /// 2 at speed 10 takes 0.2 seconds.
    /// </summary>
    IEnumerator MoveStoneRoutine(BoardObject stone, Vector3 to, System.Action<BoardObject> finish) {
        GameObject obj = stone.gameObject;
        float elapsed = 0;
        Vector3 from = obj.transform.position;
        float lerp = System.Math.Abs(Vector3.Distance(from, to));
        float dur = lerp / Config.TileFallSpeed;

        while(true) {
            elapsed += Time.deltaTime;
            lerp = elapsed / dur;
            // Snaps to the end one frame early when the next frame at this rate would overshoot,
            // then calls finish, which in this file clears the Moving flag.
            if((elapsed + Time.deltaTime) / dur > 1.0f) {
                obj.transform.position = to;
                finish(stone);
                yield break;
            }
            obj.transform.position = Vector3.Lerp(from, to, lerp);
            yield return null;
        }
    }

    /// <summary>
    /// Move a stone from one tile to another and returns if it was successful.
    /// </summary>
    /// <param name="from">The tile to consider the stone in.</param>
    /// <param name="to">The tile to destinate.</param>
    /// <returns>True, if all parameters are met and the stone was moved to the destination tile.</returns>
    bool MoveStone(Tile from, Tile to)
    {
        // Rejects the move when the source has no stone, its stone can't fall, or the source or
        // destination stone is already sliding.
        if (!from.stone)
            return false;

        if (!from.CanFall())
            return false;
        // Skip stones that are already moving
        if(ObjectMoving(from.stone))
            return false;
        if(to.stone && ObjectMoving(to.stone))
            return false;

        // The logical move is immediate: the destination tile owns the stone from here on while
        // its sprite slides over in MoveStoneRoutine, and the Moving flag set here is what both
        // FixedUpdate passes check until the slide ends.
        AnimTriggerStart(from.stone);
        SetObjectMoving(from.stone, true);

        StartCoroutine(MoveStoneRoutine(from.stone, to.transform.position, (stone) => { SetObjectMoving(stone, false); }));

        // Done
        to.stone = from.stone;
        to.stone.tile = new System.WeakReference(to);
        to.stone.transform.SetParent(to.transform);

        from.stone = null;
        return true;
    }

    /// <summary>
    /// Determines whether the specified pos is walled.
    /// </summary>
    /// <returns>The walled sides.</returns>
    /// <param name="pos">The IntPosition to test wall status for.</param>
    public TileSide IsWalled(IntPosition pos) {
        return IsWalled(pos.x, pos.y);
    }

    /// <summary>
    /// Collects the sides of (x, y) closed by a wall, whether the wall was placed on this tile or
    /// on the neighbour facing it: a right wall on (x - 1, y) counts as Left here. Wall indices 0
    /// to 3 are top, right, bottom and left; off-board coordinates give TileSide.Null.
    /// </summary>
    public TileSide IsWalled(int x, int y) {
        Tile t;
        TileSide res = TileSide.Null;

        t = GetTile(x, y);
        if (t == null)
            return res;

        if(t.walls[0])
            res |= TileSide.Top;
        if(t.walls[1])
            res |= TileSide.Right;
        if(t.walls[2])
            res |= TileSide.Bottom;
        if(t.walls[3])
            res |= TileSide.Left;


        Tile t1 = GetTile(x-1, y);
        t = t1;
        if(t1 != null && t.walls[1])
            res |= TileSide.Left;

        Tile t2 = GetTile(x+1, y);
        t = t2;
        if(t2 != null && t.walls[3])
            res |= TileSide.Right;

        Tile t3 = GetTile(x, y-1);
        t = t3;
        if(t3 != null && t.walls[0])
            res |= TileSide.Bottom;

        Tile t4 = GetTile(x, y+1);
        t = t4;
        if(t4 != null && t.walls[2])
            res |= TileSide.Top;

        // The position is on the board at this point, so the cache index is in range.
        walledCache[x * height + y] = res;

        return res;
    }

    public Wall[] GetWalls(IntPosition pos) {
        return GetWalls(pos.x, pos.y);
    }

    /// <summary>
    /// Same merge as IsWalled but yields Wall objects in top, right, bottom, left order in a cloned
    /// array, so the tile's own array is left unchanged; the position must be on the board.
    /// </summary>
    public Wall[] GetWalls(int x, int y) {
        Tile t = GetTile(x, y);
        Wall[] res = (Wall[])t.walls.Clone();
        Tile t1 = GetTile(x-1, y);
        t = t1;
        if(t1 != null && t.walls[1])
            res[3] = t.walls[1];

        Tile t2 = GetTile(x+1, y);
        t = t2;
        if(t2 != null && t.walls[3])
            res[1] = t.walls[3];

        Tile t3 = GetTile(x, y-1);
        t = t3;
        if(t3 != null && t.walls[0])
            res[2] = t.walls[0];

        Tile t4 = GetTile(x, y+1);
        t = t4;
        if(t4 != null && t.walls[2])
            res[0] = t.walls[2];
        return res;
    }

    /// <summary>
    /// Decides whether a step in dir from a tile with walls current to one with walls next is
    /// blocked. Straight steps look only at current, which IsWalled already merged with the
    /// neighbour's facing wall. A diagonal step is blocked by a corner pair on either tile or by
    /// one wall on each tile that together run straight through the shared corner.
    /// </summary>
    public static bool IsMovementBlocked(TileDirection dir, TileSide current, TileSide next) {
        switch(dir) {
            case TileDirection.Top:
                return (current & TileSide.Top) == TileSide.Top;
            case TileDirection.Right:
                return (current & TileSide.Right) == TileSide.Right;
            case TileDirection.Bottom:
                return (current & TileSide.Bottom) == TileSide.Bottom;
            case TileDirection.Left:
                return (current & TileSide.Left) == TileSide.Left;
            case TileDirection.TopRight:
                // For TopRight: every bit of TopRight on this tile, every bit of BottomLeft on the
                // target, right here with left there, or top here with bottom there.
                if ((current & TileSide.TopRight) == TileSide.TopRight)
                    return true;
                if((next & TileSide.BottomLeft) == TileSide.BottomLeft)
                    return true;

                if((next & TileSide.Left) == TileSide.Left && (current & TileSide.Right) == TileSide.Right)
                    return true;

                if((next & TileSide.Bottom) == TileSide.Bottom && (current & TileSide.Top) == TileSide.Top)
                    return true;

                return false;
            case TileDirection.TopLeft:
                if ((current & TileSide.TopLeft) == TileSide.TopLeft)
                    return true;
                if((next & TileSide.BottomRight) == TileSide.BottomRight)
                    return true;
                if((next & TileSide.Right) == TileSide.Right && (current & TileSide.Left) == TileSide.Left)
                    return true;
                if((next & TileSide.Bottom) == TileSide.Bottom && (current & TileSide.Top) == TileSide.Top)
                    return true;
                return false;
            case TileDirection.BottomRight:
                if ((current & TileSide.BottomRight) == TileSide.BottomRight)
                    return true;
                if((next & TileSide.TopLeft) == TileSide.TopLeft)
                    return true;
                if((next & TileSide.Left) == TileSide.Left && (current & TileSide.Right) == TileSide.Right)
                    return true;
                if((next & TileSide.Top) == TileSide.Top && (current & TileSide.Bottom) == TileSide.Bottom)
                    return true;
                return false;
            case TileDirection.BottomLeft:
                if ((current & TileSide.BottomLeft) == TileSide.BottomLeft)
                    return true;
                if((next & TileSide.TopRight) == TileSide.TopRight)
                    return true;
                if((next & TileSide.Right) == TileSide.Right && (current & TileSide.Left) == TileSide.Left)
                    return true;
                if((next & TileSide.Top) == TileSide.Top && (current & TileSide.Bottom) == TileSide.Bottom)
                    return true;
                return false;
            default:
                return false;
        }

    }

    /// <summary>
    /// Returns the tile where this stone should fall to. Place all new stones along a chain from top to bottom.
    /// </summary>
    private Tile NextTileGravity(Tile start)
    {
        // Picks where a stone at start falls next: straight down when the tile below is free and
        // no bottom wall is in the way, otherwise down-left and then down-right. Returns null when
        // walled at right, bottom and left, on the bottom row, or when no target is free.
        int tx = start.coord.x;
        int ty = start.coord.y;
        int i, j;
        bool diagWall;

        TileSide s1 = IsWalled(tx, ty);

        // Horizontally-walled not able to fall at all.
        TileSide solidWall = TileSide.Right | TileSide.Bottom | TileSide.Left;

        // A tile walled on right, bottom and left can't be left in any downward direction.
        if((s1 & solidWall) == solidWall)
                return null;

        // Check if ground
        if (ty - 1 < 0)
        {
            return null;
        }

        // Check below us.

        i = tx;
        j = ty-1;
        // Below is the one free-fall target: no stone, no block and no wall under this tile.
        Tile below = GetTileUnsafe(i, j);
        if (!below.HasStone()
            && !below.HasBlock() && (s1 & TileSide.Bottom) == 0)
            return GetTile(i, j);

        // Check below and left
        if(tx - 1 >= 0) {
            // A diagonal target is used only when its own column can't refill it straight from
            // above; a gap with an open path up is left to that column.
            if(!HasStraightPathUp(tx-1, ty-1)) {

                i = tx - 1; j = ty-1; 
                TileSide s2 = IsWalled(i, j);
                // The slide is blocked by the target's top and right walls, the target's top with
                // this tile's bottom, this tile's left with the target's right, or this tile's
                // left and bottom walls; the right slide mirrors this.
                diagWall = ((s2 & TileSide.Top) == TileSide.Top 
                    && (s2 & TileSide.Right) == TileSide.Right);
                diagWall |= ((s2 & TileSide.Top) == TileSide.Top 
                    && (s1 & TileSide.Bottom) == TileSide.Bottom);
                diagWall |= ((s1 & TileSide.Left) == TileSide.Left 
                    && (s2 & TileSide.Right) == TileSide.Right);
                diagWall |= ((s1 & TileSide.Left) == TileSide.Left
                    && (s1 & TileSide.Bottom) == TileSide.Bottom);

                below = GetTileUnsafe(i, j);
                if(!below.HasStone() 
                    && !below.HasBlock() && !diagWall)
                    return GetTile(i, j);
            }
        }
        // Check below and right
        if(tx + 1 < width) {
            if(!HasStraightPathUp(tx+1, ty-1)) {

                i = tx + 1; j = ty-1; 
                TileSide s2 = IsWalled(i, j);
                diagWall = ((s2 & TileSide.Top) == TileSide.Top 
                    && (s2 & TileSide.Left) == TileSide.Left);
                diagWall |= ((s2 & TileSide.Top) == TileSide.Top 
                    && (s1 & TileSide.Bottom) == TileSide.Bottom);
                diagWall |= ((s1 & TileSide.Right) == TileSide.Right 
                    && (s2 & TileSide.Left) == TileSide.Left);
                diagWall |= ((s1 & TileSide.Right) == TileSide.Right
                    && (s1 & TileSide.Bottom) == TileSide.Bottom);
                below = GetTileUnsafe(i, j);

                if(!below.HasStone() 
                    && !below.HasBlock() && !diagWall)
                    return GetTile(i, j);
            }
        }

        return null;
    }

    /// <summary>
    /// True when nothing stops a stone from coming straight down the column to (x, y): no top wall,
    /// block, claw or active jelly from (x, y) up past the top row. Results are memoised for this
    /// step; a walk stopped by a top wall returns false without being memoised.
    /// </summary>
    private bool HasStraightPathUp(int x, int y) {

        Tile t;
        int x0 = x;
        int y0 = y;

        // Cache
        if (straightPathCache[x0 * height + y0] != -1)
            return straightPathCache[x0 * height + y0] == 1;

        while ((IsWalled(x, y) & TileSide.Top) == 0)
        {
            // IsWalled reports no walls for the off-board row above the top row, so the walk
            // reaches this test with y equal to height and succeeds.
            if (y+1 > height)
            {
                straightPathCache[x0 * height + y0] = 1;
                return true;
            }
            t = GetTile(x, y);
            if(t != null) {
                // The starting tile is tested too, so a blocked, clawed or jellied tile never has
                // an open path up.
                if (t.HasBlock() || t.IsClawed() || t.JellyTurns() > 0)
                {
                    straightPathCache[x0 * height + y0] = 0;
                    return false;
                }
            }
            y += 1;
        }

        return false;
    }

    bool ObjectMoving(BoardObject obj) {
        return (obj.Flags & BOFlags.Moving) == BOFlags.Moving;
    }
    void SetObjectMoving(BoardObject obj, bool moving) {
        // Builds an all-ones mask for true and zero for false: -Convert.ToInt32(true) is -1, which
        // as a uint is 0xFFFFFFFF, so only the Moving bit changes and other flags are kept.
        BOFlags flg = (BOFlags)((uint)-System.Convert.ToInt32(moving));
        obj.Flags = (obj.Flags & (~BOFlags.Moving)) | (flg & BOFlags.Moving);
        // Every call changes stonesMoving, so each move must be set true once and false once for
        // the count to return to zero.
        stonesMoving += moving ? 1 : -1;
    }

    /// <summary>
    /// Should be called when the level is created and prepared to be played.
    /// </summary>
    void BoardCreated()
    {
        // Starts both watcher coroutines before unpausing; moving stays true until the first
        // FixedUpdate computes it, so neither searches before the stones have been processed once.
        moving = true;
        StartCoroutine(HasMatchesRoutine());
        StartCoroutine(ShowHintRoutine());

        paused = false;

        PositionBoard();

        PlayTutorialIfRequired();
    }

    void StartedSelection(Tile tile)
    {
        // A new chain resets the idle timer and the turn's spreading-block count, stops any hint
        // shake and pauses the tutorial hand.
        lastAction = 0.0f;
        spreadingBlocksDestroyed = 0;

        if (gs.match.Length() == minimumSelection)
        {
            for (int i = 0; i < minimumSelection; ++i)
            {
                AnimResetHint(gs.match.arr[i]);
            }
        }


        if (m_BoardTutorial != null) { PauseHandAnimation(true); }
        if (OnStartedSelection != null)
            OnStartedSelection(tile);
    }

    void StoppedSelection()
    {
        int i, tiles;
        int statics = 0;

        // Short chains are cancelled: every stone is deselected and both stacks emptied. Long
        // enough chains pause the board with the overlay dimmed and pass the tiles to
        // DeselectRoutine for removal; the board stays paused here. Either way OnStoppedSelection
        // reports the chain length and static count.
        int selection = selectedTiles.Length();

        if (selection < minimumSelection)
        {
            // Count the statics and deselect the stones
            for (i = 0, tiles = selectedTiles.Length(); i < tiles; ++i)
            {
                if (selectedTiles.arr[i].IsStatic())
                    statics++;
                selectedTiles.arr[i].stone.Deselected();
            }

            for (i = 0, tiles = selectedSpecials.Length(); i < tiles; ++i)
            {
                selectedSpecials.arr[i].Deselected();
            }

            if (m_BoardTutorial != null) { PauseHandAnimation(false); }

            ResetSelection();
        }
        else
        {
            SetPaused(true);

            // Count the statics
            for (i = 0, tiles = selectedTiles.Length(); i < tiles; ++i)
            {
                if (selectedTiles.arr[i].IsStatic())
                    statics++;
            }

            if (m_BoardTutorial != null) { m_BoardTutorial.Destroy(); }

            StartCoroutine(DeselectRoutine());
            ResetToNormal();
        

        }

        if (OnStoppedSelection != null)
            OnStoppedSelection(selection, statics);
    }

    void ResetSelection()
    {
        // Remembers the chain's end tile and whether it held specials before both stacks are
        // emptied.
        _lastTileBackup = selectedTiles.Peek();
        isSpecialAttack = selectedSpecials.Length() > 0;
        selectedSpecials.Reset();
        selectedTiles.Reset();
    }

    IEnumerator DeselectRoutine()
    {
        // The count is taken before ResetSelection empties the stack; the loops then read the
        // chain's tiles from the backing array by index.
        int tiles = selectedTiles.Length();
        ResetSelection();

        // Play Pop animation for specials

        for (int i = 0; i < tiles; ++i)
        {
            // Non-exploding special stones flash one after another, 0.25 seconds apart, before any
            // stone is removed.
            if (selectedTiles.arr[i].IsSpecial() && !selectedTiles.arr[i].stone.type.DoesExplode())
            {

                Stone s = (Stone)selectedTiles.arr[i].stone;
                s.special.PlayFlashAnimation();
                yield return new WaitForSeconds(0.25f);
            }
        }

        // Kill all
        for (int i = 0; i < tiles; ++i)
        {
            // Each remaining stone is removed with RMFlags.Selected and its position in the chain.
            if (selectedTiles.arr[i].HasStone())
                selectedTiles.arr[i].stone.Remove(RMFlags.Selected, i);
        }
    }

    public IEnumerator UnpauseAfter(float sec)
    {
        // End-of-turn sequence after a delay: declawed blocks may fall again, the board unpauses
        // and waits for stones to settle and for any revive to finish, then spreading blocks grow
        // and OnCurrentTurnEnded fires.
        yield return new WaitForSeconds(sec);

        ProcessDeclawedBlocks();
        SetPaused(false);

        // SetPaused(false) set moving to true, so the next loop waits until a FixedUpdate finds
        // nothing moving.
        yield return null;

        while (moving)
            yield return null;

        while (GameManager.Battle.isReviving > 0) {
            yield return null;
        }

        ProcessSpreadingBlocks();
        while (moving && paused)
            yield return null;

        if (OnCurrentTurnEnded != null)
            OnCurrentTurnEnded();
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle of the whole array.
    /// </summary>
    private void ShuffleIntArr(int[] arr) {
        for (int i = arr.Length - 1; i > 0; i--) {
            int r = UnityEngine.Random.Range(0, i+1);
            int tmp = arr[r];
            arr[r] = arr[i];
            arr[i] = tmp;
        }
    }

    private void ProcessSpreadingBlocks() {
        Tile tile;
        Block block;
        bool spawned = false;
        int i, n;
        List<Tile> tiles = new List<Tile>();
        Game.Container.Stack<int> rand = new Game.Container.Stack<int>();

        // Growth happens only in turns where no spreading block was destroyed and no booster block
        // was thrown in.
        if(spreadingBlocksDestroyed > 0)
            return;

        // Candidates are special blocks whose flags include Booster.
        for(i = 0, n = boardTiles.Length; i < n; ++i) {
            tile = boardTiles[i];
            if(!tile.HasBlock())
                continue;
            block = (Block)tile.stone;
            if(!block.special)
                continue;
            if((block.Flags & BOFlags.Booster) == BOFlags.Booster) {
                tiles.Add(tile);
            }
        }


        if(tiles.Count == 0)
            return;

        // Fills the int stack by hand with 0 to count - 1 and shuffles it, so popping visits the
        // candidates in random order until one spreads.
        rand.arr = Enumerable.ToArray(Enumerable.Range(0, tiles.Count));
        rand.max = tiles.Count;
        rand.ptr = tiles.Count;
        ShuffleIntArr(rand.arr);
        while(rand.Length() > 0 && !spawned) {
            tile = tiles[rand.Pop()];
            // The first neighbour in IterateSurroundingTiles order that passes the checks, walls
            // ignored, loses its stone and becomes a new SpreadingBlock that scales in; a single
            // block spreads per turn.
            IterateSurroundingTiles(tile, (t,d) => {
                if(t.HasBlock())
                    return true;
                block = (Block)tile.stone;
                if((block.Flags & BOFlags.CanMultiply) == BOFlags.CanMultiply)
                    return true;

                if(t.HasStone())
                    t.stone.Remove(RMFlags.Immediately);
                t.stone = TileGenerator.NewBlock(t, StoneType.SpreadingBlock, (BOFlags)0);
                t.stone.transform.localScale = Vector3.zero;
                t.stone.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);

                AnimUtil.PlayRingAnimation(t.AnimSprite, Game.Style.Colors.Red);
                spawned = true;
                return false;
            });
        }
    }

    /// <summary>
    /// Turns the DeClaw flag into CanFall on every stone carrying it, so those stones can drop once
    /// the board resumes.
    /// </summary>
    private void ProcessDeclawedBlocks() {
        for(int i = 0, n = boardTiles.Length; i < n ; ++i) {
            Tile t = boardTiles[i];
            if(t.HasStone() && (t.stone.Flags & BOFlags.DeClaw) == BOFlags.DeClaw) {
                t.stone.Flags &= ~BOFlags.DeClaw;
                t.stone.Flags |= BOFlags.CanFall;
            }
        }
    }

    /// <summary>
    /// Follows only the first touch: while a finger is down it extends the chain and updates each
    /// selected special's preview at the chain's end, and lifting it with a chain in progress ends
    /// the selection.
    /// </summary>
    void TouchControls()
    {
        if (moving)
            return;
        if (Utils.GetTouchCount() > 0)
        {
            int i, n;
            GetCurrentTile((UnityEngine.Vector3)Utils.GetTouch(0).position);
            for (i = 0, n = selectedSpecials.Length(); i < n; ++i)
            {
                selectedSpecials.arr[i].Preview(selectedTiles.Peek().coord);
            }
        }

        else if (selectedTiles.Length() > 0)
        {
            StoppedSelection();
        }
    }

    /// <summary>
    /// Same flow as TouchControls, driven by the left mouse button and the mouse position.
    /// </summary>
    void DesktopControls()
    {
        if (moving)
            return;
        if (GetMouseButton(0))
        {
            GetCurrentTile(GetMousePosition());
            for (int i = 0, n = selectedSpecials.Length(); i < n; ++i)
            {
                selectedSpecials.arr[i].Preview(selectedTiles.Peek().coord);
            }
        }
        else if (selectedTiles.Length() > 0)
            StoppedSelection();
    }

    /// <summary>
    /// Maps a screen position to the tile under it and applies the chain rules: the first tile must
    /// be selectable, allowed to start a chain and coloured; later tiles must share a colour bit
    /// with the chain's end, be one of its eight neighbours with no wall across the step, and a
    /// converter can't join a chain holding another kind of special. Returns the tile now relevant,
    /// or null.
    /// </summary>
    Tile GetCurrentTile(Vector3 pos)
    {
        bool surrounding = false;
        TileDirection direction = TileDirection.Null;
        TileSide currentWall, tileWall;

        StoneColor nextColor, lastStoneColor = StoneColor.Null;

        pos = Camera.main.ScreenToWorldPoint(pos);

        // Only colliders on the Tiles layer count; the mask is the single bit for that layer.
        Collider2D coll = Physics2D.OverlapPoint(pos, 1 << LayerMask.NameToLayer("Tiles"));

        if (coll != null)
        {
            GameObject obj = coll.gameObject;
            Tile t = obj.GetComponent<Tile>();

            if (!t.stone)
                return null;
            if (!t.IsSelectable())
                return null;
            if(selectedTiles.Length() == 0) {
                // If this is our first touched stone we'll need to check a bit more:
                // - Last tile selected on the previous turn must have a match
                if (!t.IsSelectableAsFirst()) {
                    return null;
                }
                // - First stone must not be an empty tile
                if (t.GetColor() == StoneColor.Null)
                    return null;
                //  If everything was fine, we count this as the first selected tile
                SelectTile(t);
                StartedSelection(t);
                return t;
            }
            // Compare the current stone's color with the last pushed stone's color
            lastStoneColor = selectedTiles.Peek().GetColor();
            nextColor = t.GetColor();
            // Because only a shared bit with the chain's end is needed, the allowed colour can
            // shift along a chain: after a Red|Blue stone a Blue stone may follow, and after that
            // only Blue-compatible stones.
            if ((lastStoneColor & nextColor) == 0)
                return null;
            // If the tile is already selected, count the first found as the current tile, if I do it the other way around we could
			// select into the same direction later if match length > 1 which wouldn't make much sense so let's count the first found as correct tile
            if (t == selectedTiles.Peek())
                return t;

			// Backtracking and revisits come before the adjacency test: moving back onto the
			// second-last tile drops the last one, and any other tile already in the chain is
			// ignored.
			if(DeselectTileUntil(t))
				return t;

            // Find current tile around the last selected tile to see if the current position is indeed surrounding the last tile.
            // If that's the case, we set our current tile for next time
            IterateSurroundingTiles(selectedTiles.Peek(), (x, dir) => { if (surrounding = (t == x)) direction = dir; return !surrounding; });

            // Pointer not on a neighbour of the chain's end, so the chain stays as it is.
            if (!surrounding)
                return selectedTiles.Peek();

            currentWall = IsWalled(selectedTiles.Peek().coord);
            tileWall = IsWalled(t.coord);
            if(IsMovementBlocked(direction, currentWall, tileWall))
                return selectedTiles.Peek();


            if(t.IsSpecial() && t.HasStoneOfType(StoneType.Converter)) {
                Tile mySpecial;
                for(int i = 0, n = selectedTiles.Length(); i < n; ++i) {
                    mySpecial = selectedTiles.arr[i];
                    if(mySpecial.IsSpecial() && !mySpecial.HasStoneOfType(StoneType.Converter)) {
                        return selectedTiles.Peek();
                    }
                }
            }
            SelectTile(t);

            return t;
        }
        return null;
    }

	private bool DeselectTileUntil(Tile next) {

		// With fewer than two tiles there is no earlier tile to step back to.
		int idx = selectedTiles.Length();
		if(idx < 2)
			return false;
		Tile cmp = selectedTiles.arr[idx - 2];
		if(next == cmp) {
			Tile ult = selectedTiles.arr[idx - 1];
			if(ult.IsSpecial())
				selectedSpecials.Pop();
			ult.stone.Deselected();
			selectedTiles.Pop();
			return true;
		}
		// Returning true for any earlier tile makes GetCurrentTile ignore it, so a chain never
		// passes through a tile twice.
		for(int i = 0, n = idx; i < n; ++i) {
			if(next == selectedTiles.arr[i]) {
				return true;
			}
		}

		return false;
	}

    void SelectTile(Tile tile)
    {
        if (!tile.stone)
            return;

        // Specials are also pushed onto selectedSpecials so they can preview and be popped in step
        // with their tiles.
        if (tile.IsSpecial())
        {
            SpecialStone special = ((Stone)tile.stone).special;
            selectedSpecials.Push(special);
            
        }

        tile.stone.Selected(true);
        selectedTiles.Push(tile);
    }

    /// <summary>
    /// Combines the IterateSurroundingTiles with N method and an action that's always true. 
    /// </summary>
    /// <param name="mid">The mid-tile to start from.</param>
    /// <param name="N">The amount of tiles the method iterates in width and height.</param>
    /// <param name="action">Action, when it returns false it stops all boxes.</param>
    public void IterateSurroundingTilesN(Tile mid, int N, System.Func<Tile, bool> action)
    {
        // Visits the (2N + 1) by (2N + 1) square around mid column by column from the lower left,
        // skipping mid and off-board cells: N = 1 gives up to 8 tiles, N = 2 up to 24. Walls are
        // ignored, and the action returning false stops the walk.
        if (mid == null)
            return;
        for(int i = mid.x - N, n = mid.x + N + 1; i < n; ++i)
        {
            for (int j = mid.y - N, m = mid.y + N + 1; j < m; ++j)
            {
                if (i == mid.x && j == mid.y)
                    continue;


                Tile tile = GetTile(i, j);

                if (tile != null)
                {
                    if (!action(tile))
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Iterate the 8 tiles arround a given tile.
    /// We use an Action structure to propergate between different classes.
    /// We use a function structure instead of a for loop to iterate tiles to manage the different 8 directions.
    /// </summary>
    /// <param name="mid">The mid Tile to iterate from</param>
    /// <param name="action">The action to call when a new tile coordinate was passed.</param>
    public void IterateSurroundingTiles(Tile mid, System.Func<Tile, TileDirection, bool> action)
    {
        if (mid == null)
            return;

        // Order is the left column bottom to top, then below and above, then the right column
        // bottom to top, each with the direction from mid; off-board neighbours are skipped, so a
        // corner tile gets three calls. The action returning false stops the walk.
        int x = mid.x;
        int y = mid.y;
        int i, j;

        int width = this.width;
        int height = this.height;

        i = x - 1;
        if(i > -1 && i < width) {
            j = y - 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.BottomLeft)) return;
            j = y - 0;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.Left)) return;
            j = y + 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.TopLeft)) return;
        }

        i = x;
        if(i > -1 && i < width) {
            j = y - 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.Bottom)) return;
            j = y + 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.Top)) return;
        }

        i = x + 1;
        if(i > -1 && i < width) {
            j = y - 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.BottomRight)) return;
            j = y - 0;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.Right)) return;
            j = y + 1;
            if (j > -1 && j < height && !action(boardTiles[i * height + j], TileDirection.TopRight)) return;
        }
    }

    public void IterateSurroundingTilesWithWalls(Tile mid, System.Func<Tile, TileDirection, bool> action)
    {
        // Reads mid's walls once, then skips any neighbour whose step IsMovementBlocked rejects;
        // skipped neighbours don't stop the walk.
        TileSide wallsTile;
        // Cache some stuff to avoid recomputation
        TileSide walls = IsWalled(mid.coord);
        IterateSurroundingTiles(mid, (t, direction) => {
            wallsTile = IsWalled(t.coord);
            // On a diagonal move, if obstructed on a secondary move we need to try the 2 steps of the move
            if(IsMovementBlocked(direction, walls, wallsTile)) {
                return true;
            }
            return action(t, direction);
        });
    }

    public void IterateSurroundingAvailableTilesWithWalls(Tile mid, List<Game.Container.Stack<Tile>> forbidden,
                                                          System.Func<Tile, TileDirection, bool> action, bool trace = false)
    {
        // Also skips neighbours already in any stack of forbidden, which keeps FindMatchLists
        // chains apart; a null list forbids nothing.
        TileSide wallsTile;
        // Cache some stuff to avoid recomputation
        TileSide walls = IsWalled(mid.coord);
        IterateSurroundingTiles(mid, (t, direction) => {
            if(trace)
                Debug.Log("     IterateSATWW-SubAction: testing " + t.ToString());
            if (AlreadyListed(t, forbidden)) {
                if (trace)
                    Debug.Log("       IterateSATWW-SubAction: Forbidden ");
                return true;
            }
            wallsTile = IsWalled(t.coord);
            // On a diagonal move, if obstructed on a secondary move we need to try the 2 steps of the move
            if(IsMovementBlocked(direction, walls, wallsTile)) { 
                return true;
            }
            return action(t, direction);
        }); 
    }

    public TileInfo GetTileInfo(IntPosition pos)
    {
        // The index is computed before the bounds test but used only when in range; off-board
        // positions give null.
        int idx = pos.x * height + pos.y;
        if (pos.x >= 0 && pos.x < width && pos.y >= 0 && pos.y < height )
            return m_Tiles[idx];
        return null;
    }

    public Tile GetTile(IntPosition pos)
    {
        int idx = pos.x * height + pos.y;
        if(pos.x >= 0 && pos.x < width && pos.y >= 0 && pos.y < height )
            return boardTiles[idx];
        return null;
    }
    public Tile GetTile(int x, int y) {
        int idx = x * height + y;
        if(x >= 0 && x < width && y >= 0 && y < height )
            return boardTiles[idx];
        return null;
    }
    /// <summary>
    /// No bounds test: callers must pass on-board coordinates, as NextTileGravity does after
    /// checking the row and column.
    /// </summary>
    public Tile GetTileUnsafe(int x, int y) {
        return boardTiles[x * height + y];
    }
    /// <summary>
    /// Raw access by storage index, 0 to GetAmountOfTiles() - 1, in column-major order.
    /// </summary>
    public Tile GetTileUnordered(int i) {
        return boardTiles[i];
    }

    public int GetAmountOfTiles() {
        return boardTiles.Length;
    }

    /// <summary>
    /// Determines whether the specified tile is selected.
    /// </summary>
    /// <returns><c>true</c> if this instance is tile selected specified pos; otherwise, <c>false</c>.</returns>
    /// <param name="pos">Position in world.</param>
    public bool IsTileSelected(IntPosition pos)
    {
        // Compares coordinates against the live part of the chain.
        for (int i = 0, n = selectedTiles.Length(); i < n; ++i)
            if (selectedTiles.arr[i].coord == pos)
                return true;

        return false;
    }

    /// <summary>
    /// Pauses or resumes the board, optionally dimming it.
    /// </summary>
    /// <param name="paused">If set to <c>true</c> paused.</param>
    public void SetPaused(bool paused, bool withDim=true, bool gradient=false)
    {
        // moving is set to the opposite of paused: unpausing marks the board as moving until the
        // next FixedUpdate recomputes it, which holds back input and both watcher coroutines for
        // that step. The overlay follows only when withDim is set and board input is enabled.
        moving = !paused;
        lastAction = 0.0f;
        this.paused = paused;
        if(withDim && m_BoardInputEnabled) {
            if(paused)
                overlay.Dim(gradient);
            else
                overlay.Brighten();
        }
    }

    public void SetBoadInputEnabled(bool enable, bool withDim=true, bool gradient=false)
    {
        // Same pattern for input: disabling clears moving, enabling sets it until the next
        // FixedUpdate, and the overlay dims or brightens when withDim is set.
        moving = enable;
        lastAction = 0.0f;
        m_BoardInputEnabled = enable;
        if(withDim) {
            if(!enable)
                overlay.Dim(gradient);
            else
                overlay.Brighten();
        }
    }

    public Tile GetFreeTileFromBottomUp() {

        Tile t;
        int n1, n2, i, j, si;
        int[] indexes = new int[width];
        i = 0;
        // Starts at the top row (height - 1) and moves down a row at a time until a row has an
        // eligible tile, then picks one of that row's eligible tiles at random. Eligible means a
        // stone that is not special, not selected and resting on its tile.
        si = height - 1;
        while(i == 0 && si >= 0) {
            for (n1 = 0, n2 = width; n1 < n2; ++n1)
            {
                t = GetTile(n1, si);
                if (t.HasStone() && !t.IsSpecial() && !t.IsSelected()
                    && t.stone.transform.localPosition == Vector3.zero)
                    indexes[i++] = n1;
            }
            if(i == 0)
                --si;
        }
        if(i == 0)
            return null;
        j = indexes[UnityEngine.Random.Range(0, i)];
        return GetTile(j, si);
    }

    public Tile GetFreeRandomTile() {
        Tile t;
        int n1, n2, i, j;
        // Give it a decent amount of tries.
        n1 = 0;
        // Random probing with 2 * width * height tries, 126 on a 7 by 9 board, before giving up
        // with null; eligibility is the same as for GetFreeTileFromBottomUp.
        n2 = width * height * 2;
        for(; n1 < n2; ++n1) {
            i = Game.Utils.MersenneTwister.generate_uniformi(0, width);
            j = Game.Utils.MersenneTwister.generate_uniformi (0, height);
            t = GetTile(i, j);
            if(t == null)
                continue;

            if(t.HasStone() && !t.IsSpecial() && !t.IsSelected()
                && t.stone.transform.localPosition == Vector3.zero)
                return t;
        }
        return null;
    }

    public Tile GetTileFromLimitedZone(List<Tile> limitedZone) {
        // Picks an entry of limitedZone with the MersenneTwister helper; the list must not be
        // empty.
        int pos = Game.Utils.MersenneTwister.generate_uniformi(0, limitedZone.Count - 1);
        return limitedZone[pos];
    }

    private void PositionBoard()
    {
        // Scales the board to 0.85 on thin devices and 0.97 otherwise, shifts it down by the
        // height of its middle rows, and stretches the overlay over it.
        Camera cam = Camera.main;

        float scalingFactor = (ScreenFit.ThinDevice) ? 0.85f : 0.97f;

        // Scale board to match screen size
        transform.localScale = new Vector3(scalingFactor, scalingFactor, 1f);

        // Position board in the center of the screen
        int mid = Mathf.CeilToInt(height / 2.0f);
        // For height 9, mid = ceil(4.5) = 5, so on a regular device the board moves down by 5 *
        // TileSizeY * 0.97 minus the 0.25 offset.
        float newY = mid * Config.TileSizeY * scalingFactor;
        float offset = (ScreenFit.ThinDevice) ? 0.11f : 0.25f;
        Vector3 newPos = new Vector3(0, -(newY - offset), 0);
        transform.localPosition = newPos;

        // Match overlay with board
        overlay.gameObject.transform.position = transform.position;
        // Overlay height grows with the row count: height 9 gives (9 + 1) * 151.2 = 1512, at a
        // fixed width of 1800.
        float xx = (height + 1) * 151.2f;
        overlay.gameObject.transform.localScale = new Vector2(1800f, xx);
    }

    /// <summary>
    /// Creates the level based on the given .btl file.
    /// </summary>
    public void CreateLevel(LevelInfo level)
    {
        // Copies the level size and colour set, stores each level tile at index x * height + y and
        // builds the board; every index must be covered by level.tiles, since CreateBoard reads
        // each entry's position.
        width = level.width;
        height = level.height;
        colors = level.color;
        levelid = level.levelID;

        TileGenerator.Init(gameObject.transform, m_Assets);
        m_Tiles = new TileInfo[width*height];
        for(int i = 0, n = level.tiles.Length; i < n; ++i) {
            int idx = level.tiles[i].position.x * height + level.tiles[i].position.y;
            m_Tiles[idx] = level.tiles[i];
        }

        CreateBoard();
    }

    void CreateBoard()
    {
        int i, n;

        int col = 0;
        ClearBoard();
        // Caches are sized to the board and allocated fresh; FixedUpdate indexes them like
        // boardTiles.
        tileCache = new TileCache[width * height];
        straightPathCache = new sbyte[width * height];
        walledCache = new TileSide[width * height];

        // Create new data structure
        boardTiles = new Tile[width * height];
        // The selection stacks can hold every tile, the longest chain possible.
        selectedTiles = new Game.Container.Stack<Tile>(width * height);
        selectedSpecials = new Game.Container.Stack<SpecialStone>(width * height);
        tilesFolder = new GameObject("Tiles");
        tilesFolder.transform.SetParent(gameObject.transform, false);
        linesFolder = new GameObject("Lines");
        linesFolder.transform.SetParent(gameObject.transform, false);

        wallVertical = new Wall[width * height];
        wallHorizontal = new Wall[width * height];

        Tile t;
        GameObject tile, sprite_prefab;
        // Span between the first and last tile centres, used to centre the tiles on the board's
        // origin: a 7 by 9 board spans 6 by 8 tile sizes.
        Vector3 boardSize = new Vector3((width - 1) * Config.TileSizeX, (height - 1) * Config.TileSizeY, 0);
        for (i = 0, n = m_Tiles.Length; i < n; ++i)
        {
            IntPosition ePos = m_Tiles[i].position;
            Vector3 pos = new Vector3(ePos.x, ePos.y, 0);
            pos.x *= Config.TileSizeX;
            pos.y *= Config.TileSizeY;
            // Center the board around its origin
            pos -= boardSize / 2.0f;
            tile = GameManager.GetContent.GetItem("EmptyTile");
            tile.name = string.Format("Tile_{0}x{1}", ePos.x, ePos.y);
            tile.layer = LayerMask.NameToLayer("Tiles");

            tile.transform.SetParent(tilesFolder.transform);
            tile.transform.position = pos;

            t = tile.GetComponent<Tile>();
            t.SetAssets(m_Assets);
            t.coord = ePos;

            Wall[] newWalls;
            // Works on a copy so the level data keeps its wall numbers; a wall already added by a
            // neighbour created earlier is zeroed, so each shared wall is created once.
            int[] walls = (int[])m_Tiles[i].wallno.Clone();
            // Remove walls already placed by neighbouring tiles
            Tile t3 = GetTile(ePos.x-1, ePos.y);
            Tile t2 = t3;
            if(t3 != null && t2.walls[1])
                walls[3] = 0;

            Tile t5 = GetTile(ePos.x+1, ePos.y);
            t2 = t5;
            if(t5 != null && t2.walls[3])
                walls[1] = 0;

            Tile t7 = GetTile(ePos.x, ePos.y-1);
            t2 = t7;
            if(t7 != null && t2.walls[0])
                walls[2] = 0;

            Tile t9 = GetTile(ePos.x, ePos.y + 1);
            t2 = t9;
            if(t9 != null && t2.walls[2])
                walls[0] = 0;

            // New walls are filed under the lower or left tile of the pair they separate, matching
            // how wallHorizontal and wallVertical are indexed.
            newWalls = t.AddWalls(walls, m_Assets);
            if(newWalls[0])
                wallHorizontal[ePos.x * height + ePos.y] = newWalls[0];
            if(newWalls[1])
                wallVertical[ePos.x * height + ePos.y] = newWalls[1];
            if(newWalls[2])
                wallHorizontal[ePos.x * height + ePos.y-1] = newWalls[2];
            if(newWalls[3])
                wallVertical[(ePos.x-1) * height + ePos.y] = newWalls[3];



            // Assign empty tile sprites
            sprite_prefab = ((GameObject)tile.transform.Find("Sprite").gameObject);
			SpriteRenderer renderer;
			renderer = sprite_prefab.GetComponent<SpriteRenderer>();
			// col counts tiles in creation order and alternates the two empty-tile sprites.
			renderer.sprite = t.emptySprites[( (col++) % 2)];

            boardTiles[ePos.x * height + ePos.y] = t;

            // The top row is marked as generator, the same row SpawnStones fills.
            if(ePos.y == height - 1)
                t.isGenerator = true;

            // Block types go through NewBlock; every other non-empty type becomes a stone with the
            // tile's colour and the board's colour set.
            switch (m_Tiles[i].type)
            {
                case StoneType.Empty:
                    break;
                case StoneType.FallingBlock:
                case StoneType.Block:
                case StoneType.DoubleBlock:
                case StoneType.NonDestroyableBlock:
                case StoneType.SpreadingBlock:
                case StoneType.HealthPotion:
                case StoneType.TripleBlock:
                    t.stone = TileGenerator.NewBlock(t, m_Tiles[i].type, m_Tiles[i].modifiers);
                    break;
                default:
                    StoneColor color = m_Tiles[i].color;
                    t.stone = TileGenerator.NewStone(t, m_Tiles[i].type, color, colors, m_Tiles[i].modifiers);
                    break;
            }
        }

        // Decoration tiles are added after the playable ones and are not stored in boardTiles;
        // BoardCreated then starts play.
        CreatePaddingTiles();

        BoardCreated();
    }

    private GameObject MakeTile(Vector3 pos, int idx, bool withBlock=true) {
        Tile t;
        GameObject tile = GameManager.GetContent.GetItem("EmptyTile");
        tile.name = string.Format("Tile_Padding");
        tile.layer = LayerMask.NameToLayer("Tiles");
        tile.transform.SetParent(tilesFolder.transform);
        tile.transform.position = pos;
        t = tile.GetComponent<Tile>();
        t.SetAssets(m_Assets);

        GameObject sprite_prefab = ((GameObject)tile.transform.Find("Sprite").gameObject);
        SpriteRenderer renderer = sprite_prefab.GetComponent<SpriteRenderer>();
        // Tiles without a block flip the sprite parity, so that row alternates opposite to the
        // padding built with blocks.
        if(!withBlock)
            idx = (idx + 1) % 2;
        renderer.sprite = t.emptySprites[(idx)];
        // Padding blocks are non-destroyable blocks.
        if(withBlock)
            t.stone = TileGenerator.NewBlock(t, StoneType.NonDestroyableBlock, (BOFlags)0);
        return tile;
    }
    private void CreatePaddingTiles() {
        // Boards wider and taller than 7 get no padding.
        if(width > 7 && height > 7)
            return;
        int i, n;
        Tile tile = GetTile(0, height - 1);
        Vector3 v = tile.transform.position;
        Vector3 pos1 = new Vector3(v.x, v.y, 0);
        pos1.x -= Config.TileSizeX;
        i = -1;

        int col = 1;

        // Each side column runs from one row above the top row to two rows below the bottom row: i
        // goes from -1 to height + 1, giving height + 3 tiles.
        n = height + 2;
        for(; i < n; ++i) {
            v = pos1;
            v.y -= Config.TileSizeY * i;
            MakeTile(v, (col++) % 2, true);
        }

        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.x -= Config.TileSizeX * 2;
        i = -1;
        n = height + 2;
        col = 0;
        for(; i < n; ++i) {
            v = pos1;
            v.y -= Config.TileSizeY * i;
            MakeTile(v, (col++) % 2, true);
        }

        tile = GetTile(width - 1, height - 1);
        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.x += Config.TileSizeX;
        i = -1;
        n = height + 2;
        col = 1;
        for(; i < n; ++i) {
            v = pos1;
            v.y -= Config.TileSizeY * i;
            MakeTile(v, (col++) % 2, true);
        }
        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.x += Config.TileSizeX * 2;
        i = -1;
        n = height + 2;
        col = 0;
        for(; i < n; ++i) {
            v = pos1;
            v.y -= Config.TileSizeY * i;
            MakeTile(v, (col++) % 2, true);
        }

        // Two rows under the bottom row, one and two tile heights down, spanning the board's
        // width.
        tile = GetTile(0, 0);
        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.y -= Config.TileSizeY;
        i = 0;
        col = 1;
        n = width;
        for(; i < n; ++i) {
            v = pos1;
            v.x += Config.TileSizeX * i;
            MakeTile(v, (col++) % 2, true);
        }
        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.y -= Config.TileSizeY * 2;
        i = 0;
        col = 1;
        n = width;
        for(; i < n; ++i) {
            v = pos1;
            v.x += Config.TileSizeX * i;
            MakeTile(v, (col++) % 2, true);
        }


        // One row above the top row, built without blocks.
        tile = GetTile(0, height - 1);
        v = tile.transform.position;
        pos1 = new Vector3(v.x, v.y, 0);
        pos1.y += Config.TileSizeY;
        i = 0;
        col = 1;
        n = width;
        for(; i < n; ++i) {
            v = pos1;
            v.x += Config.TileSizeX * i;
            MakeTile(v, (col++) % 2, false);
        }

    }

    void ClearBoard()
    {
    }

    private void PlayTutorialIfRequired()
    {
        // At exactly TutorialMinLevel the pointer tutorial plays and the method returns; below it
        // a content item named "Tutorial" plus the level id plays if one exists; higher levels get
        // none.
        int levelId = GameManager.LevelState.levelID;
        if (levelId == Config.TutorialMinLevel) {
            ShowTutorialPointer1();
        }

        if (levelId >= Config.TutorialMinLevel)
            return;

        string tutorialName = "Tutorial" + levelId;

        if (GameManager.GetContent.ItemExists(tutorialName))
        {
            m_BoardTutorial = GameManager.GetContent.GetItem<BoardTutorial>(tutorialName);
            m_BoardTutorial.Play();
        }
    }

    private void ResetToNormal()
    {
        // Removes the board tutorial after an accepted chain, only while the player manager
        // reports tutorial mode.
        if (!GameManager.PlayerManager.IsInTutorial())
            return;

        if (m_BoardTutorial != null) { m_BoardTutorial.Destroy(); }
    }

    public void ShowTutorialPointer1()
    {
        m_BoardTutorial = GameManager.GetContent.GetItem<BoardTutorial>("Tutorial10000");
        m_BoardTutorial.Play();
    }

    public void ShowTutorialPointer2()
    {
        m_BoardTutorial = GameManager.GetContent.GetItem<BoardTutorial>("Tutorial10001");
        m_BoardTutorial.Play();
    }

    private void PauseHandAnimation(bool paused)
    {
        if (m_BoardTutorial != null) { m_BoardTutorial.SetPaused(paused); }
    }

    /// <summary>
    /// Creates a special stone of the specified type.
    /// </summary>
    /// <returns>The special stone.</returns>
    /// <param name="type">Type.</param>
    public BoardObject CreateSpecialStone(StoneType type, StoneColor color, Hero hero = null, List<Tile> limitedZone = null)
    {
        // Non-special types are refused. Colour stones go to a random eligible tile,
        // BoosterDoubleRocket, BoosterEarthquakeGem and BoosterMegaGem go to a tile from
        // limitedZone when one is given, and others use GetFreeTileFromBottomUp; the chosen tile's
        // stone is removed at once and replaced before OnSpecialStoneCreated fires.
        if (!type.IsSpecial())
        {
            return null;
        }

        Tile freeTile;
        bool boosterOnLimitedZone = (type == StoneType.BoosterDoubleRocket || type == StoneType.BoosterEarthquakeGem || type == StoneType.BoosterMegaGem);

        if (type == StoneType.ColorStone)
            freeTile = GetFreeRandomTile();
        else if (boosterOnLimitedZone && limitedZone != null)
            freeTile = GetTileFromLimitedZone(limitedZone);
        else
            freeTile = GetFreeTileFromBottomUp();

        if (freeTile == null || freeTile.stone == null)
        {
            Log.w("Can't spawn special stone, no free tiles");
            return null;
        }

        freeTile.stone.Remove(RMFlags.Immediately);
        freeTile.stone = TileGenerator.NewStone(freeTile, type, color, colors, (BOFlags)0, hero);
        if (OnSpecialStoneCreated != null)
            OnSpecialStoneCreated(freeTile);
        return freeTile.stone;
    }


    /// <summary>
    /// Checks if the given id corresponds to a stone that can be thrown
    /// </summary>
    /// <returns>true or false</returns>
    public bool IsSpecialBlock(string id)
    {
        // Answers only whether the content holds an item with that id.
        if (!GameManager.GetContent.ItemExists(id))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates the selected special block.
    /// </summary>
    /// <returns>The special block.</returns>
    public Tile CreateSpecialBlock(string id, System.Action<Sequence> stoneTween = null)
    {
        // Replaces a random eligible stone with a skinned block from content, optionally passing
        // its throw sequence to the caller.
        if (!GameManager.GetContent.ItemExists(id)) {
            return null;
        }
        Tile freeTile = GetFreeRandomTile();
        if (freeTile == null || freeTile.stone == null) {
            Log.w("Can't spawn special block, no free tiles");
            return null;
        }

        freeTile.stone.Remove(RMFlags.Immediately);
        freeTile.stone = TileGenerator.NewSkinnedBlock(freeTile, id);

        if (stoneTween != null) {
            Sequence stoneThrowSeq = StoneThrowAnim(freeTile.stone);
            stoneTween(stoneThrowSeq);
        }
        // A booster block counts like a destroyed spreading block, so ProcessSpreadingBlocks skips
        // growth at the end of this turn.
        if ((freeTile.stone.Flags & BOFlags.Booster) == BOFlags.Booster) {
            spreadingBlocksDestroyed++;
        }
        return freeTile;
    }

    public void CrushBlock(Tile tile) {
        string[] anims = new string[] {"explosion_block-1",
                                        "explosion_block-2",
                                        "explosion_block-3",
                                        "explosion_block-4"};
        // Clears Selectable and CanFall first so the stone can't join a chain or fall while the
        // four-frame explosion plays; the stone is removed when the animation calls back.
        tile.stone.Flags &= ~(BOFlags.Selectable | BOFlags.CanFall);
        SpriteRenderer mySprite = tile.GetStoneRenderer();
        AnimUtil.PlayGenericSpriteAnimation(anims, mySprite, () => {
            tile.stone.Remove(RMFlags.Immediately);
        });
    }

    /// <summary>
    /// Crushes a random block instantly, without using the StoneRemover.
    /// </summary>
    public void CrushRandomBlock()
    {
        // GetFreeRandomTile returns a tile with a non-special, unselected stone resting on it, so
        // that stone is what gets crushed.
        Tile boardTile = GetFreeRandomTile();
        if (boardTile != null && boardTile.stone != null) {
            CrushBlock(boardTile);
        } else {
            Log.w("Can't crush stone, no free tiles");
        }
    }

    /// <summary>
    /// Return the amount of gems not removed (used to calculate ultimate rocket bonus)
    /// </summary>
    /// <returns></returns>
    public int CurrentlyFreeGems() {
        // Counts tiles whose HasStone is true; CurrentlyFreeNormalGems below leaves out special
        // stones.
        int i;
        int n;
        int count = 0;
        for (i = 0, n = boardTiles.Length; i < n; ++i)
        {
            if (boardTiles[i].HasStone())
                count++;
        }
        return count;
    }

    public int CurrentlyFreeNormalGems() {
        int i;
        int n;
        int count = 0;
        for (i = 0, n = boardTiles.Length; i < n; ++i)
        {
            if (boardTiles[i].HasStone() && !boardTiles[i].IsSpecial())
                count++;
        }
        return count;
    }

    private Sequence StoneThrowAnim(BoardObject stone) {

        // Calls Throw with an offset of (0, 6.5, 0) and 1.5; when the sequence reaches its end,
        // the ring plays on the tile the stone's weak reference points to at that moment.
        GameManager.Sound.Play(Sound.Enemy_Ability, true);

        return stone.Throw(new Vector3(0, 6.5f, 0), 1.5f).AppendCallback(() => {

            Tile t = (Tile)stone.tile.Target;
            AnimUtil.PlayRingAnimation(t.AnimSprite);
            GameManager.Sound.Play(Sound.Enemy_Object_Drop, true);
        });
    }

    public void AnimateLineBomb(UnityEngine.Color c, IntPosition pos, BombDirection direction, int positiveDirection, int negativeDirection)
    {
        // Around bombs are drawn by AnimateAroundBomb instead.
        if (direction == BombDirection.Around)
        {
            return;
        }

        // The particle object comes from the pool, is placed on the bomb tile and goes back to the
        // pool when its sequence completes.
        TileParticles tileParticle = tileParticles.Get();
        Tile tileBomb = GetTile(pos);
        tileParticle.transform.position = tileBomb.transform.position;
        tileParticle.AnimateLineBomb(c, direction, positiveDirection, negativeDirection).OnComplete(() =>
        {
            tileParticles.Recycle(tileParticle);
        });
    }

    public void AnimateAroundBomb(UnityEngine.Color c, IntPosition pos, BombDirection direction)
    {
        if (direction != BombDirection.Around)
        {
            return;
        }
        TileParticles tileParticle = tileParticles.Get();
        Tile tileBomb = GetTile(pos);
        tileParticle.transform.position = tileBomb.transform.position;
        tileParticle.AnimateAroundBomb(c, direction).OnComplete(() =>
        {
            tileParticles.Recycle(tileParticle);
        });
    }

    /// <summary>
    /// DEBUG tools.
    /// </summary>
    /// <returns>The tile stack list.</returns>
    /// <param name="stacklist">Stacklist.</param>
    public string DebugTileStackList(List<Game.Container.Stack<Tile>> stacklist) {
        // One bracketed line per stack, joining each tile's string form.
        string res = string.Empty;
        if(stacklist != null) {
            foreach(var stack in stacklist) {
                res += "[";
                for(int i = 0; i < stack.Length(); ++i)
                    res += stack.At(i);
                res += "]\n";
            }
        }
        return res;
    }
    public string DebugTileList(List<Tile> list) {
        if(list == null)
            return string.Empty;
        // Marks listed tiles with X and others with - in lines of width cells, then appends their
        // coordinates.
        bool[] contained = new bool[width * height];
        string test = string.Empty;
        foreach(var t in list) {
            contained[t.x + (t.y * width)] = true;
            test += "{" + t.x + "," + t.y + "}";
        }

        string s = string.Empty;
        for(int i = 0, n = width * height; i < n; ++i) {
            if(i % width == 0) {
                s = "\n" + s;
            }
            s += (contained[i] ? "X" : "-") + " ";
        }
        return "[\n" + s + "\n]" + test;
    }

    private bool GetMouseButton(int button)
    {
        return Utils.GetMouseButton(button);
    }
    
    private Vector3 GetMousePosition()
    {
        return Utils.GetMousePosition();
    }
}
