/*
 * Shows a grid of the player's other items that can still level up, so one can be picked for
 * fusing. PrepareItems builds the candidate list, and Start makes this object the grid's data
 * source and loads it. A tap scales the chosen cell up, records selectedItem and then calls
 * itemSelectedAction.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Game.Model;

public class SelectFuseItemPopupContentView : MonoBehaviour, GridViewDataSource
{
	public TextMeshProUGUI titleLabel;
	public GridView gridView;
    public UnityAction itemSelectedAction;

	[HideInInspector] public Item selectedItem;

	[Space(20)]
	public GameObject itemCardPrefab;

	GameObject selectedObj;

	int eligableCount;
	Item[] eligableItems;

	void Start()
	{
		if (titleLabel)
		{
			titleLabel.text = "fuse_select".LocalizedString();
		}

		gridView.dataSource = this;
		gridView.ReloadData();
	}

	public void PrepareItems(Player player, Item current)
	{
		// Sized one less than the player's item count on the assumption that current is in the
		// list; eligableCount tracks how many slots are filled.
		eligableItems = new Item[player.Items.Count - 1];
		eligableCount = 0;

		for (int i = 0, l = player.Items.Count; i < l; ++i)
		{
			if (current != player.Items[i])
			{
				if (player.Items[i].HasNextLevel)
				{
					eligableItems[eligableCount++] = player.Items[i];
				}
			}
		}

		// Reloads only once Start has set the data source; before that Start's own reload shows
		// the prepared items.
		if (gridView != null && gridView.dataSource != null)
		{
			gridView.ReloadData();
		}
	}

    #region GridView Datasource

    public int NumberOfElementsInGridView(GridView gridView)
    {
        // The grid stays empty until PrepareItems has run.
        if (eligableItems == null) return 0;
        return eligableCount;
    }

    public GameObject GridObjectForIndex(int index, GridView gridView)
    {
        // Reuses a dequeued cell or takes one from the pool; every cell is shown at 0.8 scale and
        // the selected one at full size.
        GameObject cell = gridView.DequeueGridObjectAtIndex(index);

        if (!cell)
        {
            cell = (GameObject)GameManager.Pool.Instantiate(itemCardPrefab);
        }

        cell.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
        cell.GetComponent<ItemPresenter>().PresentItem(eligableItems[index]);
        return cell;
    }

    public void GridObjectWasSelectedAtIndex(int index, GridView gridView)
    {
		GameManager.Sound.Play(Sound.UI_ButtonDown);
		// Shrinks the previous selection back before enlarging the new one.
		if (selectedObj) {
			selectedObj.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
		}
		selectedObj = gridView.ChildGridObjectForIndex(index);
		selectedObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Set before the callback so the handler can read the chosen item.
		selectedItem = eligableItems[index];
        if (itemSelectedAction != null) 
        {
            itemSelectedAction.Invoke();
        }
    }

	/// <summary>
	/// Force-touch callbacks are part of the data source contract and do nothing here.
	/// </summary>
	public void GridObjectForceTouch(int index, GridView gridView, float pressure)
	{

	}

	public void GridObjectForceTouchBegin(int index, GridView gridView)
	{

	}

	public void GridObjectForceTouchEnd(int index, GridView gridView, bool cancelled)
	{

	}

	#endregion

}
