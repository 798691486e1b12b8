/*
 * Displays a hero card in Unity UI. PresentHero fills whichever image and label references are
 * assigned from a Hero model, switching between an unlocked look (level, descriptions, card
 * progress, level bar, full-opacity art) and a locked look (faded art, grey panels, cleared text,
 * lock icon). PresentUnknownHero shows a placeholder card for a stone color. Three static helpers
 * map a StoneColor to a background sprite looked up by name in GameManager.Model. Awake clones the
 * assigned material, so the HSBC vector written by the present methods changes only this card's
 * icon and special stone. Legacy Text/LocalText fields and their TMP "2" copies are updated side
 * by side.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Model;

public class HeroPresenter : MonoBehaviour {
    /// <summary>
    /// The last hero passed to PresentHero, including null; PresentUnknownHero leaves it unchanged.
    /// </summary>
    public Game.Model.Hero Hero => m_Hero;
    /// <summary>
    /// The unlocked flag from the last PresentHero call; it is stored even when the hero is null.
    /// </summary>
    public bool Unlocked => m_Unlocked;

    /// <summary>
    /// _ShowCardsRemainingText is read each time a cards-detail formatter runs, not when the
    /// formatter is assigned. When it is false, the localized pattern is replaced by a bare
    /// "{0}/{1}".
    /// </summary>
    [Header("Progress Bar Config")]
    public bool _ShowCardsRemainingText;

    /// <summary>
    /// PresentHero toggles containerGameObject without a null check, so it must be assigned. The
    /// other references are null-checked there and may be left empty.
    /// </summary>
    [Header("UI References")]
    public GameObject containerGameObject;
    public Image icon;
    public Text nameLabel;
    public LocalText nameLabelLocal;
    public Text fullLevelLabel;
    public Text descriptionLabel;
    public LocalText descriptionLabelLocal;
    public Image levelIcon;
    public Text levelLabel;
    public Image specialStoneIcon;
    public LocalText specialLabel;
    public LocalText specialDescriptionLabel;
    public GameObject newBadge;
    public Image iconPanel;
    public Image ribbonPanel;
    public Image overlayIcon;
    public Image backgroundImage;
    public Image backgroundTitleImage;
    public Image lockImage;
    public Image borderBackground;

    // Copies of TMP labels for new card UI
    public TMPro.TextMeshProUGUI nameLabel2;
    public TMPro.TextMeshProUGUI fullLevelLabel2;
    public TMPro.TextMeshProUGUI descriptionLabel2;
    public TMPro.TextMeshProUGUI levelLabel2;
    public TMPro.TextMeshProUGUI cardsDetailLabel2;
    public LocalTextMeshUGUI nameLabelLocal2;
    public LocalTextMeshUGUI descriptionLabelLocal2;
    public LocalTextMeshUGUI specialLabel2;
    public LocalTextMeshUGUI specialDescriptionLabel2;
    public LocalTextMeshUGUI cardsDetailLabelLocal2;

    [Space(20)]
    public GameObject nextLevelContainer;
    public Text cardsDetailLabel;
    public LocalText cardsDetailLabelLocal;
    public ProgressBar levelUpBar;
    /// <summary>
    /// A filled Image whose fillAmount shows the hero's level position; see the level bar
    /// calculation in PresentHero.
    /// </summary>
    public Image levelBar;

    /// <summary>
    /// Both evolution presenters are refreshed only when levelBar is assigned, because their calls
    /// sit inside that check.
    /// </summary>
    public HeroEvolutionPresenter level5Evolution;
    public HeroEvolutionPresenter level10Evolution;

    [Space(20)]
    public Material material;
    /// <summary>
    /// The normal sprites are used for unlocked heroes and the Grey sprites for locked ones. A
    /// panel is swapped only when both the panel and its sprite are assigned.
    /// </summary>
    public Sprite iconPanelBG;
    public Sprite iconPanelBGGrey;
    public Sprite ribbonBG;
    public Sprite ribbonBGGrey;

    [Space(20)]
    public Image shadowObject;

    public AttributePresenter attributePresenter;

    private Game.Model.Hero m_Hero;
    private bool m_Unlocked;

    /// <summary>
    /// The shadow is hidden first, so every card starts without it before any present call.
    /// </summary>
    private void Awake() {
        SetShadowObjectHidden(true);
        // If icon is missing, the material is not cloned, and later SetVector calls write to the
        // assigned material itself.
        if(icon && material) {
            // make material unique because HSB color adjust (used for locked heroes) edits the material directly instead of using MaterialPropertyBlock
            material = UnityEngine.Object.Instantiate(material);
            icon.material = material;

            // The special stone uses the same clone, so one SetVector call tints the icon and the
            // stone together.
            if (specialStoneIcon) {
                specialStoneIcon.material = material;
            }
        }
    }

    /// <summary>
    /// Orange maps to the sprite named with "turqoise". Any color not listed returns null, which
    /// clears an Image's sprite when assigned. GameManager.Model must already exist.
    /// </summary>
    public static Sprite LevelBackgroundForColor(StoneColor color) {
        Game.Model.Model model = GameManager.Model;

        switch (color) {
            case StoneColor.Blue:
                return model.SpriteForName("card-lvl-bg-blue");
            case StoneColor.Green:
                return model.SpriteForName("card-lvl-bg-green");
            case StoneColor.Red:
                return model.SpriteForName("card-lvl-bg-red");
            case StoneColor.Yellow:
                return model.SpriteForName("card-lvl-bg-yellow");
            case StoneColor.Purple:
                return model.SpriteForName("card-lvl-bg-purple");
            case StoneColor.Orange:
                return model.SpriteForName("card-lvl-bg-turqoise");
        }

        return null;
    }

    /// <summary>
    /// Uses the same color-to-suffix mapping as LevelBackgroundForColor but the "card-d-bg" sprite
    /// family, and returns null for unlisted colors.
    /// </summary>
    public static Sprite BackgroundForColor(StoneColor color) {
        Game.Model.Model model = GameManager.Model;

        switch (color) {
            case StoneColor.Blue:
                return model.SpriteForName("card-d-bg-blue");
            case StoneColor.Green:
                return model.SpriteForName("card-d-bg-green");
            case StoneColor.Red:
                return model.SpriteForName("card-d-bg-red");
            case StoneColor.Yellow:
                return model.SpriteForName("card-d-bg-yellow");
            case StoneColor.Purple:
                return model.SpriteForName("card-d-bg-purple");
            case StoneColor.Orange:
                return model.SpriteForName("card-d-bg-turqoise");
        }

        return null;
    }

    /// <summary>
    /// Uses the same mapping again for the "card-d-title" sprites.
    /// </summary>
    public static Sprite BackgroundTitleForColor(StoneColor color) {
        Game.Model.Model model = GameManager.Model;

        switch (color) {
            case StoneColor.Blue:
                return model.SpriteForName("card-d-title-blue");
            case StoneColor.Green:
                return model.SpriteForName("card-d-title-green");
            case StoneColor.Red:
                return model.SpriteForName("card-d-title-red");
            case StoneColor.Yellow:
                return model.SpriteForName("card-d-title-yellow");
            case StoneColor.Purple:
                return model.SpriteForName("card-d-title-purple");
            case StoneColor.Orange:
                return model.SpriteForName("card-d-title-turqoise");
        }

        return null;
    }

    public void SetShadowObjectHidden(bool hidden) {
        if (shadowObject == null) {
            return;
        }

        shadowObject.color = hidden ? Color.clear : new Color(1f, 1f, 1f, 0.3f);

        // Only hiding resets the scale; showing leaves whatever scale another component has set.
        if (hidden) {
            RectTransform rct = shadowObject.GetComponent<RectTransform>();
            rct.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Sets every assigned element for the given hero. For null, it stores the state, hides the
    /// container and stops, leaving the other elements as they were. The name and colored
    /// backgrounds are set for both locked and unlocked heroes; the rest depends on the unlocked
    /// flag.
    /// </summary>
    public void PresentHero(Game.Model.Hero hero, bool unlocked = true) {
        m_Hero = hero;
        m_Unlocked = unlocked;

        // Hero and Unlocked were already updated above, so after a null call Hero reports null.
        if (hero == null) {
            containerGameObject.SetActive(false);
            return;
        } 
            
        containerGameObject.SetActive(true);

        if (icon) {
            icon.sprite = hero.GetAvatar();
        }

        if (nameLabel) {
            nameLabel.text = hero.Definition.name.LocalizedString();
        }

        if (nameLabel2) {
            nameLabel2.text = hero.Definition.name.LocalizedString();
        }

        if (nameLabelLocal) {
            nameLabelLocal.Key = hero.Definition.name;
        }

        if (nameLabelLocal2) {
            nameLabelLocal2.Key = hero.Definition.name;
        }

        if (backgroundImage) {
            backgroundImage.sprite = BackgroundForColor(hero.Definition.color);
        }

        if (backgroundTitleImage) {
            backgroundTitleImage.sprite = BackgroundTitleForColor(hero.Definition.color);
        }

        // Unlocked branch: everything the locked branch fades, hides or clears is restored here.
        if (unlocked == true) {
            if (specialStoneIcon) {
                specialStoneIcon.enabled = true;
                // The asset name comes from the special gem combined with the hero's color. The
                // prefab is dereferenced without a check, so a BoardObject must exist for every
                // gem/color pair presented.
                string stoneName = hero.Definition.specialGem.ToAssetString(hero.Definition.color);
                BoardObject boardObject = GameManager.GetContent.GetPrefab<BoardObject>(stoneName);
                specialStoneIcon.sprite = boardObject.sprite;
            }

            if (material) {
                // Unlocked heroes get a fourth component of 0.5. Locked and unknown heroes get 0,
                // with the first three components the same.
                material.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0.5f));
            }

            if (iconPanel && iconPanelBG) {
                iconPanel.sprite = iconPanelBG;
            }

            if (ribbonPanel && ribbonBG) {
                ribbonPanel.sprite = ribbonBG;
            }

            if (levelIcon) {
                levelIcon.gameObject.SetActive(true);
                levelIcon.enabled = true;
                levelIcon.sprite = LevelBackgroundForColor(hero.Definition.color);
            }

            if (levelLabel) {
                levelLabel.text = hero.Level.ToString();
            }

            if (levelLabel2) {
                levelLabel2.text = hero.Level.ToString();
            }

            if (fullLevelLabel) {
                // "level_x" is a localized format whose {0} receives the level number.
                fullLevelLabel.text = string.Format("level_x".LocalizedString(), hero.Level);
            }

            if (fullLevelLabel2) {
                fullLevelLabel2.text = string.Format("level_x".LocalizedString(), hero.Level);
            }

            if (descriptionLabel) {
                // Description, special and special-description keys come from the hero name plus
                // the suffixes "_d", "_s" and "_sd".
                descriptionLabel.text = (hero.Definition.name + "_d").LocalizedString();
            }

            if (descriptionLabel2) {
                descriptionLabel2.text = (hero.Definition.name + "_d").LocalizedString();
            }

            if (descriptionLabelLocal) {
                descriptionLabelLocal.Key = hero.Definition.name + "_d";
            }

            if (descriptionLabelLocal2) {
                descriptionLabelLocal2.Key = hero.Definition.name + "_d";
            }

            if (newBadge) {
                newBadge.SetActive(hero.IsNew);
            }

            if (specialLabel) {
                specialLabel.Key = hero.Definition.name + "_s";
            }

            if (specialLabel2) {
                specialLabel2.Key = hero.Definition.name + "_s";
            }

            if (specialDescriptionLabel) {
                specialDescriptionLabel.Key = hero.Definition.name + "_sd";
            }

            if (specialDescriptionLabel2) {
                specialDescriptionLabel2.Key = hero.Definition.name + "_sd";
            }
                        
            // Decides whether the card-progress UI is shown and filled at all.
            bool hasNextLevel = hero.HasNextLevel;

            if (nextLevelContainer) {
                nextLevelContainer.SetActive(hasNextLevel);
            }

            if (hasNextLevel == true) {
                if (cardsDetailLabel) {
                    string detailString = "cards_remaining".LocalizedString();
                    // The localized "cards_remaining" pattern gets {0} = collected cards and {1} =
                    // cards required for the next level.
                    cardsDetailLabel.text = string.Format(detailString, hero.CollectedCards.ToString(), hero.RequiredCardsForNextLevel.ToString());
                }
                if (cardsDetailLabel2) {
                    string detailString = "cards_remaining".LocalizedString();
                    cardsDetailLabel2.text = string.Format(detailString, hero.CollectedCards.ToString(), hero.RequiredCardsForNextLevel.ToString());
                }
                if (cardsDetailLabelLocal) {
                    // The lambda captures the hero and reads its counts and
                    // _ShowCardsRemainingText each time the label formats. Later count changes
                    // therefore appear on re-format without presenting again. Example: flag false,
                    // 3 of 10 cards gives "3/10". If the hero has since reached its last level, it
                    // returns an empty string.
                    cardsDetailLabelLocal.textFormatter = (s) => {
                        if(hero != null && hero.HasNextLevel) {
                            if(!_ShowCardsRemainingText) {
                                s = "{0}/{1}";
                            }
                            return string.Format(s, hero.CollectedCards.ToString(), hero.RequiredCardsForNextLevel.ToString());
                        }
                        return string.Empty;
                    };
                    cardsDetailLabelLocal.Key = "cards_remaining";
                }
                if (cardsDetailLabelLocal2) {
                    cardsDetailLabelLocal2.textFormatter = (s) => {
                        if(hero != null && hero.HasNextLevel) {
                            if(!_ShowCardsRemainingText) {
                                s = "{0}/{1}";
                            }
                            return string.Format(s, hero.CollectedCards.ToString(), hero.RequiredCardsForNextLevel.ToString());
                        }
                        return string.Empty;
                    };
                    cardsDetailLabelLocal2.Key = "cards_remaining";
                }

                if (levelUpBar) {
                    levelUpBar.gameObject.SetActive(true);
                    // Example: 3 collected of 10 required gives 0.3. This is float division, so 0
                    // required yields infinity or NaN rather than an exception.
                    levelUpBar.SetProgress((float)hero.CollectedCards / (float)hero.RequiredCardsForNextLevel );
                }
            } else {
                if (levelUpBar) {
                    levelUpBar.gameObject.SetActive(false);
                }
            }

            if (attributePresenter) {
                attributePresenter.PresentAttributeContainer(hero);
            }

            if (lockImage) {
                lockImage.enabled = false;
            }

            if (levelBar) {
                // Each step is 1/(levels + 2), and the level is pushed up one step after 5 and
                // again after 10. Example: 13 levels gives a step of 1/15. Level 5 fills 5/15,
                // level 7 becomes 8 and fills 8/15, and level 13 becomes 15 and fills 1.0.
                float max_levels = 1.0f / (hero.Definition.levels.Length + 2);

                int fake_level = hero.Level;
                if(fake_level > 5)
                    fake_level++;
                if(fake_level > 10)
                    fake_level++;
                
                float progress_fill = fake_level * max_levels;
                
                levelBar.fillAmount = progress_fill;

                // Show Level5 Evolution Effect
                if(level5Evolution)
                    level5Evolution.PresentHeroEvolution(hero);

                // Show Level10 Evolution Effect
                if(level10Evolution)
                    level10Evolution.PresentHeroEvolution(hero);
            }

            // Restores full opacity, which the locked branch and PresentUnknownHero reduce.
            if (backgroundImage) {
                backgroundImage.color = Color.white;
            }

            if (backgroundTitleImage) {
                backgroundTitleImage.color = Color.white;
            }

            if (icon) {
                icon.color = Color.white;
            }

            if (borderBackground) {
                borderBackground.color = Color.white;
            }
        } else {
            // Locked branch: the art is faded and greyed, level and description text is cleared,
            // and the lock icon is shown.
            if (specialStoneIcon) {
                specialStoneIcon.enabled = false;
            }

            if (material) {
                material.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0));
            }

            if (iconPanel && iconPanelBGGrey) {
                iconPanel.sprite = iconPanelBGGrey;
            }

            if (ribbonPanel && ribbonBGGrey) {
                ribbonPanel.sprite = ribbonBGGrey;
            }

            if (lockImage) {
                lockImage.enabled = true;
            }

            if (levelUpBar) {
                // Progress is reset to 0 before hiding, so the bar does not show stale progress
                // when it is reactivated.
                levelUpBar.SetProgress(0);
                levelUpBar.gameObject.SetActive(false);
            }

            if (backgroundImage) {
                // Locked alphas are 0.3 for the background and title, and 0.58 for the icon and
                // border.
                backgroundImage.color = new Color(1f, 1f, 1f, 0.3f);
            }

            if (icon) {
                icon.color = new Color(1f, 1f, 1f, 0.58f);
            }

            if (borderBackground) {
                borderBackground.color = new Color(1f, 1f, 1f, 0.58f);
            }

            if (backgroundTitleImage) {
                backgroundTitleImage.color = new Color(1f, 1f, 1f, 0.3f);
            }

            if (attributePresenter) {
                attributePresenter.containerGameObject.SetActive(false);
            }

            if (levelIcon) {
                levelIcon.gameObject.SetActive(false);
            }

            if (levelLabel) {
                levelLabel.text = string.Empty;
            }

            if (levelLabel2) {
                levelLabel2.text = string.Empty;
            }

            if (descriptionLabel) {
                descriptionLabel.text = string.Empty;
            }

            if (descriptionLabel2) {
                descriptionLabel2.text = string.Empty;
            }

            if (descriptionLabelLocal) {
                descriptionLabelLocal.Key = string.Empty;
            }

            if (descriptionLabelLocal2) {
                descriptionLabelLocal2.Key = string.Empty;
            }

            if (newBadge) {
                newBadge.SetActive(false);
            }

            if (cardsDetailLabel) {
                cardsDetailLabel.text = string.Empty;
            }

            if (cardsDetailLabel2) {
                cardsDetailLabel2.text = string.Empty;
            }

            // The two local labels are treated differently. The first gets a formatter returning
            // empty text and an empty key. The second has its formatter removed and the key
            // "locked".
            if (cardsDetailLabelLocal) {
                cardsDetailLabelLocal.textFormatter = (s) => {
                    return string.Empty;
                };
                cardsDetailLabelLocal.Key = string.Empty;
            }

            if (cardsDetailLabelLocal2) {
                cardsDetailLabelLocal2.textFormatter = null;
                cardsDetailLabelLocal2.Key = "locked";
            }

            // The container stays visible for locked heroes so the "locked" label can show, unlike
            // the unlocked last-level case.
            if (nextLevelContainer) {
                nextLevelContainer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows a placeholder card for a color without storing a hero, so Hero and Unlocked keep their
    /// previous values. icon, specialStoneIcon, lockImage and levelLabel2 are used without null
    /// checks and must be assigned. The legacy name labels and the unlocked-only fields are not
    /// reset.
    /// </summary>
    public void PresentUnknownHero(StoneColor color) {
        icon.sprite = GameManager.GetContent.GetSprite("Hero_unknown");

        if (backgroundImage) {
            backgroundImage.sprite = BackgroundForColor(color);
        }

        if (backgroundTitleImage) {
            backgroundTitleImage.sprite = BackgroundTitleForColor(color);
        }

        if (material) {
            // Same tint as a locked hero.
            material.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0));
        }

        if (newBadge) {
            newBadge.SetActive(false);
        }

        if (attributePresenter) {
            attributePresenter.containerGameObject.SetActive(false);
        }

        // Only the TMP local name label is switched to "coming_soon".
        if (nameLabelLocal2)
            nameLabelLocal2.Key = "coming_soon";

        specialStoneIcon.enabled = false;
        lockImage.enabled = true;

        if (levelUpBar) {
            levelUpBar.SetProgress(0);
            levelUpBar.gameObject.SetActive(false);
        }

        if (levelIcon) {
            levelIcon.enabled = false;
        }

        if (cardsDetailLabelLocal2) {
            cardsDetailLabelLocal2.textFormatter = null;
            cardsDetailLabelLocal2.Key = "locked";
        }

        if (backgroundImage) {
            backgroundImage.color = new Color(1f, 1f, 1f, 0.3f);
        }

        if (icon) {
            icon.color = new Color(1f, 1f, 1f, 0.58f);
        }

        if (borderBackground) {
            borderBackground.color = new Color(1f, 1f, 1f, 0.58f);
        }

        if (backgroundTitleImage) {
            backgroundTitleImage.color = new Color(1f, 1f, 1f, 0.3f);
        }

        levelLabel2.text = string.Empty;
    }

    /// <summary>
    /// Hides the badge only; the hero's IsNew value is not changed here.
    /// </summary>
    public void HideNewBadge() {
        if (newBadge) {
            newBadge.SetActive(false);
        }
    }
}
