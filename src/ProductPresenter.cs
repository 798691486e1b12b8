/*
 * Draws a shop product card from a ProductContainer in one of three layouts: plain, an improved
 * reward shown against the original, or a reduced price struck through against the original cost.
 * Each Present method first switches the layout-specific elements on or off, because a card can be
 * reused in another layout. It then fills the shared name, description, cost and icon fields
 * through helpers that hide a component whose value is null. A null container hides the whole
 * card. SetBlackNWhite, SetSpecial and EnableMasking change the look independently of the content.
 */
using TMPro;
using Game.Model;
using UnityEngine;
using UnityEngine.UI;

public class ProductPresenter : MonoBehaviour 
{
    public Image Background;

    public Image ProductIcon;
    public TextMeshProUGUI ProductNameLabel;
    public LocalTextMeshUGUI ProductNameLabelLocal;
    public TextMeshProUGUI BonusTextLabel;

    public GameObject SpecialOfferTextBackground;
    public TextMeshProUGUI SpecialOfferTextLabel;

    public TextMeshProUGUI DescriptionTextLabel;
    public TextMeshProUGUI CostLabel;
    public Image CostIcon;
    public Button Button;
    public GameObject TimerBackground;
    public TextMeshProUGUI TimerText;

    [Space(20)]
    public TextMeshProUGUI OriginalProductNameLabel;
    public GameObject OriginalProductNameBackground;

    public TextMeshProUGUI BonusProductNameLabel;
    public GameObject BonusProductNameBackground;
    public GameObject BarOverOriginalReward;

    [Space(20)]
    public TextMeshProUGUI OriginalCostLabel;
    public GameObject OriginalCostBackground;

    public TextMeshProUGUI BonusCostLabel;
    public GameObject BonusCostBackground;
    public GameObject BarOverOriginalCost;

    public GameObject CostLayout;

    [Space(20)]
    public Sprite regularBackground;
    public Sprite specialBackground;

    /// <summary>
    /// Starts as the shared material asset; SetBlackNWhite swaps it for a private copy on first
    /// use.
    /// </summary>
    public Material material;

    /// <summary>
    /// Set once the copy is made, so later calls reuse that copy instead of cloning again.
    /// </summary>
    bool isInstantiated = false;

    /// <summary>
    /// Null text hides the component, while an empty string keeps it shown; a missing component is
    /// skipped.
    /// </summary>
    private static void PresentStringInTextComponent(TextMeshProUGUI textComponent, string text)
    {
        if (!textComponent)
        {
            return;
        }

        textComponent.gameObject.SetActive(text != null);
        textComponent.text = text;
    }

    private static void PresentSpriteInImageComponent(Image imageComponent, Sprite sprite)
    {
        if (!imageComponent)
        {
            return;
        }

        imageComponent.gameObject.SetActive(sprite != null);
        imageComponent.sprite = sprite;
    }

    /// <summary>
    /// Sets the image to its sprite's native pixel size and shrinks it to 60 percent, so the shown
    /// size follows the sprite.
    /// </summary>
    private static void ApplyScaling(Image image)
    {
        RectTransform rt = image.gameObject.GetComponent<RectTransform>(); 
        rt.localScale = new Vector3(0.6f,0.6f,1f);
        image.SetNativeSize();
    }

    /// <summary>
    /// Expects a direct child named "Layer1" that carries a Mask component.
    /// </summary>
    public void EnableMasking(bool enabled)
    {
        var mask = gameObject.transform.Find("Layer1").gameObject;
        var imageMask = mask.GetComponent<Mask>();
        imageMask.enabled = enabled;
    }

    public void SetBlackNWhite(bool bw)
    {
        // Cloning keeps the shader changes off the shared material, which other images may also
        // use.
        if (!isInstantiated)
        {
            isInstantiated = true;
            material = Instantiate(material);            
            this.ProductIcon.material = material;
        }
        
        // The two settings differ only in the vector's last component: 0 for black and white, 0.5
        // otherwise.
        if (bw)
        {
            material.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0));
        }
        else
        {
            material.SetVector("_HSBCVec", new Vector4(0, 0.5f, 0.5f, 0.5f));
        }

        // Toggling enabled off and on makes the Image redraw with the changed material.
        this.ProductIcon.enabled = false;
        this.ProductIcon.enabled = true;
    }

    public void PresentProductContainer(Game.Model.ProductContainer productContainer)
    {
        if (productContainer == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        // All offer-only elements are switched off, so a card reused from an offer layout looks
        // plain.
        BonusProductNameBackground.SetActive(false);
        OriginalProductNameBackground.SetActive(false);
        BarOverOriginalReward.SetActive(false);

        BonusCostBackground.SetActive(false);
        OriginalCostBackground.SetActive(false);
        BarOverOriginalCost.SetActive(false);
        CostLayout.SetActive(true);

        TimerBackground.SetActive(false);

        if (ProductNameLabelLocal)
        {
            ProductNameLabelLocal.gameObject.SetActive(true);
        }

        SpecialOfferTextBackground.SetActive(false);        

        // The name is localized and upper-cased before display.
        PresentStringInTextComponent(ProductNameLabel, productContainer.ProductName.LocalizedString().ToUpper());
        
        if (ProductNameLabelLocal)
        {
            ProductNameLabelLocal.Key = productContainer.ProductName;
        }
        
        BonusTextLabel.gameObject.SetActive(false);

        PresentStringInTextComponent(DescriptionTextLabel, productContainer.DetailText);
        PresentStringInTextComponent(CostLabel, productContainer.CostText);
        PresentSpriteInImageComponent(CostIcon, productContainer.CostImage);
        PresentSpriteInImageComponent(ProductIcon, productContainer.ProductImage);
        ApplyScaling(ProductIcon);
    }

    public void PresentProductContainerWithImprovedReward(Game.Model.ProductContainer productContainer, string percentText, bool showOriginalReward = false)
    {
        if (productContainer == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        BonusCostBackground.SetActive(false);
        OriginalCostBackground.SetActive(false);
        BarOverOriginalCost.SetActive(false);
        CostLayout.SetActive(true);

        // Both offer layouts show the timer and the percent banner; only the plain layout hides
        // them.
        TimerBackground.SetActive(true);

        // With showOriginalReward, the bonus and original reward names are shown with a bar over
        // the original. The localized name label is hidden in their place.
        if (showOriginalReward)
        {
            BonusProductNameBackground.SetActive(true);
            OriginalProductNameBackground.SetActive(true);
            BarOverOriginalReward.SetActive(true);

            if (ProductNameLabelLocal)
            {
                ProductNameLabelLocal.gameObject.SetActive(false);                
            }

            PresentStringInTextComponent(BonusProductNameLabel, productContainer.ProductName.LocalizedString().ToUpper());
            PresentStringInTextComponent(OriginalProductNameLabel, productContainer.OriginalRewardText.LocalizedString().ToUpper());            

        }
        else
        {
            BonusProductNameBackground.SetActive(false);
            OriginalProductNameBackground.SetActive(false);
            BarOverOriginalReward.SetActive(false);

            if (ProductNameLabelLocal)
            {                
                ProductNameLabelLocal.gameObject.SetActive(true);
                ProductNameLabelLocal.Key = productContainer.ProductName;
            }
        }

        SpecialOfferTextBackground.SetActive(true);

        // Unlike the other labels, percentText is written directly, so a null value does not hide
        // the label.
        this.SpecialOfferTextLabel.text = percentText;

        BonusTextLabel.gameObject.SetActive(false);

        PresentStringInTextComponent(DescriptionTextLabel, productContainer.DetailText);
        PresentStringInTextComponent(CostLabel, productContainer.CostText);
        PresentSpriteInImageComponent(CostIcon, productContainer.CostImage);
        PresentSpriteInImageComponent(ProductIcon, productContainer.ProductImage);
        ApplyScaling(ProductIcon);
    }

    public void PresentProductContainerWithReducedPrice(Game.Model.ProductContainer productContainer, string percentText)
    {
        if (productContainer == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        BonusProductNameBackground.SetActive(false);
        OriginalProductNameBackground.SetActive(false);
        BarOverOriginalReward.SetActive(false);

        // The reduced-price layout replaces the normal cost row with the bonus and original cost
        // pair and puts a bar over the original.
        BonusCostBackground.SetActive(true);
        OriginalCostBackground.SetActive(true);
        BarOverOriginalCost.SetActive(true);

        CostLayout.SetActive(false);

        TimerBackground.SetActive(true);        

        if (ProductNameLabelLocal)
        {
            ProductNameLabelLocal.gameObject.SetActive(true);
        }

        SpecialOfferTextBackground.SetActive(true);

        // The cost strings are used as localization keys and upper-cased.
        PresentStringInTextComponent(BonusCostLabel, productContainer.CostText.LocalizedString().ToUpper());
        PresentStringInTextComponent(OriginalCostLabel, productContainer.OriginalCostText.LocalizedString().ToUpper());
        this.SpecialOfferTextLabel.text = percentText;

        if (ProductNameLabelLocal)
        {
            ProductNameLabelLocal.Key = productContainer.ProductName;
        }

        BonusTextLabel.gameObject.SetActive(false);

        PresentStringInTextComponent(DescriptionTextLabel, productContainer.DetailText);
        PresentStringInTextComponent(CostLabel, productContainer.CostText);
        PresentSpriteInImageComponent(CostIcon, productContainer.CostImage);
        PresentSpriteInImageComponent(ProductIcon, productContainer.ProductImage);
        ApplyScaling(ProductIcon);
        
    }

    /// <summary>
    /// Swaps the background between the regular and the special sprite.
    /// </summary>
    public void SetSpecial(bool special)
    {
        if(special)
            this.Background.sprite = specialBackground;
        else
            this.Background.sprite = regularBackground;
    }
}
