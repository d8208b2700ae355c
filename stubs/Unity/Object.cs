// Stand-in for UnityEngine (Unity's engine API), written for the cabinet's scripts: Object with Unity's
// "fake null", GameObject, Component, Behaviour, MonoBehaviour, and the Transform / RectTransform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool dead;
        [NonSerialized] string objName;

        public Object() { EngineHost.Register(this); }
        public virtual string name { get => objName; set => objName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.dead, bn = b is null || b.dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.dead;
        public override bool Equals(object o) => o is Object x ? this == x : o is null && dead;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>Deferred to the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj) => EngineHost.Destroy(obj);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where the object is kept alive when a new scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent);
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        /// <summary>
        /// Only components whose GameObject is active in the hierarchy are returned, so asking for
        /// GameObject itself gives an empty array in this stub, unlike Unity, which returns the
        /// active GameObjects.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type) => EngineHost.All()
            .Where(o => type.IsInstanceOfType(o) && !o.dead && (o as Component)?.go?.activeInHierarchy == true).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true;

        public GameObject() : this(null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            Attach(tr = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool bare) { this.name = name; }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (tr.parentT == null || tr.parentT.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) EngineHost.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) EngineHost.Wake(b);
            return c;
        }
        internal void Attach(Component c) { c.go = this; comps.Add(c); }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentT)
                if (t.go.GetComponent<T>() is T c) return c;
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> list, bool inactive)
        {
            list.AddRange(g.comps.OfType<T>());
            foreach (var k in g.tr.kids)
                if (inactive || k.go.self) Collect(k.go, list, inactive);
        }

        /// <summary>Calls the named method (any access, no or one parameter) on every MonoBehaviour here.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool any = false;
            foreach (var b in comps.OfType<MonoBehaviour>().ToArray())
            {
                var m = EngineHost.Method(b.GetType(), methodName, 1) ?? EngineHost.Method(b.GetType(), methodName, 0);
                if (m == null) continue;
                any = true;
                EngineHost.Call(b, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!any) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go?.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour b) EngineHost.SyncEnabled(b); }
        }
        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartRoutine(this, routine);
        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineHost.StopRoutines(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() => EngineHost.StopRoutines(this, null);
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName = null) => EngineHost.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => EngineHost.IsInvoking(this, methodName);
    }

    /// <summary>Positions, scales and rotations; rotation is applied about z only (a flat UI scene).</summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        Vector3 lp, euler, scale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        /// <summary>
        /// A root transform always reports 0 in this stub, unlike Unity, which gives its index
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentT?.kids.IndexOf(this) ?? 0;
        /// <summary>
        /// On a root transform this stub does nothing, unlike Unity, which moves it to the end of
        /// the scene's root objects.
        /// </summary>
        public void SetAsLastSibling() { if (parentT == null) return; parentT.kids.Remove(this); parentT.kids.Add(this); }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.kids.Find(k => k.name == part)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale, we = eulerAngles;
            parentT?.kids.Remove(this);
            parentT = p;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                eulerAngles = we;
                scale = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (was != go.activeInHierarchy) EngineHost.Activate(go, !was);
        }

        public virtual Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);
        public Vector3 eulerAngles
        {
            get { var e = parentT == null ? euler : parentT.eulerAngles + euler; return new Vector3(Mathf.Repeat(e.x, 360), Mathf.Repeat(e.y, 360), Mathf.Repeat(e.z, 360)); }
            set => euler = parentT == null ? value : value - parentT.eulerAngles;
        }
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => euler += new Vector3(xAngle, yAngle, zAngle);

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + Turn(Vector3.Scale(scale, p), euler.z);
            return parentT == null ? q : parentT.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            return Div(Turn(p - localPosition, -euler.z), scale);
        }
        static Vector3 Turn(Vector3 v, float deg)
        {
            if (deg == 0) return v;
            float r = deg * MathF.PI / 180, c = MathF.Cos(r), s = MathF.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }

    /// <summary>
    /// Anchored layout as Unity relates it: the size is the parent's rect times (anchorMax - anchorMin) plus
    /// sizeDelta, and localPosition is the anchor reference point (anchors blended by the pivot) plus
    /// anchoredPosition. A root Canvas covers the screen: world units are screen pixels.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        float z;
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        bool Root => !(parentT is RectTransform) && go.GetComponent<Canvas>() != null;
        Rect Outer => parentT is RectTransform p ? p.rect : default;
        Vector2 Size
        {
            get
            {
                if (Root) return new Vector2(Screen.width, Screen.height);
                var o = Outer;
                return new Vector2(o.width * (anchorMax.x - anchorMin.x), o.height * (anchorMax.y - anchorMin.y)) + sizeDelta;
            }
        }
        Vector2 Anchor
        {
            get
            {
                var o = Outer;
                return new Vector2(o.x + o.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), o.y + o.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }
        public Rect rect { get { var s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
        public override Vector3 localPosition
        {
            get
            {
                var a = Root ? Vector2.Scale(new Vector2(Screen.width, Screen.height), pivot) : Anchor + anchoredPosition;
                return new Vector3(a.x, a.y, z);
            }
            set { anchoredPosition = (Vector2)value - Anchor; z = value.z; }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        internal bool Contains(Vector2 screenPoint) => rect.Contains(InverseTransformPoint(screenPoint));
    }
}
