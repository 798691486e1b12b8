/*
 * Groups an Image with a legacy Text and a TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LabeledImage : MonoBehaviour
{
    public Image image;
    public Text label;
    public TextMeshProUGUI label2;
}
