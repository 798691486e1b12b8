/*
 * Runs a small vertical pop-up menu built from four pooled buttons. LoadButtons creates a green
 * amount button, a yellow, a green and a second yellow button, parents them here and hides them;
 * it must run before any Add method or HideButtons, which use those fields. Each coloured Add
 * method clears earlier listeners, shows its button and sets its label, so each button serves one
 * option at a time. PresentFrom places and pops the menu in, enabling raycasts only once the
 * animation ends; Hide makes it invisible and non-interactive.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(VerticalLayoutGroup))]
[RequireComponent(typeof(CanvasGroup))]
public class MiniMenu : MonoBehaviour
{
    public AmountPopupButton GreenMiniAmountButtonPrefab;
    public Button GreenMiniButtonPrefab;
    public Button YellowMiniButtonPrefab;

    public GameObject StatsPrefab;
    public GameObject StatsItemPrefab;
    public AttributePresenter attributes;

    CanvasGroup canvasGroup;

    VerticalLayoutGroup _verticalLayoutGroup;
    AmountPopupButton greenAmountButton;
    Button greenButton;
    Button yellowButton;
    Button yellowButton2;


    #region Init Menu
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        _verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
    }

    public void LoadButtons()
    {
        // Creation order, amount, yellow, green, second yellow, is the top-to-bottom order the
        // VerticalLayoutGroup uses.
        greenAmountButton = (AmountPopupButton) GameManager.Pool.Instantiate(GreenMiniAmountButtonPrefab);
        greenAmountButton.transform.SetParent(transform, false);
        greenAmountButton.gameObject.SetActive(false);

        yellowButton = (Button) GameManager.Pool.Instantiate(YellowMiniButtonPrefab);
        yellowButton.transform.SetParent(transform, false);
        yellowButton.gameObject.SetActive(false);

        greenButton = (Button) GameManager.Pool.Instantiate(GreenMiniButtonPrefab);
        greenButton.transform.SetParent(transform, false);
        greenButton.gameObject.SetActive(false);

        yellowButton2 = (Button) GameManager.Pool.Instantiate(YellowMiniButtonPrefab);
        yellowButton2.transform.SetParent(transform, false);
        yellowButton2.gameObject.SetActive(false);
    }

    public void HideButtons()
    {
        greenAmountButton.gameObject.SetActive(false);
        greenButton.gameObject.SetActive(false);
        yellowButton.gameObject.SetActive(false);
        yellowButton2.gameObject.SetActive(false);
    }

    public void AddCustomView(GameObject customView)
    {
        customView.transform.SetParent(transform, false);
    }
    #endregion

    #region Menu Buttons

    public Button AddMenuOption(string optionName, Button button, UnityAction buttonAction)
    {
        // Adds to any existing listeners; the coloured wrappers remove earlier ones before calling
        // this.
        button.onClick.AddListener(buttonAction);

        var text = button.GetComponentInChildren<Text>();
        if (text)
        {
            text.text = optionName;
        }

        return button;
    }

    public Button AddGreenMenuOption(string optionName, UnityAction buttonAction)
    {
        greenButton.onClick.RemoveAllListeners();

        greenButton.gameObject.SetActive(true);

        return AddMenuOption(optionName, greenButton, buttonAction);
    }

    public Button AddYellowMenuOption(string optionName, UnityAction buttonAction)
    {
        yellowButton.onClick.RemoveAllListeners();
        yellowButton.gameObject.SetActive(true);
        return AddMenuOption(optionName, yellowButton, buttonAction);
    }

    public Button AddYellowMenuOption2(string optionName, UnityAction buttonAction)
    {
        yellowButton2.onClick.RemoveAllListeners();
        yellowButton2.gameObject.SetActive(true);
        return AddMenuOption(optionName, yellowButton2, buttonAction);
    }

    public AmountPopupButton AddGreenAmountMenuOption(string optionName, int amount, bool canBeBought, UnityAction buttonAction)
    {
        // The click goes to the inner button field, and the amount is shown as plain integer text
        // beside the coin sprite.
        greenAmountButton.button.onClick.RemoveAllListeners();
        greenAmountButton.gameObject.SetActive(true);
        greenAmountButton.button.onClick.AddListener(buttonAction);

        greenAmountButton.titleLabel.text = optionName;
        greenAmountButton.amountLabel.text = amount.ToString();
        greenAmountButton.amountIconImage.sprite = GameManager.Model.SpriteForName("menu-top-coin-icon");

        greenAmountButton.CanBeBought = canBeBought;

        greenAmountButton.transform.SetParent(transform, false);

        return greenAmountButton;
    }

    #endregion

    #region Show and Dismiss

    public void Hide()
    {
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    public float GetApproximateHeight()
    {
        int childCount = transform.childCount;
        // Spacing is counted once per child, active or not, while heights come only from active
        // children with a LayoutElement; e.g. padding 10 and 10, spacing 5, four children, two
        // active at preferred height 60, give 20 + 20 + 120 = 160.
        float verticalSpacing = _verticalLayoutGroup.padding.top + _verticalLayoutGroup.padding.bottom + _verticalLayoutGroup.spacing * Mathf.Max(0, childCount);

        for (int i = 0; i < childCount; i++)
        {
            if (!transform.GetChild(i).gameObject.activeSelf)
            {
                continue;
            }

            var layoutElement = transform.GetChild(i).GetComponent<LayoutElement>();
            if (layoutElement)
            {
                verticalSpacing += layoutElement.preferredHeight;
            }
        }

        return verticalSpacing;
    }

    public void PresentFrom(Transform presentingTransform, Vector2 position, bool animated = true)
    {
        WillAppear();

        var myTransform = transform;
        var rectTransform = myTransform as RectTransform;
        rectTransform.anchoredPosition = position;

        Vector3 scale = new Vector3(1, 1, 1);

        // Animated, the menu pops from 0.95 to 1.05 in 0.05 s, then settles to 1 after a 0.05 s
        // delay over 0.05 s, and only then DidAppear enables raycasts.
        if (animated)
        {
            var finishScale = new Vector3(1.05f, 1.05f, 1.05f);
            var startScale = new Vector3(0.95f, 0.95f, 0.95f);
            rectTransform.localScale = startScale;

            LeanTween.scale(rectTransform, finishScale, 0.05f);
            LeanTween.scale(rectTransform, scale, 0.05f).setDelay(0.05f).setOnComplete(this.DidAppear);
        }
        else
        {
            rectTransform.localScale = scale;
            DidAppear();
        }
    }
    #endregion

    /// <summary>
    /// interactable is set by WillAppear and cleared by Hide, so this is true during the appear
    /// animation too.
    /// </summary>
    public bool IsShowing()
    {
        return canvasGroup.interactable;
    }

    #region Private

    void WillAppear()
    {
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
    }

    void DidAppear()
    {
        canvasGroup.blocksRaycasts = true;
    }
    #endregion

}
