/*
 * Holds the text, background and button one log row needs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugLogRow : MonoBehaviour
{
    public TextMeshProUGUI Text;
    public Image Background;
    public Button Button;
}
