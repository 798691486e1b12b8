/*
 * A wall on one side of a tile that loses one level each time a nearby match happens, changing its
 * sprite and playing a break animation and sound, then removing itself when the level reaches
 * zero. Init must be called first, because it caches both child renderers that the other methods
 * use.
 */
using UnityEngine;

public class Wall : MonoBehaviour
{
    public IslandAssets assets;

    SpriteRenderer srenderer;
    SpriteRenderer animSprite;
    TileSide side;
    int level;

    public int Level { get { return level; } }

    public void Init(TileSide side, int level)
    {
        this.side = side;
        this.level = level;

        GameObject go = transform.Find("Sprite").gameObject;
        srenderer = go.GetComponent<SpriteRenderer>();
        srenderer.sprite = GetWallSprite(side, level);

        go = transform.Find("AnimSprite").gameObject;
        animSprite = go.GetComponent<SpriteRenderer>();
        Vector3 animPos = go.transform.position;
        // The animation sprite is moved 0.75 units outward toward the wall's side. For example,
        // Top raises its y by 0.75.
        switch (side)
        {
            case TileSide.Top:
                animPos.y += 0.75f;
                break;
            case TileSide.Right:
                animPos.x += 0.75f;
                break;
            case TileSide.Bottom:
                animPos.y -= 0.75f;
                break;
            case TileSide.Left:
                animPos.x -= 0.75f;
                break;
        }
        go.transform.position = animPos;
        go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
    }

    public void MatchNear()
    {
        if (level == -1)
        {
            return;
        }

        // The level drops before Eradicate runs. From 1 it reaches 0, which destroys the wall.
        // From 0 it becomes -1, and Eradicate then returns without doing anything.
        level--;

        Eradicate();
    }

    Sprite GetWallSprite(TileSide side, int level)
    {
        // Each array is read at level + 1, so level -1 uses index 0. A side not listed here
        // returns null.
        switch (side)
        {
            case TileSide.Top:
                return assets.WallTopLevels[level + 1];
            case TileSide.Right:
                return assets.WallRightLevels[level + 1];
            case TileSide.Bottom:
                return assets.WallBottomLevels[level + 1];
            case TileSide.Left:
                return assets.WallLeftLevels[level + 1];
        }

        return null;
    }

    void Eradicate()
    {
        if (level < 0)
        {
            return;
        }

        PlayBlockDestroy();
        
        GameManager.Sound.Play(Sound.Game_WallBreak, true);

        if (level == 0)
        {
            srenderer.sprite = null;
            Destroy(gameObject, 0.5f);
            return;
        }

        srenderer.sprite = GetWallSprite(side, level);
    }
    
    private void PlayBlockDestroy()
    {
        string[] names = new string[]{"explosion_block-1", "explosion_block-2", "explosion_block-3", "explosion_block-4"};
        AnimUtil.PlayGenericSpriteAnimation(names, animSprite, null);
    }
}
