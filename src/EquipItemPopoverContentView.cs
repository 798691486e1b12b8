/*
 * Holds inspector references for an equip-item popover: two labels plus hero, item and attribute
 * presenters.
 */
using UnityEngine;
using TMPro;

public class EquipItemPopoverContentView : MonoBehaviour {

    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;

    public HeroPresenter heroPresenter;
    public ItemPresenter itemToEquipPresenter;
    public AttributePresenter itemToEquipAttributesPresenter;
}
