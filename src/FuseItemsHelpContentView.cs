/*
 * For the fuse help popup, hands each of two items to its own ItemPresenter so they appear side by
 * side.
 */
using Game.Model;
using UnityEngine;

public class FuseItemsHelpContentView : MonoBehaviour {
    public ItemPresenter itemLeftPresenter;
    public ItemPresenter itemRightPresenter;

    public void PresentAnimation(Item itemLeft, Item itemRight) 
    {
        itemLeftPresenter.PresentItem(itemLeft);
        itemRightPresenter.PresentItem(itemRight);
    }    
}
