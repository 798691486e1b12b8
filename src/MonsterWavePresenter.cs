/*
 * Shows the enemies of a wave. PresentMonster fills the first icon and the name for one monster,
 * while PresentMonsters fills both icons and a combined name. Either method hides the container
 * when its input is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Model;

/// <summary>
/// Monster wave status presenter.
/// </summary>
public class MonsterWavePresenter : MonoBehaviour
{
    public GameObject containerGameObject;

    public Image enemy1Icon;
    public Image enemy2Icon;

    public TextMeshProUGUI nameLabel;

    public MonsterWavePresenter()
    {
    }

    /// <summary>
    /// Leaves enemy2Icon as it was.
    /// </summary>
    public void PresentMonster(Monster monster)
    {
        if (monster != null)
        {
            containerGameObject.SetActive(true);

            if (enemy1Icon)
            {
                this.enemy1Icon.sprite = monster.Definition.Icon;
            }

            if (nameLabel)
            {
                this.nameLabel.text = monster.Definition.name.LocalizedString();
            }
        }
        else
        {
            containerGameObject.SetActive(false);
        }
    }

    public void PresentMonsters(Monster monster1, Monster monster2)
    {
        // Both monsters are required; if either one is null, the whole container is hidden.
        if (monster1 != null && monster2 != null)
        {
            containerGameObject.SetActive(true);

            string monster1Name = null;
            string monster2Name = null;

            if (monster1 != null)
            {
                monster1Name = monster1.Definition.name.LocalizedString();
            }

            if (monster2 != null)
            {
                monster2Name = monster2.Definition.name.LocalizedString();
            }

            if (enemy1Icon)
            {
                this.enemy1Icon.sprite = monster1.Definition.Icon;
            }

            if (enemy2Icon)
            {
                this.enemy2Icon.sprite = monster2.Definition.Icon;
            }

            if (nameLabel)
            {
                // The two localized names fill {0} and {1} of the "m1andm2" format.
                this.nameLabel.text = string.Format("m1andm2".LocalizedString(), monster1Name, monster2Name);
            }
        }
        else
        {
            containerGameObject.SetActive(false);
        }
    }
}
