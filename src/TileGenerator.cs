/*
 * Creates stones and blocks for tiles from per-asset object pools. Init must run first: it creates
 * the pool parent object, the pool dictionary and the island assets handed to each new object.
 * GetFromPool reuses a deactivated object for the asset name, or creates one through GameManager's
 * content and tags it with a PooledObject holding that name. PutIntoPool reads the tag to file the
 * object back under the same name. The New methods take an object, place it on the tile and reset
 * its state from the prefab and the modifier flags.
 */
using Game;
using Game.Container;
using UnityEngine;
using System.Collections.Generic;

/// @brief Manages a objectpool with a tile prefabs and generates thema and their contents into a gameobject with a Tile MonoBehaviour
public class TileGenerator{

    private static Dictionary<string, Game.Container.Stack<GameObject>> s_Pools;

    private static GameObject s_PoolFolder;

    private static IslandAssets s_Assets;

    public static void Init(Transform parent, IslandAssets assets){
        s_PoolFolder = new GameObject("TilePool");
        s_PoolFolder.transform.SetParent(parent, false);
        s_Pools = new Dictionary<string, Game.Container.Stack<GameObject>>();
        s_Assets = assets;
    }

    public static GameObject GetFromPool(string asset) {
        GameObject obj;

        Game.Container.Stack<GameObject> pool;
        // A missing or empty pool falls through to creating a new object.
        if(s_Pools.TryGetValue(asset, out pool)){
            if (pool.Length() > 0) {
                obj = pool.Pop();
                obj.SetActive(true);
                return obj;
            }
        }

        obj = GameManager.GetContent.GetItem(asset);

        // Only newly created objects get the tag; pooled ones keep the tag added when they were
        // first made.
        PooledObject pobj = obj.AddComponent<PooledObject>();
        pobj.asset = asset;

        return obj;
    }

    public static void PutIntoPool(GameObject obj){
        // NOTE after the recent 'GameObjectExt' implementation
        // the getter can not fall back to the parents transform, so
        // one has to explicitly initialize the local properties

        // its hard to debug the appeared bugs
        obj.transform.position = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        // The object is parked under the pool folder and stays deactivated until GetFromPool pops
        // it.
        obj.transform.SetParent(TileGenerator.s_PoolFolder.transform);
        obj.SetActive(false);

        // The object must carry a PooledObject, as every object from GetFromPool does; its asset
        // string picks the pool.
        var pobj = obj.GetComponent<PooledObject>();

        Game.Container.Stack<GameObject> pool;
        if(!s_Pools.TryGetValue(pobj.asset, out pool)){
            pool = new Game.Container.Stack<GameObject>(32);
            s_Pools[pobj.asset] = pool;
        }
        pool.Push(obj);
    }

    #region Create new Blocks, Stones and Specials
    public static Stone NewRandomStone(Tile tile, Vector3 pos, StoneColor limit){
        // Color 0 makes NewStoneAt draw a random color within limit.
        return NewStoneAt(tile, pos, StoneType.Normal, 0, limit, 0);
    }

    /// @brief NewStone creates a new stone and attempts to place it on the target tile.
    public static Stone NewStone(Tile tile, StoneType type, StoneColor color, StoneColor limit, BOFlags modifiers=0, Hero hero = null) {
        return NewStoneAt(tile, tile.transform.position, type, color, limit, modifiers, hero);
    }

    public static Stone NewStoneAt(Tile tile, Vector3 pos, StoneType type, StoneColor color, StoneColor limit, BOFlags modifiers, Hero hero = null) {
        // A Null color is replaced by a random color from the limit mask through RandomUtils.
        if(color == StoneColor.Null)
            color = Game.Utils.RandomUtils.GenerateColorMask(limit);
        Stone prefab;
        string asset = StoneTypeExt.ToAssetString(type, color);
        if(hero != null) {
            // With a hero, the hero's stone level is appended to the asset name, which selects a
            // level-specific asset.
            asset += hero.Model.Hero.GetStoneLevel();
        }
        if(asset == "ColorStone") {
            color = StoneColor.Blue | StoneColor.Green | StoneColor.Red | StoneColor.Yellow | StoneColor.Purple | StoneColor.Orange;
        }

        GameObject obj = GetFromPool(asset);
        obj.transform.position = pos;
        obj.transform.SetParent(tile.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        obj.layer = LayerMask.NameToLayer("Stones");
        obj.name = "Stone";

        // Pooled objects may keep state from earlier use, so the color, sprites, overlay, material
        // and text are reset from the prefab for this asset.
        prefab = GameManager.GetContent.GetPrefab<Stone>(asset);

        Stone instance = obj.GetComponent<Stone>();
        instance.Assets = s_Assets;
        instance.color = prefab.color;
        instance.sprite = prefab.sprite;
        instance.spriteSelected = prefab.spriteSelected;
        instance.Renderer.sprite = instance.sprite;
        instance.SpecialRenderer.sprite = null;
        instance.UpdateMaterial(null);
        if (instance.SpecialText != null) {
            instance.SpecialText.text = string.Empty;
        }

        // The stone keeps only a weak reference back to its tile.
        instance.tile = new System.WeakReference(tile);

        // Only one of these modifiers is applied, checked in the order claw, ghost, jelly. A
        // jellied stone always starts with 2 turns.
        if ((modifiers & (BOFlags.Clawed | BOFlags.Ghosted | BOFlags.Jelly)) != 0) {
            if ((modifiers & BOFlags.Clawed) == BOFlags.Clawed) {
                Tile.ClawStone(instance);
            }
            else if ((modifiers & BOFlags.Ghosted) == BOFlags.Ghosted) {
                Tile.GhostStone(instance);
            }
            else if ((modifiers & BOFlags.Jelly) != 0) {
                Tile.JellyStone(instance, 2);
            }
        }
        // extract multiplier value from modifiers and apply multiplier
        if ((modifiers & BOFlags.MultiplierBase) > 0) {
            // The top three bits hold the base multiplier. For example, modifiers with 0x40000000
            // give 2, which is stored as the base and shown as "x3".
            uint multipier = (((uint)modifiers) & 0xE0000000) >> 29;
            Tile.MultiplyStone(instance, multipier, true);
        }
        return instance;
    }

    public static Block NewBlock(Tile tile, StoneType type, BOFlags modifiers) {
        // Blocks use the asset for a Null color, and unlike stones they copy no values from the
        // prefab.
        string asset = StoneTypeExt.ToAssetString(type, StoneColor.Null);

        GameObject obj = GetFromPool(asset);
        obj.transform.position = tile.transform.position;
        obj.transform.SetParent(tile.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        obj.layer = LayerMask.NameToLayer("Stones");
        obj.name = "Block";

        Block instance = obj.GetComponent<Block>();
        instance.Assets = s_Assets;
        instance.tile = new System.WeakReference(tile);

        // extract multiplier value from modifiers and apply multiplier
        if ((modifiers & BOFlags.MultiplierBase) > 0) {
            uint multipier = (((uint)modifiers) & 0xE0000000) >> 29;
            Tile.MultiplyStone(instance, multipier, true);
        }
        return instance;
    }

    public static Block NewSkinnedBlock(Tile tile, string asset) {
        // The caller names the asset directly, and no modifiers or multiplier are applied.
        GameObject obj = GetFromPool(asset);
        obj.transform.position = tile.transform.position;
        obj.transform.SetParent(tile.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        obj.layer = LayerMask.NameToLayer("Stones");
        obj.name = "Block";

        Block instance = obj.GetComponent<Block>();
        instance.Assets = s_Assets;
        instance.tile = new System.WeakReference(tile);

        return instance;
    }

    #endregion

}
