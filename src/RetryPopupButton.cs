/*
 * Only holds the retry and energy labels for other code to set.
 */
using UnityEngine.UI;
using UnityEngine;

public class RetryPopupButton : MonoBehaviour
{
    public Text _retryLabel;
    public Text _energyLabel;
}
