// Stand-in for Unity's UI (UnityEngine.UI): the components keep the state the game sets and read it
// back; nothing is drawn. A tap (EventSystem.Tap) reaches Button.onClick, Toggle and InputField as a
// finger would.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class UIBehaviour : MonoBehaviour { }

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>
        /// Empty here; Unity resizes the RectTransform to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
        /// <summary>
        /// Sets the alpha of color at once, ignoring duration and ignoreTimeScale; Unity instead
        /// fades the CanvasRenderer's alpha over time and leaves color as set.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color = new Color(color.r, color.g, color.b, alpha); }
    }

    public class MaskableGraphic : Graphic { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        /// <summary>
        /// Shares one value with sprite here, so setting it replaces sprite; in Unity the override
        /// is kept apart and sprite shows again once the override is cleared.
        /// </summary>
        public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
        public Type type { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic { public Texture texture { get; set; } }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }
        /// <summary>
        /// Empty here; Unity makes this the EventSystem's selected object.
        /// </summary>
        public void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool state;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group { get; set; }
        public bool isOn
        {
            get { return state; }
            // The group is not consulted, so turning this on leaves the other toggles of its
            // ToggleGroup on, unlike Unity, which turns them off.
            set { if (state == value) return; state = value; onValueChanged.Invoke(value); }
        }
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour { public bool allowSwitchOff { get; set; } }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        float current;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get; set; } = 0.2f;
        public int numberOfSteps { get; set; }
        public float value
        {
            get { return current; }
            // numberOfSteps is ignored here; Unity snaps the value to that many steps.
            set { float v = Mathf.Clamp01(value); if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public float value
        {
            get { return current; }
            // wholeNumbers is ignored here; Unity rounds the value when it is set.
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
        public Vector2 normalizedPosition { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public void StopMovement() { }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChange { get; set; } = new OnChangeEvent();
        public OnChangeEvent onValueChanged { get { return onValueChange; } set { onValueChange = value; } }
        Text textComp;
        /// <summary>On a blank placeholder the field has its Text child, as the prefab would.</summary>
        public Text textComponent
        {
            get { if (textComp == null && gameObject.isPlaceholder) textComp = transform.Find("Text").gameObject.GetComponent<Text>(); return textComp; }
            set { textComp = value; }
        }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get { return current; }
            set { string v = value ?? ""; if (v == current) return; current = v; onValueChange.Invoke(v); }
        }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isFocused = true; }
        /// <summary>Typing as the Player does: the text, then the end of the edit.</summary>
        public void Type(string value)
        {
            isFocused = true;
            text = value;
            if (textComponent != null) textComponent.text = value;
            isFocused = false;
            onEndEdit.Invoke(text);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution = new Vector2(640, 1136);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class Shadow : UIBehaviour { public Color effectColor { get; set; } = Color.black; public Vector2 effectDistance { get; set; } }
    public class Outline : Shadow { }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class LayoutElement : UIBehaviour { public float preferredHeight { get; set; } public float preferredWidth { get; set; } }
    public class LayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } public Vector2 spacing { get; set; } }
    public class HorizontalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
    public class VerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
    public class ContentSizeFitter : UIBehaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of the events: a copy that Instantiate makes starts with no runtime listeners.</summary>
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        /// <summary>
        /// Always 0 here: listeners set in the Inspector don't exist in this stub.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}
