/*
 * Drives the scrolling world map of islands and levels. Start lays out the island children of this
 * transform, instantiates a level marker prefab into each level slot, and repaints lock, star,
 * cage, bridge and cloud state from player progress through UpdateIsland. Update turns a press and
 * release on the island tab into a hit test against island clouds and level sprites, then hands
 * off to coroutines that tell a tap from a drag and open the level popup or zoom. OnEnable replays
 * what happened in the last session through UpdateLevel. The stargate button unlocks the next
 * island, which UnlockNextIsland animates and then commits to the player model.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Game.Model;
using DG.Tweening;

/// <summary>
/// Expects its children to carry IslandView components and its parent to be the scroll holder
/// RectTransform whose rect sets the map width and the visible area for animations.
/// </summary>
public class MapView : MonoBehaviour {

	[Header("References")]
	public Sprite bridgeDestroyedSprite;
	/// <summary>
	/// Shown on an island's bridge once the island after it is unlocked, both at setup and at the
	/// end of the unlock bridge fade.
	/// </summary>
	public Sprite bridgeBuiltSprite;

	[Header("Objects")]
	public SpriteMask spriteMask;
	public PagingScrollRect scrollRect;
	public RectTransform viewport;
	public RectTransform clickableArea;
	/// <summary>
	/// Reparented onto the island after the player's current one, so it sits on the island it would
	/// open.
	/// </summary>
	public StargateView stargateView;
	public IslandTeaserView islandTeaserView;
	/// <summary>
	/// Pulses and rotates from Awake; UpdateIsland parents it to the first uncompleted level
	/// sprite.
	/// </summary>
	public Transform crosshair;
	/// <summary>
	/// Moved into the last island entry when there are more island children than islands allowed.
	/// </summary>
	public Transform comingSoonLabel;
	/// <summary>
	/// Reparented onto the level sprite whose hero reward was just claimed before it plays.
	/// </summary>
	public ParticleSystem particleSmoke;
	/// <summary>
	/// Reparented next to the lock of the level that was just opened, then emits a burst.
	/// </summary>
	public ParticleSystem particleNewLevel;

	[Header("Config")]
	public Sprite comingSoonSprite;
	/// <summary>
	/// Level slot j on island index i uses entry (j + i) modulo this array's length, except slots
	/// 3, 6 and 7.
	/// </summary>
	public GameObject[] normalPrefab;
	/// <summary>
	/// Used for slots 3 and 6, picked by island index modulo this array's length.
	/// </summary>
	public GameObject[] mediumPrefab;
	/// <summary>
	/// Only entry 0 is used, for slot 7.
	/// </summary>
	public GameObject[] hardPrefab;
	public Sprite lockSprite;
	/// <summary>
	/// AnimateStar compares a star's sprite to starOffSprite and swaps in starSprite, so these two
	/// must be the exact assets set by UpdateIsland.
	/// </summary>
	public Sprite starSprite;
	public Sprite starOffSprite;

	/// <summary>
	/// Pause after a release before the routines compare the map position with the one stored at
	/// press.
	/// </summary>
	private WaitForSeconds touchDelay = new WaitForSeconds(0.1f);

	/// <summary>
	/// OnEnable runs before Start on first activation; this flag makes it wait until Start has
	/// built the islands.
	/// </summary>
	private bool started = false;
	private bool zoomedIn = false;
	/// <summary>
	/// Set on press; a release is acted on only while this is set.
	/// </summary>
	private bool touchDown = false;
	/// <summary>
	/// Cleared while a touch routine, unlock or boss update owns the input.
	/// </summary>
	private bool touchEnabled = false;

	/// <summary>
	/// With timeElapsed, drives AnimationUpdate: animations stop while dragging and restart after
	/// 1.75 s without a drag.
	/// </summary>
	private bool animationsEnabled = false;
	private float timeElapsed = 0.0f;

	/// <summary>
	/// Anchored position of this rect at press, compared after touchDelay to tell a tap from a drag
	/// of more than 2 units.
	/// </summary>
	private Vector2 startPosition;
	private RectTransform canvasRectTransform;
	private SpriteRenderer crossHairSP;
	/// <summary>
	/// One entry per allowed island, indexed by island number minus one.
	/// </summary>
	private IslandView[] islands;
	/// <summary>
	/// Reused buffer of islands whose animations are running; only the first numSelectedIslands
	/// entries are valid.
	/// </summary>
	private IslandView[] selectedIslands = new IslandView[0];
	private int numSelectedIslands = 0;

	/// <summary>
	/// Kept so a running fade can be killed before the next one starts.
	/// </summary>
	private Tween crossHairTween;

	/// <summary>
	/// Checked in OnDisable to roll back an interrupted level update.
	/// </summary>
	private Coroutine updateLevelCoroutine;


	/// <summary>
	/// Frame sprite names for the lock explosion played when a new level opens.
	/// </summary>
	private string[] unlockSprites = new string[] {
		"explosion_block-1",
		"explosion_block-2",
		"explosion_block-3",
		"explosion_block-4"
	};

	private PlayerManager playerManager
	{
		get{ return GameManager.PlayerManager; }
	}

	/// <summary>
	/// Yielded twice in UpdateQuests for a 0.8 s pause before the stars animate.
	/// </summary>
	private WaitForSeconds m_Breather = new WaitForSeconds(0.4f);

	/// <summary>
	/// Clearing touchDown keeps a press that began before input was disabled from being completed
	/// later.
	/// </summary>
	public void SetTouchEnabled(bool enabled) {
		touchDown = false;
		touchEnabled = enabled;
	}

	/// <summary>
	/// Pulsate returns a sequence here, so PrependInterval delays its start by 0.25 s.
	/// </summary>
	void Awake() {
		AnimUtil.Pulsate(crosshair, 0.25f, -1).PrependInterval(0.25f);
		AnimUtil.Rotate(crosshair, 5f);
	}
		
	/// <summary>
	/// SetupIslands must run before UpdateAllIslands because the latter indexes the islands array
	/// it fills. The scroll then goes to the player's current island page when the stargate is
	/// showing, otherwise to the highest unlocked island index SetupIslands returned, and stays put
	/// if that is -1.
	/// </summary>
	void Start () {
		RectTransform viewportRect = viewport.GetComponent<RectTransform>();
		spriteMask.size = new Vector2(viewportRect.rect.width, viewportRect.rect.height);
		crossHairSP = crosshair.GetComponent<SpriteRenderer>();
		canvasRectTransform = gameObject.GetComponent<RectTransform>();

		// With zoom the map starts at 0.625 so TouchIslandRoutine can scale it to 1.3; without
		// zoom it stays at 1.3.
		if (Config.ZoomEnabled) {
			gameObject.transform.localScale = new Vector3(0.625f,0.625f,1);
		} else {
			gameObject.transform.localScale = new Vector3(1.3f, 1.3f, 1);
		}

		scrollRect.SetMaxPage(GameManager.PlayerManager.LastUnlockedIsland());
		int lastOpenedIsland = SetupIslands();
		UpdateAllIslands();
		stargateView.button.onClick.AddListener(StargateUnlockClick);

		// The stargate shows only once the current island's last level is completed.
		if (stargateView.Visible) {
			scrollRect.ScrollTo(GameManager.Player.Island, false);
		} else if(lastOpenedIsland != -1){
			scrollRect.ScrollTo(lastOpenedIsland, false);
		}

		SetTouchEnabled(true);

		started = true;
	}

	void OnEnable() {
		if (!started)
			return;

		animationsEnabled = false;
		// Setting animationsEnabled to false first means the 2 s added here passes the 1.75 s
		// threshold and AnimationsEnabled runs again, re-collecting the islands on screen, unless
		// a drag is under way.
		AnimationUpdate(2); //on controller enable, tell it another 2 s passed to force animator to restart

		SetTouchEnabled(true);
	
		// Replays the session only when a level was won, rewarded or earned quests, and the
		// rewarded level id is below the tutorial minimum; -1 counts as below.
		if (GameManager.Player.LastRewardedLevelInSession < Config.TutorialMinLevel
			&& (GameManager.Player.LastNewLevelWonInSession != -1 || GameManager.Player.LastRewardedLevelInSession != -1 || GameManager.Player.LastQuestLevelEarned != -1)) {
			updateLevelCoroutine = StartCoroutine(UpdateLevel());
		} else {
			if ((crossHairTween != null) && crossHairTween.IsPlaying())
				crossHairTween.Kill();
			
			// Snapping to transparent and then fading to opaque over 0.5 s makes the crosshair
			// fade in from nothing.
			SetCrossHairVisibility(false, 0f);
			SetCrossHairVisibility(true, 0.5f);
		}

		PresentStargateView();

		AnimationUpdate(Time.deltaTime);
	}

	void OnDisable() {
		// Only rolls back when a level was played this session; that level's island is repainted
		// from slot 0 so half-finished animation states are replaced by the model state.
		if (updateLevelCoroutine != null) {
			//revert islands if we scrolled away while updating level
			if (playerManager.Player.LastLevelPlayedInSession != -1) {
				StopCoroutine(updateLevelCoroutine);
				LevelInfo levelInfo = GameManager.Get.GetLevel(playerManager.Player.LastLevelPlayedInSession);
				UpdateIsland(levelInfo.GetIsland(), 0);
			}
		}
	}

	/// <summary>
	/// The animation clock runs every frame, even when touch is off, in the tutorial or behind a
	/// popup.
	/// </summary>
	void Update () {
		AnimationUpdate(Time.deltaTime);

		if (!touchEnabled)
			return;

		if (playerManager.IsInTutorial())
			return;
		
		if (GameManager.PopupManager.IsPopupOpen())
			return;

		// Returning here keeps a press and its release from being handled in the same frame.
		if (!touchDown && Utils.GetTouchDown()) {
			touchDown = true;
			startPosition = canvasRectTransform.anchoredPosition;
			return;
		}

		// Presses are recorded on any tab, but releases are acted on only on the island tab.
		if (GameManager.MainMenu.TabBarController.SelectedIndex != TabBarController.Menu.Island)
			return;

		if (Utils.GetTouchUp() && touchDown && GameManager.MainMenu.InputEnabled) {
			
			Vector2 position = Utils.GetTouchPosition();
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(position);

			bool isInClickArea = RectTransformUtility.RectangleContainsScreenPoint(clickableArea, position, Camera.main);

			GameManager.Get.TrackFlurry("UI_Click_Area", null, true);

			// Finds the island whose clouds are nearest the touch in the x-y plane and within 5.75
			// world units. targetIsland defaults to the first island, but distance stays at
			// float.MaxValue when none is in range, and the check below rejects that.
			float distance = float.MaxValue;
			IslandView targetIsland = islands[0];
			for (int i = 0, l = islands.Length; i < l; i++) {
				Vector3 vector = islands[i].clouds.transform.position - worldPosition;
				vector.z = 0;
				float dist = vector.magnitude;
				if (dist < 5.75f && dist < distance) {
					distance = dist;
					targetIsland = islands[i];
				}
			}

			// A level is hit within 1.5 units of a point 0.75 below its sprite; for a sprite at
			// (2, 3) and a touch at (2, 2.4), the point is (2, 2.25) and the distance 0.15, a hit.
			if (isInClickArea && distance != float.MaxValue && targetIsland.level != null) {

				GameObject targetLevel = null;

				distance = float.MaxValue;
				for (int i = 0, l = targetIsland.level.Length; i < l; i++) {
					Vector3 vector = targetIsland.level[i].level.transform.position + Vector3.down * 0.75f - worldPosition;
					vector.z = 0;
					float dist = vector.magnitude;
					if (dist < 1.5f && dist < distance) {
						distance = dist;
						targetLevel = targetIsland.level[i].level.gameObject;
					}
				}

				if (targetLevel != null) {
					touchEnabled = false;
					// Passes the parent of the level sprite, whose name and grandparent name
					// TouchLevelRoutine parses into level and island numbers.
					StartCoroutine(TouchLevelRoutine(targetLevel.transform.parent.gameObject));

				} else if (Config.ZoomEnabled) {
					touchEnabled = false;
					StartCoroutine(TouchIslandRoutine(targetIsland.clouds));

				} else {
					// A hit on an island with no level hit and no zoom only re-arms the input.
					SetTouchEnabled(true);
				}

			} else {
				// Outside the click area or away from every island the press is dropped; in the
				// other branches touchDown is cleared later through SetTouchEnabled.
				touchDown = false;
			}
		}
	}

	/// <summary>
	/// Any frame with a drag resets the timer to 0 and stops animations; after more than 1.75 s of
	/// no dragging they restart once.
	/// </summary>
	void AnimationUpdate(float delta) {
		timeElapsed += delta;
		if (scrollRect.IsDragging) {
			if (animationsEnabled)
				AnimationsDisabled();
			
			animationsEnabled = false;
			timeElapsed = 0f;
		}

		if (!animationsEnabled && timeElapsed > 1.75f) {
			animationsEnabled = true;
			AnimationsEnabled();
		}
	}

	/// <summary>
	/// Stops animations only on the islands captured by the last AnimationsEnabled or
	/// AddVisibleIsland call.
	/// </summary>
	void AnimationsDisabled() {
		IterateIslands(selectedIslands, numSelectedIslands, delegate(AnimationComponent anim, int idx) {
			anim.AnimationStop(idx);
		});
	}

	/// <summary>
	/// The buffer is allocated once with GetLastIsland entries. Only the first Player.Island
	/// islands are tested, by converting each island position into the scroll holder's local space
	/// and checking it against its rect.
	/// </summary>
	void AnimationsEnabled() {
		if (selectedIslands.Length == 0) {
			selectedIslands = new IslandView[GameManager.Get.GetLastIsland()];
		}
		numSelectedIslands = 0;
		GameObject scrollHolder = transform.parent.gameObject;
		Rect rect = scrollHolder.GetComponent<RectTransform>().rect;
		for (int i = 0, l = GameManager.Player.Island; i < l; i++) {
			Vector3 pos = islands[i].island.position;
			Vector3 test = scrollHolder.transform.InverseTransformPoint(pos);
			if (rect.Contains(test, true )) {
				selectedIslands[numSelectedIslands++] = islands[i];
			}
		}

		IterateIslands(selectedIslands, numSelectedIslands, delegate(AnimationComponent anim, int idx) {
			anim.AnimationStart(idx);
		});
	}

	/// <summary>
	/// Appends a newly unlocked island and starts just its animations, without rescanning the
	/// visible area.
	/// </summary>
	void AddVisibleIsland(IslandView island) {
		selectedIslands[numSelectedIslands++] = island;
		IterateIslands(new IslandView[]{island}, 1, delegate(AnimationComponent anim, int idx) {
			anim.AnimationStart(idx);
		});
	}

	/// <summary>
	/// Island animations get the island's index and level animations get the level's index, across
	/// the first num entries.
	/// </summary>
	void IterateIslands(IslandView[] islands, int num, Action<AnimationComponent, int> cb) {
		for (int i = 0; i < num; i++) {
			IslandView islandView = islands[i];
			for (int j = 0, l = islandView.animations.Length; j < l; j++) {
				cb(islandView.animations[j], islandView.index);
			}
			for (int j = 0, l = islandView.level.Length; j < l; j++) {
				LevelView levelView = islandView.level[j];
				for (int k = 0, l3 = levelView.animations.Length; k < l3; k++) {
					cb(levelView.animations[k], levelView.index);
				}
			}
		}
	}

	/// <summary>
	/// Returns the index of the highest unlocked island among the non-placeholder islands, or -1 if
	/// none.
	/// </summary>
	int SetupIslands() {
		int maxUnlockedIsland = GameManager.Get.GetLastIsland();

		// With GetLastIsland at 5 and 8 children, islands gets 5 entries, children 5 to 7 are
		// deactivated and index 4 becomes the coming soon placeholder; with 8 or more allowed, no
		// placeholder is made.
		bool hasComingSoonIsland = maxUnlockedIsland < transform.childCount;
		maxUnlockedIsland = Mathf.Min(maxUnlockedIsland, transform.childCount);

		RectTransform mapViewRectTransform = (RectTransform)transform;
		RectTransform scrollHolderRectTransform = (RectTransform)transform.parent;
		// Every island's local x is set to half this width plus 10, so all islands share one
		// column.
		float scrollHolderWidth = scrollHolderRectTransform.rect.width / 1.3f;

		mapViewRectTransform.sizeDelta = new Vector2(scrollHolderWidth, mapViewRectTransform.sizeDelta.y);

		int initialScrollIndex = -1;

		islands = new IslandView[maxUnlockedIsland];
		for (int i = 0, l = transform.childCount; i < l; i++) {
			Transform island = transform.GetChild(i);

			Vector3 position = island.localPosition;
			position.x = scrollHolderWidth / 2 + 10f;
			island.localPosition = position;

			if (i >= islands.Length) {
				island.gameObject.SetActive(false);
				continue;
			}

			islands[i] = island.GetComponent<IslandView>();

			if (islands[i].areaLabel != null)
			{
				// Copying into islandNumber gives each closure its own value; a for loop variable
				// is shared across iterations, so capturing i would show the final count on every
				// label.
				int islandNumber = i+1;
				islands[i].areaLabel.textFormatter = (string s) => {
					var area = string.Format(StringExtensions.LocalizedString("area"), islandNumber);
					return string.Format("<size=60%>{0}</size>\n{1}", area, s);
				};
				islands[i].areaLabel.UpdateText();
			}

			// The placeholder's levels are hidden and its level array emptied, so the hit test
			// finds no levels and UpdateIsland takes its no-levels branch.
			if (hasComingSoonIsland && i == islands.Length - 1) {
				Transform levels = island.Find("Levels");
				levels.gameObject.SetActive(false);

				comingSoonLabel.SetParent(island, false);
				comingSoonLabel.gameObject.SetActive(true);

				island.GetComponent<SpriteRenderer>().sprite = comingSoonSprite;

				islands[i].level = new LevelView[0];

			} else {
				int sortingId = islands[i].sprite.sortingLayerID;
				int sortingOrder = islands[i].sprite.sortingOrder;
				
				// The IslandView's level array must already hold at least levelCount entries,
				// since views are stored into it by slot.
				int levelCount = islands[i].levelsObject != null ? islands[i].levelsObject.transform.childCount : 0;
			
				for (int j = 0; j < levelCount; j++) {
					Transform levels = islands[i].levelsObject.transform.GetChild(j);

					GameObject prefab;
					// For island index 2 and slot 5 with three normal prefabs, (5 + 2) % 3 picks
					// entry 1.
					if (j == 3 || j == 6) {
						prefab = mediumPrefab[ i % mediumPrefab.Length ];
					} else if (j == 7) {
						prefab = hardPrefab[ 0 ];
					} else {
						prefab = normalPrefab[ (j + i) % normalPrefab.Length ];
					}
					GameObject levelObj = GameObject.Instantiate(prefab, levels);
					LevelView view = levelObj.GetComponent<LevelView>();

					islands[i].level[j] = view;
					// One-based global level id; with 8 levels per island, island index 1 and slot
					// 2 would give 11.
					view.index = i * Config.NumLevelPerIsland + j + 1;

					view.level.sortingOrder = sortingOrder+1;
					view.level.sortingLayerID = sortingId;

					LevelInfo levelInfo = GameManager.Get.GetLevel(view.index);
					// The cage shows only for levels with a hero reward; island 1 uses its own
					// cage sprite.
					view.heroCage.enabled = levelInfo.heroRewardID > 0;
					if (view.heroCage.enabled) {

						if (levelInfo.GetIsland() == 1) {
							view.heroCage.sprite = GameManager.GetContent.GetSprite("mr-nicolas-magecage");
						} else {
							view.heroCage.sprite = GameManager.GetContent.GetSprite("cage");
						}
					}
				}
				// Later islands overwrite this, so the highest unlocked index wins.
				if (GameManager.PlayerManager.IsIslandUnlocked(i + 1)) {
					initialScrollIndex = i;
				}

                // The bridge leading off island i is built when island i + 2, the one after it, is
                // unlocked.
                if (GameManager.PlayerManager.IsIslandUnlocked(i + 2))
                {
                    islands[i].bridgeSpriteRenderer.sprite = bridgeBuiltSprite;
                }
			}
		}
		return initialScrollIndex;
	}

	/// <summary>
	/// The first callback opens the popup and stores its content view in cv; the second runs after
	/// CharacterDialogWait and reads cv, so the order of the two appends matters. Tapping the
	/// dialog dismisses it and then calls callback.
	/// </summary>
	void ShowCharacter(string characterSprite, string localizedKey, CharacterDialogContentView.Side side, Sequence sequence, Action callback) {
		CharacterDialogContentView cv = null;

		sequence.AppendCallback(delegate {
			// Declared before the call so the dismiss closure can refer to the popup being
			// created.
			PopupView popupView = null;
			popupView = GameManager.PopupManager.PresentCharacterPopup(characterSprite, localizedKey, side, delegate() {
				popupView.Dismiss(true);
				if(callback != null)
					callback();
			});
			cv = popupView.ContentView.GetComponent<CharacterDialogContentView>();
		})
		.AppendInterval(Config.CharacterDialogWait)
		.AppendCallback(delegate {
			cv.EnableTouch();
		});
	}

	void PresentStargateView() {
		// The requirement grows with the island number: Player.Island times the per-island star
		// requirement.
		stargateView.Present(GameManager.PlayerManager.GetCollectedStars(), GameManager.Player.Island * Config.IslandStarRequirement);
	}

	void StargateUnlockClick() {
		int diamondsNeeded = 0;
		// When the island can't be unlocked for free, the cost is the base diamond price plus
		// diamondsNeeded times the multiplier; with base 10, multiplier 2 and 3 needed, that is
		// 16.
		if (GameManager.PlayerManager.CanUnlockIsland(GameManager.Player.Island, out diamondsNeeded)) {
			UnlockNextIsland();
		} else {
			int requiredGems = Config.DiamondsUnlockIsland + diamondsNeeded * Config.DiamondsUnlockIslandMultiplier;
			var canbebought = GameManager.Player.Diamonds >= requiredGems;
			GameManager.PopupManager.PresentStargatePurchasePopup(requiredGems, canbebought, delegate(bool unlockStargate) {
				if (unlockStargate) {
					// The balance is checked again on confirm because it may change while the
					// popup is open.
					canbebought = GameManager.Player.Diamonds >= requiredGems;
					
					if (canbebought) {
						UnlockNextIsland(requiredGems);
					} else {
						// The too-few-diamonds popup's confirm action switches to the store tab
						// and scrolls to the diamond section.
						StoreView view = GameManager.MainMenu.TabBarController.tabBarTransitionView.GetContentView(TabBarController.Menu.Store).GetComponent<StoreView>();
						view.PresentToFewDiamondsPopup(delegate() {
							GameManager.MainMenu.TabBarController.SelectedIndex = TabBarController.Menu.Store;
							view.ScrollToDiamondStore();
						}, null);
					}
				}
			});
		}
	}

	void UpdateStargate() {
		// islands[Player.Island] is the island after the current one; the stargate is hidden when
		// that index is at or past the last entry.
		if (GameManager.Player.Island < islands.Length - 1) {
			stargateView.transform.SetParent(islands[GameManager.Player.Island].island);
			stargateView.transform.localPosition = Vector3.zero;
			PresentStargateView();

			UpdateStargateVisibility();
		} else {
			stargateView.Show(false, false);
		}
	}

	void StargateUnlockForce() {
		if (GameManager.PlayerManager.IsLevelCompleted(GameManager.Player.Island * Config.NumLevelPerIsland)) {
			UnlockNextIsland(Config.DiamondsUnlockIsland);
		}
	}

	void UpdateStargateVisibility() {
		// Level Player.Island times levels per island is the current island's last level.
		if (GameManager.PlayerManager.IsLevelCompleted(GameManager.Player.Island * Config.NumLevelPerIsland)) {
			stargateView.Show(true, true);
		} else {
			stargateView.Show(false, false);
		}
	}

	/// <summary>
	/// After the current island's last level is completed, the teaser moves to the island after the
	/// next one and shows island number Player.Island + 2, or hides if that island is at or past
	/// the last entry. Otherwise it sits on the next island showing Player.Island + 1.
	/// </summary>
	void UpdateIslandTeaser() {
		if(GameManager.Player.Island < islands.Length - 1) {
			if (GameManager.PlayerManager.IsLevelCompleted(GameManager.Player.Island * Config.NumLevelPerIsland)) {
				if(GameManager.Player.Island < islands.Length - 2) {
					islandTeaserView.transform.SetParent(islands[ GameManager.Player.Island + 1 ].island, false);

					islandTeaserView.UpdateTeaserView(GameManager.Player.Island + 2);
					islandTeaserView.Show(true);
				} else {
					islandTeaserView.Show(false);
				}
			} else {
				islandTeaserView.transform.SetParent(islands[ GameManager.Player.Island ].island, false);

				islandTeaserView.UpdateTeaserView(GameManager.Player.Island + 1);
				islandTeaserView.Show(true);
			}
		} else {
			//hide new land thingie
			islandTeaserView.Show(false);
		}
	}

	/// <summary>
	/// Blocks input and the EventSystem for the whole animation. The bridge sequence runs on its
	/// own: a 2 s wait, then fade out, swap to the built sprite, fade in. The main sequence hides
	/// the stargate while scrolling for 0.5 s, fades the next island's clouds over 1 s, and only
	/// then commits the unlock to the model and saves.
	/// </summary>
	void UnlockNextIsland(int diamonds = 0) {
		EventSystem eventSystem = EventSystem.current;

		SetTouchEnabled(false);
		eventSystem.enabled = false;

		IslandView island = islands[GameManager.Player.Island];

		scrollRect.SetMaxPage(GameManager.Player.Island + 1);

		// UpdateIsland takes a one-based number, so this repaints islands[Player.Island - 1], the
		// current island.
		UpdateIsland(GameManager.Player.Island);
		
		SpriteRenderer clouds = island.clouds.GetComponent<SpriteRenderer>();
        var bridge = islands[GameManager.Player.Island - 1].bridgeSpriteRenderer;

        DG.Tweening.DOTween.Sequence()
            .AppendInterval(2)
            .Append(bridge.DOFade(0, 0.5f))
            .AppendCallback(() =>
            {
                bridge.sprite = bridgeBuiltSprite;
            })
            .Append(bridge.DOFade(1, 0.5f));
		
		// Join runs the scroll alongside the stargate hide rather than after it.
		Sequence sequence = DG.Tweening.DOTween.Sequence().Append(stargateView.Show(false, true))
		.Join(MoveToIslandTween(GameManager.Player.Island, 0.5f))
		.Append(clouds.DOFade(0, 1f))
		.AppendCallback(delegate() {
			island.clouds.SetActive(false);
			SetCrossHairVisibility(false, 0f);
			SetCrossHairVisibility(true, 0.5f);
			crosshair.gameObject.SetActive(true);
			// Reads Player.Island before PlayerManager.UnlockNextIsland runs below, so it indexes
			// the island being opened.
			crosshair.SetParent(islands[GameManager.Player.Island].level[0].level.transform, false);

			if (diamonds > 0)
			{
				GameManager.Sound.Play(Sound.UI_GemsPurchased, true);
			}
			GameManager.PlayerManager.UnlockNextIsland(diamonds);
			GameManager.PlayerManager.Save();
			AddVisibleIsland(island);
			UpdateIsland(GameManager.Player.Island);

			if (GameManager.Player.Island < islands.Length - 1) {
				stargateView.transform.SetParent(islands[GameManager.Player.Island].island);
				stargateView.transform.localPosition = Vector3.zero;
				PresentStargateView();

				stargateView.Show(false, false);
			}else{
				stargateView.Show(false, false);
			}
		});

        StoryModeDefinition def = GameManager.StoryMode.FindStoryUnlockIsland(island.index);
        if(def != null) {

			ShowCharacter(def.sprite, def.text, def.side, sequence, delegate() {
				SetTouchEnabled(true);
				eventSystem.enabled = true;
			});

		}

		// When a story dialog exists, this callback runs right after the dialog's touch is
		// enabled, without waiting for the tap.
		sequence.AppendCallback(delegate() {
			SetTouchEnabled(true);
			eventSystem.enabled = true;
		});
	}

	/// <summary>
	/// For each slot i the level id is island times levels per island plus i; levels with progress
	/// get every incomplete quest force-completed, and an island at or past the last entry is
	/// skipped.
	/// </summary>
	void ForceCompleteIslandQuests(int island) {
		if (island >= islands.Length - 1) {
			//we are at the final island. This function expects that there are more islands 
			//thus we are done here.
			return;
		}
		
		for (int i = 0, l = Config.NumLevelPerIsland; i < l; i++) {
			int levelId = island * l + i;
			Game.Model.Level playerlevel;
			GameManager.Player.Progress.TryGetValue(levelId, out playerlevel);
			if (playerlevel != null) {
				for (int j = 0, l3 = playerlevel.Quests.Length; j < l3; j++) {
					if (!playerlevel.Quests[j].Completed) {
						playerlevel.Quests[j].ForceComplete();
					}
				}
			}
		}
	}

	/// <summary>
	/// After a 0.8 s pause: two newly completed quests light star1 then star3; otherwise a level
	/// with exactly two completed quests lights star1; any other count lights star3. star2 is not
	/// touched here.
	/// </summary>
	IEnumerator UpdateQuests(LevelInfo levelInfo, LevelView levelView){

		Game.Model.Level playerlevel;
		GameManager.Player.Progress.TryGetValue(levelInfo.levelID, out playerlevel);
		
		if (playerlevel.Quests != null && playerlevel.Quests.Length >= 3) {
			int questscompleted = playerlevel.CompletedQuests;
			int lastquestnewlycompleted = GameManager.Player.LastQuestsCompleted.Count;
			

			yield return m_Breather;
			yield return m_Breather;
		

			if (lastquestnewlycompleted == 2) {

				yield return AnimateStar(levelView.star1).WaitForCompletion();

				yield return AnimateStar(levelView.star3).WaitForCompletion();

			} else if (questscompleted == 2) {
				yield return AnimateStar(levelView.star1).WaitForCompletion();
			} else {

				yield return AnimateStar(levelView.star3).WaitForCompletion();

			}
		}
	}

	/// <summary>
	/// Lights stars in the same order UpdateIsland assigns them: one quest gives star2, two add
	/// star1, three add star3.
	/// </summary>
	IEnumerator ShowInitialQuests(LevelInfo levelInfo, LevelView levelView) {
		Game.Model.Level playerlevel;
		GameManager.Player.Progress.TryGetValue(levelInfo.levelID, out playerlevel);
		if(playerlevel != null && playerlevel.Quests != null && playerlevel.Quests.Length >= 3) {
			int questcount = playerlevel.CompletedQuests;
			
			if(questcount > 0) {
				yield return AnimateStar(levelView.star2).WaitForCompletion();
			}
			if (questcount > 1) {

				yield return AnimateStar(levelView.star1).WaitForCompletion();
			}
			if (questcount > 2) {

				yield return AnimateStar(levelView.star3).WaitForCompletion();

			}
		}

	}

	/// <summary>
	/// Polls the dialog's tapped flag once per frame after the wait and dismisses the popup when
	/// set.
	/// </summary>
	IEnumerator ShowHealerIntroduction() {
		PopupView popupView = GameManager.PopupManager.PresentCharacterPopup("tutorial-healer", "tutorial_hero2", CharacterDialogContentView.Side.Right);
		CharacterDialogContentView cv = popupView.ContentView.GetComponent<CharacterDialogContentView>();

		yield return new WaitForSeconds(Config.CharacterDialogWait);
		cv.EnableTouch();
		while (!cv.tapped) {
			yield return null;
		}

		popupView.Dismiss();
	}

	/// <summary>
	/// Chooses the level by priority: a won level, then a rewarded one, then one that only earned
	/// quests. A quest-only update animates stars and stops. Otherwise it animates the cage and
	/// tower, stars, the lock on the next slot, and, for a boss level, a scroll to the next island,
	/// before handing input back.
	/// </summary>
	IEnumerator UpdateLevel() {

		Player player = playerManager.Player;
		int levelWonId = player.LastNewLevelWonInSession;
		int levelRewardedId = player.LastRewardedLevelInSession;
		int levelQuestId = player.LastQuestLevelEarned;

		// Recomputed because an island may have been unlocked since Start set the page limit.
		scrollRect.SetMaxPage(GameManager.PlayerManager.LastUnlockedIsland());

		if (levelWonId == -1 && levelRewardedId == -1 && levelQuestId == -1)
			yield break;

		// Clearing the markers first means a later OnEnable won't replay the same update.
		player.LastNewLevelWonInSession = -1;
		player.LastRewardedLevelInSession = -1;
		player.LastQuestLevelEarned = -1;

		// If 'levelWonId' is not '-1' then the player has won a new level
		int levelId = levelWonId != -1 ? levelWonId : (levelRewardedId != -1 ? levelRewardedId : levelQuestId);

		LevelInfo levelInfo = GameManager.Get.GetLevel(levelId);

		int islandIndex = levelInfo.GetIsland()-1;

		bool isDragonLevel = levelInfo.IsBossLevel();

		// Slot within its island; with 8 levels per island, level 11 would give slot 2.
		int levelIndex = (levelId - 1) % Config.NumLevelPerIsland;
 
		IslandView island = islands[islandIndex];

		LevelView levelView = island.level[levelIndex];

		SpriteRenderer levelRenderer = levelView.level;

		if (levelWonId == -1 && levelRewardedId == -1) {
			yield return StartCoroutine(UpdateQuests(levelInfo, levelView));
			yield break;
		}

		SetCrossHairVisibility(false, 0f);

		EventSystem eventSystem = EventSystem.current;

		// Input is locked for a boss level only after the island 2 introduction has been seen.
		if (isDragonLevel) { //prevent events/inputs while updating level, but animate boss battle
			if(player.TutorialProgress.Island2Introduced) {
				SetTouchEnabled(false);
				eventSystem.enabled = false;
				SetCrossHairVisibility(true, 0.5f);
			}
		}

		if (levelRewardedId != -1) {
			levelView.heroCage
			.DOFade(0f, 1f).OnComplete(delegate {
				levelView.heroCage.enabled = false;
				levelView.heroCage.color = Color.white;
			});

			GameManager.Sound.Play(Sound.UI_Tower_Crumble, true);
			particleSmoke.transform.SetParent(levelRenderer.transform, false);
			Tweener t = levelRenderer.transform.DOShakePosition(1f, 0.075f, 25, 90, false, true);
			// Jumping to the end and playing backwards runs the shake in reverse; WaitForRewind
			// resumes once it is back at its start.
			t.Goto(t.Duration(), false);
			t.PlayBackwards();

			particleSmoke.Play();
			yield return t.WaitForRewind();

			levelRenderer.transform.DOShakePosition(0.25f, 0.075f, 25, 90, false, true);

			levelRenderer.sprite = island.level[levelIndex].levelSprites.defeated;
			island.level[levelIndex].SetAdditionalSpriteVisibility(true);
			yield return new WaitForSeconds(0.5f);
		} else {
			levelRenderer.sprite = island.level[levelIndex].levelSprites.normal;
			island.level[levelIndex].SetAdditionalSpriteVisibility(false);
			yield return new WaitForSeconds(0.5f);
		}

		yield return StartCoroutine(ShowInitialQuests(levelInfo, levelView));

		// Repaints only from this slot onward, so earlier slots keep their state, while the
		// crosshair is still placed from the whole island.
		UpdateIsland(islandIndex+1, levelIndex);

		if (levelWonId != -1) {
			int nextLevelId = levelIndex + 1;
			// No lock animation when the won level is the island's last slot.
			if (nextLevelId < Config.NumLevelPerIsland) {
				SpriteRenderer lockRenderer = island.level[nextLevelId].check;
				particleNewLevel.transform.SetParent(lockRenderer.transform.parent, false);
				particleNewLevel.Emit(75);
				GameManager.Sound.PlaySequence(Sound.UI_Tower_Unlock);
				AnimUtil.PlayGenericSpriteAnimation(unlockSprites, lockRenderer);
				yield return new WaitForSeconds(0.2f);
			}
		}

		if (isDragonLevel && islandIndex + 1 < islands.Length) {
			IslandView newIsland = islands[islandIndex + 1];

			UpdateIsland(islandIndex + 2, 0);

			// Forced on after the repaint, which turns the clouds off for an unlocked island, so
			// they stay shown during the scroll.
			newIsland.clouds.SetActive(true);

			yield return m_Breather;
			yield return MoveToIsland(islandIndex + 1);

			LevelInfo nextLevelInfo = GameManager.Get.GetLevel(levelId + 1);
			// No following level means the map has ended: the next island's clouds fade out and
			// the knight dialog waits for a tap.
			if (nextLevelInfo == null) {

				islands[islandIndex + 1].clouds.GetComponent<SpriteRenderer>().DOFade(0, 0.25f);

				PopupView popupView = GameManager.PopupManager.PresentCharacterPopup("tutorial-knight", "tutorial_hero5", CharacterDialogContentView.Side.Right);
				CharacterDialogContentView cv = popupView.ContentView.GetComponent<CharacterDialogContentView>();

				yield return new WaitForSeconds(Config.CharacterDialogWait);
				cv.EnableTouch();
				while (!cv.tapped) {
					yield return null;
				}

				popupView.Dismiss();
			}
		}

		SetTouchEnabled(true);
		eventSystem.enabled = true;

		// Enable the crosshair again
		SetCrossHairVisibility(true, 0.5f);
	}

	/// <summary>
	/// Only a star showing the off sprite is switched and punched; otherwise an empty sequence is
	/// returned so callers can always wait on the result.
	/// </summary>
	public Tween AnimateStar(SpriteRenderer star) {
		if (star.sprite == starOffSprite) {
			star.sprite = starSprite;
			return star.transform.DOPunchScale(Vector3.one * 0.5f, 0.3f);
		}
		return DOTween.Sequence();
	}
		
	public IEnumerator MoveToIsland(int islandIndex) {
		GameManager.Sound.Play(Sound.Game_Wave_Next, true);
		yield return MoveToIslandTween(islandIndex).WaitForCompletion();
	}

	/// <summary>
	/// The scroll rect's anchor is negated in y before tweening, and its page index is set up front
	/// so the paging state matches the destination during the tween.
	/// </summary>
	public Tween MoveToIslandTween(int islandIndex, float time = 1f) {
		Vector2 anchorTo = scrollRect.GetAnchorOf(islandIndex);

		anchorTo.y = -anchorTo.y;

		scrollRect.SetIdx(islandIndex);

		return scrollRect.content.DOAnchorPos(anchorTo, time).SetEase(Ease.InOutSine);
	}

	/// <summary>
	/// A running fade is killed first so two fades never fight; a time of 0 sets the alpha at once.
	/// </summary>
	public void SetCrossHairVisibility(bool visible, float time = 0f) {
		if ((crossHairTween != null) && crossHairTween.IsPlaying())
			crossHairTween.Kill();

		if (time == 0f) {
			crossHairSP.color = visible ? Color.white : new Color(1f, 1f, 1f, 0f);
		} else {
			crossHairTween = crossHairSP.DOFade(visible ? 1f : 0f, time);
		}
	}

	/// <summary>
	/// Each unlocked island's repaint sets the crosshair's parent and visibility, so the last
	/// island processed decides them. The final island's clouds are hidden once its last level is
	/// completed.
	/// </summary>
	public void UpdateAllIslands() {
		for (int i = 0, l = islands.Length; i < l; i++) {
			UpdateIsland(i + 1);
		}

		UpdateStargate();
		UpdateIslandTeaser();

		if (GameManager.Player.Island == islands.Length - 1 && GameManager.PlayerManager.IsLevelCompleted(GameManager.Player.Island * Config.NumLevelPerIsland)) {
			islands[islands.Length - 1].clouds.SetActive(false);
		}
	}

	void UpdateIsland(int islandId, int levelIndexStart = 0) {
		// Grey with each channel at 0xAF/0xFF, about 0.69, marking locked levels.
		Color lockColor = new Color(0xAF/(float)0xFF, 0xAF/(float)0xFF, 0xAF/(float)0xFF, 1f);

		if (levelIndexStart >= Config.NumLevelPerIsland) {
			return;
		}
		bool foundFirstLevel = false;

		int islandIndex = islandId - 1;
		IslandView island = islands[islandIndex];

		if (playerManager.IsIslandUnlocked(islandId)) {

			island.clouds.SetActive(false);

			// The coming soon placeholder has no levels, so the crosshair is hidden.
			if (island.level.Length == 0) {
				crosshair.gameObject.SetActive(false);
				return;
			}

			// Assumes the island has a view for every one of the levels-per-island slots.
			for (int i = 0, l = Config.NumLevelPerIsland; i < l; i++) {
				LevelView view = island.level[i];

				int levelId = islandIndex * Config.NumLevelPerIsland + i + 1;
				bool completed = GameManager.PlayerManager.IsLevelCompleted(levelId);
				bool prevCompleted = GameManager.PlayerManager.IsLevelCompleted(levelId - 1);
				bool rewardClaimed = GameManager.PlayerManager.IsLevelRewardClaimed(levelId);

				// This scan runs over every slot, even those before levelIndexStart, so the
				// crosshair always lands on the island's first uncompleted level.
				if (!completed && !foundFirstLevel) {
					foundFirstLevel = true;
					crosshair.SetParent(view.level.transform, false);
				}


				if (i < levelIndexStart) {
					continue;
				}

				view.check.sprite = null;
				view.check.gameObject.SetActive(true);
				
				// A level is open, white with stars, when the one before it is completed;
				// otherwise it is greyed with the lock sprite.
				if (prevCompleted) {
					view.level.color = Color.white;
					view.stars.SetActive(true);

				} else {
					view.level.color = lockColor;
					view.check.sprite = lockSprite;
					view.stars.gameObject.SetActive(false);
				}
				
				//FANCY STARS for quests
				Level levelProgress = GameManager.PlayerManager.GetProgressLevel(levelId);
				if (levelProgress != null && levelProgress.Quests != null && levelProgress.Quests.Length >= 3) {
					int questcount = levelProgress.CompletedQuests;
					// One completed quest lights star2, two add star1, three add star3.
					view.star2.sprite = questcount > 0 ? starSprite : starOffSprite;
					view.star1.sprite = questcount > 1 ? starSprite : starOffSprite;
					view.star3.sprite = questcount > 2 ? starSprite : starOffSprite;
				}

				// A completed level always shows the defeated sprite; its extra sprites show only
				// once the reward is claimed.
				if (completed && rewardClaimed) {
					
					view.level.sprite = view.levelSprites.defeated;
					view.heroCage.enabled = false;
					view.SetAdditionalSpriteVisibility(true);
				} else if (completed && !rewardClaimed) {
					view.level.sprite = view.levelSprites.defeated;
					view.heroCage.enabled = false;
					view.SetAdditionalSpriteVisibility(false);
				}else{
					LevelInfo levelInfo = GameManager.Get.GetLevel(view.index);
					view.heroCage.enabled = levelInfo.heroRewardID > 0;
					view.level.sprite = view.levelSprites.normal;
					view.SetAdditionalSpriteVisibility(false);
				}
			}

			// Hidden when every level on this island is completed.
			crosshair.gameObject.SetActive(foundFirstLevel);

			UpdateStargateVisibility();
			UpdateIslandTeaser();
		} else {
			// Locked islands keep their clouds; levels are greyed and locked only when the island
			// has a full set of views.
			island.clouds.SetActive(true);
			if (island.level.Length == Config.NumLevelPerIsland) {
				for (int i = 0, l = Config.NumLevelPerIsland; i < l; i++) {
					LevelView view = island.level[i];
					view.level.sprite = view.levelSprites.normal;
					view.SetAdditionalSpriteVisibility(false);

					view.level.color = lockColor;
					view.check.gameObject.SetActive(true);
					view.check.sprite = lockSprite;
					view.stars.gameObject.SetActive(false);
				}
			}
		}
	}


	/// <summary>
	/// A tap means the map moved less than 2 units on each axis since the press. The content first
	/// scrolls to center the island over 0.2 s, then the map scales to 1.3 over 0.2 s while
	/// re-centering every frame, because scaling moves the island.
	/// </summary>
	IEnumerator TouchIslandRoutine(GameObject obj) {		
		yield return touchDelay;

		Vector2 endPosition = canvasRectTransform.anchoredPosition;
		Vector2 difference = Utils.Abs(startPosition - endPosition);
		if (difference.x < 2f && difference.y < 2f) {

			Vector2 toPosition = CenterOfItem(obj);
			Vector3 toScale = new Vector3(1.3f, 1.3f, 1f);

			scrollRect.content.DOAnchorPos(toPosition, 0.2f).SetEase(Ease.OutSine);

			yield return new WaitForSeconds(0.2f);

			transform.DOScale(toScale, 0.2f).SetEase(Ease.OutSine).OnUpdate(delegate {
				scrollRect.content.anchoredPosition = CenterOfItem(obj);
			});

			yield return new WaitForSeconds(0.4f);
		}

		// Enable the input again, whether or not we actually scrolled
		SetTouchEnabled(true);
	}

	IEnumerator TouchLevelRoutine(GameObject obj) {
		yield return touchDelay;

		Vector2 endPosition = canvasRectTransform.anchoredPosition;
		Vector2 difference = Utils.Abs(startPosition - endPosition);
		// Accepts movement of at most 2 units on each axis, unlike the strict limit in
		// TouchIslandRoutine.
		if (!(difference.x > 2f || difference.y > 2f)) {

			int level;
			// The object's name after its first five characters is the one-based level slot, and
			// its grandparent's name after "Island" is the island number; with 8 levels per
			// island, slot 3 on island 2 would give level id 11.
			if (int.TryParse(obj.name.Substring(5), out level)) {

				GameObject islandobj = obj.transform.parent.parent.gameObject;

				int island;
				if (islandobj.name.StartsWith("Island") && int.TryParse(islandobj.name.Substring(6), out island)) {

					int idx = (island - 1) * Config.NumLevelPerIsland + level;
					LevelInfo levelinfo = GameManager.Get.GetLevel(idx);

					if (levelinfo != null) {
						// Levels on islands past the last unlocked one fall through and only
						// re-arm input.
						if (GameManager.PlayerManager.LastUnlockedIsland() >= island) {
							PopupManager m = GameManager.PopupManager;
							PopupView v = m.PresentSelectLevelPopup(levelinfo, islands[island - 1].level[level - 1], delegate(bool success) {
								GameManager.Sound.Play(Sound.UI_ButtonDown, true);
								if (success) {
									PlayLevel(levelinfo);
								} 
							});

							// A popup that opened ends the routine without re-arming input,
							// leaving that to the popup path through PlayLevel.
							if (v)
								yield break;
						}
					} else {
						Log.w("Level %d does not exist!", idx);
					}
				}
			}
		}

		SetTouchEnabled(true);
	}

	public void PlayLevel(LevelInfo levelInfo) {
		Game.Model.Player player = GameManager.PlayerManager.Player;
		ChestDefinition chestDef = GameManager.Get.ChestWithID(levelInfo.chestRewardID);

		// Asks first only when every timed chest slot is full, the level's reward isn't claimed
		// yet, and its chest has an unlock timer (secondsToUnlock not -1); confirming starts the
		// level anyway.
		if(player.TimeChests.Count >= Config.MaxNumberOfTimeChests && ! GameManager.PlayerManager.IsLevelRewardClaimed(levelInfo.levelID) && chestDef.secondsToUnlock != -1)
		{
			GameManager.PopupManager.PresentMessagePopup(StringExtensions.LocalizedString("chest_slot_full"), StringExtensions.LocalizedString("chest_slot_full_d"), delegate(bool success) {
				SetTouchEnabled(true);
				if(success)
				{
					GameManager.Get.StartLevel(levelInfo.levelID, true);
					GameManager.Get.TrackGA("SlotsFullPlay");
				}
				else
				{
					GameManager.Get.TrackGA("SlotsFullAbort");
				}
			});
		}
		else
		{
			SetTouchEnabled(true);
			GameManager.Get.StartLevel(levelInfo.levelID, true);
		}
	}

	/// <summary>
	/// Returns the content anchored position that puts obj at the viewport center. The offset
	/// between content and object is measured in the scroll rect's space and shifted by half the
	/// viewport, then clamped to between minus (scaled content size minus viewport size) and 0 on
	/// each axis. For example, content height 3000 at scale 0.625 with a 1000 high viewport gives a
	/// y range of -875 to 0.
	/// </summary>
	Vector2 CenterOfItem(GameObject obj) {
		Vector3 parentScale = gameObject.transform.localScale;
		Vector2 size = viewport.rect.size;
		Vector2 halfSize = viewport.rect.size * 0.5f;
		Vector2 contentSize = scrollRect.content.rect.size;
		Vector2 worldPositionContent = scrollRect.transform.InverseTransformPoint(scrollRect.content.transform.position);
		Vector2 worldPositionChild = scrollRect.transform.InverseTransformPoint(obj.transform.position);
		Vector2 anchoredPosition = (worldPositionContent - worldPositionChild) + halfSize;
		float minY = -(contentSize.y * parentScale.y - size.y);
		float minX = -(contentSize.x * parentScale.x - size.x);
		anchoredPosition.y = Mathf.Clamp(anchoredPosition.y, minY, 0f);
		anchoredPosition.x = Mathf.Clamp(anchoredPosition.x, minX, 0f);
		return anchoredPosition;
	}

}
