/*
 * Shows a sprite from sprites on image, either cycling in order on each call or at an index
 * wrapped with modulo.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundPresenter : MonoBehaviour {

    public Sprite[] sprites;
    public Image image;

    int current = 0;

    public void PresentAlternating() {

        image.sprite = sprites[current++ % sprites.Length];
    }

    public void PresentIndex(int index) {

        image.sprite = sprites[index % sprites.Length];
    }

}
