/*
 * Counts hero and item rewards across an island's levels and shows that many teaser icons of each
 * kind. Pooled icons are turned on or off, and new ones are created only when the pool is too
 * small. Each created icon's button shows a localized floating message naming its reward kind.
 * Show changes visibility through CanvasGroup alpha only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IslandTeaserView : MonoBehaviour {

    [Header("Prefabs")]
    public GameObject heroTeaserView;
    public GameObject itemTeaserView;

    bool visible;

    public bool Visible { get { return visible; } }

    CanvasGroup canvasGroup;
    List<GameObject> heroViewPool;
    List<GameObject> itemViewPool;

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
        heroViewPool = new List<GameObject>();
        itemViewPool = new List<GameObject>();
    }

    public void Show(bool visible) {
        this.visible = visible;
        // Only alpha changes; the CanvasGroup's interactable and blocksRaycasts settings are left
        // as they are.
        canvasGroup.alpha = visible ? 1 : 0;
    }

    public void UpdateTeaserView(int islandID) {

        // First level ID of the island: with Config.NumLevelPerIsland of 8, island 3 starts at (3
        // - 1) × 8 + 1 = 17.
        var levelID = (islandID - 1) * Config.NumLevelPerIsland + 1;
        int heroCount = 0, itemCount = 0;
        // Scans exactly eight consecutive level IDs; a reward ID above zero counts as one reward.
        for (int to = levelID + 8; levelID < to; levelID++) {
            var level = GameManager.Get.GetLevel(levelID);
            if (level.heroRewardID > 0)
                heroCount++;
            if (level.itemRewardID > 0)
                itemCount++;
        }

        SetTeaserObjects(heroTeaserView, "hero", heroViewPool, heroCount);
        SetTeaserObjects(itemTeaserView, "item", itemViewPool, itemCount);

    }

    void SetTeaserObjects(GameObject prefab, string rewardKey, List<GameObject> list, int visibleCount) {

        int i;

        // Activates the first min(visibleCount, pool size) icons and hides the rest. With a pool
        // of 5 and a count of 2, two are on and three are off. With a pool of 3 and a count of 5,
        // all three are on and two are created.
        var count = Mathf.Min(visibleCount, list.Count);

        for (i = 0; i < count; i++) {
            list[i].SetActive(true);
        }
        for(; i < list.Count; i++) {
            list[i].SetActive(false);
        }

        if (visibleCount > list.Count) {
            count = visibleCount;

            for (; i < count; i++) {
                var obj = Instantiate(prefab);
                obj.transform.SetParent(transform, false);
                // rewardKey is captured per call, so hero icons report "hero" and item icons
                // report "item".
                obj.GetComponent<Button>().onClick.AddListener(() => FloatingMessage(rewardKey));
                list.Add(obj);
            }

            // The layout is rebuilt at once, and only when new icons were added.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }

    void FloatingMessage(string rewardKey) {
        // Formats the localized template with the localized reward kind.
        GameManager.FloatingLabelManager.ShowMessage(string.Format("island_tease_reward".LocalizedString(), rewardKey.LocalizedString()), true);
    }
}
