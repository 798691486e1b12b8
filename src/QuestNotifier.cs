/*
 * Shows a sliding banner for each quest the current level reports as completed or failed, one at a
 * time. Each event enqueues the quest and calls PopQueue, which starts Notify only when no banner
 * tween is playing. Each banner's completion callback pops the next quest, so the queue drains in
 * arrival order. Subscribe and Unsubscribe attach to the current level's events and should be
 * called as a pair. A click completes the running banner immediately.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Game.Model;
using DG.Tweening;

public class QuestNotifier : MonoBehaviour, IPointerClickHandler
{
	public QuestPresenter questPresenter;
	public CanvasGroup canvasGroup;

	private RectTransform rectTransform; 
	/// <summary>
	/// The height recorded at Awake; banners slide to this y to hide and to 0 to show.
	/// </summary>
	private Vector2 sizeDelta;
	private Tween currentAnimation;
	private Queue<Quest> queuedQuests; 

	void Awake()
	{
		rectTransform = transform as RectTransform;
		sizeDelta = rectTransform.sizeDelta;
		queuedQuests = new Queue<Game.Model.Quest>();

		if (canvasGroup)
		{
			canvasGroup.alpha = 0f;
		}
	}	

	public void Subscribe()
	{
		GameManager.CurrentLevel.OnQuestCompleted += QuestCompleted;
		GameManager.CurrentLevel.OnQuestFailed += QuestFailed;
	}

	public void Unsubscribe()
	{
		GameManager.CurrentLevel.OnQuestCompleted -= QuestCompleted;
		GameManager.CurrentLevel.OnQuestFailed -= QuestFailed;
	}

	void PopQueue()
	{
		// A playing banner pops the queue itself when it finishes, so nothing starts here.
		if (currentAnimation != null && currentAnimation.IsPlaying())
		    return;

		if (queuedQuests.Count == 0)
		    return;

		Notify(queuedQuests.Dequeue());
	}

	/// <summary>
	/// Level-completion quests are dropped without animation, and the queue moves on to the next
	/// waiting quest.
	/// </summary>
	void Notify(Quest quest) 
	{
		if (currentAnimation != null && currentAnimation.IsPlaying())
			return;

		// Skip level completions
		if (quest.definition is CompleteLevelQuest)
		{
			// Popping here lets the next queued quest show right away.
			PopQueue();
			return;
		}

		questPresenter.PresentQuest(quest, false, true);

		// Failed animation
		if (quest.Failed)
		{
			// Fades in while sliding to y 0 over 0.5 s, plays the presenter's fail tween, then
			// slides and fades out.
			currentAnimation = DOTween.Sequence()
			   .Append(DOTween.Sequence().Append(rectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutQuart))
			                                .Join(canvasGroup.DOFade(1f, 0.5f))
			                                .SetEase(Ease.OutQuart))
			   .Append(questPresenter.FailQuestAnimation())
			   .Append(DOTween.Sequence().Append(rectTransform.DOAnchorPosY(sizeDelta.y, 0.5f).SetEase(Ease.InQuart))
			                                .Join(canvasGroup.DOFade(0f, 0.5f).SetEase(Ease.InQuart)));
		}
		//  Completed animation
		else if (quest.Completed)
		{
			// Uses the same slide in and out as the failure banner, with a 0.7 s downward scale
			// punch running alongside the presenter's completion tween.
			currentAnimation = DOTween.Sequence()
				.Append(DOTween.Sequence().Append(rectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutQuart))
				                                .Join(canvasGroup.DOFade(1f, 0.5f))
				                                .SetEase(Ease.OutQuart))
				.Append(DOTween.Sequence().Append(rectTransform.DOPunchScale(Vector3.down*0.15f, 0.7f, 5, 0.25f))
							 				.Join(questPresenter.CompleteQuestAnimation()))
				.Append(DOTween.Sequence().Append(rectTransform.DOAnchorPosY(sizeDelta.y, 0.5f).SetEase(Ease.InQuart))
				                                    .Join(canvasGroup.DOFade(0f, 0.5f).SetEase(Ease.InQuart)));
		}
		else
		{
			Log.e("Trying to notify a quest which is neither completed nor failed: %@", quest.definition.name);
		}

		// Chaining PopQueue on completion drains the queue one banner at a time.
		currentAnimation.OnComplete(() => PopQueue());
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Complete the running animation on click
		if (currentAnimation != null && currentAnimation.IsPlaying())
			currentAnimation.Kill(true);
	}

	// Events
	void QuestCompleted(Quest quest)
	{
		// Both events share one queue, so completed and failed quests show in the order they
		// arrived.
		queuedQuests.Enqueue(quest);
		PopQueue();
	}

	void QuestFailed(Quest quest)
	{
		queuedQuests.Enqueue(quest);
		PopQueue();
	}
}
