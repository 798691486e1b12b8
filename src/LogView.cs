/*
 * Acts as data source for two grids: upcoming monsters in nextGridView and defeated monsters in
 * defeatedGridView. Awake sets the localized headers and registers this object with both grids.
 * OnEnable subscribes to the player manager's list-change event and reloads both grids; OnDisable
 * unsubscribes. Defeated monsters are shown in reverse list order. A grid's reusable card is used
 * when it offers one; otherwise a new card comes from the pool. Tapping a defeated card clears its
 * new flag, saves and opens a details popup, while tapping an upcoming card only shows a message.
 */
using Game.Model;
using UnityEngine;
using UnityEngine.UI;

public class LogView : MonoBehaviour, GridViewDataSource
{
    public Text nextLabel;
    public Text defeatedLabel;

    public GridView nextGridView;
    public GridView defeatedGridView;

    public GameObject emptyDefeatedView;
    public GameObject emptyNextDragons;

    [Space(20)]
    public GameObject defeatedMonsterCardPrefab;
    public GameObject nextMonsterCardPrefab;

    public PopupView popupPrefab;
    public MonsterDetailsPopupContentView monsterDetailsPopupContentViewPrefab;

    private Player player
    {
        // Reads GameManager.Player on every access rather than caching it.
        get { return GameManager.Player; }
    }


    private void Awake()
    {
        nextLabel.text = "next_dragons".LocalizedString();
        defeatedLabel.text = "defeated".LocalizedString();
        
        nextGridView.dataSource = this;
        defeatedGridView.dataSource = this;
    }

    private void OnEnable()
    {
        var playerModel = GameManager.Model.playerManager;
        playerModel.OnMonsterListChanged += MonsterListDidChange;

        // Reloads on enable so that list changes made while disabled are shown.
        nextGridView.ReloadData();
        defeatedGridView.ReloadData();
    }

    private void OnDisable()
    {
        var playerModel = GameManager.Model.playerManager;
        playerModel.OnMonsterListChanged -= MonsterListDidChange;
    }


    private GameObject GetDefeatedMonsterCard(Monster monster, int row, GameObject reusableCard)
    {
        // Alternating background: even rows use index 0 and odd rows index 1.
        int index = row % 2;
        GameObject card = reusableCard;
        // Unity's bool conversion is false for a null or destroyed object, so either case takes a
        // new card from the pool.
        if (!card)
        {
            card = (GameObject)GameManager.Pool.Instantiate(defeatedMonsterCardPrefab);
        }
        card.GetComponent<MonsterPresenter>().PresentMonster(monster);
        card.GetComponent<BackgroundPresenter>().PresentIndex(index);
        // The attribute presenter is found in the children and fed the monster itself as its
        // attribute container.
        card.GetComponentInChildren<AttributePresenter>().PresentAttributeContainer(monster);
        return card;
    }

    private GameObject GetNextMonsterCard(Monster monster, GameObject reusableCard)
    {
        GameObject card = reusableCard;
        if (!card)
        {
            card = (GameObject)GameManager.Pool.Instantiate(nextMonsterCardPrefab);
        }
        var presenter = card.GetComponent<MonsterPresenter>();
        presenter.PresentMonster(monster);
        return card;
    }


    private void PresentPopupForMonsterAndAttributes(Monster monster, IAttributeContainer attributeContainer)
    {
        // Clear the "New" field of the monster
        if (monster.IsNew)
        {
            monster.New = 0;
            GameManager.PlayerManager.Save();
        }

        var popup = (PopupView)GameManager.Pool.Instantiate(popupPrefab);
        var content = (MonsterDetailsPopupContentView)GameManager.Pool.Instantiate(monsterDetailsPopupContentViewPrefab);

        content.PresentAnimation(monster);
        content.monsterPresenter.PresentMonster(monster);
        content.monsterAttributePresenter.PresentAttributeContainer(attributeContainer);

        // The content view's dismiss action closes this popup and plays the close sound.
        content.SetDismissAction(() => {
            popup.Dismiss(true);
            GameManager.Sound.Play(Sound.Popup_Close);
        });

        popup.AddContentView(content.gameObject);
        // Places the content second among the popup's children, after whatever sits at index 0.
        content.gameObject.transform.SetSiblingIndex(1);

        var popupManager = GameManager.PopupManager;
        popup.PresentFrom(popupManager, false);
    }


    private void MonsterListDidChange(Player player)
    {
        // Events raised for a different player instance are ignored.
        if (this.player != player) return;
        nextGridView.ReloadData();
        defeatedGridView.ReloadData();
    }


    #region GridViewDataSource implementation

    // ------------------------------------------------------------------------
    public int NumberOfElementsInGridView(GridView gridView)
    {
        // Besides returning the count, this toggles the empty-state view whenever the grid asks.
        if (gridView == defeatedGridView)
        {
            int count = player.DefeatedMonsters.Count;
            emptyDefeatedView.SetActive(count == 0);
            return count;
        }
        else if (gridView == nextGridView)
        {
            int count = player.NextMonsters.Count;
            emptyNextDragons.SetActive(count == 0);
            return count;
        }
        // An unknown grid gets zero elements.
        return 0;
    }

    // ------------------------------------------------------------------------
    public GameObject GridObjectForIndex(int index, GridView gridView)
    {
        // The dequeued card may be null; the card builders then take one from the pool.
        var reusableCard = gridView.DequeueGridObjectAtIndex(index);

        if (gridView == defeatedGridView)
        {
            int last = player.DefeatedMonsters.Count - 1;
            // Reversed indexing: with 5 defeated monsters, index 0 shows element 4 and index 4
            // shows element 0.
            Monster monster = player.DefeatedMonsters[last - index];
            return GetDefeatedMonsterCard(monster, index, reusableCard);
        }
        else
        if (gridView == nextGridView)
        {
            Monster monster = player.NextMonsters[index];
            var gameObject = GetNextMonsterCard(monster, reusableCard);
            return gameObject;
        }
        return null;
    }

    // ------------------------------------------------------------------------
    public void GridObjectWasSelectedAtIndex(int index, GridView gridView)
    {
        if (gridView == defeatedGridView)
        {
            int last = player.DefeatedMonsters.Count - 1;
            // Uses the same reversal as GridObjectForIndex, so the tapped index matches the card
            // shown.
            Monster monster = player.DefeatedMonsters[last - index];
            PresentPopupForMonsterAndAttributes(monster, monster);

            GameManager.Sound.Play(Sound.UI_DefeatedMonsterClicked);

            // The popup path clears only the data flag, so the visible card's badge is hidden
            // directly, without a reload.
            var monsterPresenter = defeatedGridView.ChildGridObjectForIndex(index);
            monsterPresenter.GetComponent<MonsterPresenter>().HideNewBadge();
        }
        else if (gridView == nextGridView)
        {
            GameManager.Sound.Play(Sound.UI_UndefeatedMonsterClicked);
            GameManager.FloatingLabelManager.ShowMessage("next_dragons_label".LocalizedString(), true);
        }
    }

    // ------------------------------------------------------------------------
    public void GridObjectForceTouch(int index, GridView gridView, float pressure) { }

    // ------------------------------------------------------------------------
    public void GridObjectForceTouchBegin(int index, GridView gridView) { }

    // ------------------------------------------------------------------------
    public void GridObjectForceTouchEnd(int index, GridView gridView, bool cancelled) { }

    #endregion // GridViewDataSource
}
