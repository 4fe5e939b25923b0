// Stand-in for Unity's engine (UnityEngine): the UI components (Text, Image, Button, Slider, ScrollRect, ...) and Canvas.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        // Nothing is laid out here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public struct ColorBlock
    {
        public Color disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        private Image _image;

        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };

        // The target graphic: the Image on the same object unless another is given.
        public Image image
        {
            get => _image != null ? _image : _image = GetComponent<Image>();
            set => _image = value;
        }

        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
                onClick.Invoke();
        }

        // Down, up and exit only change the button's look in Unity.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class Slider : Selectable
    {
        private float _value;
        private float _minValue;
        private float _maxValue = 1f;

        public RectTransform handleRect;

        public class SliderEvent : UnityEvent<float>
        {
        }

        // Raised when the value changes (the scene wires it to the screen's setter)
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set { _minValue = value; Set(_value); }
        }

        public float maxValue
        {
            get => _maxValue;
            set { _maxValue = value; Set(_value); }
        }

        public float value
        {
            get => _value;
            set => Set(value);
        }

        // The value is kept within the range and the handle is placed along the slider's width.
        private void Set(float v)
        {
            float old = _value;
            _value = v < _minValue ? _minValue : v > _maxValue ? _maxValue : v;
            if (_value != old)
                onValueChanged.Invoke(_value);
            RectTransform area = handleRect != null ? handleRect.parent as RectTransform : null;
            if (area == null)
                return;
            float t = _maxValue > _minValue ? (_value - _minValue) / (_maxValue - _minValue) : 0f;
            Rect r = area.rect;
            // The handle is moved through anchoredPosition across its parent's rect. Unity's
            // Slider moves the handle by setting its anchors instead.
            handleRect.anchoredPosition = new Vector2(r.x + t * r.width, handleRect.anchoredPosition.y);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public MovementType movementType = MovementType.Elastic;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        /// <summary>
        /// A plain field here: setting it moves no content, unlike Unity's ScrollRect.
        /// </summary>
        public float verticalNormalizedPosition;
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain field here: setting it raises no value-changed event, unlike Unity's InputField.
        /// </summary>
        public string text = "";
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
