/*
 * Log-tab menu that shows the quests of one island at a time, with next/previous buttons and
 * badges counting claimable quests on other islands. Awake creates questSlots quest views,
 * computes islandCount and picks the starting island only when Player.Dragons is above zero.
 * UpdateView redraws the counter, the title, the quest views, the badges and the button states
 * from the current island. It runs on enable, on switching islands and on unlock. Player.Dragons
 * is raised to the id of any island switched to, or shown when the tab is focused, and saved.
 * Quest views show their new badge only while the island id exceeds it.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class QuestAreaMenu : MonoBehaviour
{
    [Header("Project References")]
    public GameObject questAreaItemPrefab;

    public Sprite greenBadgeSprite, orangeBadgeSprite;

    [Header("Hierarchy References")]
    public MobileScrollRect scrollRect;
  
    public Transform questContainer;
    
    /// <summary>
    /// Number of view slots created. UpdateView indexes them by quest position.
    /// </summary>
    public int questSlots;

    [Header("Island Title")]
    public TextMeshProUGUI islandCounter;
    
    public CanvasGroup islandTitleCG;
    public LocalTextMeshUGUI islandName;

    [Header("Next/Previous Buttons")]    
    public Button nextButton;

    public CanvasGroup nextBadge;
    public TextMeshProUGUI nextBadgeLabel;
    
    public Button previousButton;

    public CanvasGroup previousBadge;
    public TextMeshProUGUI previousBadgeLabel;

    private Image nextBadgeImage, previousBadgeImage;
    private Game.Model.Island island;
    private List<QuestAreaView> questViewList;
    private bool tabFocused;
    private int islandCount;

    private Tween fadeTitle;
    
    #region Unity Lifecycle

    public void Awake()
    {
        questViewList = new List<QuestAreaView>();

        nextBadgeImage = nextBadge.GetComponent<Image>();
        previousBadgeImage = previousBadge.GetComponent<Image>();

        for (int i = 0, l = questSlots; i < l; ++i)
        {
            var go = Instantiate(questAreaItemPrefab);
            go.transform.SetParent(questContainer);
            var questView = go.GetComponent<QuestAreaView>();
            questView.canvasGroup.alpha = 0f;
            questViewList.Add(questView);
        }

        // Island ids are 1-based, and the count is capped at Config.NumIslands.
        islandCount = Mathf.Min(GameManager.Player.Islands.Count, Config.NumIslands);

        if (GameManager.Player.Dragons > 0)
        {
            // Player.Island is 1-based, while GetIslandOrNew takes a 0-based index capped at the
            // last configured island.
            var id = Mathf.Min(GameManager.Player.Island - 1, Config.NumIslands - 1);
            // When Dragons is 0 no island is chosen, and UpdateView hides both buttons.
            island = GameManager.PlayerManager.GetIslandOrNew(id, true);
        }

        nextButton.onClick.AddListener(() =>
        {
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            // SwitchIsland clamps the id, so at the ends this leaves the island unchanged.
            SwitchIsland(island.id+1);
        });

        previousButton.onClick.AddListener(() =>
        {
            GameManager.Sound.Play(Sound.UI_ButtonDown);
            SwitchIsland(island.id - 1);
        });
    }

    public void UpdateView()
    {
        if (island == null)
        {
            nextButton.gameObject.SetActive(false);
            previousButton.gameObject.SetActive(false);
            return;
        }

        islandCounter.text = $"{island.id}/{islandCount}";
        // The formatter fills {0} with the island id, shrinks that part to 60% on its own line and
        // appends the localized "island_<id>" name below it.
        islandName.textFormatter = (str) =>
        {
            var s = string.Format(str, island.id);
            return $"<size=60%>{s}:</size>\n" + $"island_{island.id}".LocalizedString();
        };
        islandName.Key = "area";//try to update UI. should be like this

        for (int i = 0, l = island.quests.Length; i < l; ++i)
        {
            var quest = island.quests[i];
          
            if(quest == null && questViewList.Count > i)
                continue;

            var view = questViewList[i];

            // Only quests in StateGlobal are presented. The claim callback marks the state
            // claimed, grants gems, gold and team experience, and refreshes the tab notifications.
            if (quest.CurrentState is Game.Model.Quest.StateGlobal state)
            {
                var localState = state;
                var questDefinition = (QuestGlobalDefinition) quest.Definition;

                // The new badge shows while this island's id is above Player.Dragons.
                view.Present(quest, island, (island.id > GameManager.Player.Dragons), () =>
                {
                    localState.claimed = true;
                    GameManager.PlayerManager.AddDiamonds(questDefinition.RewardGems);
                    GameManager.PlayerManager.AddGold(questDefinition.RewardGold);
                    GameManager.PlayerManager.GiveTeamExperience(questDefinition.RewardExperience);
                    GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
                });

            }
        }

        var count = 0;
        // Sums the claimable quests of every island before the current one, e.g. island.id 3 reads
        // indexes 0 and 1.
        for (var i = 0; i < island.id-1; i++)
            count += GameManager.Player.Islands[i].GetClaimableCount();
        previousBadgeLabel.text = count + string.Empty;
        previousBadge.alpha = (count > 0) ? 1 : 0;
        // With count 0 the badge is hidden anyway.
        previousBadgeImage.sprite = (count > 0) ? greenBadgeSprite : orangeBadgeSprite;

        count = 0;
        // Covers the islands after the current one up to Player.Island, e.g. id 2 and
        // Player.Island 4 read indexes 2 and 3, which are islands 3 and 4.
        for (int i = island.id, j = GameManager.Player.Island; i < j; i++)
            count += GameManager.Player.Islands[i].GetClaimableCount();

        var maxIsland = Mathf.Max(GameManager.Player.Dragons, island.id);
        // If an unlocked island lies beyond both the current one and Dragons, the next badge turns
        // orange with (Player.Island - maxIsland) * 3, e.g. 5 and 3 give 6. Otherwise it shows the
        // green claimable count.
        if (maxIsland < GameManager.Player.Island)
        {
            nextBadgeLabel.text = ((GameManager.Player.Island - maxIsland)*3) + string.Empty;
            nextBadgeImage.sprite = orangeBadgeSprite;
            nextBadge.alpha = 1;
        }
        else
        {
            nextBadgeLabel.text = count + string.Empty;
            nextBadge.alpha = count > 0 ? 1 : 0;
            nextBadgeImage.sprite = greenBadgeSprite;
        }
            
        // Feedback plays only while the Log tab is focused. It completes any earlier counter punch
        // by its id, fades the title in from 0 over 1 second and squashes the views 0.05 s apart.
        if(tabFocused)
        {
            DOTween.Kill(islandCounter, true);
            islandCounter.transform.DOPunchScale(Vector3.one*0.5f,0.25f,10,1).SetId(islandCounter);
            if(fadeTitle != null && fadeTitle.IsPlaying())
                fadeTitle.Kill(true);
            islandTitleCG.alpha = 0f;
            fadeTitle = islandTitleCG.DOFade(1,1);
            
            for (var i = 0; i < questViewList.Count; i++)
            {
                var view = questViewList[i];
                DOTween.Kill(view, true);
                DOTween.Sequence().AppendInterval(i * 0.05f).Append(view.transform
                    .DOPunchScale(new Vector3(-0.2f, -0.1f, 0f), 0.25f, 10, 1)).SetId(view);
            }
        }
        
        // Both buttons are hidden while the player is on the first island.
        if (GameManager.Player.Island == 1)
        {
            nextButton.gameObject.SetActive(false);
            previousButton.gameObject.SetActive(false);
        }
        else
        {
            nextButton.gameObject.SetActive(true);
            previousButton.gameObject.SetActive(true);
        }

        // Next is limited by Player.Island and Config.NumIslands; previous by id 1.
        nextButton.interactable = island.id < GameManager.Player.Island && island.id < Config.NumIslands;
        previousButton.interactable = island.id > 1;
    }

    public void OnEnable()
    {
        GameManager.MainMenu.TabBarController.tabBarMenu.OnSelectedButtonIndexChange += IndexChanged;
        GameManager.PlayerManager.OnIslandUnlocked += OnIslandUnlock;
        // Runs after subscribing, so every enable redraws the current island.
        UpdateView();
    }

    public void OnDisable()
    {
        GameManager.MainMenu.TabBarController.tabBarMenu.OnSelectedButtonIndexChange -= IndexChanged;
        GameManager.PlayerManager.OnIslandUnlocked -= OnIslandUnlock;
    }

    #endregion

    #region Methods

    private void SwitchIsland(int id)
    {
        // Clamped to 1..islandCount, then converted to the 0-based index.
        id = Mathf.Clamp(id, 1, islandCount);
        island = GameManager.PlayerManager.GetIslandOrNew(id - 1, true);

        UpdateView();

        // Dragons is raised after the redraw, so this first visit still shows the new badges, and
        // then saved.
        if (GameManager.Player.Dragons < id)
        {
            GameManager.Player.Dragons = id;
            GameManager.PlayerManager.Save();
            GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
        }
    }

    #endregion

    #region Events

    private void OnIslandUnlock(Game.Model.Island island)
    {
        // Shows the island that was just unlocked.
        this.island = GameManager.PlayerManager.GetIslandOrNew(island.id - 1, true);
        GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
        UpdateView();
    }

    private void IndexChanged(TabBarMenu tabBarMenu)
    {
        // Focusing the Log tab marks the current island as seen without redrawing, so its new
        // badges stay until the next UpdateView.
        if (tabBarMenu.SelectedButtonIndex == (int)MainMenuView.Tab.Log)
        {
            tabFocused = true;

            if (island != null && GameManager.Player.Dragons < island.id)
            {
                GameManager.Player.Dragons = island.id;
                GameManager.PlayerManager.Save();
                GameManager.MainMenu.TabBarController.tabBarMenu.UpdateTabNotifications();
            }
        }
        else
            tabFocused = false;
    }

    #endregion
}
