using System.Collections.Generic;
using Game.Model;
using UnityEngine;

/// <summary>
/// The row of tab buttons under the main menu. A tap on a button selects its index and tells the
/// listeners; the badges count what waits on each tab.
/// </summary>
public class TabBarMenu : MonoBehaviour
{
    public delegate void TabBarMenuDelegate(TabBarMenu tabBarMenu);

    public event TabBarMenuDelegate OnSelectedButtonIndexChange;

    public TabBarButton tabBarButtonPrefab;

    private List<TabBarButton> buttons = new List<TabBarButton>();
    private int selectedButtonIndex = 0;

    public int SelectedButtonIndex
    {
        get { return selectedButtonIndex; }
    }

    public void AddMenuButton(string name, Sprite icon)
    {
        TabBarButton button = Instantiate(tabBarButtonPrefab, transform);
        button.icon.sprite = icon;
        button.text.text = name.LocalizedString();
        if (button.textLocal)
        {
            button.textLocal.Key = name;
        }

        int index = buttons.Count;
        button.onClick.AddListener(() => SetSelectedButtonIndex(index, true));
        buttons.Add(button);
        button.SetSelected(index == selectedButtonIndex, false);
    }

    public TabBarButton GetTabBarButton(int index)
    {
        return buttons[index];
    }

    /// <summary>
    /// The index is stored before the listeners hear of it, so a listener that sets it again
    /// finds it unchanged and the call ends there.
    /// </summary>
    public void SetSelectedButtonIndex(int index, bool animated)
    {
        if (index == selectedButtonIndex)
        {
            return;
        }

        selectedButtonIndex = index;
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].SetSelected(i == index, animated);
        }

        if (OnSelectedButtonIndexChange != null)
        {
            OnSelectedButtonIndexChange(this);
        }
    }

    /// <summary>
    /// Store: an openable free pouch and the daily cards not yet seen. Cards: new heroes and
    /// items. Log: unlocked islands whose quests were not yet looked at.
    /// </summary>
    public void UpdateTabNotifications()
    {
        Player player = GameManager.Player;
        if (player == null)
        {
            return;
        }

        PlayerManager playerManager = GameManager.PlayerManager;
        bool heroImportant, itemImportant;
        int cards = playerManager.GetNewHeroCount(out heroImportant, true) + playerManager.GetNewItemCount(out itemImportant);
        int store = (player.FreePouch.Viewed ? 0 : 1) + (player.DailyCardsViewed ? 0 : 1);

        SetBadgeCount(MainMenuView.Tab.Store, store, true);
        SetBadgeCount(MainMenuView.Tab.Cards, cards, heroImportant || itemImportant);
        SetBadgeCount(MainMenuView.Tab.Log, Mathf.Max(0, playerManager.LastUnlockedIsland() - player.Dragons), true);
    }

    private void SetBadgeCount(MainMenuView.Tab tab, int count, bool hasNew)
    {
        if ((int)tab < buttons.Count)
        {
            buttons[(int)tab].SetBadgeCount(count, hasNew);
        }
    }
}
