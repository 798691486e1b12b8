/*
 * Backs the item details popup. Awake localizes the fuse text when those labels are assigned, and
 * Present shows one item through both the item presenter and the attribute presenter.
 */
using Game.Model;
using UnityEngine;
using UnityEngine.UI;

public class ItemDetailsPopupContentView : MonoBehaviour {

    public ItemPresenter itemPresenter;
    public AttributePresenter attributePresenter;

    public Text fuseLabel;
    public TitlePopupButton fuseButton;
    public Text fuseButtonLabel;

    void Awake()
    {
        // Both labels are optional; each is localized only if it was assigned in the inspector.
        if (fuseLabel)
        {
            fuseLabel.text = StringExtensions.LocalizedString("fuse_item_d");
        }

        if (fuseButtonLabel)
        {
            fuseButtonLabel.text = StringExtensions.LocalizedString("fuse");
        }
    }

    public void Present(Item item)
    {
        itemPresenter.PresentItem(item);
        attributePresenter.PresentAttributeContainer(item);
    }
}
