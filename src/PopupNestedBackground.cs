/*
 * Shows the background only when the parent has more children than the configured static ones.
 */
using Game.Model;
using UnityEngine;
using UnityEngine.UI;

public class PopupNestedBackground : MonoBehaviour
{
	public Image background;

	public void Start()
	{
		if (background != null)
		{
			bool noNestedRender = transform.parent.childCount > 1 + Config.StaticChildren;
			background.enabled = noNestedRender;
		}
	}
}
