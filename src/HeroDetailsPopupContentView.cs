/*
 * Holds inspector references for the hero details popup: hero and equipped item presenters with
 * their attributes, a level-up progress bar with text and indicator, three buttons and a lock
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroDetailsPopupContentView : MonoBehaviour {

    public HeroPresenter heroPresenter;
    public AttributePresenter heroAttributePresenter;
    public ItemPresenter equippedItemPresenter;
    public AttributePresenter equippedItemAttributePresenter;

    public ProgressBar levelUpProgressBar;
    public Text levelUpProgressBarText;
    public Image levelUpIndicatorImage;

    public Button infoButton;
    public Button upgradeButton;
    public Button unequipButton;

    [Header("References")]
    public Sprite lockSprite;
}
