/*
 * Fills a level-selection popup for one level. PresentLevel sets the header, area title, chest
 * reward, quests, win-streak progress, one enemy card per wave and the locked description, reading
 * unlock and claim state from the player manager. The area title key is built in the shared C.sb
 * builder. Sprites for the defeated and normal states come from the LevelView passed in.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Model;
using TMPro;

public class SelectLevelPopupContentView : MonoBehaviour
{
    [Header("Header")]
    public Image headerImage = null;
    public TextMeshProUGUI titleLabel = null;
    public TextMeshProUGUI areaLabel = null;
    public TextMeshProUGUI descriptionLabel = null;
    public TextMeshProUGUI levelIDLabel = null;
    [Header("Reward")]
    public GameObject claimed = null;
    public GameObject reward = null;
    public Image chestImage = null;
    public TextMeshProUGUI chestType = null;
    [Header("Panels")]
    public GameObject unlock;
    public TextMeshProUGUI headerLabel;

    [Header("Badges")]
    public Sprite commonBadge = null;
    public Sprite hardBadge = null;
    public Sprite dragonBadge = null;

    [Header("Enemies")]
    public GameObject monsterWaveCardPrefab;
    public GameObject monstersWaveCardPrefab;
    public GameObject monsterLockedWaveCardPrefab;
    public Color bossColor;
    public Transform enemyContainer;

    [Header("Quests")]
    public QuestsPresenter questsPresenter;

    [Header("Boosters")]
    public BoostersPresenter boostersPresenter;

	[Header("WinStreak")]
    public WinStreakLevelPresenter winStreakLevelPresenter;

    public void PresentLevel(LevelInfo level, LevelView levelContainer)
    {
        levelIDLabel.text = level.levelID.ToString();

        bool unlocked = GameManager.PlayerManager.IsLevelUnlocked(level.levelID);
        bool defeated = GameManager.PlayerManager.IsLevelRewardClaimed(level.levelID);
        // Failed quests are reset here, before they are shown, so the popup lists them as fresh
        // attempts.
        Level levelDef = GameManager.PlayerManager.GetLevelOrNew(level,true);

		for (int i = 0; i < levelDef.Quests.Length; i++) {
			if (levelDef.Quests[i].Failed) {
				levelDef.Quests[i].Reset();
			}
		}

        if (levelDef != null && levelDef.Quests != null)
        {
            questsPresenter.PresentQuests(levelDef.Quests, false);
        }

        if (winStreakLevelPresenter)
        {
            bool isWinStreakActive = GameManager.BoosterManager.IsWSBonusActiveForGameLevel(level.levelID);
			// Progress is 0 when the bonus is inactive for this level, so the presenter shows no
			// streak.
			int progress = isWinStreakActive ? GameManager.BoosterManager.WinStreakLevel() : 0;

			winStreakLevelPresenter.Present(progress, true);
        }

        // Area
        C.sb.Length = 0;
        // The shared builder is cleared first because it keeps its earlier content. The key is
        // base plus suffix: a hard level in an evil container gives "fortress_evil". A boss check
        // wins over hard.
        if (level.IsBossLevel())
        {
            C.sb.Append("lair");
        }
        else if (level.IsHardLevel())
        {
            C.sb.Append("fortress");
        }
        else
        {
            C.sb.Append("outpost");
        }
        if (levelContainer.evil)
        {
            C.sb.Append("_evil");
        }
        string headerName = C.sb.ToString();
        titleLabel.text = headerName.LocalizedString();
        areaLabel.text = string.Format("island_{0}", level.GetIsland()).LocalizedString();

        TweenUIJumpIn jumper = headerImage.GetComponent<TweenUIJumpIn>();

        if (jumper)
        {
            jumper.Animate();
        }

        ChestDefinition chest = GameManager.Get.ChestWithID(level.chestRewardID);

        // Once the reward is claimed, the level chest is swapped for an island pouch. Island 1
        // maps to FirstPouchChestID itself, and island 3 to FirstPouchChestID + 2.
        if (defeated)
        {
            chest = GameManager.Model.definitions.ChestWithID(Config.FirstPouchChestID + level.GetIsland() - 1);
        }

        // Exactly one of reward and claimed is active: reward when a chest definition was found,
        // claimed otherwise.
        reward.SetActive(null != chest);
        claimed.SetActive(null == chest);

        if (chest != null)
        {
            chestImage.sprite = chest.Icon;
            chestType.text = chest.name.LocalizedString();
        }

        unlock.SetActive(unlocked);

        MonsterWavePresenter mwp = null;

        // Loops to num_waves, not waves.Length. A wave with no enemies, or whose first enemy has
        // monsterID 30, gets no card.
        for (int w = 0; w < level.num_waves; w++)
        {
            if(level.waves[w].enemies.Length == 0 || level.waves[w].enemies[0].monsterID == 30)
                continue;

            GameObject monsterCard;

            // A multi-enemy card shows only the first two enemies of the wave.
            bool singleEnemy = level.waves[w].enemies.Length == 1;

            monsterCard = Instantiate(singleEnemy ? monsterWaveCardPrefab : monstersWaveCardPrefab);
            mwp = monsterCard.GetComponent<MonsterWavePresenter>();
            Monster monster = new Monster(GameManager.Get.MonsterWithID(level.waves[w].enemies[0].monsterID));
            if (singleEnemy)
            {
                mwp.PresentMonster(monster);
            }
            else
            {
                Monster monster2 = new Monster(GameManager.Get.MonsterWithID(level.waves[w].enemies[1].monsterID));
                mwp.PresentMonsters(monster, monster2);
            }

            // Cards are appended to enemyContainer in wave order. This method removes none already
            // there.
            monsterCard.transform.SetParent(enemyContainer);
        }

        // mwp holds the presenter of the last card created, so only that card's name turns
        // bossColor.
        if (level.IsBossLevel() && mwp)
        {
            mwp.nameLabel.color = bossColor;
        }

        // if locked, show description
        if (!unlocked)
        {
            // The description is set only for locked levels. Otherwise its text is left as it was.
            if (level.IsBossLevel())
            {
                descriptionLabel.text = "dungeons_w_01".LocalizedString();
            }
            else
            {
                descriptionLabel.text = "dungeons_w_02".LocalizedString();
            }
        }

        if (defeated)
        {
            headerImage.sprite = levelContainer.levelSprites.defeated;
        }
        else
        {
            headerImage.sprite = levelContainer.levelSprites.normal;
        }
    }
}
