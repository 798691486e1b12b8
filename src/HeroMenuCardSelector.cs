/*
 * Runs the "pick up a card" interaction for HeroMenu. A selected hero or item is drawn as a
 * detached copy of its card, flown to a fixed spot in the scroll content while the other grids
 * fade out and scrolling locks, and then either flown onto a team slot or destroyed. All move and
 * fade tweens are registered on this GameObject, so CancelSelection can stop them together. At
 * most one completion callback is pending at a time.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game.Model;

public class HeroMenuCardSelector : MonoBehaviour
{
	/// <summary>
	/// Destination of a newly selected card, in the scroll content's local space.
	/// </summary>
	public static readonly Vector2 selectedCardAnchoredPosition = new Vector2(270.0f, -650.0f);

	private HeroMenu heroMenu;
	private MobileScrollRect scrollRect;
	/// <summary>
	/// Segmented control plus the item and hero grids. The team grid is left out, so it stays fully
	/// visible as a drop target.
	/// </summary>
	private CanvasGroup[] fadeableCanvasGroups;
	private GameObject selectedCardGameObject;
	/// <summary>
	/// Holds one callback; a newer move replaces one still pending, and SelectedCardDidMove clears
	/// it after it runs so it fires once.
	/// </summary>
	private UnityAction onAnimationFinished;

	public Game.Model.Hero selectedHero { get; private set; }
	public Item selectedItem { get; private set; }

	private void Start()
	{
		heroMenu = GetComponent<HeroMenu>();
		scrollRect = GetComponent<MobileScrollRect>();
		fadeableCanvasGroups = new CanvasGroup[] { heroMenu.segmentedControl.GetComponent<CanvasGroup>(), heroMenu.itemCardGridView.GetComponent<CanvasGroup>(), heroMenu.heroCardGridView.GetComponent<CanvasGroup>(), };
	}

	public void SelectHero(Game.Model.Hero hero, RectTransform presenter)
	{
		// Passing null forces a freshly pooled card, so the grid's own card stays in place.
		GameObject card = heroMenu.GetHeroCard(hero, null);
		Vector2 size = new Vector2(125.0f, 130.0f);
		SelectCard(card, size, presenter, null);
		selectedHero = hero;

		StoneColor heroColor = hero.Definition.color;
		// Only the team card whose hero has the same colour shakes. An index of -1 means no team
		// member has that colour.
		int indexInTeam = heroMenu.playerManager.IndexInTeamOfMemberHeroWithColor(heroColor);
		if (indexInTeam != -1)
		{
			heroMenu.teamView.SetTeamCardShakingAtIndex(true, indexInTeam);
		}
	}

	public void SelectItem(Item item, RectTransform presenter)
	{
		GameObject card = heroMenu.GetItemCard(item, null);
		Vector2 size = new Vector2(100, 140);
		UnityAction onFinish = null;

		SelectCard(card, size, presenter, onFinish);
		selectedItem = item;

		heroMenu.teamView.SetTeamCardsShaking(true);
	}

	public void MoveSelectedCardToReceiver(RectTransform receiver, bool moveReceiver, UnityAction onCompletion)
	{
		// With moveReceiver true the two cards trade places: the selected card flies to the
		// receiver, and the receiver flies from there to where the selected card was.
		RectTransform cardRect = selectedCardGameObject.transform as RectTransform;
		Vector2 from = cardRect.anchoredPosition;
		Vector2 to = heroMenu.CalculatePositionInContentViewForTransform(receiver);
		MoveSelectedCardObject(from, to, onCompletion);

		if (moveReceiver)
		{
			MoveTransform(receiver, to, from);
		}
	}

	public void CancelSelection(bool animated)
	{
		// With nothing selected this returns at once, leaving alpha and scrolling untouched.
		if (!selectedCardGameObject)
			return;

		// Existing tweens must be cancelled before the fade below starts, or the new fade tween
		// would be killed too.
		LeanTween.cancel(gameObject);

		if (animated)
		{
			FadeFadeableCanvasGroups(0.0f, 1.0f);
		}
		else
		{
			SetFadeableCanvasGroupsAlpha(1.0f);
		}

		heroMenu.teamView.SetTeamCardsShaking(false);

		Destroy(selectedCardGameObject);
		scrollRect.vertical = true;
		selectedHero = null;
		selectedItem = null;
		selectedCardGameObject = null;
	}

	private void SelectCard(GameObject card, Vector2 size, RectTransform presenter, UnityAction onCompletion)
	{
		// The content is scrolled to the top first, and the start point is measured after
		// reparenting, so both ends of the flight share the same content space.
		scrollRect.SetContentAnchoredYPosition(0.0f, true);

		FadeFadeableCanvasGroups(1.0f, 0.0f);
		scrollRect.vertical = false;
		SetupSelectedCardObject(card, size);
		Vector2 from = heroMenu.CalculatePositionInContentViewForTransform(presenter);
		Vector2 to = selectedCardAnchoredPosition;
		MoveSelectedCardObject(from, to, onCompletion);
	}

	private void SetupSelectedCardObject(GameObject card, Vector2 size)
	{
		card.GetComponent<LayoutElement>().ignoreLayout = true;
		RectTransform cardRect = card.transform as RectTransform;
		cardRect.sizeDelta = size;
		cardRect.SetParent(scrollRect.content, false);
		// Tapping the floating card itself cancels the selection.
		card.GetComponent<Button>().onClick.AddListener(delegate { CancelSelection(true); });
		selectedCardGameObject = card;
	}

	private void MoveSelectedCardObject(Vector2 from, Vector2 to, UnityAction onCompletion)
	{
		onAnimationFinished = onCompletion;

		RectTransform cardRect = selectedCardGameObject.transform as RectTransform;
		MoveTransform(cardRect, from, to).setOnComplete(SelectedCardDidMove);
	}

	private LTDescr MoveTransform(RectTransform t, Vector2 from, Vector2 to)
	{
		Action<Vector2> action = delegate (Vector2 pos)
		{
			t.anchoredPosition = pos;
		};

		t.anchoredPosition = from;
		return LeanTween.value(gameObject, from, to, 0.5f).setEaseOutCubic().setOnUpdate(action);
	}

	private void SelectedCardDidMove()
	{
		if (onAnimationFinished != null)
		{
			onAnimationFinished();
		}

		onAnimationFinished = null;
	}

	// MARK: Animations

	public void FadeFadeableCanvasGroups(float fromAlpha, float toAlpha)
	{
		SetFadeableCanvasGroupsAlpha(fromAlpha);

		Action<float> action = delegate (float alpha)
		{
			SetFadeableCanvasGroupsAlpha(alpha);
		};

		LeanTween.value(gameObject, action, fromAlpha, toAlpha, 0.2f).setEaseInOutQuad().setOnComplete(delegate { SetFadeableCanvasGroupsAlpha(toAlpha); });
	}

	private void SetFadeableCanvasGroupsAlpha(float alpha)
	{
		// The groups block raycasts only at full opacity (alpha 1). During a fade, or when faded
		// out, taps pass through them; for example, alpha 0.5 gives blocksRaycasts false.
		bool interactable = alpha < 1.0f;
		for (int i = 0; i < fadeableCanvasGroups.Length; ++i)
		{
			fadeableCanvasGroups[i].alpha = alpha;
			fadeableCanvasGroups[i].blocksRaycasts = !interactable;
		}
	}
}
