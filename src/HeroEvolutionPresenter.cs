/*
 * Draws one hero evolution milestone at the configured level. A reached milestone shows a check
 * mark at reduced scale, an unreached one shows the hero's avatar for that level at enlarged
 * scale, and both show the level caption.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class HeroEvolutionPresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// UI Elements
	//---------------------------------------------------------------------

	public Image heroIcon;
	public Image checkMark;
	public TextMeshProUGUI levelLabel;
	public int level;

	//---------------------------------------------------------------------
	// Presentation
	//---------------------------------------------------------------------

	public void PresentHeroEvolution(Game.Model.Hero hero)
	{
		// Reached when the hero's level is at least the milestone's; for example, milestone 5 with
		// a level-5 hero counts as unlocked.
		bool unlocked = (hero.Level >= level);

		heroIcon.enabled = !unlocked;
		checkMark.enabled = unlocked;

		if (unlocked)
		{
			transform.localScale = Vector3.one * 0.7f;
		}
		else
		{
			transform.localScale = Vector3.one * 1.2f;
			heroIcon.sprite = hero.GetAvatar(level);
		}

		levelLabel.text = string.Format("lvl_x".LocalizedString(), level);
	}
}
