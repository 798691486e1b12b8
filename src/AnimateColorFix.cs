/*
 * Reasserts a fixed colour every frame, on the sibling Image when doImage is set and otherwise on
 * the sibling Text, so other changes to that colour do not last.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimateColorFix : MonoBehaviour
{
    public Color color;
    public bool doImage = false;
    public Color imageColor;

    Text text;

    Text CurrentText
    {
        get
        {
            // The reference is looked up lazily and cached, so GetComponent runs again only while
            // it is still null.
            if (text == null)
            {
                text = GetComponent<Text>();
            }

            return text;
        }
    }

    Image image;

    Image CurrentImage
    {
        get
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }

            return image;
        }
    }

    void Update()
    {
        if (doImage)
            CurrentImage.color = imageColor;
        else
            CurrentText.color = color;

    }
}
