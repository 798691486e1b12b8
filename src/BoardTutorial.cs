/*
 * Runs a scripted board tutorial: a hand sprite loops over a list of tile positions to show a
 * move, the other tiles can be made unselectable, and an optional text box is placed next to an
 * anchor tile. Awake builds the hand and its paused looping sequence. Play starts the loop and
 * reconfigures the board, and SetPaused fades the hand out or back in. Tile flags saved in Play
 * are only restored in OnDestroy, so the object has to be destroyed to hand the board back.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Game.Container;

public class BoardTutorial : MonoBehaviour
{
    public int LevelID = -1;
    public string TranslationKey;
    /// <summary>
    /// Ordered path of the hand and the only tiles left selectable; its count also becomes the
    /// board's minimum selection. It must hold at least one position, because Awake places the hand
    /// on the first one.
    /// </summary>
    public List<IntPosition> TutorialTiles = new List<IntPosition>();
    /// <summary>
    /// Tiles whose stones are lifted above the dimmed board like the tutorial tiles, but whose
    /// selectability is left alone.
    /// </summary>
    public List<IntPosition> HighlightedTiles = new List<IntPosition>();
    public IntPosition AnchorTile = new IntPosition(0, 0);
    public WhiteBoxOverlay.Orientation WhiteBoxOrientation = WhiteBoxOverlay.Orientation.TopCenter;
    /// <summary>
    /// When true, Play saves and clears every tile's selection flags and OnDestroy restores them;
    /// when false, flags are neither saved nor restored.
    /// </summary>
    public bool DisableInput = true;

    private SpriteRenderer m_HandRenderer;
    private Sequence m_HandSequence;
    private Sequence m_PauseSequence;
    private WhiteBoxOverlay m_Overlay;

    /// <summary>
    /// Runs before Play, so the serialized tile lists and GameManager.Board must already be in
    /// place when the component wakes.
    /// </summary>
    private void Awake ()
    {
        m_HandRenderer = CreateHandRenderer();
        m_HandSequence = CreateHandSequence(m_HandRenderer);
    }

    private void OnDestroy ()
    {
        RestoreFlags();

        // The hand sequence is built with auto-kill off, so it has to be killed here explicitly.
        m_HandSequence.Kill();
        if(m_HandRenderer != null) Destroy(m_HandRenderer.gameObject);
        if(m_Overlay != null)
        {
            // The box is created with canAnimateOut false and is only switched on here, right
            // before it is dismissed.
            m_Overlay.canAnimateOut = true;
            m_Overlay.AnimateOut();
        }
    }

    public void Play()
    {
        // Restart rewinds the paused loop built in Awake and plays it from the first fade-in.
        m_HandSequence.Restart();

        Board board = GameManager.Board;
        board.Overlay.Dim(false);
        // Three tutorial tiles make three the minimum selection; RestoreFlags later puts it back
        // to 3.
        board.minimumSelection = TutorialTiles.Count;

        if(DisableInput)
        {
            Tile[] tiles = board.Tiles;
            for(int i = 0, cnt = tiles.Length; i < cnt; i++)
            {
                Tile tile = tiles[i];
                // Flags are saved before being cleared so RestoreFlags can return each tile to its
                // earlier state.
                tile.SaveFlags();
                tile.SetSelectable(false);
                tile.SetSelectableAsFirst(false);
            }
        }
    
        // Runs after the blanket disable, so these tiles end up selectable either way. HERO_LAYER
        // - 1 is 119, which lifts their stones above the 111 (BASE_LAYER + 1) they are reset to
        // later.
        for(int i = 0, cnt = TutorialTiles.Count; i < cnt; i++)
        {
            IntPosition pos = TutorialTiles[i];
            Tile tile = board.GetTileUnsafe(pos.x, pos.y);
            tile.SetSelectable(true);
            tile.SetSelectableAsFirst(true);
            if(tile.stone != null) tile.stone.Renderer.sortingOrder = C.HERO_LAYER - 1;
        }

        for(int i = 0, cnt = HighlightedTiles.Count; i < cnt; i++)
        {
            IntPosition pos = HighlightedTiles[i];
            Tile tile = board.GetTileUnsafe(pos.x, pos.y);
            if(tile.stone != null) tile.stone.Renderer.sortingOrder = C.HERO_LAYER - 1;
        }

        // With no key there is no text box, and OnDestroy skips it.
        if(!string.IsNullOrEmpty(TranslationKey))
        {
            m_Overlay = Instantiate(GameManager.GetContent.GetPrefab<WhiteBoxOverlay>("WhiteBoxOverlay").gameObject, GameManager.PopupManager.transform).GetComponent<WhiteBoxOverlay>();
            m_Overlay.pooled = false;
            m_Overlay.DestroyObjectAfterAnimOut = true;
            m_Overlay.canAnimateOut = false;
            m_Overlay.textLabel.Key = TranslationKey;

            Vector3 overlayPos = board.GetTile(AnchorTile).transform.position;
            // The cast compares declaration positions, so every orientation from BottomLeft onward
            // puts the box 0.75 below the anchor's centre and the rest 0.75 above; an anchor at y
            // 2.0 gives 1.25 or 2.75.
            if((int)WhiteBoxOrientation >= (int)WhiteBoxOverlay.Orientation.BottomLeft) overlayPos.y -= 0.75f;
            else overlayPos.y += 0.75f;

            m_Overlay.SetPosition(WhiteBoxOrientation, overlayPos);
            m_Overlay.AnimateIn();
        }
    }

    /// <summary>
    /// Any running fade is killed first so only one fade is active. A killed pause fade never
    /// reaches its callback, so a quick pause followed by a resume leaves the loop running.
    /// </summary>
    public void SetPaused(bool paused)
    {
        if(paused)
        {
            m_PauseSequence?.Kill();
            m_PauseSequence = DOTween.Sequence()
                .Append(m_HandRenderer.DOFade(0f, 0.2f))
                .AppendCallback(() =>
                {
                    m_HandSequence.Pause();
                    m_PauseSequence = null;
                });
        }
        else
        {
            // The loop resumes at once while the hand is still transparent, and the hand then
            // fades back in over 0.2 seconds.
            m_HandSequence.Play();

            m_PauseSequence?.Kill();
            m_PauseSequence = DOTween.Sequence()
                .Append(m_HandRenderer.DOFade(1f, 0.2f))
                .AppendCallback(() =>
                {
                    m_PauseSequence = null;
                });
        }
    }

    private void RestoreFlags()
    {
        // Tile flags were only saved when input was disabled, so they are restored only then.
        LevelState levelState = GameManager.LevelState;
        // Board changes are made only while a level state and its board still exist.
        if(levelState != null)
        {
            Board board;
            if((board = levelState.board) != null)
            {
                board.Overlay.Brighten();
                // Every stone's sorting order is reset here, not only the stones that were raised.
                board.minimumSelection = 3;

                Tile[] tiles = board.Tiles;
                for(int i = 0, cnt = tiles.Length; i < cnt; i++)
                {
                    if(DisableInput) board.Tiles[i].RestoreFlags();
                    if(board.Tiles[i].stone != null) board.Tiles[i].stone.Renderer.sortingOrder = C.BASE_LAYER + 1;
                }
            }
        }
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    private SpriteRenderer CreateHandRenderer()
    {
        GameObject handGameObject = new GameObject("Hand");
        SpriteRenderer handRenderer = handGameObject.AddComponent<SpriteRenderer>();
        handRenderer.sprite = GameManager.GetContent.GetSprite("hand_pointer_01");
        // 135 on the Stones layer keeps the hand drawn above stones raised to 119.
        handRenderer.sortingOrder = 135;
        handRenderer.sortingLayerName = "Stones";

        return handRenderer;
    }

    private Sequence CreateHandSequence(SpriteRenderer r)
    {
        GameObject go = r.gameObject;

        // The opening fade and scale are From tweens, so the hand starts invisible at scale 1.2
        // and settles to its normal look.
        Sequence s = DOTween.Sequence()
            .Append(r.DOFade(0f, .2f).From())
            .Join(go.transform.DOScale(1.2f, 0.2f).From())
            .AppendInterval(0.1f);
            
        Vector3[] coordinates = ConvertToCoordinates(TutorialTiles);
        for(int i = 0, cnt = coordinates.Length; i < cnt; i++)
        {
            // Each tutorial tile adds a 0.35 second move, so three tiles take 1.05 seconds of
            // travel.
            s.Append(go.transform.DOMove(coordinates[i], 0.35f));
        }

        go.transform.position = coordinates[0];
        // Infinite loops with auto-kill off keep the sequence reusable for Restart and Play. The
        // closing fade-out, grow and 0.75 second wait run before each repeat.
        s.SetLoops(-1).SetAutoKill(false)
            .AppendInterval(0.1f)
            .Append(r.DOFade(0f, .2f))
            .Join(go.transform.DOScale(1.2f, 0.2f))
            .AppendInterval(0.75f);

        s.Pause();

        return s;
    }

    private Vector3[] ConvertToCoordinates(List<IntPosition> tiles)
    {
        Board board = GameManager.Board;

        Vector3[] coords = new Vector3[tiles.Count];

        for(int i = 0, cnt = tiles.Count; i < cnt; i++)
        {
            Vector3 pos = board.GetTile(tiles[i]).gameObject.transform.position;
            // The hand sits half a unit below the tile centre; a tile at (3, 4, 0) gives (3, 3.5,
            // 1).
            pos.y -= 0.5f;
            pos.z = 1;
            coords[i] = pos;
        }

        return coords;
    }
}
