using UnityEngine;

/// @brief A gameobject class that is intended to be used in an object pool
public class PooledObject : MonoBehaviour {
    /// <summary>
    /// Prefab name the object came from; selects which pool it returns to.
    /// </summary>
    [HideInInspector]public string asset;
}
