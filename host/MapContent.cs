using System.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The map page's scroll view as the map code reads it: a paging scroll rect whose content is the MapView, whose
    /// children are the islands "Island1".. (one more than the game has: the coming-soon island), each with its "Levels"
    /// slots "Level1".."Level8" that take a level prefab. The map's other parts sit beside the scroll view, out of the
    /// islands' list.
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
            view.normalPrefab = view.mediumPrefab = view.hardPrefab = new[] { LevelPrefab() };

            for (int i = 1; i <= Config.NumIslands + 1; i++)
            {
                GameObject island = Child(view.gameObject, "Island" + i);
                var islandView = island.AddComponent<IslandView>();
                islandView.index = i;
                islandView.sprite = island.AddComponent<SpriteRenderer>();
                islandView.levelsObject = Child(island, "Levels");
                for (int j = 1; j <= Config.NumLevelPerIsland; j++)
                    Child(islandView.levelsObject, "Level" + j);
                islandView.level = new LevelView[Config.NumLevelPerIsland];
                islandView.island = island.transform;
                islandView.clouds = Child(island, "Clouds");
                islandView.clouds.AddComponent<SpriteRenderer>();
                islandView.bridgeSpriteRenderer = Child(island, "Bridge").AddComponent<SpriteRenderer>();
            }
        }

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
