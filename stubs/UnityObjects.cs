// Stand-in for the Unity engine's object model and player loop (UnityEngine.Object, GameObject,
// Component, Behaviour, MonoBehaviour, Transform, Time, Input, KeyCode, Application,
// PlayerPrefs, Resources, Screen). The engine is not rebuilt: this is a plain scene of objects
// with Unity's rules for hierarchy, activation, destruction and the Awake / Update / LateUpdate
// messages, run one frame at a time by the host through Application.RunFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        // Every live object, for Resources.FindObjectsOfTypeAll.
        internal static readonly List<Object> s_live = new List<Object>();
        private int m_id;
        private string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            m_id = ++s_nextId;
            s_live.Add(this);
        }

        public virtual string name { get => m_name; set => m_name = value; }

        public int GetInstanceID() => m_id;

        public static implicit operator bool(Object o) => !(o is null) && !o.m_destroyed;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction happens at once here, and OnDestroy is sent during the call. Unity's Destroy
        /// only marks the object and destroys it after the current Update loop, so in Unity it
        /// still tests true until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
            m_destroyed = true;
            s_live.Remove(this);
        }

        /// <summary>There is one scene in the stand-in, so every object already outlives a load.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// Copies a GameObject with its children and components, named "name(Clone)"; references
        /// between the copied parts point at the copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other Object, such as a Material or Mesh, throws here. Unity's Instantiate
            // copies any UnityEngine.Object.
            if (source == null) throw new ArgumentException("Only GameObjects and components can be instantiated.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = GameObject.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values) GameObject.Remap(o as Component, map);
            copy.WakeUp();
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy as GameObject ?? (copy as Component).gameObject;
            go.transform.SetPositionAndRotation(position, rotation);
            return copy;
        }

        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            s_live.Add(copy);
            return copy;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        // Every GameObject in the scene, in creation order.
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            Transform t = rect ? new RectTransform() : new Transform();
            Attach(t);
            s_all.Add(this);
            foreach (Type type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        /// <summary>The first active GameObject of that name, as the engine finds it.</summary>
        public static GameObject Find(string name) => s_all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent on activation here. Unity also sends OnEnable when an object becomes
        /// active and OnDisable when it goes inactive, and neither happens in this stub.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            if (activeInHierarchy) WakeUp();
        }

        /// <summary>Awake reaches a behaviour the first time its object is active in the scene.</summary>
        internal void WakeUp()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_awoken && !mb.m_destroyed)
                {
                    mb.m_awoken = true;
                    mb.SendMessage("Awake");
                }
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.WakeUp();
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) MonoBehaviour.s_behaviours.Add(mb);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            WakeUp();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform.m_children) child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched as well here. Unity's GetComponentInParent by default
            // skips components on inactive GameObjects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.OnDestroyed();
            transform.SetParent(null, false);
            s_all.Remove(this);
            // The transform goes last: the others may still reach it while they go.
            for (int i = m_components.Count - 1; i >= 0; i--) m_components[i].OnDestroyed();
            base.OnDestroyed();
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.m_active = source.m_active;
            copy.layer = source.layer;
            copy.transform.CopyLocal(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_components.Skip(1))
            {
                // MemberwiseClone copies every field, private and non-serialized ones included, so
                // lists and arrays end up shared between original and copy. Unity's Instantiate
                // copies serialized data, so the copy gets its own lists.
                var clone = (Component)c.CloneShallow();
                if (clone is MonoBehaviour mb) mb.m_awoken = false;
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.m_children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            if (c == null || c is Transform) return;
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
                        f.SetValue(c, mapped);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void OnDestroyed()
        {
            if (m_destroyed) return;
            gameObject.m_components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable. Unity's enabled
        /// property sends them.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool m_awoken;

        /// <summary>Calls the named message method (public or not, on this type or a base) if it has one.</summary>
        internal void SendMessage(string method)
        {
            var key = (GetType(), method);
            if (!s_messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[key] = m;
            }
            try
            {
                m?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // The engine logs an exception thrown by a script and goes on with the frame.
                Debug.LogException(e.InnerException);
            }
        }

        internal bool Runs => !m_destroyed && enabled && gameObject.activeInHierarchy;

        internal override void OnDestroyed()
        {
            if (m_destroyed) return;
            SendMessage("OnDestroy");
            s_behaviours.Remove(this);
            base.OnDestroyed();
        }
    }

    public static class Debug
    {
        /// <summary>Errors from scripts go to the error output, as the engine's console shows them.</summary>
        public static void LogException(Exception e) => System.Console.Error.WriteLine(e);
    }

    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetAsLastSibling()
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
            if (newParent != null) gameObject.WakeUp();
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            Vector3 q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        internal virtual void CopyLocal(Transform source)
        {
            localPosition = source.localPosition;
            localRotation = source.localRotation;
            localScale = source.localScale;
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_previous = new HashSet<KeyCode>();
        private static Vector2 s_mouseDelta;

        /// <summary>Wheel notches turned this frame (positive = away from the user).</summary>
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_held.Contains(key) && !s_previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_held.Contains(key) && s_previous.Contains(key);

        /// <summary>"Mouse X" and "Mouse Y": the mouse motion of this frame.</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? s_mouseDelta.x : axisName == "Mouse Y" ? s_mouseDelta.y : 0f;

        internal static void NextFrame(IEnumerable<KeyCode> held, float wheel, Vector2 mouseDelta)
        {
            s_previous = s_held;
            s_held = new HashSet<KeyCode>(held);
            mouseScrollDelta = new Vector2(0f, wheel);
            s_mouseDelta = mouseDelta;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values that change only if code assigns them. Unity's Screen.width and
        /// height are read-only and report the current window or display size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Runs one frame of the player loop: time advances, the keys held this frame become the
        /// input, every running behaviour gets Update and then LateUpdate, and the main camera's
        /// onPreCull fires.
        /// </summary>
        public static void RunFrame(float deltaTime, IEnumerable<KeyCode> held, float wheelNotches, Vector2 mouseDelta)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Input.NextFrame(held, wheelNotches, mouseDelta);
            MonoBehaviour[] behaviours = MonoBehaviour.s_behaviours.ToArray();
            // Start and FixedUpdate are never sent here. Unity sends Start once to each behaviour
            // before its first Update.
            foreach (MonoBehaviour b in behaviours) if (b.Runs) b.SendMessage("Update");
            foreach (MonoBehaviour b in behaviours) if (b.Runs) b.SendMessage("LateUpdate");
            // Only the main camera gets onPreCull here. Unity invokes it for each camera before
            // that camera culls.
            Camera main = Camera.main;
            if (main != null) Camera.onPreCull?.Invoke(main);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as quitting the game does.</summary>
        public static void Quit()
        {
            // Only the message is sent here; nothing is torn down and the host loop goes on. A
            // built Unity player exits after OnApplicationQuit.
            foreach (MonoBehaviour b in MonoBehaviour.s_behaviours.ToArray()) if (!b.m_destroyed) b.SendMessage("OnApplicationQuit");
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>Nothing stores preferences in the stand-in, so every key reads its default.</summary>
        public static string GetString(string key, string defaultValue) => defaultValue;
    }
}
