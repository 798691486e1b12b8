/*
 * Shows how many diamonds a pack grants by inserting EarnedDiamonds into the localized gems_amount
 * text.
 */
using Game.Model;
using TMPro;
using UnityEngine;

public class IAPPopupContentView : MonoBehaviour {

    public TextMeshProUGUI diamondCount;

    public void Present(DiamondPack diamondPack)
    {
        diamondCount.text = string.Format(StringExtensions.LocalizedString("gems_amount"), diamondPack.EarnedDiamonds);
    }
}
