/*
 * Shows a monster's Spine skeleton looping its "idle" animation, then lets a tap dismiss the
 * popup. SetDismissAction must be called before the first accepted tap, since OnGUI calls the
 * callback directly.
 */
using Game.Model;
using UnityEngine;
using Spine.Unity;

public class MonsterDetailsPopupContentView : MonoBehaviour
{
    public GameObject enemyObject;

    public MonsterPresenter monsterPresenter;
    public AttributePresenter monsterAttributePresenter;

    private bool touchEnabled;

    UnityEngine.Events.UnityAction dismissAction;

    private void OnGUI()
    {
        if (!touchEnabled)
            return;

        if (Utils.GetTouchUp())
        {
            // Touch is cleared before the callback so a single tap dismisses only once.
            touchEnabled = false;
            dismissAction();
        }
    }

    public void SetDismissAction(UnityEngine.Events.UnityAction action)
    {
        dismissAction = action;
    }

    public void PresentAnimation(Monster monster)
    {
        string prefab = GameManager.Get.MonsterWithID(monster.MonsterIdentifier).prefab;
        // The prefab name comes from the monster definition looked up by ID. Only the Enemy's
        // skeleton data is used.
        Enemy enemy = GameManager.GetContent.GetItem<Enemy>(prefab);

        SkeletonDataAsset skeleton = enemy.skeletonAnimation;
        SkeletonAnimation go = SkeletonAnimation.AddToGameObject(enemyObject, skeleton);

        go.loop = true;
        go.timeScale = 1f;
        go.AnimationName = "idle";

        MeshRenderer meshRenderer = enemyObject.GetComponent<MeshRenderer>();
        // A sorting order of 100 on the Default layer draws the skeleton mesh above lower-ordered
        // renderers.
        meshRenderer.sortingOrder = 100;
        meshRenderer.sortingLayerName = "Default";

        // Taps are ignored for 0.3s after the animation starts.
        Utils.DispatchAfter0(this, () => 
        {
            touchEnabled = true;
        }, .3f);

        // Only the skeleton data asset is kept, so the Enemy's own GameObject is destroyed.
        Destroy(enemy.gameObject);
    }
}
