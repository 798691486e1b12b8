/*
 * On wake, fills an optional label with the current level's ID, or clears it when no level state
 * exists.
 */
using System;
using UnityEngine;
using TMPro;

public class QuitGamePlayContentView : MonoBehaviour
{
	public TextMeshProUGUI VersionLabel;

	public void Awake()
	{
		if (VersionLabel != null)
		{
			LevelState state = GameManager.Get.GetLevelState();
			if (state != null)
			{
				VersionLabel.text = String.Format("{0}", state.levelID);
			}
			else
			{
				VersionLabel.text = string.Empty;
			}
		}
	}
}
