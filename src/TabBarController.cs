/*
 * Keeps the tab bar buttons and the paged content view on the same index. Either side reports a
 * change through its event, which sets SelectedIndex; the setter sends a tracking event on a real
 * change, then moves whichever side still disagrees. AddMenu instantiates a page and its button
 * and, for index 1, jumps straight to that page.
 */
using System;

using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class TabBarController : MonoBehaviour
{
    [System.Serializable]
    public class Menu
    {
        public string   menuName = "Menu option";
        public Sprite   menuIcon;
        public GameObject menuPrefab;
        public const int Store = (int)MainMenuView.Tab.Store, Island = (int)MainMenuView.Tab.Island, Cards = (int)MainMenuView.Tab.Cards;
    };

    public TabBarMenu tabBarMenu;
    public TabBarTransitionView tabBarTransitionView;

    private int _selectedIndex = 0;

    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }
        set
        {
            // Just update if thoose were different
            var newSelected = value;
            if( _selectedIndex != value ) DidSelectIndex( value );

            // Storing the index before syncing matters: ScrollToPage raises OnPageIndexChange,
            // which re-enters this setter, and the stored value turns that re-entry into a no-op.
            this._selectedIndex = value;


            if( tabBarTransitionView.PageIndex != newSelected ) tabBarTransitionView.ScrollToPage( newSelected );
            if( tabBarMenu.SelectedButtonIndex != newSelected ) tabBarMenu.SetSelectedButtonIndex( newSelected, true );
        }
    }

    public void AddMenu(Menu menu, int index)
    {
        // Instantiate menu
        GameObject obj = (GameObject)GameManager.Pool.Instantiate( menu.menuPrefab );
        tabBarTransitionView.AddContentView( obj );

        // Add this menu
        tabBarMenu.AddMenuButton(menu.menuName, menu.menuIcon);
        // Index 1 becomes the start tab without animation and without a tracking event, since
        // _selectedIndex is set directly first.
        if (index == 1)
        {
            this._selectedIndex = 1;
            this.tabBarTransitionView.GoToPage(1);
            this.tabBarMenu.SetSelectedButtonIndex(1, false);
        }
    }

    //***************** PRIVATE *********************

    void Awake()
    {
        this.tabBarMenu.OnSelectedButtonIndexChange += SelectedButtonIndexDidChange;
        this.tabBarTransitionView.OnPageIndexChange += PageIndexDidChange;
    }

    void OnEnable()
    {
        this.tabBarMenu.UpdateTabNotifications();
    }

    private void SelectedButtonIndexDidChange(TabBarMenu tabBarMenu)
    {
        SelectedIndex = tabBarMenu.SelectedButtonIndex;
    }

    private void PageIndexDidChange(TabBarTransitionView transitionView)
    {
        SelectedIndex = transitionView.PageIndex;
    }

    private void DidSelectIndex(int index)
    {
        // Indexes 0 to 3 each send their own event; any other index sends nothing.
        if( index == 0 )
        {
            GameManager.Get.TrackFlurry("UI_Click_Store", null, true );
        }
        else if( index == 1 )
        {
            GameManager.Get.TrackFlurry("UI_Click_MapMenu", null, true );
        }
        else if( index == 2 )
        {
            GameManager.Get.TrackFlurry("UI_Click_Heroes", null, true );
        }
        else if( index == 3 )
        {
            GameManager.Get.TrackFlurry("UI_Click_Log", null, true );
        }
    }
}
