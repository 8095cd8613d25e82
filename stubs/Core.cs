// Stand-in for UnityEngine's core: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour (messages, coroutines, Invoke), ScriptableObject, Time, Debug, Application,
// PlayerPrefs, Resources, ScreenCapture and the serialization attributes, with the frame loop
// (Engine) that runs scripts the way Unity's player loop does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Example")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Header, Tooltip and Range drop their arguments here, while Unity's attributes keep them as
    /// fields for the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    /// <summary>
    /// Only the one-type constructor exists here; Unity's RequireComponent also takes two or three
    /// types at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        [SerializeField] string m_Name = "";
        internal bool destroyed;
        internal bool destroyQueued;

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.m_Name : m_Name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.m_Name = value; else m_Name = value; }
        }

        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Copy of a non-scene object (asset) for Instantiate.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.destroyQueued = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Instantiate(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t > 0f) Engine.delayedDestroys.Add((obj, Time.time + t));
            else Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            go.transform.root.gameObject.keptOnLoad = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The instance is built with new and gets no Awake or OnEnable message, whereas Unity's
        /// CreateInstance sends both to it; the new() constraint is also stricter than Unity's,
        /// which needs only a ScriptableObject type.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool keptOnLoad;
        internal int order;
        /// <summary>
        /// tag is a plain field here, so any string can be set and CompareTag simply compares
        /// strings; Unity rejects a tag that is not defined in the project's tag list, both when
        /// setting it and in CompareTag.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.assetDepth > 0;
            order = ++Engine.sequence;
            AttachComponent(new Transform(), false);
            Engine.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !isAsset && activeSelfValue &&
            (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            bool after = activeInHierarchy;
            if (!before && after) Engine.Activate(this);
            else if (before && !after) Engine.Deactivate(this);
        }

        internal Component AttachComponent(Component c, bool runLifecycle)
        {
            c.gameObject = this;
            c.order = ++Engine.sequence;
            components.Add(c);
            Engine.components.Add(c);
            if (runLifecycle && activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            return AttachComponent(c, !Engine.Deferred);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is not null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) return default;
            var own = GetComponent<T>();
            if (own is not null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found is not null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy && !g.isAsset) return;
                list.AddRange(g.GetComponents<T>());
                foreach (var child in g.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.isAsset) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        /// <summary>Active scene objects only, by name.</summary>
        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(o => !o.destroyed && !o.destroyQueued && o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal int order;
        internal bool awoken, enabledCalled, started;

        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject is null || Engine.Deferred || !gameObject.activeInHierarchy || !awoken) return;
                if (value) Engine.EnableComponent(this);
                else Engine.DisableComponent(this);
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public sealed class Transform : Component
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            // World position composes only the parents' positions and rotations; Unity's also
            // applies each parent's scale, so under a scaled parent this getter and the setter
            // below give other values than Unity's.
            get => parentValue is null ? m_LocalPosition : parentValue.position + parentValue.rotation * m_LocalPosition;
            set => m_LocalPosition = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * (value - parentValue.position);
        }

        public Quaternion rotation
        {
            get => parentValue is null ? m_LocalRotation : parentValue.rotation * m_LocalRotation;
            set => m_LocalRotation = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root => parentValue is null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentValue)) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            if (newParent is not null) gameObject.keptOnLoad = false;
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(gameObject);
            else if (wasActive && !nowActive) Engine.Deactivate(gameObject);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        /// <summary>
        /// Only direct children whose name matches exactly are found here; Unity's Find also
        /// accepts a slash-separated path to reach deeper descendants.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal float yieldTime, yieldRealtime;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                co.done = true;
                return co;
            }
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void Invoke(string methodName, float time) =>
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = -1 });

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });

        /// <summary>
        /// Only the named form exists here; Unity also has a parameterless CancelInvoke that
        /// cancels every pending invoke on the behaviour.
        /// </summary>
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    public static class Time
    {
        public static float time => (float)Engine.scaledTime;
        /// <summary>
        /// Every frame lasts exactly 1/60 s, so deltaTime is that value times timeScale on every
        /// frame, inside FixedUpdate as well; Unity measures real frame time and returns
        /// fixedDeltaTime inside FixedUpdate. For example, timeScale 0.5 gives 1/120 s each frame.
        /// </summary>
        public static float deltaTime => Engine.FrameLength * timeScale;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => Engine.FrameLength;
        public static int frameCount => Engine.frame;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        internal static readonly List<string> lines = new List<string>();
        static void Write(string line)
        {
            lines.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception exception) => Write("Exception: " + (exception.InnerException ?? exception));
        /// <summary>
        /// Both draw calls do nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        internal static bool quitRequested;
        /// <summary>
        /// Only logs the address; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Opening URL: " + url);
        /// <summary>
        /// Quitting only logs once and sends OnApplicationQuit to active objects; frames keep
        /// running afterwards, whereas a Unity player shuts down and the Editor ignores Quit.
        /// </summary>
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Debug.Log("Application quit");
            foreach (var go in Engine.objects.ToList())
                if (go.activeInHierarchy) Engine.Send(go, "OnApplicationQuit", null);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and are cleared by Engine.Reset; Unity's PlayerPrefs persist
        /// between runs.
        /// </summary>
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>
        /// Load only finds an object previously placed in assets under that exact path; Unity loads
        /// from the project's Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var o) ? o as T : null;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// No file is written; Unity saves a PNG screenshot under that name.
        /// </summary>
        public static void CaptureScreenshot(string filename) => Debug.Log("Screenshot requested: " + filename + " (no renderer)");
    }

    /// <summary>The player loop: object registry, lifecycle, coroutines, Invoke, destruction and frames.</summary>
    internal static class Engine
    {
        public const float FrameLength = 1f / 60f;
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly List<Component> components = new List<Component>();
        public static readonly List<Component> pendingStart = new List<Component>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static readonly List<Invocation> invokes = new List<Invocation>();
        public static readonly List<Object> destroyQueue = new List<Object>();
        public static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();
        public static int sequence, frame, assetDepth, deferDepth;
        static bool inFrame;
        public static double scaledTime, unscaledTime;
        public static event Action AfterFrame;

        public static bool Deferred => deferDepth > 0;

        public class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            components.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            frame = 0;
            assetDepth = deferDepth = 0;
            scaledTime = unscaledTime = 0;
            Time.timeScale = 1f;
            Application.quitRequested = false;
            PlayerPrefs.values.Clear();
            Resources.assets.Clear();
            Debug.lines.Clear();
            Random.InitState(1);
            LayerMask.ResetNames();
        }

        // ---------------- messages ----------------

        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>All methods of that name on the type, most derived first, private ones included.</summary>
        public static MethodInfo[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t is not null && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsAbstract && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() && SameParameters(x, m)))
                        list.Add(m);
            return methodCache[(type, name)] = list.ToArray();
        }

        static bool SameParameters(MethodInfo a, MethodInfo b) =>
            a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        /// <summary>Calls a message on one component; a one-parameter form takes the argument, else the parameterless one.</summary>
        public static bool Call(Component c, string name, object arg = null)
        {
            var methods = Methods(c.GetType(), name);
            MethodInfo m = null;
            if (arg is not null) m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
            m ??= methods.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m is null) return false;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        public static void Send(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToList())
                if (!c.destroyed && c is MonoBehaviour) Call(c, name, arg);
        }

        // ---------------- lifecycle ----------------

        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        public static void Activate(GameObject go)
        {
            if (Deferred) return;
            foreach (var g in Hierarchy(go).ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && g.activeInHierarchy) ActivateComponent(c);
            }
        }

        public static void ActivateComponent(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Serialization.FillNulls(c);
                Call(c, "Awake");
            }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (c is not Behaviour b || b.enabled) EnableComponent(c);
        }

        public static void EnableComponent(Component c)
        {
            if (c.enabledCalled) return;
            c.enabledCalled = true;
            Call(c, "OnEnable");
            if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
        }

        public static void DisableComponent(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Call(c, "OnDisable");
        }

        public static void Deactivate(GameObject go)
        {
            foreach (var g in Hierarchy(go).ToList())
                foreach (var c in g.components.ToList())
                {
                    DisableComponent(c);
                    foreach (var co in coroutines) if (co.owner == c) co.done = true;
                }
        }

        public static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Hierarchy(go).ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                Call(c, "OnDisable");
            }
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
            pendingStart.Remove(c);
            invokes.RemoveAll(i => i.owner == c);
            foreach (var co in coroutines) if (co.owner == c) co.done = true;
        }

        // ---------------- instantiate ----------------

        public static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            deferDepth++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component from && pair.Value is Component to) Serialization.CopyFields(from, to, map);
            }
            finally { deferDepth--; }
            clone.name = source.name + "(Clone)";
            if (parent is not null) clone.transform.SetParentSilently(parent);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (!Deferred && clone.activeInHierarchy) Activate(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            clone.activeSelfValue = source.activeSelfValue;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.AttachComponent(copy, false);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParentSilently(clone.transform);
            }
            return clone;
        }

        /// <summary>Builds objects without lifecycle, then wakes the active ones in creation order.</summary>
        public static void BuildDeferred(Action build)
        {
            deferDepth++;
            int first = sequence;
            try { build(); }
            finally { deferDepth--; }
            if (Deferred) return;
            foreach (var go in objects.Where(o => o.order > first && !o.isAsset).OrderBy(o => o.order).ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && !c.awoken && go.activeInHierarchy) ActivateComponent(c);
            }
        }

        // ---------------- frame ----------------

        public static void Frame()
        {
            frame++;
            inFrame = true;
            float dt = FrameLength * Time.timeScale;
            scaledTime += dt;
            unscaledTime += FrameLength;

            RunStarts();
            if (dt > 0f)
            {
                // FixedUpdate and the physics step run exactly once per frame whenever timeScale
                // is above zero; Unity runs them on a separate fixed timestep, zero or several
                // times per frame.
                ForEachEnabled("FixedUpdate");
                Physics.Step(dt);
            }
            ForEachEnabled("Update");
            RunCoroutines();
            RunInvokes();
            ForEachEnabled("LateUpdate");
            foreach (var d in delayedDestroys.Where(d => d.time <= Time.time).ToList())
            {
                delayedDestroys.Remove(d);
                if (d.obj) QueueDestroy(d.obj);
            }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            AfterFrame?.Invoke();
            inFrame = false;
        }

        static void RunStarts()
        {
            var batch = pendingStart.ToList();
            pendingStart.Clear();
            foreach (var c in batch)
            {
                if (c.destroyed || c.started || !c.enabledCalled) continue;
                c.started = true;
                Call(c, "Start");
            }
        }

        static void ForEachEnabled(string message)
        {
            foreach (var c in components.ToList())
            {
                if (c.destroyed || !c.started || !c.enabledCalled) continue;
                if (Methods(c.GetType(), message).Length == 0) continue;
                Call(c, message);
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed) continue;
                if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        static bool Ready(Coroutine co)
        {
            if (frame <= co.yieldFrame) return false;
            switch (co.waitingOn)
            {
                case WaitForSeconds w: return Time.time >= co.yieldTime + w.seconds;
                case WaitForSecondsRealtime w: return Time.unscaledTime >= co.yieldRealtime + w.seconds;
                case WaitUntil w: return w.predicate();
                case Coroutine inner: return inner.done;
                case SceneManagement.AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine until its next yield that waits.</summary>
        public static void Step(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = y;
                // Host input between frames belongs to the coming frame, so its yields resume the one after.
                co.yieldFrame = inFrame ? frame : frame + 1;
                co.yieldTime = Time.time;
                co.yieldRealtime = Time.unscaledTime;
                if (y is WaitUntil wu && wu.predicate()) { co.waitingOn = null; continue; }
                return;
            }
            co.done = true;
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.OrderBy(i => i.due).ToList())
            {
                if (!invokes.Contains(inv) || inv.due > Time.time) continue;
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (inv.repeat > 0f) inv.due += inv.repeat;
                else invokes.Remove(inv);
                if (!Call(inv.owner, inv.method))
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }
    }

    static class TransformExtensions
    {
        /// <summary>Parenting during construction or cloning, keeping the local pose and with no lifecycle.</summary>
        internal static void SetParentSilently(this Transform t, Transform parent)
        {
            t.parentValue?.children.Remove(t);
            t.parentValue = parent;
            parent.children.Add(t);
            t.gameObject.keptOnLoad = false;
        }
    }

    /// <summary>What Unity's serializer does for the scripts: copies serialized fields for
    /// Instantiate and never leaves a serialized string, array, list or [Serializable] class null.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t is not null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() is null) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
            return t.IsSerializable;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Copy(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            object result = t.IsValueType ? value : New(t);
            foreach (var f in SerializedFields(t)) f.SetValue(result, Copy(f.GetValue(value), map));
            return result;
        }

        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        public static void FillNulls(object target, int depth = 0)
        {
            // Nesting is filled to at most eight levels here, while Unity's serializer stops at a
            // depth limit of ten.
            if (target is null || depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum) continue;
                object v = f.GetValue(target);
                if (v is null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else v = New(t);
                }
                if (v is IList list)
                {
                    Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i];
                        if (item is null && element == typeof(string)) item = "";
                        else if (item is null && !typeof(Object).IsAssignableFrom(element) && !element.IsAbstract && !element.IsInterface) item = New(element);
                        if (item is null || item is Object || item is string || item.GetType().IsPrimitive || item.GetType().IsEnum) { list[i] = item; continue; }
                        FillNulls(item, depth + 1);
                        list[i] = item;
                    }
                }
                else if (v is not string) FillNulls(v, depth + 1);
                f.SetValue(target, v);
            }
        }
    }
}
