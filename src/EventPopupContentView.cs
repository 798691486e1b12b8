/*
 * Fills the daily event popup's four static labels with localized strings once, in Awake. The
 * DailyEventPresenter is only exposed as a public field here.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventPopupContentView : MonoBehaviour
{
    public Text TitleLabel;
    public Text DescriptionLabel;
    public Text DungeonTitleLabel;
    public Text RewardsTitleLabel;
    public DailyEventPresenter Presenter;

    void Awake()
    {
        TitleLabel.text=StringExtensions.LocalizedString("daily_event");
        DescriptionLabel.text = StringExtensions.LocalizedString("daily_event_d");
        DungeonTitleLabel.text = StringExtensions.LocalizedString("dungeon");
        RewardsTitleLabel.text = StringExtensions.LocalizedString("rewards");
    }

}
