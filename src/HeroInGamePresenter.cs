/*
 * Draws a hero card. Present shows a real hero either locked or unlocked, and PresentUnkownHero
 * shows a placeholder for a stone color in the locked look. Locked cards get a half-transparent
 * background, hidden level and stats, and an icon material vector whose last component is 0.
 * Unlocked cards use 0.5 there, set the special gem sprite, show the level, and show health plus
 * either attack or healing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Model;

//---------------------------------------------------------------------
//---------------------------------------------------------------------
public class HeroInGamePresenter : MonoBehaviour
{
	//---------------------------------------------------------------------
	// UI Elements
	//---------------------------------------------------------------------
	public Button _HeroButton;

	public Image _BackgroundCard;
	public Image _HeroIcon;
	public Material m_HeroIconMaterial;

	public Image _LevelIcon;
	public TextMeshProUGUI _LevelLabel;

	public Image _StoneIcon;
	public LabeledImage _AttackAttribute;
	public LabeledImage _HealingAttribute;
	public LabeledImage _HealthAttribute;

	public Image _LockIcon;

	[Header("Sprite References")]
	public Sprite _UnknownHeroSprite;

	//---------------------------------------------------------------------
	// MonoBehaviour
	//---------------------------------------------------------------------
	private void Awake()
	{
		if (_HeroIcon && m_HeroIconMaterial)
		{
			// Instantiate copies the material, so SetVector calls on one card don't change the
			// shared asset or other cards. Both presentation methods call SetVector on this field
			// unconditionally, so the material must be assigned.
			m_HeroIconMaterial = Instantiate(m_HeroIconMaterial) as Material;
			_HeroIcon.material = m_HeroIconMaterial;
		}
	}

	//---------------------------------------------------------------------
	// Presentation
	//---------------------------------------------------------------------
	public void Present(Game.Model.Hero hero, bool locked)
	{
		// Lock vs. Unlocked
		_LockIcon.enabled = locked;
		// The stone icon shows only when the hero is unlocked and at or above the configured
		// level. Its sprite is still set below for any unlocked hero.
		_StoneIcon.enabled = (!locked && (hero.Level >= Config.HeroSpecialStoneUnlockLevel));

		// Set images
		_BackgroundCard.sprite = GameManager.GetContent.GetSprite(hero.Definition.color.ToBackgroundSprite());
		_HeroIcon.sprite = hero.GetAvatar();

		_LevelIcon.sprite = HeroPresenter.LevelBackgroundForColor(hero.Definition.color);
		// Concatenating with an empty string converts the level number to text.
		_LevelLabel.text = hero.Level + string.Empty;
		_LevelIcon.enabled = !locked;
		_LevelLabel.enabled = !locked;

		if (locked)
		{
			// Grayed
			// 1) Card
			_BackgroundCard.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

			// 2) Icon
			m_HeroIconMaterial.SetVector("_HSBCVec", new Vector4(0f, 0.5f, 0.5f, 0.0f));

			// 3) Special Gem - Nothing

			// 4) Stats
			_AttackAttribute.gameObject.SetActive(false);
			_HealingAttribute.gameObject.SetActive(false);
			_HealthAttribute.gameObject.SetActive(false);
		}
		else
		{
			// Colored
			// 1) Card
			_BackgroundCard.color = Color.white;

			// 2) Icon
			m_HeroIconMaterial.SetVector("_HSBCVec", new Vector4(0f, 0.5f, 0.5f, 0.5f));

			// 3) Special Gem
			string specialGemIcon = hero.Definition.specialGem.ToAssetString(hero.Definition.color);
			// The prefab asset name comes from the hero's special gem and color; the prefab's
			// sprite becomes the stone icon.
			BoardObject gemPrefab= GameManager.GetContent.GetPrefab<BoardObject>(specialGemIcon);
			_StoneIcon.sprite = gemPrefab.sprite;

			// 4) Stats
			if (hero.AttackPowerBase >= hero.HealingPowerBase)
			{
				// Attacker
				_AttackAttribute.gameObject.SetActive(true);
				// This branch is taken when attack is at least healing, so a tie such as 10 and 10
				// shows attack and hides healing.
				_AttackAttribute.label2.text = hero.AttackPowerBase + string.Empty;
				_HealingAttribute.gameObject.SetActive(false);
			}
			else
			{
				// Healer
				_HealingAttribute.gameObject.SetActive(true);
				_HealingAttribute.label2.text = hero.HealingPowerBase + string.Empty;
				_AttackAttribute.gameObject.SetActive(false);
			}

			// There's ALWAYS health
			_HealthAttribute.gameObject.SetActive(true);
			_HealthAttribute.label2.text = hero.HealthBase + string.Empty;
		}
	}

	//---------------------------------------------------------------------
	public void PresentUnkownHero(StoneColor color)
	{
		// Hardcoded because we know the hero is locked - no stat calculations necessary
		_LockIcon.enabled = true;
		// The placeholder has no level or stats, so the stone, level and all three attributes are
		// hidden.
		_StoneIcon.enabled = false;
	
		// Card
		_BackgroundCard.sprite = GameManager.GetContent.GetSprite(color.ToBackgroundSprite());

		// Icon
		_HeroIcon.sprite = _UnknownHeroSprite;

		// Level
		_LevelLabel.text = String.Empty;
		_LevelIcon.enabled = false;
		_LevelLabel.enabled = false;

		// Coloring
		_BackgroundCard.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		m_HeroIconMaterial.SetVector("_HSBCVec", new Vector4(0f, 0.5f, 0.5f, 0.0f));

		// Stats
		_AttackAttribute.gameObject.SetActive(false);
		_HealingAttribute.gameObject.SetActive(false);
		_HealthAttribute.gameObject.SetActive(false);
	}
}
