// Stands in for Unity's UI: UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI and TMPro (state only, nothing drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener set in the view: a public method of a component (or the GameObject) called by name.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
    }

    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistent = new();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => new PersistentCall
                { target = p.target != null && map.TryGetValue(p.target, out var m) ? m : p.target, method = p.method }).ToList();
            return copy;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in persistent.ToList())
            {
                if (call.target == null) continue;
                var ms = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == call.method);
                var mi = ms.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? ms.First(m => m.GetParameters().Length == 0);
                mi.Invoke(call.target, mi.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var l in listeners.ToList()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToList()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float fill = 1;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        /// <summary>
        /// Empty in this stub, so the RectTransform keeps its size; Unity's Image resizes it to the
        /// sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
        // No font: a wide (CJK) character takes fontSize, any other half of it.
        public float preferredWidth => (text ?? "").Sum(c => c < 128 ? fontSize / 2f : fontSize);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();

        /// <summary>
        /// The stub ignores eventData and fires for any pointer button; Unity's Button returns
        /// early unless the left button clicked.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new();
        float min, max = 1, current;
        bool whole;

        public float minValue { get => min; set { min = value; Set(current, false); } }
        public float maxValue { get => max; set { max = value; Set(current, false); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current, false); } }
        public float value { get => current; set => Set(value, true); }

        void Set(float input, bool notify)
        {
            var v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
    }

    // Layout groups are plain data: no layout is computed.
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new();
        string current = "";

        public string text { get => current; set => current = value ?? ""; }
    }
}
