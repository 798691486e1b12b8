/*
 * Shows a reward amount as "+count", and hides the object when the count is zero or below.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestRewardPresenter : MonoBehaviour
{
    public TextMeshProUGUI countLabel;
    public Image image;
    public TextMeshProUGUI xp;

    public void Present(int count)
    {
        gameObject.SetActive(count > 0);
        countLabel.text = "+" + count;
    }
}
