/*
 * Shows a one-off tutorial text box over the board and waits for a tap to dismiss it. A caller
 * sets it up with SetTutorialInfo for a plain message, or with SetSpecialStone for a stone's title
 * and description, and then calls Present. Present locks board input, waits, shows the box, and
 * accepts a tap half a second later. The tap restores input and destroys the object, and OnDestroy
 * then runs the end callback, which also fires on any other destruction.
 */
using UnityEngine;
using DG.Tweening;

public class BoardTutorialTile : MonoBehaviour
{
    /// <summary>
    /// Checked by Update. It is set only after the box has been shown for 0.5 seconds, so an
    /// earlier tap is ignored.
    /// </summary>
    private bool m_EnableInput;
    private Tile m_Tile;
    private Vector3 m_OverlayPosition;
    private WhiteBoxOverlay.Orientation m_WhiteBoxOrientation;
    private WhiteBoxOverlay m_Overlay;
    private Sequence m_AnimationThrow;
    private string m_Message;
    private System.Action m_EndCallback;
    private float m_Delay;

    public void SetTutorialInfo(string messageKey, Vector3 overlayPosition, WhiteBoxOverlay.Orientation whiteBoxOrientation, float delay)
    {
        m_Delay = delay;
        // The key is localized once here, so Present shows the text as it was resolved at setup.
        m_Message = messageKey.LocalizedString();
        m_OverlayPosition = overlayPosition;
        m_WhiteBoxOrientation = whiteBoxOrientation;
    }

    public void SetSpecialStone(Sequence animationThrow, Tile tile, string titleKey, string descriptionKey)
    {
        m_Tile = tile;
        m_AnimationThrow = animationThrow;
        // Clears any delay set by SetTutorialInfo; the timing here follows the throw animation
        // instead.
        m_Delay = 0f;

        // The stone colour is passed to the format as a six-digit RGB hex string.
        m_Message = string.Format("title_description_f".LocalizedString(), titleKey.LocalizedString(), descriptionKey.LocalizedString(), ColorUtility.ToHtmlStringRGB(tile.GetColor().ToColor()));
        m_OverlayPosition = tile.transform.position;
        m_WhiteBoxOrientation = WhiteBoxOverlay.Orientation.BottomCenter;
        // With a board width of 7, columns 0 and 1 use BottomLeft, columns 5 and 6 use
        // BottomRight, and columns 2 to 4 use BottomCenter.
        if(tile.coord.x < 2) m_WhiteBoxOrientation = WhiteBoxOverlay.Orientation.BottomLeft;
        else if(tile.coord.x > GameManager.Board.width - 3) m_WhiteBoxOrientation = WhiteBoxOverlay.Orientation.BottomRight;
        // Bottom orientations put the box 0.75 below the tile, and the others 0.75 above.
        if((int)m_WhiteBoxOrientation >= (int)WhiteBoxOverlay.Orientation.BottomLeft) m_OverlayPosition.y -= 0.75f;
        else m_OverlayPosition.y += 0.75f;
    }

    public void Present(System.Action endCallback)
    {
        m_EndCallback = endCallback;

        // When a tile was set, it must hold a stone here.
        if(m_Tile != null) m_Tile.stone.Renderer.sortingOrder = C.HERO_LAYER - 1;

        GameManager.Board.SetBoadInputEnabled(false, true, false);

        // Waits out the rest of the throw plus 0.1 seconds; a 1.0 second throw with 0.4 elapsed
        // gives a 0.7 second wait.
        if(m_AnimationThrow != null && m_AnimationThrow.IsPlaying())
        {
            DOTween.Sequence()
                .AppendInterval(m_AnimationThrow.Duration(false) - m_AnimationThrow.Elapsed(false) + 0.1f)
                .AppendCallback(() =>
                {
                    AnimateInWhiteOverlay(m_Tile, m_Message);
                    m_Tile.stone.Renderer.sortingOrder = C.HERO_LAYER - 1;
                })
                .AppendInterval(0.5f)
                .AppendCallback(() => m_EnableInput = true);
        }
        else
        {
            DOTween.Sequence()
                .AppendInterval(m_Delay)
                .AppendCallback(() =>
                {
                    AnimateInWhiteOverlay(m_Tile, m_Message);
                    if(m_Tile != null) m_Tile.stone.Renderer.sortingOrder = C.HERO_LAYER - 1;
                })
                .AppendInterval(0.5f)
                .AppendCallback(() => m_EnableInput = true);
        }
    }

    private void AnimateInWhiteOverlay(Tile tile, string text)
    {
        m_Overlay = Instantiate(GameManager.GetContent.GetPrefab<WhiteBoxOverlay>("WhiteBoxOverlay").gameObject, GameManager.PopupManager.transform).GetComponent<WhiteBoxOverlay>();
        m_Overlay.pooled = false;
        m_Overlay.DestroyObjectAfterAnimOut = true;
        m_Overlay.canAnimateOut = false;
        m_Overlay.textLabel.TextComponent.text = text;
        m_Overlay.SetPosition(m_WhiteBoxOrientation, m_OverlayPosition);
        m_Overlay.AnimateIn();
        // Moved to the first child slot under the popup manager, which puts it ahead of the other
        // popups there in drawing order.
        m_Overlay.transform.SetAsFirstSibling();
    }

    private void Update()
    {
        if(!m_EnableInput) return;

        if(Utils.GetTouchUp())
        {
            // Returns the stone to the base sorting order.
            if(m_Tile != null) m_Tile.stone.Renderer.sortingOrder = C.BASE_LAYER + 1;

            m_EnableInput = false;
            m_Overlay.canAnimateOut = true;
            m_Overlay.AnimateOut();
            GameManager.Board.SetBoadInputEnabled(true, true, false);

            // Destruction is scheduled through a sequence callback instead of being done inline;
            // OnDestroy then fires the end callback.
            DOTween.Sequence().AppendCallback(() => Destroy(gameObject));
        }
    }

    private void OnDestroy()
    {
        m_EndCallback?.Invoke();
    }
}
