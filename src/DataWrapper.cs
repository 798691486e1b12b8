/*
 * Holds an array under the field elements so Unity's JsonUtility, which cannot read a top-level
 * JSON array, can load lists of definitions.
 */
using UnityEngine;

[System.Serializable]
public class DataWrapper<T>
{
    public T[] elements;

    public DataWrapper(T[] elements)
    {
        this.elements = elements;
    }
}
