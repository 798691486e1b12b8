/*
 * Displays an item card. PresentItem and PresentLockedItem both route to PresentItemInternal. For
 * a null item it hides the card and shows an optional empty placeholder. Otherwise it fills the
 * name, level, description and card-progress labels for unlocked items, or clears them for locked
 * ones. Icon tinting uses two static material clones made once, by the first instance whose Awake
 * sees a material, and shared by every ItemPresenter. When parentHero is set, an unlocked item
 * shows the hero it is equipped to there, and a locked or unequipped item hides that hero card
 * through PresentHero(null).
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Model;

public class ItemPresenter : MonoBehaviour {
    public GameObject containerGameObject;
    public GameObject emptyContainerGameObject;
    public Image icon;
    public Text nameLabel;
    public LocalText nameLabelLocal;
    public Text fullLevelLabel;
    public Image levelIcon;
    public Text levelLabel;
    public LocalText descriptionLabelLocal;
    public GameObject newBadge;
    /// <summary>
    /// Optional hero card that mirrors the hero this item is equipped to.
    /// </summary>
    public HeroPresenter parentHero;

    // Copies of TMP labels for new card UI
    public TMPro.TextMeshProUGUI nameLabel2;
    public TMPro.TextMeshProUGUI fullLevelLabel2;
    public TMPro.TextMeshProUGUI levelLabel2;
    public TMPro.TextMeshProUGUI descriptionLabel2;
    public TMPro.TextMeshProUGUI cardsDetailLabel2;
    public LocalTextMeshUGUI nameLabelLocal2;
    public LocalTextMeshUGUI descriptionLabelLocal2;
    public LocalTextMeshUGUI cardsDetailLabelLocal2;

    [Space(20)]
    public GameObject nextLevelContainer;
    public Text cardsDetailLabel;
    public LocalText cardsDetailLabelLocal;
    public ProgressBar levelUpBar;

    /// <summary>
    /// Used only as the source for the static clones in Awake; it is never assigned to the icon
    /// directly.
    /// </summary>
    public Material material;

    [Space(20)]
    public Image shadowObject;

    /// <summary>
    /// These fields are static, so they are shared by every instance. Instances created after the
    /// first one with a material reuse its clones, even if their own material differs.
    /// </summary>
    private static bool initialized = false;
    private static Material normalMaterial;
    private static Material tintedMaterial;

    private void Awake() {
        SetShadowObjectHidden(true);
        // Only the first instance that has a material creates the clones. normalMaterial is an
        // unchanged copy.
        if(!initialized && material) {
            initialized = true;
            normalMaterial = UnityEngine.Object.Instantiate(material);
            tintedMaterial = UnityEngine.Object.Instantiate(material);
            // Same fourth-component value of 0 that HeroPresenter uses for locked heroes.
            tintedMaterial.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0));
        }
        // Every instance starts in the empty state before any caller presents an item.
        PresentItem(null);
    }

    public void PresentItem(Item item) {
        PresentItemInternal(item, true);
    }

    public void PresentLockedItem(Item item) {
        PresentItemInternal(item, false);
    }

    /// <summary>
    /// Same behavior as HeroPresenter's version: clear and scale reset when hidden, 30% white when
    /// shown.
    /// </summary>
    public void SetShadowObjectHidden(bool hidden) {
        if (shadowObject == null) {
            return;
        }

        shadowObject.color = hidden ? Color.clear : new Color(1f, 1f, 1f, 0.3f);

        if (hidden) {
            RectTransform rct = shadowObject.GetComponent<RectTransform>();
            rct.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Name, icon and container are set for both locked and unlocked items; the unlocked flag only
    /// selects which of the remaining fields are filled or cleared.
    /// </summary>
    private void PresentItemInternal(Item item, bool unlocked) {
        
        if (item != null) {

            // containerGameObject is used without a null check and must be assigned; the empty
            // container is optional.
            containerGameObject.SetActive(true);
            if (emptyContainerGameObject != null) {
                emptyContainerGameObject.SetActive(false);
            }
            if (icon) {
                icon.sprite = item.Definition.Icon;
            }

            if (nameLabel) {
                nameLabel.text = item.Definition.name.LocalizedString();
            }

            if (nameLabel2) {
                nameLabel2.text = item.Definition.name.LocalizedString();
            }

            if (nameLabelLocal) {
                nameLabelLocal.Key = item.Definition.name;
            }

            if (nameLabelLocal2) {
                nameLabelLocal2.Key = item.Definition.name;
            }

            if (unlocked) {
                // Once the static materials exist, icon is dereferenced without a check, so every
                // instance needs an icon.
                if(initialized) {
                    icon.material = normalMaterial;
                }
                if (levelIcon) {
                    levelIcon.gameObject.SetActive(true);
                }

                if (levelLabel) {
                    levelLabel.text = item.Level.ToString();
                }

                if (levelLabel2) {
                    levelLabel2.text = item.Level.ToString();
                }

                if (fullLevelLabel) {
                    fullLevelLabel.text = string.Format("level_x".LocalizedString(),item.Level);
                }

                if (fullLevelLabel2) {
                    fullLevelLabel2.text = string.Format("level_x".LocalizedString(), item.Level);
                }

                if (descriptionLabelLocal) {
                    descriptionLabelLocal.Key = item.Definition.name + "_d";
                }

                if (descriptionLabelLocal2) {
                    descriptionLabelLocal2.Key = item.Definition.name + "_d";
                }

                if (newBadge) {
                    newBadge.SetActive(item.IsNew);
                }

                // There is no else branch. When an unlocked item has no next level, only
                // nextLevelContainer is hidden, and the card labels and bar keep whatever they
                // showed before.
                bool hasNextLevel = item.HasNextLevel;

                if (nextLevelContainer) {
                    nextLevelContainer.SetActive(hasNextLevel);
                }

                if (hasNextLevel == true) {
                    if (cardsDetailLabel) {
                        string detailString = "cards_remaining".LocalizedString();
                        cardsDetailLabel.text = string.Format(detailString, item.CollectedCards.ToString(), item.RequiredCardsForNextLevel.ToString());
                    }
                    if (cardsDetailLabel2) {
                        string detailString = "cards_remaining".LocalizedString();
                        cardsDetailLabel2.text = string.Format(detailString, item.CollectedCards.ToString(), item.RequiredCardsForNextLevel.ToString());
                    }
                    if (cardsDetailLabelLocal) {
                        // Captures the item and formats the full localized pattern each time;
                        // unlike HeroPresenter, there is no compact "{0}/{1}" option.
                        cardsDetailLabelLocal.textFormatter = (s) => {
                            if(item != null && item.HasNextLevel) {
                                return string.Format(s, item.CollectedCards.ToString(), item.RequiredCardsForNextLevel.ToString());
                            }
                            return string.Empty;
                        };
                        cardsDetailLabelLocal.Key = "cards_remaining";
                    }
                    if (cardsDetailLabelLocal2) {
                        cardsDetailLabelLocal2.textFormatter = (s) => {
                            if(item != null && item.HasNextLevel) {
                                return string.Format(s, item.CollectedCards.ToString(), item.RequiredCardsForNextLevel.ToString());
                            }
                            return string.Empty;
                        };
                        cardsDetailLabelLocal2.Key = "cards_remaining";
                    }

                    if (levelUpBar) {
                        levelUpBar.gameObject.SetActive(true);
                        // Assigned through the Progress property. Example: 4 of 8 cards gives 0.5,
                        // and 0 required gives infinity or NaN.
                        levelUpBar.Progress = (float)item.CollectedCards / (float)item.RequiredCardsForNextLevel;
                    }
                }

                // An unequipped item passes null, which hides the parent hero's container.
                if (parentHero != null) {
                    HeroEquip heroEquip = item.GetHeroEquip();
                    if (heroEquip != null) {
                        parentHero.PresentHero(heroEquip.Hero);
                    }
                    else {
                        parentHero.PresentHero(null);
                    }
                }
            } else {
                if(initialized) {
                    icon.material = tintedMaterial;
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

                if (descriptionLabelLocal) {
                    descriptionLabelLocal.Key = string.Empty;
                }

                if (descriptionLabelLocal2) {
                    descriptionLabelLocal2.Key = string.Empty;
                }

                if (newBadge) {
                    // Unlike locked heroes, locked items still show the badge when IsNew is set.
                    newBadge.SetActive(item.IsNew);
                }

                if (cardsDetailLabel) {
                    cardsDetailLabel.text = string.Empty;
                }

                if (cardsDetailLabel2) {
                    cardsDetailLabel2.text = string.Empty;
                }

                if (cardsDetailLabelLocal) {
                    cardsDetailLabelLocal.textFormatter = (s) => {
                        return string.Empty;
                    };
                    cardsDetailLabelLocal.Key = string.Empty;
                }
                if (cardsDetailLabelLocal2) {
                    cardsDetailLabelLocal2.textFormatter = (s) => {
                        return string.Empty;
                    };
                    cardsDetailLabelLocal2.Key = string.Empty;
                }

                // Kept visible for locked items even though both cards-detail labels are emptied.
                if (nextLevelContainer) {
                    nextLevelContainer.SetActive(true);
                }

                if (levelUpBar) {
                    levelUpBar.gameObject.SetActive(false);
                }

                if (parentHero) {
                    parentHero.PresentHero(null);
                }
            }
        } else {
            // The null-item state, also applied from Awake.
            containerGameObject.SetActive(false);
            if(emptyContainerGameObject != null) {
                emptyContainerGameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hides the badge only; the item's IsNew value is left unchanged.
    /// </summary>
    public void HideNewBadge() {
        if (newBadge) {
            newBadge.SetActive(false);
        }
    }
}
