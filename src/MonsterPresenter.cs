/*
 * Fills a monster card from a Monster with its icon, name, rarity, defeat status and the island it
 * was found on. When reward images are wired, it also shows the chest and item rewards of a level
 * tied to that monster. Every UI reference is optional and skipped when unassigned, and most
 * labels exist as both a legacy Text and a TextMeshPro version, filled side by side. A null
 * monster hides the whole container, as does a missing level while reward images are wired.
 * HideNewBadge lets callers clear the "new" marker without redrawing the card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Model;

/// <summary>
/// Monster presenter.
/// </summary>
public class MonsterPresenter : MonoBehaviour 
{
    public GameObject containerGameObject;

    public Image icon;

    public Image rewardImage;
    public Image itemRewardImage;

    /// UI Text
    public Text nameLabel;
    /// <summary>
    /// Localized components take the key itself rather than an already translated string.
    /// </summary>
    public LocalText nameLabelLocal;
    public LocalTextMeshUGUI nameLocal2;
    public Text descriptionLabel;
    public Text rarenessLabel;
    public Text defeatedLabel;
    public Text discoveredLabel;
    /// <summary>
    /// Used only when discoveredLabel2 is unassigned.
    /// </summary>
    public LocalTextMeshUGUI discoveredLabel2Local;

    /// Text mesh pro
    public TextMeshProUGUI nameLabel2;
    public TextMeshProUGUI descriptionLabel2;
    public TextMeshProUGUI rarenessLabel2;
    public TextMeshProUGUI defeatedLabel2;
    public TextMeshProUGUI discoveredLabel2;

    public GameObject newBadge;

    public MonsterPresenter()
    {
    }

    /// <summary>
    /// Each assigned element is set on every call, so a reused card drops the previous monster's
    /// state.
    /// </summary>
    public void PresentMonster(Monster monster)
    {
        if (monster != null)
        {
            containerGameObject.SetActive(true);

            bool isDefeated = monster.WasDefeated;

            if (icon)
            {
                this.icon.sprite = monster.Definition.Icon;
            }

            // The level lookup only happens when at least one reward image is assigned.
            if (rewardImage != null || itemRewardImage != null)
            {
                // Every eighth level belongs to a monster: the monster at Config.FirstDragonID
                // maps to level 8, the next to 16 and the third to 24.
                int level = (monster.MonsterIdentifier - Config.FirstDragonID + 1) * 8;
                LevelInfo levelInfo = GameManager.Get.GetLevel(level);
                
                if (levelInfo == null)
                {
                    Log.w("Level %@ was NULL", level);
                    containerGameObject.SetActive(false);
                    // Returning here leaves the labels below untouched, since the card is hidden
                    // anyway.
                    return;
                }

                if (rewardImage != null)
                {
                    // A reward ID of -1 means no reward and hides the image; the item branch also
                    // hides its image when the ID finds no item.
                    if (levelInfo.chestRewardID != -1)
                    {
                        this.rewardImage.gameObject.SetActive(true);
                        this.rewardImage.sprite = GameManager.Get.ChestWithID(levelInfo.chestRewardID).Icon;
                    }
                    else
                    {
                        this.rewardImage.gameObject.SetActive(false);
                    }
                }

                if (itemRewardImage != null)
                {
                    if (levelInfo.itemRewardID != -1)
                    {
                        var item = GameManager.Get.ItemWithID(levelInfo.itemRewardID);
                        if (item != null)
                        {
                            this.itemRewardImage.gameObject.SetActive(true);
                            this.itemRewardImage.sprite = item.Icon;
                        }
                        else
                        {
                            this.itemRewardImage.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        this.itemRewardImage.gameObject.SetActive(false);
                    }
                }
            }
            
            if (newBadge)
            {
                this.newBadge.SetActive(monster.IsNew);                
            }

            if (nameLabel)
            {               
                this.nameLabel.text = monster.Definition.name.LocalizedString();
            } 

            if (nameLabel2)
            {               
                this.nameLabel2.text = monster.Definition.name.LocalizedString();
            }

            if (nameLabelLocal)
            {
                this.nameLabelLocal.Key = monster.Definition.name;                
            }

            if (nameLocal2)
            {
                this.nameLocal2.Key = monster.Definition.name;                
            }

            if (descriptionLabel) 
            {
                // An undefeated monster shows no description, because the label is hidden and
                // emptied.
                this.descriptionLabel.gameObject.SetActive(isDefeated);
                this.descriptionLabel.text = isDefeated ? monster.Definition.description.LocalizedString() : string.Empty;
            }

            if (descriptionLabel2)
            {
                this.descriptionLabel2.gameObject.SetActive(isDefeated);
                this.descriptionLabel2.text = isDefeated ? monster.Definition.description.LocalizedString() : string.Empty;
            }

            if (rarenessLabel)
            {
                this.rarenessLabel.text = TextForQuality(monster.Definition.quality);
            }

            if (rarenessLabel2)
            {
                this.rarenessLabel2.text = TextForQuality(monster.Definition.quality);
            }

            if (defeatedLabel)
            {
                if (isDefeated)
                {
                    string fmt = "defeated_x".LocalizedString();
                    // The date uses DefeatedDate's default ToString and fills the localized
                    // "defeated_x" format.
                    string datestr = monster.DefeatedDate.ToString();
                    string str = string.Format(fmt, datestr);
                    this.defeatedLabel.text = str;
                }
                else
                {
                    this.defeatedLabel.text = "defeated_not".LocalizedString();
                }
            }

            if (defeatedLabel2)
            {
                if (isDefeated)
                {
                    string fmt = "defeated_x".LocalizedString();
                    string datestr = monster.DefeatedDate.ToString();
                    string str = string.Format(fmt, datestr);
                    this.defeatedLabel2.text = str;
                }
                else
                {
                    this.defeatedLabel2.text = "defeated_not".LocalizedString();
                }
            }

            // The island number counts from 1 at Config.FirstDragonID, so one ID past it gives the
            // key "island_2". It is built from Definition.Identifier, while the level above comes
            // from MonsterIdentifier.
            int islandNr = monster.Definition.Identifier - Config.FirstDragonID + 1;

            if (discoveredLabel)
            {
                string fmt = "area_x_l".LocalizedString();                
                this.discoveredLabel.text = string.Format(fmt, ("island_" + islandNr).LocalizedString());
            }

            if (discoveredLabel2 || discoveredLabel2Local)
            {
                string fmt = "area_x_l".LocalizedString();
                var islStr = ("island_" + islandNr);

                // The TextMeshPro label wins when both are assigned; the localized component is
                // used only without it.
                if (this.discoveredLabel2)
                {
                    this.discoveredLabel2.text = string.Format(fmt, islStr.LocalizedString());
                }
                else
                {
                    // The formatter wraps the string it receives in the localized "area_x_l"
                    // format and looks that format up again on each call. It is assigned before
                    // Key, so it is in place if setting Key draws the text.
                    discoveredLabel2Local.textFormatter = (s) =>
                    {   
                        fmt = "area_x_l".LocalizedString();  
                        return string.Format(fmt, s);                        
                    };

                    discoveredLabel2Local.Key = islStr;
                }
            }
        }
        else
        {
            containerGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Common, Rare and Epic get their localized name in green, yellow and red; any other quality
    /// yields an empty string.
    /// </summary>
    private string TextForQuality(Quality quality)
    {
        string result = string.Empty;
        switch (quality)
        {
            case Quality.Common:
                result = "quality_common".LocalizedString();
                result = result.Colorize(Game.Style.Colors.Green);
                break;

            case Quality.Rare:
                result = "quality_rare".LocalizedString();
                result = result.Colorize(Game.Style.Colors.Yellow);
                break;

            case Quality.Epic:
                result = "quality_epic".LocalizedString();
                result = result.Colorize(Game.Style.Colors.Red);
                break;
        }

        return result;
    }

    /// <summary>
    /// Clears only the badge; the next PresentMonster call sets it again from IsNew.
    /// </summary>
    public void HideNewBadge()
    {
        if (newBadge)
        {
            this.newBadge.SetActive(false);
        }
    }
}
