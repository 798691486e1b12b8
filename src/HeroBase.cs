/*
 * Holds Inspector-assigned references to a hero's scene objects, particle systems, health and
 * armor bars, texts and stat display. The class declares no methods, so its fields are only
 * storage set in the Inspector or by other code.
 */
using Game.Events;
using Game.Model;
using Game.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeroBase : MonoBehaviour {

    public GameObject holderObj;
    public GameObject spriteObj;
    public GameObject platformObj;
    public GameObject ammoHolderObj;
    public GameObject spineObj;
    public GameObject canvasObj;
    public ParticleSystem particle0;
    public ParticleSystem particle1;
    public ParticleSystem particleHeal;
    /// <summary>
    /// The Header attribute groups this field and those after it under a UI heading in the
    /// Inspector.
    /// </summary>
    [Header("UI")]
    public GameObject hpbar;
    public CanvasGroup hpBarCG;
    public TextMeshProUGUI textHP;
    public TextMeshProUGUI textIn;
    public TextMeshProUGUI textDMG;
    public Text textHeal;
    public Text textDeath;
    public Image maskHPBar;
    public Image maskHPBarWhite;
    public Image backgroundHPArmor;
    public Image maskHPArmor;
    public Image maskHPArmorWhite;
    public ProgressStone progressStone;
    public AttributePresenter statBox;
    public CanvasGroup statBoxCG;
    public Image statBoxBG;
    public Image lockStone;
    public ProgressStone progressStoneStatBox;
    public GameObject heartHolder;

}
