// Stand-in for Unity's UI package (UnityEngine.UI), its events (UnityEngine.Events) and event
// system interfaces (UnityEngine.EventSystems): Button, Toggle and Slider fire their events as
// Unity's do; ContentSizeFitter and LayoutRebuilder only run the fitters' layout calls.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Persistent listeners stand for the calls a scene sets in the inspector: RemoveAllListeners
    /// leaves them, as in Unity, and they run first.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> persistent = new();
        readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Stand-in only: a call wired in the scene.</summary>
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void Invoke()
        {
            foreach (var call in new List<UnityAction>(persistent)) call();
            foreach (var call in new List<UnityAction>(listeners)) call();
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> persistent = new();
        readonly List<UnityAction<T0>> listeners = new();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Stand-in only: a call wired in the scene.</summary>
        public void AddPersistentListener(UnityAction<T0> call) => persistent.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in new List<UnityAction<T0>>(persistent)) call(arg0);
            foreach (var call in new List<UnityAction<T0>>(listeners)) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public ToggleEvent onValueChanged { get; } = new();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float current;

        public SliderEvent onValueChanged { get; } = new();

        public float value
        {
            get => current;
            // The value is not clamped here; Unity keeps it between minValue and maxValue (0 to 1
            // by default) and rounds it when wholeNumbers is set.
            set
            {
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }

        /// <summary>
        /// This does nothing here; Unity's StopMovement sets the scroll velocity to zero.
        /// </summary>
        public void StopMovement() { }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    /// <summary>Measures no text: the base fitter keeps the size it has.</summary>
    public class ContentSizeFitter : MonoBehaviour, ILayoutController
    {
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Runs the layout controllers under the given transform, children first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (Transform child in layoutRoot)
                if (child.gameObject.activeInHierarchy)
                    ForceRebuildLayoutImmediate(child as RectTransform);
            foreach (var controller in layoutRoot.gameObject.GetComponents<ILayoutController>())
            {
                controller.SetLayoutHorizontal();
                controller.SetLayoutVertical();
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
