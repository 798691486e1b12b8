/*
 * Marks a purchase button as buyable or not by coloring its title white or red; the small title
 * and currency icon are only exposed for other code.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class SmallTitlePopupButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI smallTitleLabel;
    public Image currencyIcon;

    bool _canBeBought;

    public bool CanBeBought
    {
        get { return _canBeBought; }
        set
        {
            _canBeBought = value;
            if (value)
            {
                titleLabel.color = Color.white;
            }
            else
            {
                titleLabel.color = Game.Style.Colors.AmountRed;
            }
        }
    }
}
