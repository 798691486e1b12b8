/*
 * Fills a fuse confirmation with a localized title, a description and both item cards. The source
 * item's total card count is shown as a loss in red and the transferred count as a gain in green.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using Game.Model;

public class ConfirmFusePopupContentView : MonoBehaviour {

    public TextMeshProUGUI titleLabel;

    public TextMeshProUGUI descriptionLabel;

    public ItemPresenter item1Presenter;

    public ItemPresenter item2Presenter;

    public void Present(Item from, Item to)
    {
        PlayerManager playerManager = GameManager.PlayerManager;

        string description = "fusing_w_01".LocalizedString();

        titleLabel.text = "fuse_item".LocalizedString();
        descriptionLabel.text = string.Format(description, from.Definition.name.LocalizedString(), to.Definition.name.LocalizedString());

        item1Presenter.PresentItem(from);
        item2Presenter.PresentItem(to);

        int cardCount = playerManager.TotalCardsOfItem(from);
        // The count is negated before formatting, so 12 cards display as -12 through the localized
        // format.
        item1Presenter.cardsDetailLabel2.text = string.Format("cards_count".LocalizedString(), -cardCount);
        item1Presenter.cardsDetailLabel2.color = Game.Style.Colors.Red;

        // The gained amount is PlayerManager.CardsTransferingFuse applied to the source's full
        // card count, and the plus sign is added outside the localized format.
        item2Presenter.cardsDetailLabel2.text = "+" + string.Format("cards_count".LocalizedString(), playerManager.CardsTransferingFuse(cardCount));
        item2Presenter.cardsDetailLabel2.color = Game.Style.Colors.Green;
    }
}
