// Stand-in for Unity's UnityEngine.UI components: they keep their values, nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; }
        public int fontSize { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Does nothing here; in Unity it makes this the event system's selected object.
        /// </summary>
        public void Select() { }
    }

    public class Button : Selectable
    {
        // the listeners the inspector gives the button; a click calls them
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Empty here; in Unity it gives the field focus so it takes typed text.
        /// </summary>
        public void ActivateInputField() { }
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor { get; set; }
    }

    public class Outline : Shadow { }

    public class Mask : Behaviour { }

    public class LayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;

        public void Invoke() => calls?.Invoke();
    }
}
