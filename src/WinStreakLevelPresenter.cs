/*
 * Shows the sprite for a win streak level and can also show a halo. A level of 0 or less, or
 * having no sprites, hides both the image and the halo. Awake caches the halo's Image for the Halo
 * property and can present a serialized level at start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinStreakLevelPresenter : MonoBehaviour {

    [Header("UI")]
    [SerializeField]
    protected Image image;

    [SerializeField]
    protected GameObject halo;

    [SerializeField]
    protected Sprite[] spriteLevels;

    [Header("Awake")]
    [SerializeField]
    protected bool setLevelAtAwake;

    [SerializeField]
    protected int levelAtAwake;

    [SerializeField]
    protected bool enableHaloAtAwake;

    protected Image haloImage;

    public Image Image {
        get {
            return image;
        }
    }

    public Image Halo {
        get {
            return haloImage;
        }
    }

    void Awake() {

        haloImage = halo ? halo.GetComponent<Image>() : null;

        if (setLevelAtAwake) {
            Present(levelAtAwake, enableHaloAtAwake);
        }
    }

    public void Present(int winStreakLevel, bool enableHalo = false) {

        // Without an image nothing changes, not even the halo.
        if (!image) {
            return;
        }

        if (winStreakLevel <= 0 || spriteLevels == null || spriteLevels.Length == 0) {
            image.enabled = false;
            if (halo) {
                halo.SetActive(false);
            }
        }
        else {
            // Levels above the sprite count reuse the last sprite; for example, with 3 sprites,
            // level 5 uses index 2 and level 1 uses index 0.
            int spriteIndex = Mathf.Min(winStreakLevel, spriteLevels.Length) - 1;
            image.sprite = spriteLevels[spriteIndex];
            image.enabled = true;
            if (halo) {
                halo.SetActive(enableHalo);
            }
        }
    }

}
