// Stand-in for the engine's UI event system (UnityEngine.EventSystems): UIBehaviour, EventSystem, pointer data and handler interfaces.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;
        public bool sendNavigationEvents { get; set; } = true;
        /// <summary>
        /// This is never set, so it is always null here; in Unity it is the object chosen through
        /// SetSelectedGameObject.
        /// </summary>
        public GameObject currentSelectedGameObject { get; }

        // The enabled event system is the current one, as in the engine.
        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
                current = null;
            base.OnDisable();
        }

        /// <summary>
        /// This does nothing here; Unity's version gathers the input modules on the object.
        /// </summary>
        public void UpdateModules() { }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public bool dragging { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
