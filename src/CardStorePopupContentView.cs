/*
 * Holds only a stock label reference and has no behavior.
 */
using Game.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardStorePopupContentView : MonoBehaviour
{

    public TextMeshProUGUI _StockLabel;


}
