using UnityEngine;

/// <summary>
/// Feeds a GridView its cells and hears which cell was tapped or force-touched, by index.
/// </summary>
public interface GridViewDataSource
{
    int NumberOfElementsInGridView(GridView gridView);
    GameObject GridObjectForIndex(int index, GridView gridView);
    void GridObjectWasSelectedAtIndex(int index, GridView gridView);
    void GridObjectForceTouch(int index, GridView gridView, float pressure);
    void GridObjectForceTouchBegin(int index, GridView gridView);
    void GridObjectForceTouchEnd(int index, GridView gridView, bool cancelled);
}
