// Stand-in for the engine's UI controls (UnityEngine.UI Selectable, Button, Toggle, Dropdown, InputField, ScrollRect): they keep their values and call their listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Image m_Image;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public SpriteState spriteState { get; set; }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

        // The target image defaults to the image on the same object, as the engine assigns it.
        public Image image
        {
            get { return m_Image != null ? m_Image : (m_Image = GetComponent<Image>()); }
            set { m_Image = value; }
        }

        // A tap reaches the control only while it is active and interactable and no enclosing
        // canvas group blocks it.
        protected bool Reachable()
        {
            if (!IsActive() || !m_Interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && (!group.interactable || !group.blocksRaycasts))
                    return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so a click with any pointer button presses the button here;
            // Unity's Button reacts only to the left button.
            if (Reachable())
                m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, any pointer button flips the toggle here; Unity's Toggle reacts only
            // to the left button.
            if (Reachable())
                isOn = !isOn;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] Text m_CaptionText;
        [SerializeField] int m_Value;
        readonly List<string> m_Options = new List<string>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // Choosing an option shows it in the caption and tells the listeners.
        public int value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
                if (m_Value == value)
                    return;
                m_Value = value;
                if (m_CaptionText != null && value < m_Options.Count)
                    m_CaptionText.text = m_Options[value];
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// The caption is not refreshed here; Unity's AddOptions shows the current option's text
        /// right away.
        /// </summary>
        public void AddOptions(List<string> options) => m_Options.AddRange(options);
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            IntegerNumber,
            DecimalNumber
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = "";
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public ContentType contentType { get; set; }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                // The text is not checked against contentType here; Unity's InputField drops the
                // characters that an IntegerNumber or DecimalNumber field rejects.
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Both normalized positions only hold a value here: setting them moves no content, and
        /// dragging does not update them. In Unity they follow the content's place within the
        /// viewport.
        /// </summary>
        public float verticalNormalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get; set; }

        bool m_Dragging;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any pointer button starts a drag here; Unity's ScrollRect drags only with the left
            // button.
            m_Dragging = true;
            velocity = Vector2.zero;
        }

        // The content follows the pointer along the axes this view scrolls (no bounds: nothing is
        // laid out), at the speed the pointer moves.
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 step = new Vector2(m_Horizontal ? eventData.delta.x : 0f, m_Vertical ? eventData.delta.y : 0f);
            SetContentAnchoredPosition(m_Content.anchoredPosition + step);
            if (Time.unscaledDeltaTime > 0f)
                velocity = step / Time.unscaledDeltaTime;
        }

        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;

        // After a release the content glides on, its speed falling to decelerationRate of itself
        // each second, until it is under one unit a second.
        protected virtual void LateUpdate()
        {
            if (m_Dragging || m_Content == null || velocity == Vector2.zero)
                return;
            float dt = Time.unscaledDeltaTime;
            velocity *= Mathf.Pow(m_DecelerationRate, dt);
            if (velocity.magnitude < 1f)
                velocity = Vector2.zero;
            SetContentAnchoredPosition(m_Content.anchoredPosition + velocity * dt);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content.anchoredPosition == position)
                return;
            m_Content.anchoredPosition = position;
            m_OnValueChanged.Invoke(position);
        }
    }
}
