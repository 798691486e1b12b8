/*
 * Holds the labels, hero presenter and item and attribute presenters that a popup uses to compare
 * a previous item with a new one.
 */
using Game.Model;
using TMPro;
using UnityEngine;

public class SwapItemPopupContentView : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;

    public HeroPresenter heroPresenter;
    public ItemPresenter currentItemPresenter;
    public ItemPresenter previousItemPresenter;
    public AttributePresenter previousItemAttributePresenter;
    public ItemPresenter newItemPresenter;
    public AttributePresenter newItemAttributePresenter;
}
