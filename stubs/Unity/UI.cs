// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and TextMesh Pro
// (TMPro), written for the cabinet's scripts: Graphics, Buttons, the GraphicRaycaster (topmost first) and
// an input module that sends pointer down / up / click to what the raycast hits.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
        internal UnityEvent Copy() { var e = (UnityEvent)MemberwiseClone(); e.calls = new List<UnityAction>(calls); return e; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// This stub does nothing, whereas Unity's version brings every canvas's layout and
        /// geometry up to date at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
    public class CanvasRenderer : Component { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// This stub ignores which pointer button was used, while Unity's Button invokes onClick
        /// only for the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) onClick.Invoke(); }
    }
    public class Slider : Selectable
    {
        public float value { get; set; }
    }
    public class InputField : Selectable { }
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1;
    }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, whereas Unity rebuilds the layout of layoutRoot and its children
        /// immediately.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>The active Graphics with raycastTarget under this canvas whose rectangle holds the point,
    /// topmost (last drawn, i.e. last in hierarchy order) first.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<Graphic>();
            if (isActiveAndEnabled && GetComponent<Canvas>() != null) Walk(transform, eventData.position, hits);
            // Hits are ordered by hierarchy alone. Unity's raycaster sorts by depth, uses the
            // canvas camera and applies blocking objects, none of which this stub does.
            for (int i = hits.Count - 1; i >= 0; i--) resultAppendList.Add(new RaycastResult { gameObject = hits[i].gameObject });
        }
        static void Walk(Transform t, Vector2 point, List<Graphic> hits)
        {
            foreach (var c in t.gameObject.comps)
                if (c is Graphic g && g.enabled && g.raycastTarget && g.transform is RectTransform r && r.Contains(point)) hits.Add(g);
            foreach (var k in t.kids)
                if (k.gameObject.activeSelf) Walk(k, point, hits);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject { get; set; }
        public bool isFocused => Application.isFocused;
        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
        void Update() => gameObject.comps.OfType<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled)?.Process();
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Results are not sorted across raycasters here, while Unity's EventSystem sorts them
            // by sorting layer, order and depth after collecting them.
            foreach (var r in FindObjectsOfType<GraphicRaycaster>()) r.Raycast(eventData, raycastResults);
        }

        /// <summary>The first object up the parent chain with an active handler of T.</summary>
        internal static GameObject Handler<T>(GameObject g)
        {
            for (var t = g ? g.transform : null; t != null; t = t.parentT)
                if (t.gameObject.comps.Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))) return t.gameObject;
            return null;
        }
        /// <summary>Sends the event to every handler on that object; returns the object (or null).</summary>
        internal static GameObject Execute<T>(GameObject g, Action<T> send)
        {
            var h = Handler<T>(g);
            if (h != null)
                foreach (var c in h.comps.ToArray())
                    if (c is T x && (!(c is Behaviour b) || b.isActiveAndEnabled)) send(x);
            return h;
        }
    }

    public class BaseInput : UIBehaviour
    {
        public virtual bool mousePresent => Input.mousePresent;
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual int touchCount => Input.touchCount;
        public virtual Touch GetTouch(int index) => Input.GetTouch(index);
        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] BaseInput inputOverride;
        public BaseInput input => inputOverride ? inputOverride : inputOverride = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        [NonSerialized] readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
        [NonSerialized] readonly List<RaycastResult> hits = new List<RaycastResult>();

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            var data = Pointer(input.fingerId, out bool created, input.position);
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            return data;
        }
        internal PointerEventData Pointer(int id, out bool created, Vector2 position)
        {
            created = !pointers.TryGetValue(id, out var data);
            if (created) pointers[id] = data = new PointerEventData(eventSystem) { pointerId = id };
            data.position = position;
            eventSystem.RaycastAll(data, hits);
            data.pointerCurrentRaycast = hits.FirstOrDefault();
            return data;
        }
        protected void RemovePointerData(PointerEventData data) => pointers.Remove(data.pointerId);
        protected virtual void ProcessMove(PointerEventData pointerEvent) { }
        protected virtual void ProcessDrag(PointerEventData pointerEvent) { }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            if (!eventSystem.isFocused) return;
            for (int i = 0; i < input.touchCount; i++)
            {
                var data = GetTouchPointerEventData(input.GetTouch(i), out bool pressed, out bool released);
                ProcessTouchPress(data, pressed, released);
                if (released) RemovePointerData(data);
            }
            if (input.touchCount == 0 && input.mousePresent) ProcessMouseEvent();
        }
        /// <summary>
        /// These always return false in this stub, while Unity's send update, move and submit
        /// events to the selected object and report whether it used them.
        /// </summary>
        protected bool SendUpdateEventToSelectedObject() => false;
        protected bool SendMoveEventToSelectedObject() => false;
        protected bool SendSubmitEventToSelectedObject() => false;
        /// <summary>The left button at Input.mousePosition, as a pointer with id -1.</summary>
        protected void ProcessMouseEvent() =>
            ProcessTouchPress(Pointer(-1, out _, input.mousePosition), input.GetMouseButtonDown(0), input.GetMouseButtonUp(0));
        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            var over = pointerEvent.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.pointerPress = EventSystem.Execute<IPointerDownHandler>(over, h => h.OnPointerDown(pointerEvent))
                    ?? EventSystem.Handler<IPointerClickHandler>(over);
            }
            if (released)
            {
                var press = pointerEvent.pointerPress;
                EventSystem.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(pointerEvent));
                if (press != null && pointerEvent.eligibleForClick && press == EventSystem.Handler<IPointerClickHandler>(over))
                    EventSystem.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(pointerEvent));
                pointerEvent.pointerPress = null;
                pointerEvent.eligibleForClick = false;
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public bool richText { get; set; } = true;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
