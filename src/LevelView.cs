/*
 * Holds the inspector references for one level marker: its sprites, stars, check mark, hero cage
 * and animation components. It switches the marker's extra sprites between a normal set and a
 * defeated set.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelView : MonoBehaviour {

    [Header("Settings")]
    public bool evil;

    [Header("Content")]
    public int index;

    public SpriteRenderer level;
    public LevelSprites levelSprites;

    public SpriteRenderer[] normalAdditional;
    public SpriteRenderer[] defeatedAdditional;

    public SpriteRenderer check;

    public GameObject stars;
    public SpriteRenderer star1;
    public SpriteRenderer star2;
    public SpriteRenderer star3;

    public SpriteRenderer heroCage;

    [Header("Animations")]
    public AnimationComponent[] animations;

    /// <summary>
    /// Enables each normalAdditional renderer when not defeated and each defeatedAdditional
    /// renderer when defeated, so only one set shows. Empty arrays are simply skipped.
    /// </summary>
    public void SetAdditionalSpriteVisibility(bool defeated) {
        for (int i = 0, length = normalAdditional.Length; i < length; ++i) {
            normalAdditional[i].enabled = !defeated;
        }
        for (int i = 0, length = defeatedAdditional.Length; i < length; ++i) {
            defeatedAdditional[i].enabled = defeated;
        }
    }

    /// <summary>
    /// Pairs the sprite for a level's normal state with the one for its defeated state.
    /// </summary>
    [Serializable]
    public struct LevelSprites {
        public Sprite normal;
        public Sprite defeated;
    }
}
