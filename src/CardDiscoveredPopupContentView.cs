/*
 * Plays a reveal animation in a popup for a newly discovered item, hero or monster card. Each
 * Present method clears the other two presenters and fills the chosen one. It caches that
 * presenter's badge, card transform, icon and ribbon, fills the labels, stores the dismiss action
 * and starts AnimateIn. AnimateIn hides the text and shows an unknown placeholder sprite while the
 * card scales, shakes and flashes. It then restores the real sprite and reveals the labels, the
 * attributes, and either the indicator arrow or the hero's special stone. OnGUI links taps to this
 * sequence: a tap during the reveal speeds time up tenfold, and a tap after it ends calls the
 * dismiss action.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Style;
using DG.Tweening;
using System.Collections;
using TMPro;
using Game.Model;

public class CardDiscoveredPopupContentView : MonoBehaviour
{
    public TextMeshProUGUI headlineLabel;
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI discoveredLabel;
    public TextMeshProUGUI descriptionLabel;

    public MonsterPresenter monsterPresenter;
    public HeroPresenter heroPresenter;
    public ItemPresenter itemPresenter;
    public AttributePresenter attrPresenter;

    public RectTransform arrowDown;
    public Image indicatorImage;
    public TextMeshProUGUI indicatorLabel;
    public ParticleSystem cardFoundPS;
    public ParticleSystem lightEffect;

    // hero properties
    [Header("Hero Properties")]
    public CanvasGroup specialStoneCG;
    public Image specialStoneImage;
    public TextMeshProUGUI specialStoneLabel;
    public TextMeshProUGUI specialStoneName;
    public TextMeshProUGUI specialStoneDescription;

    [Space(20)]
    public Sprite logBook;
    public Sprite heroes;

    /// <summary>
    /// Stays false until AnimateIn reaches the reveal, so taps made before the card is shown are
    /// ignored.
    /// </summary>
    private bool touchEnabled = false;
    /// <summary>
    /// Set only near the end of AnimateIn; it decides whether a tap speeds up the animation or
    /// dismisses the popup.
    /// </summary>
    private bool skipAnimation = false;
    private UnityEngine.Events.UnityAction dismissAction;

    private CanvasGroup attrPresenterCG;

    private GameObject newBadge;
    /// <summary>
    /// Holds the presenter's real sprite while AnimateIn shows an unknown placeholder, and is put
    /// back at the reveal.
    /// </summary>
    private Sprite iconSprite;
    private Image iconImage;
    private RectTransform cardContainer;
    private RectTransform ribbon;
    private Material cardMaterial;

    private Item selectedItem = null;
    private Game.Model.Hero selectedHero = null;
    private Monster selectedMonster = null;

    public void PresentItem(Item item, int area, UnityEngine.Events.UnityAction dismiss)
    {
        headlineLabel.text = "new_card_item".LocalizedString();

        monsterPresenter.PresentMonster(null);
        heroPresenter.PresentHero(null);
        itemPresenter.PresentItem(item);

        newBadge = itemPresenter.newBadge;
        cardContainer = itemPresenter.transform as RectTransform;
        iconImage = itemPresenter.icon;
        selectedItem = item;
        // The ribbon is the parent of the presenter's second name label; AnimateIn squeezes it to
        // zero width and grows it back.
        ribbon = itemPresenter.nameLabel2.transform.parent as RectTransform;

        attrPresenter.PresentAttributeContainer(item);

        // The description key is the definition name with a _d suffix; the special stone texts
        // below use _s and _sd the same way.
        descriptionLabel.text = (item.Definition.name + "_d").LocalizedString();

        indicatorLabel.text = "heroes".LocalizedString();
        indicatorImage.sprite = heroes;

        touchEnabled = false;
        dismissAction = dismiss;

        StartCoroutine(AnimateIn());
    }

    public void PresentHero(Game.Model.Hero hero, UnityEngine.Events.UnityAction dismiss)
    {
        headlineLabel.text = "new_card_hero".LocalizedString();

        monsterPresenter.PresentMonster(null);
        itemPresenter.PresentItem(null);
        heroPresenter.PresentHero(hero);

        newBadge = heroPresenter.newBadge;
        cardContainer = heroPresenter.transform as RectTransform;
        iconImage = heroPresenter.icon;
        selectedHero = hero;
        ribbon = heroPresenter.nameLabel2.transform.parent as RectTransform;

        attrPresenter.PresentAttributeContainer(hero);

        descriptionLabel.text = (hero.Definition.name + "_d").LocalizedString();

        indicatorLabel.text = "heroes".LocalizedString();
        indicatorImage.sprite = heroes;

        // The stone sprite is taken from the BoardObject prefab named by the hero's special gem
        // combined with its color.
        string stoneAsset = hero.Definition.specialGem.ToAssetString(hero.Definition.color);
        Sprite stoneSprite = GameManager.GetContent.GetPrefab<BoardObject>(stoneAsset).sprite;
        specialStoneImage.sprite = stoneSprite;
        specialStoneLabel.text = "special_stone".LocalizedString();
        specialStoneName.text = (hero.Definition.name + "_s").LocalizedString();
        specialStoneDescription.text = (hero.Definition.name + "_sd").LocalizedString();

        touchEnabled = false;
        dismissAction = dismiss;

        StartCoroutine(AnimateIn());
    }

    public void PresentMonster(Monster monster, int area, UnityEngine.Events.UnityAction dismiss)
    {
        string discoveredFormat = "discovered_area_x".LocalizedString();

        headlineLabel.text = "new_card_dragon".LocalizedString();

        heroPresenter.PresentHero(null);
        itemPresenter.PresentItem(null);
        monsterPresenter.PresentMonster(monster);

        newBadge = monsterPresenter.newBadge;
        cardContainer = monsterPresenter.transform as RectTransform;
        iconImage = monsterPresenter.icon;
        selectedMonster = monster;

        attrPresenter.PresentAttributeContainer(monster);

        // This must come after PresentMonster, because it copies the name the presenter has just
        // written.
        nameLabel.text = monsterPresenter.nameLabel2.text;
        // The area number is appended to island_ and localized, then placed into the discovered
        // format; for example area 3 looks up island_3.
        discoveredLabel.text = string.Format(discoveredFormat, ("island_" + area).LocalizedString());

        indicatorLabel.text = "log".LocalizedString();
        indicatorImage.sprite = logBook;

        touchEnabled = false;
        dismissAction = dismiss;

        StartCoroutine(AnimateIn());
    }

    private void OnGUI()
    {
        if (touchEnabled == false)
            return;

        if (Utils.GetTouchUp())
        {
            // After the reveal has finished, a tap restores normal time and calls dismiss once,
            // because touch is then switched off.
            if (skipAnimation)
            {
                Time.timeScale = 1f;
                dismissAction();
                touchEnabled = false;
            }
            else
            {
                GameManager.Sound.Play(Sound.UI_ButtonActivate);
                // During the reveal a tap only speeds up time; touchEnabled stays true, so a later
                // tap can still dismiss.
                SkipAnimation();
            }
        }
    }

    private IEnumerator AnimateIn()
    {
        GameManager.Sound.Play(Sound.Hero_Found);

        // _HSBCVec is tweened from the default vector to one whose second component is 1 instead
        // of 0.5, then back again.
        Vector4 defaultShaderValue = new Vector4(0f, 0.5f, 0.5f, 0.5f);
        Vector4 shaderValue = new Vector4(0f, 1f, 0.5f, 0.5f);
        float duration = 1.5f;

        // materialForRendering is the material the Image actually draws with, so tweening it
        // changes the visible card.
        cardMaterial = iconImage.materialForRendering;
        attrPresenterCG = attrPresenter.GetComponent<CanvasGroup>();
        iconSprite = iconImage.sprite;
        lightEffect.gameObject.SetActive(false);

        headlineLabel.enabled = false;
        nameLabel.enabled = false;
        discoveredLabel.enabled = false;
        descriptionLabel.enabled = false;
        attrPresenterCG.alpha = 0f;
        indicatorImage.enabled = false;
        indicatorLabel.enabled = false;
        arrowDown.gameObject.SetActive(false);

        specialStoneCG.alpha = 0f;

        newBadge.SetActive(false);

        if (ribbon != null)
        {
            ribbon.localScale = new Vector3(0f, 1f, 1f);
        }

        // Which placeholder sprite is shown depends on which selected field is set.
        if (selectedHero != null)
            iconImage.sprite = GameManager.GetContent.GetSprite("Hero_unknown");

        if (selectedItem != null)
            iconImage.sprite = GameManager.GetContent.GetSprite("Items_unknown");

        float defaultScale = 1f;
        if (selectedMonster != null)
        {
            iconImage.sprite = GameManager.GetContent.GetSprite("Dragon_unknown");
            // Monster cards grow to 1.5 instead of 1.
            defaultScale = 1.5f;
        }

        // The card pops from half size to its target scale in 0.5s, and the coroutine waits for
        // this to finish.
        cardContainer.localScale = Vector3.one * 0.5f;
        yield return DOTween.Sequence().Append(cardContainer.DOScale(defaultScale, 0.5f).SetEase(Ease.OutBack)).WaitForCompletion();

        // The card then shrinks by 0.2 over 1.5s (a monster goes from 1.5 to 1.3) and snaps back
        // to the scale captured here, with a strong overshoot amplitude of 20.
        Vector3 currentScale = cardContainer.localScale;
        Tweener scaleBack = cardContainer.DOScale(currentScale, 0.3f).SetEase(Ease.OutBack);
        scaleBack.easeOvershootOrAmplitude = 20f;
        DOTween.Sequence()
            .Append(cardContainer.DOScale(defaultScale - 0.2f, duration).SetEase(Ease.InCubic))
            .Append(scaleBack);

        // The flash starts after 0.375s (1.5 × 0.25), ramps up over 1.2s, then eases back over
        // 0.6s.
        DOTween.Sequence()
            .AppendInterval(duration * 0.25f)
            .Append(cardMaterial.DOVector(shaderValue, "_HSBCVec", duration * 0.8f).SetEase(Ease.InCubic))
            .AppendInterval(0.025f)
            .Append(cardMaterial.DOVector(defaultShaderValue, "_HSBCVec", 0.6f));

        if (selectedHero != null)
        {
            // The hero overlay fades out on the same timing as the flash, then returns to white.
            DOTween.Sequence()
                .AppendInterval(duration * 0.25f)
                .Append(heroPresenter.overlayIcon.DOColor(new Color(1f, 1f, 1f, 0f), duration * 0.8f).SetEase(Ease.InCubic))
                .AppendInterval(0.075f)
                .Append(heroPresenter.overlayIcon.DOColor(Color.white, 0.6f));
        }

        // The shake is jumped to its end and played backwards, so it runs for 1.5s and finishes at
        // the card's starting anchored position.
        Tween t = cardContainer.DOShakeAnchorPos(duration, 5f, 20, 90f);
        t.Goto(t.Duration(), false);
        t.PlayBackwards();

        // The two waits add up to the 1.5s shake, so the particle burst fires 0.05s before the
        // card is revealed.
        yield return new WaitForSeconds(duration - 0.05f);

        cardFoundPS.Play();
        cardFoundPS.Emit(50);

        yield return new WaitForSeconds(0.05f);

        GameManager.Sound.Play(Sound.Card_Obtained);

        newBadge.SetActive(true);
        AnimUtil.Pulse(newBadge.transform, newBadge.transform.localScale.x + 0.1f, 0.9f);

        // Touch is enabled here while skipAnimation is still false, so taps from now on only speed
        // up the rest of the sequence.
        touchEnabled = true;

        headlineLabel.enabled = true;

        RectTransform levelUpLabelRT = headlineLabel.rectTransform;
        // The headline rises from y -200 to -60 while it scales up from zero.
        levelUpLabelRT.anchoredPosition = new Vector2(0, -200);
        levelUpLabelRT.localScale = Vector3.zero;

        DOTween.Sequence()
            .Append(levelUpLabelRT.DOAnchorPosY(-60, 0.6f))
            .Join(levelUpLabelRT.DOScale(1f, 1f).SetEase(Ease.OutBack));

        iconImage.sprite = iconSprite;

        if (ribbon != null)
            ribbon.DOScaleX(1f, 0.3f).SetEase(Ease.OutBack);

        lightEffect.gameObject.SetActive(true);
        lightEffect.transform.localScale = Vector3.zero;
        lightEffect.transform.DOScale(2.2f, 1.5f).SetEase(Ease.OutBack);
        lightEffect.Play();

        yield return new WaitForSeconds(0.5f);

        // Monsters show their name and discovery area. Items and heroes show the description and
        // then turn on the name labels of both the hero and item presenters.
        if (selectedMonster != null)
        {
            nameLabel.enabled = true;
            yield return nameLabel.transform.DOPunchScale(Vector3.one * 0.5f, 0.4f, 1).WaitForCompletion();
            discoveredLabel.enabled = true;
        }
        else
        {
            descriptionLabel.enabled = true;
            yield return descriptionLabel.transform.DOPunchScale(Vector3.one * 0.5f, 0.4f, 1).WaitForCompletion();
            heroPresenter.nameLabel2.enabled = true;
            itemPresenter.nameLabel2.enabled = true;
        }

        yield return new WaitForSeconds(0.25f);

        attrPresenterCG.alpha = 1f;
        attrPresenter.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 1);

        yield return new WaitForSeconds(0.25f);

        // From here on a tap dismisses the popup. Resetting the time scale stops a tenfold
        // speed-up from lasting past the animation.
        skipAnimation = true;
        Time.timeScale = 1f;

        // Heroes reveal their special stone instead of the indicator and its arrow.
        if (selectedHero == null)
        {
            indicatorImage.enabled = true;
            indicatorLabel.enabled = true;
            arrowDown.gameObject.SetActive(true);
            // SetLoops(-1) makes the arrow's bounce repeat until the tween is killed.
            arrowDown.DOPunchAnchorPos(Vector2.down * 10, 2f, 1, 0).SetLoops(-1);
        }
        else
        {
            specialStoneCG.alpha = 1f;
            specialStoneCG.transform.DOPunchScale(Vector3.one * 0.1f, 0.4f, 10);
        }
    }

    private void SkipAnimation()
    {
        // Time.timeScale is global, so the WaitForSeconds calls and the default scaled-time tweens
        // all run ten times faster until it is set back to 1.
        Time.timeScale = 10f;
    }
}
