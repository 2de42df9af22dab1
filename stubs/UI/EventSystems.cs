// Stand-in for UnityEngine.EventSystems: the pointer/drag/select handler interfaces, the event
// data the game reads, EventSystem (current selection, sending select/deselect) and EventTrigger.
// There is no raycaster here: the host's stand-in for the mouse calls handlers directly.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Base of the UI components (Unity's UIBehaviour).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub, unlike Unity, whose event data keeps
        /// it for members such as selectedObject and currentInputModule.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// There is no Middle value here, unlike Unity's InputButton, which has Left, Right and
        /// Middle.
        /// </summary>
        public enum InputButton { Left, Right }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        /// <summary>The object being dragged (set from the begin of a drag to its end).</summary>
        public GameObject pointerDrag { get; set; }
        /// <summary>The object the pointer is over.</summary>
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        // No raycast module here, so every press is as on an overlay canvas: no camera.
        public Camera pressEventCamera => null;
    }

    /// <summary>Keeps the selected object and tells the old and new one (OnDeselect/OnSelect).</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static EventSystem s_Current;

        public static EventSystem current
        {
            get => s_Current;
            set { s_Current = value; }
        }

        GameObject m_Selected;
        bool m_Selecting;

        public GameObject currentSelectedGameObject => m_Selected;
        public bool alreadySelecting => m_Selecting;

        public void SetSelectedGameObject(GameObject selected)
        {
            var pointer = new BaseEventData(this);
            // A call made while a selection change is still running throws in this stub, unlike
            // Unity, which logs an error and returns, leaving the selection as it was.
            if (m_Selecting) throw new InvalidOperationException("SetSelectedGameObject(" + selected + ") was called from inside a select or deselect handler.");
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                var previous = m_Selected;
                if (previous != null)
                    foreach (var h in Handlers<IDeselectHandler>(previous)) h.OnDeselect(pointer);
                m_Selected = selected;
                if (selected != null)
                    foreach (var h in Handlers<ISelectHandler>(selected)) h.OnSelect(pointer);
            }
            finally { m_Selecting = false; }
        }

        // The active, enabled components of the object that handle T (as ExecuteEvents picks them).
        static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var found = new List<T>();
            if (go == null || !go.activeInHierarchy) return found;
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(handler);
            }
            return found;
        }

        void OnEnable()
        {
            s_Systems.Add(this);
            if (s_Current == null) s_Current = this;
        }

        void OnDisable()
        {
            s_Systems.Remove(this);
            if (s_Current == this) s_Current = s_Systems.Count > 0 ? s_Systems[0] : null;
        }
    }

    /// <summary>
    /// Only three of Unity's trigger types exist here, so entries can react only to pointer down,
    /// up and click, and the numbers differ from Unity's, where PointerDown is 2, not 0.
    /// </summary>
    public enum EventTriggerType { PointerDown, PointerUp, PointerClick }

    /// <summary>Runs the callbacks its entries give for the pointer events it receives.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get => m_Delegates ??= new List<Entry>();
            set => m_Delegates = value;
        }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            if (m_Delegates == null) return;
            for (int i = 0; i < m_Delegates.Count; i++)
            {
                var entry = m_Delegates[i];
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}
