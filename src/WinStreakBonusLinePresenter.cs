/*
 * Fills one row of win streak bonuses: the level icon, the gold bonus percentage and the free
 * boosters for a streak index. Present clamps the index to the configured levels and reads config
 * arrays by that index. If an array is too short, it falls back to a 1x multiplier or to no
 * boosters. Awake presents the serialized index unless it is negative.
 */
using Game.Model;
using TMPro;
using UnityEngine;

public class WinStreakBonusLinePresenter : MonoBehaviour {

    [SerializeField]
    [Tooltip("WinStreak index [0-2]")]
    protected int index;

    [SerializeField]
    protected WinStreakLevelPresenter icon;

    [SerializeField]
    protected TextMeshProUGUI goldLabel;

    [SerializeField]
    protected BoosterPresenter[] boosters;

    public int Index {
        get {
            return index;
        }
    }

    public int Level {
        get {
            // The level is one-based, so index 0 is level 1.
            return index + 1;
        }
    }

    private void Awake() {
        if (index >= 0) {
            Present(index);
        }
    }

    public void Present(int winStreakIndex, bool active = false) {

        // For example, with WinStreakMaxLevel 3, an input of 5 becomes 2 and an input of -1
        // becomes 0.
        index = Mathf.Clamp(winStreakIndex, 0, Config.WinStreakMaxLevel - 1);

        // icon
        if (icon) {
            icon.Present(index + 1, active);
        }

        // gold bonus
        float goldBonusMultiplier = index < Config.WinStreakGoldMultiplier.Length ? Config.WinStreakGoldMultiplier[index] : 1f;
        if (goldLabel) {
            goldLabel.text = string.Format("+{0}%", Utils.BonusMultiplierToPercent(goldBonusMultiplier));
        }

        // free boosters
        PresentFreeBoosters(index < Config.WinStreakFreeBoosters.Length ? Config.WinStreakFreeBoosters[index] : new int[0]);
    }

    protected void PresentFreeBoosters(int[] boosterIDs) {
        for (int i = 0; i < boosters.Length; i++) {
            BoosterPresenter bp = boosters[i];
            if (bp) {
                bool disable = true;
                // A slot past the end of the ID list, or one whose ID has no definition, gets
                // hidden; nothing here turns a hidden slot back on.
                if (i < boosterIDs.Length) {
                    var def = GameManager.BoosterManager.GetBoosterDefinition(boosterIDs[i]);
                    if (def != null) {
                        disable = false;
                        var booster = new Booster(def);
                        bp.PresentBooster(booster, 0);
                    }
                }
                if (disable) {
                    bp.gameObject.SetActive(false);
                }
            }
        }
    }

}
