/*
 * Lays out a level's background: it sizes and places the top image to fit the screen and safe
 * area, and assigns the bottom sprite from Assets. It seeds Random with the level number, so
 * island directions and prop picks repeat for the same level. An optional particle system, created
 * in Awake, plays briefly when islands move.
 */
using System.Collections;
using UnityEngine;

public class Background : MonoBehaviour
{
    /// <summary>
    /// Objects and island slots filled in the Inspector.
    /// </summary>
    public GameObject bgBottom;
    public GameObject bgTop;
    public BackgroundIsland[] islands;
    public GameObject[] props;
    /// <summary>
    /// Stays null when the "TransitionSystem" prefab isn't found; SetIslandMovementEffect checks
    /// for that.
    /// </summary>
    private ParticleSystem movementParticles;

    private IslandAssets m_Assets;
    public IslandAssets Assets {
        get { return m_Assets; }
        set { m_Assets = value; }
    }

    public void Awake ()
    {
        var p = GameManager.GetContent.GetPrefab ("TransitionSystem");
        if (p != null) {
            movementParticles = Instantiate (p).GetComponent<ParticleSystem> ();
            movementParticles.transform.SetParent (transform);
        }
    }

    /// <summary>
    /// Scales the top image so its width fills the camera's view, keeping its current
    /// height-to-width ratio. Example: orthographic size 5 on a 1080×1920 screen is 10 units tall
    /// and 5.625 wide, so a 5-unit-wide sprite gets scale 1.125. Dividing by the parent's
    /// lossyScale turns the result into a local scale, and the extra 1.05 overscales it a little.
    /// </summary>
    public void AlignBackgroundTop ()
    {

        SpriteRenderer s = bgTop.GetComponent<SpriteRenderer> ();
        s.flipX = UnityEngine.Random.Range(0,2)==0;
        Bounds b = s.sprite.bounds;
        float h = Camera.main.orthographicSize * 2;
        float f = (h / Screen.height) * Screen.width / b.size.x;

        float yRatio = bgTop.transform.localScale.y / bgTop.transform.localScale.x;

        Vector3 parentScale = bgTop.transform.parent.lossyScale;

        Vector3 newScale = new Vector3(f, f * yRatio, 1);

        Vector3 compScale = new Vector3(newScale.x / parentScale.x, newScale.y / parentScale.y, 1);

        Vector3 p = bgTop.transform.localPosition;
        p.y = (h - (b.size.y * newScale.y)) / 2;
        p.x = 0;
        bgTop.transform.localScale = compScale * 1.05f;
        bgTop.transform.position = p;

    }

    /// <summary>
    /// Assets must be set first. The scale is half the safe-area height over the distance from the
    /// safe-area centre to the top of the screen: a full 1920 px safe area gives 960/960 = 1, and a
    /// 1800 px safe area centred at 900 gives 900/1020 ≈ 0.88.
    /// </summary>
    public void SetInWorld (int level)
    {
        SpriteRenderer s = bgBottom.GetComponent<SpriteRenderer> ();

        if (s != null) {
            s.sprite = m_Assets.BGBottom;
        }
        Rect p = ScreenExt.getSafeArea ();
        Vector3 v = Vector3.zero;
        gameObject.transform.localPosition = v;

        float ratioH = p.height / 2f;
        float ratioW = Screen.height - p.center.y;
        float scale = ratioH / ratioW;
        Vector3 parentScale = transform.parent.lossyScale;
        gameObject.transform.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, 1);

        // Runs before the seeding below, so its random flip isn't tied to the level.
        AlignBackgroundTop ();

        int len = islands.Length;

        Random.InitState (level );
        for (int i = 0; i < len; i++) {
            if (i > 0) {
                // Neighbouring islands are linked: island i starts in one direction and island i-1
                // ends in the opposite one.
                bool direction = UnityEngine.Random.Range(0, 2) == 0;
                islands[i].StartDirection (direction);
                islands[i - 1].EndDirection (!direction);
            }
            if (props.Length > 0)
            {
                // One random prop for each island, attached to the first child of the island
                // object at zero local offset.
                GameObject p2 = props[UnityEngine.Random.Range(0, props.Length)];
                GameObject g = Instantiate(p2);
                g.transform.SetParent(islands[i].Island.transform.GetChild(0));
                g.transform.localPosition = Vector3.zero;
                   g.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Restarts the particles from the beginning and stops them 0.75 s later.
    /// </summary>
    public void SetIslandMovementEffect ()
    {
        if (movementParticles) {
            movementParticles.Play ();
            movementParticles.time = 0;
            StartCoroutine (StopMovementParticles ());
        }
    }

    IEnumerator StopMovementParticles ()
    {
        yield return new WaitForSeconds (0.75f);
        movementParticles.Stop ();
    }
}
