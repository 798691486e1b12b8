/*
 * Holds the two text labels that a simple title and description popup uses.
 */
using TMPro;
using UnityEngine;

public class TitleDescriptionPopupContentView : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;
}
