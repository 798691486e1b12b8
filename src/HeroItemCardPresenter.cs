/*
 * Fills a card with either a hero or an item plus an amount label such as "3x", passing null to
 * the presenter of the other kind.
 */
using Game.Model;
using TMPro;
using UnityEngine;

public class HeroItemCardPresenter : MonoBehaviour {

    public HeroPresenter heroPresenter;
    public ItemPresenter itemPresenter;
    public TextMeshProUGUI amountLabel;

    public void PresentHero(Game.Model.Hero hero, int amount) {

        heroPresenter.PresentHero(hero, true);
        itemPresenter.PresentItem(null);
        amountLabel.text = string.Format("{0}x", amount);
    }

    public void PresentItem(Item item, int amount) {

        heroPresenter.PresentHero(null, true);
        itemPresenter.PresentItem(item);
        amountLabel.text = string.Format("{0}x", amount);
    }

}
