using UnityEngine;

namespace Host
{
    /// <summary>
    /// The map page's island map. MapView takes each of its children for an island ("Island" and its number, whose
    /// "Levels" hold a slot "Level" and its number per level; the one after the last island with levels is the
    /// coming-soon island, those after it are hidden) and scrolls them as its paging scroll rect's content, so the
    /// parts it refers to stand beside it on the page, each with the components the code takes from it.
    /// </summary>
    public static class MapContent
    {
        public static void Add(GameObject page)
        {
            MapView map = Child(page, "MapView").AddComponent<MapView>();
            page.GetComponent<MapMenu>().mapView = map;
            for (int n = 1; n <= Config.NumIslands; n++)
            {
                GameObject island = Child(map.gameObject, "Island" + n);
                IslandView view = island.AddComponent<IslandView>();
                view.index = n;
                view.island = island.transform;
                view.sprite = island.AddComponent<SpriteRenderer>();
                view.levelsObject = Child(island, "Levels");
                for (int level = 1; level <= Config.NumLevelPerIsland; level++)
                    Child(view.levelsObject, "Level" + level);
                view.level = new LevelView[Config.NumLevelPerIsland];
                view.clouds = Child(island, "Clouds");
                view.clouds.AddComponent<SpriteRenderer>();
                view.bridgeSpriteRenderer = Child(island, "Bridge").AddComponent<SpriteRenderer>();
            }

            var scroll = Child(page, "scrollRect").AddComponent<PagingScrollRect>();
            scroll.content = (RectTransform)map.transform;
            map.scrollRect = scroll;
            map.viewport = (RectTransform)Child(page, "viewport").transform;
            map.clickableArea = (RectTransform)Child(page, "clickableArea").transform;
            map.spriteMask = Child(page, "spriteMask").AddComponent<SpriteMask>();
            map.stargateView = Child(page, "stargateView").AddComponent<StargateView>();
            map.stargateView.gameObject.AddComponent<CanvasGroup>();
            map.islandTeaserView = Child(page, "islandTeaserView").AddComponent<IslandTeaserView>();
            map.islandTeaserView.gameObject.AddComponent<CanvasGroup>();
            map.crosshair = Child(page, "crosshair").transform;
            map.crosshair.gameObject.AddComponent<SpriteRenderer>();
            map.comingSoonLabel = Child(page, "comingSoonLabel").transform;
            map.particleSmoke = Child(page, "particleSmoke").AddComponent<ParticleSystem>();
            map.particleNewLevel = Child(page, "particleNewLevel").AddComponent<ParticleSystem>();

            // A level's tower: the sprite it is tapped by stands on the tower itself.
            GameObject tower = Engine.CreatePrefab("LevelTower");
            tower.AddComponent<LevelView>().level = tower.AddComponent<SpriteRenderer>();
            map.normalPrefab = map.mediumPrefab = map.hardPrefab = new[] { tower };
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
