using UnityEngine;

/// <summary>
/// A map decoration animation that its view starts and stops; index tells which island or level
/// the view belongs to.
/// </summary>
public abstract class AnimationComponent : MonoBehaviour
{
    public abstract void AnimationStart(int index);
    public abstract void AnimationStop(int index);
}
