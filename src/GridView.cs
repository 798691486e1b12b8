/*
 * Builds a grid from a GridViewDataSource. A reload clears the current children, asks the source
 * for a count and one object per index, and parents each object under the GridLayoutGroup. It also
 * wires each object's Button and ButtonForceTouch events back to the source with that index.
 * ReloadData only deactivates old children so the source can reuse them through
 * DequeueGridObjectAtIndex, while ForceReloadData destroys them. OnReloadData fires after each
 * rebuild.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class GridView : MonoBehaviour
{
    public delegate void GridViewDataReloaded(GridView grid);

    public event GridViewDataReloaded OnReloadData;

    public bool enableForceTouch;
    public GridViewDataSource dataSource;
    private GridLayoutGroup layoutGroup;

    void Awake()
    {
        // RemoveAllChildren and AddGridObjectAtIndex return early while this is null, so reloading
        // before Awake adds no children.
        layoutGroup = GetComponent<GridLayoutGroup>();
    }

    public void ReloadData()
    {
        RemoveAllChildren (true);
        AddGridObjects ();

        if (OnReloadData != null)
            OnReloadData (this);
    }

    public void ForceReloadData()
    {
        // Destroy takes effect at the end of the frame, so the old children still count in
        // ChildCount while the new ones are added.
        RemoveAllChildren (false);
        AddGridObjects ();
        
        if (OnReloadData != null)
            OnReloadData (this);
    }

    /// <summary>
    /// Hands the source the existing child at an index, reactivated, or null if the index is out of
    /// range.
    /// </summary>
    public GameObject DequeueGridObjectAtIndex(int index)
    {
        GameObject go = ChildGridObjectForIndex(index);

        if (go)
            go.SetActive(true);

        return go;
    }

    public GameObject ChildGridObjectForIndex(int index)
    {
        int childCount = transform.childCount;
        if (index < 0 || index >= childCount)
            return null;

        return transform.GetChild(index).gameObject;
    }

    #region Private methods

    private void RemoveAllChildren(bool deactivateGameObjects)
    {
        if (layoutGroup == null)
            return;

        int childCount = layoutGroup.transform.childCount;
        GameObject tempChild = null;

        for (int i = childCount; i > 0; i--)
        {
            int j = i - 1; //index
            tempChild = ChildGridObjectForIndex(j);

            if (deactivateGameObjects)
                tempChild.SetActive(false);
            else
                Destroy(tempChild);
        }
    }

    private void AddGridObjects()
    {
        int elementCount = dataSource.NumberOfElementsInGridView(this);
        for (int i = 0; i < elementCount; i++)
            AddGridObjectAtIndex(i);
    }

    private void AddGridObjectAtIndex(int index)
    {
        if (!layoutGroup)
            return;

        GameObject go = dataSource.GridObjectForIndex(index, this);
        go.transform.SetParent(layoutGroup.transform, false);

        Button button = go.GetComponent<Button>();

        if (button)
        {
            // Without this, a reused object would keep listeners from an earlier index and report
            // both.
            button.onClick.RemoveAllListeners();    // Remove any default listeners if necessary
            int indexCopy = index;
            button.onClick.AddListener( () =>
            {
                dataSource.GridObjectWasSelectedAtIndex(indexCopy, this);
            });
        }

        ButtonForceTouch forceTouch = go.GetComponent<ButtonForceTouch>();

        if (forceTouch)
        {
            forceTouch.onForceTouch.RemoveAllListeners();
            forceTouch.onForceTouchBegin.RemoveAllListeners();
            forceTouch.onForceTouchEnd.RemoveAllListeners();

            int indexCopy = index;
            // Pressure, begin and end are forwarded with the index this object was built for.
            forceTouch.onForceTouch.AddListener((float pressure) =>
            {
                dataSource.GridObjectForceTouch(indexCopy, this, pressure);
            });
            forceTouch.onForceTouchBegin.AddListener(() =>
            {
                dataSource.GridObjectForceTouchBegin(indexCopy, this);
            });
            forceTouch.onForceTouchEnd.AddListener((bool cancelled) =>
            {
                dataSource.GridObjectForceTouchEnd(indexCopy, this, cancelled);
            });
        }
    }

    #endregion

    #region Spare code

    public float CalculateHeight()
    {
        RectTransform rectTransform = layoutGroup.transform as RectTransform;

        float horizontalPadding = layoutGroup.padding.left + layoutGroup.padding.right;
        float elementWidth = rectTransform.rect.width - horizontalPadding;
        float spaceWidth = layoutGroup.cellSize.x + layoutGroup.spacing.x;
        // Gives whole cells per row, counting spacing after every cell. Example: width 500,
        // padding 10+10, cell 100 and spacing 20 give 480/120 = 4.
        int objectsPerLine = (int)(elementWidth / spaceWidth);

        float gridContentHeight = 0;

        // If not even one cell fits, the height stays 0, padding included.
        if (objectsPerLine > 0)
        {
            int elementCount = dataSource.NumberOfElementsInGridView(this);
            // Continuing the example, 10 elements make ceil(2.5) = 3 rows; with top and bottom
            // padding of 10 each, height = 20 + 300 + 2*20 = 360.
            int numberOfRows = Mathf.CeilToInt((float)elementCount / (float)objectsPerLine);
            gridContentHeight += layoutGroup.padding.top + layoutGroup.padding.bottom;
            gridContentHeight += numberOfRows * layoutGroup.cellSize.y;
            gridContentHeight += Mathf.Max(numberOfRows - 1, 0) * layoutGroup.spacing.y;
        }

        return gridContentHeight;
    }

    #endregion

    public int ChildCount
    {
        get { return transform.childCount; }
    }
}
