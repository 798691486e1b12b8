/*
 * Renders health, crit, attack and healing stats into labeled images in one of three ways: base
 * plus bonus, a single total for one stat, or an upgrade delta that can be animated. Each public
 * entry point shows or hides the container by whether a container was passed. Whole-number stats
 * go to PresentAttributeAmount and crit goes to PresentAttributePercentage. Both formatters share
 * the same rules, set by the colorize, collapse and showZeros flags and by addPlus. In the
 * animated delta path, a coroutine steps attack and then health upward using DOTween sequences and
 * waits for each one to finish.
 */
using System.Collections;
using DG.Tweening;
using Game.Model;
using Game.Style;
using UnityEngine;

public class AttributePresenter : MonoBehaviour
{
    public enum Attribute {
        Health,
        Crit,
        Attack,
        Healing
    }

	// Objects to enable/disable based on presentation status.
	public GameObject containerGameObject;
	public LabeledImage healthLabeledImage;
	public LabeledImage energyLabeledImage;
	public LabeledImage attackPowerLabeledImage;
	public LabeledImage healingPowerLabeledImage;

	// Stat Display Options
	public bool colorizeBaseValues;
	public bool colorizeBonusValues;
	public bool collapseValues;

	// UI Effects
	[Space(20)]
	public RectTransform healthContainer;
	public RectTransform energyContainer;
	public RectTransform attackContainer;
	public RectTransform healingContainer;

	/// <summary>
	/// Set by PresentAttributeContainer and PresentAttributeDelta and read by both formatters.
	/// PresentAttribute does not set it, so it keeps whatever value the previous call left.
	/// </summary>
	private bool addPlus;
    private static readonly float delayBetween = 0.1f;
    private static readonly float scaleDuration = 0.06f;
    /// <summary>
    /// When false, a stat whose base amount is zero has its whole labeled image hidden, even if it
    /// has a bonus.
    /// </summary>
    public bool showZeros = true;

	public void PresentAttributeContainer(IAttributeContainer container)
	{
		containerGameObject.SetActive(container != null);

		if (container == null)
			return;

		// For Item containers, values shown without a bonus get a leading "+", so 5 displays as
		// "+5".
		addPlus = container is Item;

		PresentAttributeAmount(healthLabeledImage, container.HealthBase, container.HealthBonus, Colors.Green);
		PresentAttributePercentage(energyLabeledImage, container.CritBase, container.CritBonus, Colors.BlueEnergy);
		PresentAttributeAmount(attackPowerLabeledImage, container.AttackPowerBase, container.AttackPowerBonus, Colors.YellowAttackPower);
		PresentAttributeAmount(healingPowerLabeledImage, container.HealingPowerBase, container.HealingPowerBonus, Colors.VioletHealingPower);
	}

	/// <summary>
	/// Shows only the chosen stat, as base plus bonus summed with no bonus part. The other labels
	/// keep their previous text.
	/// </summary>
	public void PresentAttribute(Attribute attr, HeroEquip container)
	{
		containerGameObject.SetActive(container != null);

		if (container == null)
			return;

        if (attr == Attribute.Health)
        {
            PresentAttributeAmount(healthLabeledImage, container.HealthBase + container.HealthBonus, 0, Colors.Green);
        }
        else if (attr == Attribute.Crit)
        {
            PresentAttributePercentage(energyLabeledImage, container.CritBase + container.CritBonus, 0, Colors.BlueEnergy);
        }
        else if (attr == Attribute.Attack)
        {
            PresentAttributeAmount(attackPowerLabeledImage, container.AttackPowerBase + container.AttackPowerBonus, 0, Colors.YellowAttackPower);
        }
        else if (attr == Attribute.Healing)
        {
            PresentAttributeAmount(healingPowerLabeledImage, container.HealingPowerBase + container.HealingPowerBonus, 0, Colors.VioletHealingPower);
        }
	}

	/// <summary>
	/// When animated, returns the coroutine so the caller can yield on it. Otherwise the stats are
	/// drawn at once and null is returned, as it is for a null container.
	/// </summary>
	public Coroutine PresentAttributeDelta(IAttributeContainer container, int health, float crit, int attack, int healing, int healthDelta = 0, float critDelta = 0f, int attackDelta = 0, int healingDelta = 0, bool animated = false)
	{
		containerGameObject.SetActive(container != null);

		if (container == null)
			return null;


		addPlus = container is Item;

		if (animated)
		{
            return StartCoroutine(DeltaAnimationRoutine(health, crit, attack, healing, healthDelta, critDelta, attackDelta, healingDelta));
        }
		else
		{
			PresentAttributeAmount(healthLabeledImage, health, healthDelta, Colors.UpgradeGreen);
			PresentAttributePercentage(energyLabeledImage, crit, critDelta, Colors.UpgradeGreen);
			PresentAttributeAmount(attackPowerLabeledImage, attack, attackDelta, Colors.UpgradeGreen);
			PresentAttributeAmount(healingPowerLabeledImage, healing, healingDelta, Colors.UpgradeGreen);

			return null;
        }
    }

    /// <summary>
    /// Callers pass only positive deltas, so the result is between 1 and 10. For example, a delta
    /// of 4 gives 4 loops and a delta of 25 gives 10.
    /// </summary>
    private int CalculateLoops (int baseVal, int deltaVal) {
        baseVal.UseMe();
        var loops = deltaVal;
        if (loops > 10) loops = 10;
	    return loops;
    }
    
    private float CalculateInterval (int loops)
    {
        return 0.5f / loops;
    }

    private IEnumerator DeltaAnimationRoutine (int health, float crit, int attack, int healing, int healthDelta, float critDelta, int attackDelta, int healingDelta)
    {
        if (attackDelta > 0)
        {
            var attackCount = 0;
            var attackLoops = CalculateLoops(attack, attackDelta);
            // Integer division. With a delta of 25 over 10 loops the step is 2, so the ticks show
            // +2 up to +18 and the last tick jumps to the full +25, which absorbs the remainder.
            var attackSteps = attackDelta / attackLoops;
            // One pass runs the tick callback and then a 0.06 s squash and a 0.06 s stretch.
            // SetLoops repeats the whole pass attackLoops times, and WaitForCompletion makes the
            // coroutine wait until it ends.
            yield return DOTween.Sequence()
                .AppendCallback(() => {
                    ++attackCount;
                    // attackCount runs from 1 to attackLoops. Only the final tick shows the total
                    // together with its green delta.
                    if (attackCount < attackLoops) {
                        PresentAttributeAmount(attackPowerLabeledImage, attack + attackCount * attackSteps, 0, Colors.UpgradeGreen);
                    } else {
                        PresentAttributeAmount(attackPowerLabeledImage, attack + attackDelta, attackDelta, Colors.UpgradeGreen);
                    }

                    GameManager.Sound.Play(Sound.Stat_Tick);

                })
                .Append(attackContainer.transform.DOScale(new Vector3(1.05f, 0.95f, 1f), scaleDuration))
                .Append(attackContainer.transform.DOScale(new Vector3(0.95f, 1.05f, 1f), scaleDuration))
                .OnComplete(() => {
                    // Resets the squash-stretch scale and redraws the final value in case the loop
                    // ended mid-pulse.
                    attackContainer.transform.localScale = Vector3.one;
                    PresentAttributeAmount(attackPowerLabeledImage, attack + attackDelta, attackDelta, Colors.UpgradeGreen);
                })
                .SetLoops(attackLoops)
                .WaitForCompletion();
        }
        // Gives a 0.1 s pause before the health phase, even when attack had no delta to animate.
        if (delayBetween > 0f)
        {
            yield return new WaitForSeconds(delayBetween);
        }
        if (healthDelta > 0)
        {
            var healthCount = 0;
            var healthLoops = CalculateLoops(health, healthDelta);
            var healthSteps = healthDelta / healthLoops;
            yield return DOTween.Sequence()
                .AppendCallback(() =>
                {
                    ++healthCount;
                    if (healthCount < healthLoops) {
                        PresentAttributeAmount(healthLabeledImage, health + healthCount * healthSteps, 0, Colors.UpgradeGreen);
                    } else {
                        PresentAttributeAmount(healthLabeledImage, health + healthDelta, healthDelta, Colors.UpgradeGreen);
                    }

                    GameManager.Sound.Play(Sound.Stat_Tick);

                })
                .Append(healthContainer.transform.DOScale(new Vector3(1.05f, 0.95f, 1f), scaleDuration))
                .Append(healthContainer.transform.DOScale(new Vector3(0.95f, 1.05f, 1f), scaleDuration))
                .OnComplete(() => {
                    healthContainer.transform.localScale = Vector3.one;
                    PresentAttributeAmount(healthLabeledImage, health + healthDelta, healthDelta, Colors.UpgradeGreen);
                })
                .SetLoops(healthLoops)
                .WaitForCompletion();
        }
    }

	private void PresentAttributePercentage(LabeledImage labeledImage, float amount, float bonusAmount, Color color)
	{
		// Check if we should present or hide this stat.
        if (!labeledImage) return;
		// Visibility depends only on the base amount. With showZeros off, a base of 0 with a bonus
		// of 0.05 is hidden entirely.
		var present = showZeros || amount != 0f;
		labeledImage.gameObject.SetActive(present);
		if (!present)
			return;

		// The dash remains when the base is zero and values are not collapsed.
		string amountString = "—";

		if (!collapseValues)
		{
			// Base Amount
			if (amount != 0f)
			{
				// The "%" format multiplies by 100, so 0.125 becomes "12.5%" and 0.1 becomes
				// "10%".
				amountString = amount.ToString("0.##%");

				if (addPlus && bonusAmount == 0f)
					amountString = "+" + amountString;
			}

			if (colorizeBaseValues)
				amountString = amountString.Colorize(color);

			// Bonus Amount
			if (bonusAmount != 0f)
			{
				// The two sections give the sign explicitly: 0.05 becomes "+5%" and -0.05 becomes
				// "-5%".
				var bonusString = bonusAmount.ToString("+0.##%;-0.##%");

				if (colorizeBonusValues)
					bonusString = bonusString.Colorize(color);

				amountString += " " + bonusString;
			}
		}
		else
		{
			// Collapsed base and bonus into a single value represented with a single color.
			amountString = (amount + bonusAmount).ToString("0.##%");

			if (addPlus && bonusAmount == 0f)
				amountString = "+" + amountString;

			// Colorize.
			if (bonusAmount != 0f)
				amountString = amountString.Colorize(color);
		}

		// Set text to label.
		if (labeledImage.label != null)
			labeledImage.label.text = amountString;
		if (labeledImage.label2 != null)
			labeledImage.label2.text = amountString;
	}

	/// <summary>
	/// Works the same way as the percentage version, except that integers print without scaling.
	/// </summary>
	private void PresentAttributeAmount(LabeledImage labeledImage, int amount, int bonusAmount, Color color)
	{
		// Check if we should present or hide this stat.
        if (!labeledImage) return;
		var present = showZeros || amount != 0;
		labeledImage.gameObject.SetActive(present);

        if (!present) return;
            
		string amountString = "—";

		if (!collapseValues)
		{
			// Base Amount
			if (amount != 0)
			{
				amountString = amount.ToString();

				if (addPlus && bonusAmount == 0)
					amountString = "+" + amountString;
			}

			if (colorizeBaseValues)
				amountString = amountString.Colorize(color);

			// Bonus Amount
			if (bonusAmount != 0)
			{
				// Shows 3 as "+3" and -2 as "-2". Zero never reaches this line.
				var bonusString = bonusAmount.ToString("+#;-#");

				if (colorizeBonusValues)
					bonusString = bonusString.Colorize(color);

				amountString += " " + bonusString;
			}
		}
		else
		{
			// Collapsed base and bonus into a single value represented with a single color.
			amountString = (amount + bonusAmount).ToString();

			if (addPlus && bonusAmount == 0)
				amountString = "+" + amountString;

			// Colorize.
			if (bonusAmount != 0)
				amountString = amountString.Colorize(color);
		}

		// Set text to label.
		if (labeledImage.label != null)
			labeledImage.label.text = amountString;
		// Both labels receive the same text.
		if (labeledImage.label2 != null)
			labeledImage.label2.text = amountString;
	}
}
