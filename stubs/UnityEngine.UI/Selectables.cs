// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, Slider, ScrollRect, InputField); values and events work, nothing draws (the Unity engine can't be had here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public partial class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                // As Unity: a selectable that turns non-interactable loses the selection.
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        // Own flag and every CanvasGroup above (up to one ignoring its parents).
        public virtual bool IsInteractable() =>
            m_Interactable && CanvasGroup.Allows(transform, g => g.interactable);

        protected bool IsActive() => isActiveAndEnabled;

        // Stands for the editor's Reset, which picks the Graphic on the same object.
        private void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        /// <summary>
        /// These four handlers are empty here; Unity's Selectable uses them to track hover and
        /// selection state and to tint targetGraphic with colors.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        private void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public partial class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public partial class Slider : Selectable
    {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// These are plain fields here, so changing minValue, maxValue or wholeNumbers leaves the
        /// stored value as it is; Unity's properties run Set on the current value again as soon as
        /// they change.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        [SerializeField] protected float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>
        /// The getter returns the stored value as is; Unity's getter rounds it again when
        /// wholeNumbers is on, which gives a different result only if m_Value was written directly
        /// or wholeNumbers was turned on later.
        /// </summary>
        public virtual float value { get => m_Value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    // Normalized positions come from the content and viewport world rects, as in Unity.
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }

        private RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;

        private static void MinMax(RectTransform r, int axis, out float min, out float max)
        {
            var c = new Vector3[4];
            r.GetWorldCorners(c);
            min = axis == 0 ? c[0].x : c[0].y;
            max = axis == 0 ? c[2].x : c[2].y;
        }

        private float GetNormalized(int axis)
        {
            if (content == null || ViewRect == null) return 0f;
            MinMax(content, axis, out float cMin, out float cMax);
            MinMax(ViewRect, axis, out float vMin, out float vMax);
            float hidden = (cMax - cMin) - (vMax - vMin);
            if (hidden <= 0f) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        // Clamped, as the default movement types bring the content back into range.
        private void SetNormalized(float value, int axis)
        {
            if (content == null || ViewRect == null) return;
            MinMax(content, axis, out float cMin, out float cMax);
            MinMax(ViewRect, axis, out float vMin, out float vMax);
            float hidden = (cMax - cMin) - (vMax - vMin);
            float newMin = vMin - Mathf.Clamp01(value) * hidden;
            float d = newMin - cMin;
            content.position += axis == 0 ? new Vector3(d, 0f, 0f) : new Vector3(0f, d, 0f);
        }
    }

    public partial class InputField : Selectable
    {
        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        public Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual float preferredWidth => textComponent != null ? TextMetrics.Width(m_Text, textComponent.fontSize) : 0f;

        /// <summary>
        /// Focus is set at once and without checks; Unity's InputField returns early when it is
        /// inactive, not interactable or has no text component, and it takes focus only on its next
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }
}
