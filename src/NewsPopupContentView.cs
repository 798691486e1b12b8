/*
 * Shows a news message by handing a localization key to its label.
 */
using UnityEngine;

public class NewsPopupContentView : MonoBehaviour
{	
	[Header ("UI References")]
	public LocalTextMeshUGUI _NewsLabel;

	public void Present(PopupView popup, string newsLocalKey)
	{
		_NewsLabel.Key = newsLocalKey;
	}	
}
