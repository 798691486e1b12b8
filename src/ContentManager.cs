/*
 * Builds name-keyed lookups of prefabs, sprites and materials from inspector lists when the object
 * wakes, then serves them by name. Prefab lookups either return the stored asset or a fresh
 * instance, and return null for unknown keys. Sprite and material lookups also return null on a
 * miss, but log a warning first.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct ContentItem
{
    public GameObject item;
    public ContentCategory category;

    public ContentItem(GameObject item, ContentCategory category)
    {
        this.item = item;
        this.category = category;
    }
}

/// <summary>
/// Callers must wait until Awake has run, because the dictionaries are empty until then.
/// </summary>
public class ContentManager : MonoBehaviour
{
    public List<ContentItem> items;
    public List<Sprite> sprites;
    public List<Material> materials;
    
    [System.NonSerialized]       
    public Dictionary<string, GameObject> content = new Dictionary<string, GameObject>();
    [System.NonSerialized]  
    public Dictionary<string, Sprite> spriteContent = new Dictionary<string, Sprite>();
    [System.NonSerialized]  
    public Dictionary<string, Material> materialContent = new Dictionary<string, Material>();

    void Awake()
    {
        // Each key is the asset's object name, and Dictionary.Add throws on a second entry with
        // the same name, so every name in a list must be unique.
        content.Clear();

        for (int i = 0; i < items.Count; ++i)
        {
            content.Add(items[i].item.name, items[i].item);
        }
        
        for (int i = 0; i < sprites.Count; ++i)
        {
            // Empty slots in the sprite list are skipped rather than failing Awake.
            if(sprites[i])
                spriteContent.Add(sprites[i].name, sprites[i]);
        }
        
        for (int i = 0; i < materials.Count; ++i)
        {
            if(materials[i])
                materialContent.Add(materials[i].name, materials[i]);
        }
    }

    /// <summary>
    /// Instantiates a copy, so each call yields a new scene object; null if the key is unknown or
    /// the copy lacks T.
    /// </summary>
    public T GetItem<T> (string key) where T : Component
    {
        var        go = GetItem(key);
        return      go ? go.GetComponent<T>() : null;
    }

    public T GetPrefab<T> (string key) where T : Component
    {
        var        go = GetPrefab(key);
        return      go ? go.GetComponent<T>() : null;
    }

    public GameObject GetItem(string key)
    {
        if(content.ContainsKey(key))
        {
            // Clones the stored prefab; the stored asset itself is never handed out here.
            return Instantiate(content[key]);            
        }
        return null;
    }

    public GameObject GetPrefab(string key)
    {
        if(content.ContainsKey(key))
        {
            return content[key];            
        }
        return null;
    }
    
    public Sprite GetSprite(string key)
    {
        Sprite result = null;
        if (spriteContent.TryGetValue(key, out result) == false)
        {
            Log.w("Could not find sprite %@", key);
        }
        return result;            
    }
    public Material GetMaterial(string key)
    {
        Material result = null;
        if (materialContent.TryGetValue(key, out result) == false)
        {
            Log.w("Could not find material %@", key);
        }
        return result;            
    }

    public bool ItemExists(string key)
    {
        return content.ContainsKey(key);       
    }
}
