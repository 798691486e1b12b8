using System.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The map page's scroll view as the map code reads it: a paging scroll rect whose content is the MapView, whose
    /// children are the islands "Island1".. (one more than the game has: the coming-soon island), each with its "Levels"
    /// slots "Level1".."Level8" that take a level prefab. The map's other parts sit beside the scroll view, out of the
    /// islands' list. The scroll view, its viewport, the parts and the clickable area cover the page; the MapView hangs
    /// from the viewport's left edge (SetupIslands centres the islands in its width) and holds one island a page.
    /// </summary>
    public static class MapContent
    {
        public static void Add(MapMenu menu)
        {
            GameObject scroll = Child(menu.gameObject, "scrollRect"), parts = Child(menu.gameObject, "mapParts");
            var view = menu.mapView = Child(Child(scroll, "viewport"), "mapView").AddComponent<MapView>();
            var paging = view.scrollRect = scroll.AddComponent<PagingScrollRect>();
            paging.viewport = view.viewport = (RectTransform)view.transform.parent;
            paging.content = (RectTransform)view.transform;
            view.spriteMask = Child(parts, "spriteMask").AddComponent<SpriteMask>();
            view.clickableArea = (RectTransform)Child(parts, "clickableArea").transform;
            view.stargateView = Child(parts, "stargateView").AddComponent<StargateView>();
            view.stargateView.gameObject.AddComponent<CanvasGroup>();
            view.islandTeaserView = Child(parts, "islandTeaserView").AddComponent<IslandTeaserView>();
            view.islandTeaserView.gameObject.AddComponent<CanvasGroup>();
            view.crosshair = Child(parts, "crosshair").transform;
            view.crosshair.gameObject.AddComponent<SpriteRenderer>();
            view.comingSoonLabel = Child(parts, "comingSoonLabel").transform;
            view.particleSmoke = Child(parts, "particleSmoke").AddComponent<ParticleSystem>();
            view.particleNewLevel = Child(parts, "particleNewLevel").AddComponent<ParticleSystem>();
            foreach (GameObject part in new[] { scroll, parts, view.viewport.gameObject, view.clickableArea.gameObject })
                Engine.Fill((RectTransform)part.transform);
            paging.content.anchorMin = paging.content.anchorMax = paging.content.pivot = new Vector2(0f, 0.5f);
            view.normalPrefab = view.mediumPrefab = view.hardPrefab = new[] { LevelPrefab() };
            // The daily event's button, and its popup's presenter with an image for each of the day's first monsters.
            menu.DailyEventPresenter = EventPresenter(Child(parts, "DailyEventPresenter"));
            menu.DailyEventPresenter.gameObject.AddComponent<UnityEngine.UI.Button>();
            GameObject popup = Engine.CreatePrefab("EventPopupContentViewPrefab");
            popup.AddComponent<RectTransform>();
            menu.EventPopupContentViewPrefab = popup.AddComponent<EventPopupContentView>();
            var shown = menu.EventPopupContentViewPrefab.Presenter = EventPresenter(Child(popup, "Presenter"));
            shown.EnemyImages = Enumerable.Range(1, 3).Select(i => Child(shown.gameObject, "Enemy" + i).AddComponent<UnityEngine.UI.Image>()).ToArray();

            // A world unit in the islands' units: the canvas shows the world 10 units high, and MapView draws at 1.3 times.
            float unit = Screen.height / 10f / 1.3f;
            for (int i = 1; i <= Config.NumIslands + 1; i++)
            {
                // Island n lies one page of the paging scroll rect (509 of the viewport's units) above island n-1.
                GameObject island = Child(view.gameObject, "Island" + i);
                island.transform.localPosition = new Vector3(0f, (i - 1) * 509f / 1.3f);
                var islandView = island.AddComponent<IslandView>();
                islandView.index = i;
                islandView.sprite = island.AddComponent<SpriteRenderer>();
                islandView.levelsObject = Child(island, "Levels");
                // Its slots in two rows of four, 1.2 units apart, the second row back from the right: each node's touch
                // point, 0.75 below it, lies within the island's page.
                for (int j = 0; j < Config.NumLevelPerIsland; j++)
                    Child(islandView.levelsObject, "Level" + (j + 1)).transform.localPosition =
                        new Vector3((j < 4 ? j - 1.5f : 5.5f - j) * 1.2f, (j < 4 ? -0.6f : 0.6f) + 0.75f) * unit;
                islandView.level = new LevelView[Config.NumLevelPerIsland];
                islandView.island = island.transform;
                islandView.clouds = Child(island, "Clouds");
                islandView.clouds.AddComponent<SpriteRenderer>();
                islandView.bridgeSpriteRenderer = Child(island, "Bridge").AddComponent<SpriteRenderer>();
            }
        }

        /// <summary>A daily event presenter: its play label and its cooldown's labels inside the containers its state shows.</summary>
        static DailyEventPresenter EventPresenter(GameObject go)
        {
            var presenter = go.AddComponent<DailyEventPresenter>();
            presenter.EventAvailableContainer = Child(go, "EventAvailableContainer");
            presenter.EventAvailableTitleLabel = Label(presenter.EventAvailableContainer, "EventAvailableTitleLabel");
            presenter.EventAvailablePlayLabel = Label(presenter.EventAvailableContainer, "EventAvailablePlayLabel");
            presenter.EventCooldownContainer = Child(go, "EventCooldownContainer");
            presenter.EventCooldownTitleLabel = Label(presenter.EventCooldownContainer, "EventCooldownTitleLabel");
            presenter.EventCooldownPlayInLabel = Label(presenter.EventCooldownContainer, "EventCooldownPlayInLabel");
            presenter.EventCooldownTimeLeftLabel = Label(presenter.EventCooldownContainer, "EventCooldownTimeLeftLabel");
            return presenter;
        }

        static UnityEngine.UI.Text Label(GameObject parent, string name) => Child(parent, name).AddComponent<UnityEngine.UI.Text>();

        /// <summary>The map's tutorial overlays in the catalogue: each a prefab of its name; their canvas, images and hand are blanks.</summary>
        public static void Overlays(ContentManager content)
        {
            Overlay<TutorialMenuIntro>(content);
            Overlay<TutorialOverlay1>(content);
            Overlay<TutorialOverlay2>(content);
            Overlay<TutorialOverlay3>(content);
            Overlay<TutorialOverlay4>(content);
            Overlay<TutorialDailyLoginOverlay>(content);
        }

        static void Overlay<T>(ContentManager content) where T : Component
        {
            GameObject go = Engine.CreatePrefab(typeof(T).Name);
            go.AddComponent<RectTransform>();
            go.AddComponent<T>();
            content.items.Add(new ContentItem(go, default));
        }

        /// <summary>A level node: its tower sprite on the root (a tap finds the slot above it), the lock, stars and cage.</summary>
        static GameObject LevelPrefab()
        {
            GameObject go = Engine.CreatePrefab("LevelNode");
            var level = go.AddComponent<LevelView>();
            level.level = go.AddComponent<SpriteRenderer>();
            level.check = Child(go, "check").AddComponent<SpriteRenderer>();
            level.stars = Child(go, "stars");
            SpriteRenderer[] stars = Enumerable.Range(1, 3).Select(i => Child(level.stars, "star" + i).AddComponent<SpriteRenderer>()).ToArray();
            level.star1 = stars[0];
            level.star2 = stars[1];
            level.star3 = stars[2];
            level.heroCage = Child(go, "heroCage").AddComponent<SpriteRenderer>();
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
