using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools inactive copies of one prefab under parent and creates more on demand.
/// </summary>
public class PoolSystem<T> where T : Component
{
    private T prefab;
    private Stack<GameObject> pooledObjects; // First in - Last out
    private Transform parent;

    public PoolSystem(T prefab, int startingAmount = 0, Transform parent = null)
    {
        this.prefab = prefab;
        this.parent = parent;

        pooledObjects = new Stack<GameObject>();

        PoolObjects(startingAmount);
    }

    private void PoolObjects(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject spawned = Object.Instantiate(prefab.gameObject, parent);
            spawned.SetActive(false);

            pooledObjects.Push(spawned);
        }
    }

    // This gets the pooledobject of type T 
    public T Get()
    {
        // If we don't have another spare item then we need to create one
        if (pooledObjects.Count == 0)
        {
            PoolObjects(1);
        }

        // Avoid a situation where it returns null
        GameObject spawned = pooledObjects.Pop();

        // Unity reports a destroyed object as null. The whole stack is then discarded, live
        // entries included, and one fresh copy is made.
        if (spawned == null)
        {
            pooledObjects.Clear();
            PoolObjects(1);

            spawned = pooledObjects.Pop();
        }

        spawned.SetActive(true);
        return spawned.GetComponent<T>();
    }
    
    /// <summary>
    /// There is no check for duplicates or origin. Recycling an object twice lets two Get calls
    /// return the same object.
    /// </summary>
    public void Recycle(Component pooledObject)
    {
        pooledObject.gameObject.SetActive(false);

        pooledObjects.Push(pooledObject.gameObject);
    }
}
