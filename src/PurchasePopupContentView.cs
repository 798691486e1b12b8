/*
 * Fills a purchase popup for a chest, booster pack or booster with its localized title and icon,
 * animating the top image in and hiding the hero badge. The hero overload instead shows the badge
 * with the hero's avatar and leaves title, image and animation untouched. Accepted is a plain flag
 * that callers set and read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PurchasePopupContentView : MonoBehaviour
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI description;
	public TextMeshProUGUI footerLabel;
    public TweenUIJumpIn topImage;
	public Image image;
	public CanvasGroup heroBadge;
	public Image heroImage;

	public bool Accepted { get; set; }

	/// <summary>
	/// Animates the top image and hides the badge without changing title or icon.
	/// </summary>
	public void Present()
	{
        topImage.Animate();
		heroBadge.alpha = 0.0f;
	}

	public void Present(Game.Model.ChestDefinition chest)
	{
		heroBadge.alpha = 0.0f;
		title.text = chest.name.LocalizedString();
		image.sprite = chest.Icon;
        topImage.Animate();
	}

	public void Present(Game.Model.BoosterProductPackDefinition booster)
	{
		heroBadge.alpha = 0.0f;
		title.text = booster.Name.LocalizedString();
		image.sprite = booster.Icon;
        topImage.Animate();
	}

    public void Present(Game.Model.BoosterDefinition booster)
    {
        heroBadge.alpha = 0.0f;
        title.text = booster.name.LocalizedString();
        image.sprite = booster.Icon;
        topImage.Animate();
    }

	/// <summary>
	/// Only reveals the badge; title and main image keep whatever an earlier call set.
	/// </summary>
	public void Present(Game.Model.Hero hero)
	{
		heroBadge.alpha = 1.0f;
		heroImage.sprite = hero.GetAvatar();
	}
}
