/*
 * Holds inspector references for an option panel's icon, title, description and button.
 */
using Game.Model;
using Game.Settings;
using UnityEngine;
using UnityEngine.UI;

public class PopupOptionPanel : MonoBehaviour
{
	public Image _icon;
	public TMPro.TextMeshProUGUI _title;
	public TMPro.TextMeshProUGUI _description;

	[Header("Button Variables")]
	public Button _button;
	public TMPro.TextMeshProUGUI _buttonLabel;
	public Image _buttonIcon;
}
