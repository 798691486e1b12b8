
/*
 * Base for block behaviours: each subclass holds a weak reference to its Block and implements
 * triggering and sprite setup.
 */
using UnityEngine;

[RequireComponent(typeof(Block))]
public abstract class SpecialBlock : MonoBehaviour
{
  public System.WeakReference parent;

  public abstract void Triggered();
  public abstract void UpdateAssets();
}
