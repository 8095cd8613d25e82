// Stand-in for Unity's Input System (UnityEngine.InputSystem, .UI, .Utilities): devices and their
// controls, binding paths, actions, action maps and assets with control schemes, binding masks and
// overrides, interactive rebinding, PlayerInput (Send Messages) and PlayerInputManager, and the UI
// input module. Devices are fed by the host; nothing reads real hardware.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array; }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; protected set; }
        public InputDevice device { get; protected set; }
        public string path => "/" + device.name + "/" + name;
        internal bool isButton;
        internal float buttonValue;
        internal Vector2 vectorValue;

        internal InputControl() { }
        internal InputControl(InputDevice device, string name, bool isButton)
        {
            this.device = device;
            this.name = name;
            this.isButton = isButton;
        }

        internal float Magnitude => isButton ? buttonValue : vectorValue.magnitude;
        internal object Value => isButton ? buttonValue : (object)vectorValue;
        public override string ToString() => path;
    }

    public class InputDevice : InputControl
    {
        readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        public string layout { get; }
        public bool added { get; internal set; }
        public string displayName { get; }

        internal InputDevice(string layout, string displayName)
        {
            this.layout = layout;
            name = layout;
            device = this;
            this.displayName = displayName;
        }

        /// <summary>Controls exist on first use; sticks, the dpad and the pointer position carry a vector.</summary>
        internal InputControl Control(string controlName)
        {
            if (!controls.TryGetValue(controlName, out var c))
            {
                string n = controlName.ToLowerInvariant();
                bool vector = n.EndsWith("stick") || n == "dpad" || n == "position" || n == "delta";
                controls[controlName] = c = new InputControl(this, controlName, !vector);
            }
            return c;
        }

        internal IEnumerable<InputControl> allControls => controls.Values;
    }

    public class Keyboard : InputDevice
    {
        internal Keyboard(string displayName) : base("Keyboard", displayName) { }
        public static Keyboard current { get; internal set; }
    }

    public class Gamepad : InputDevice
    {
        internal Gamepad(string displayName) : base("Gamepad", displayName) { }
        public static Gamepad current { get; internal set; }
    }

    public class Mouse : InputDevice
    {
        internal Mouse(string displayName) : base("Mouse", displayName) { }
        public static Mouse current { get; internal set; }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 2 }

        internal static string Humanize(string controlName)
        {
            if (string.IsNullOrEmpty(controlName)) return "";
            if (controlName == "<button>") return "Any Button";
            var sb = new System.Text.StringBuilder();
            foreach (char ch in controlName)
            {
                if (ch == '/') { sb.Append(' '); continue; }
                if (char.IsUpper(ch) && sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
                if (char.IsDigit(ch) && sb.Length > 0 && !char.IsDigit(sb[sb.Length - 1]) && sb[sb.Length - 1] != ' ') sb.Append(' ');
                sb.Append(sb.Length == 0 || sb[sb.Length - 1] == ' ' ? char.ToUpperInvariant(ch) : ch);
            }
            return sb.ToString();
        }

        static (string device, string control) Split(string path)
        {
            path = path ?? "";
            if (path.StartsWith("/")) path = path.Substring(1);
            int slash = path.IndexOf('/');
            return slash < 0 ? (path, "") : (path.Substring(0, slash), path.Substring(slash + 1));
        }

        /// <summary>
        /// The options argument is ignored and the device part is always dropped, so
        /// "/Keyboard/space" gives "Space". Unity omits the device only with OmitDevice and
        /// otherwise adds it in brackets.
        /// </summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            return Humanize(Split(path).control);
        }

        /// <summary>Device part: &lt;Layout&gt;, a device name, or *; control part: a name or &lt;button&gt;.</summary>
        public static bool Matches(string path, InputControl control)
        {
            var (device, part) = Split(path);
            if (part.Length == 0) return false;
            bool deviceOk = device == "*" ||
                (device.StartsWith("<") ? string.Equals(device.Trim('<', '>'), control.device.layout, StringComparison.OrdinalIgnoreCase)
                                        : string.Equals(device, control.device.name, StringComparison.OrdinalIgnoreCase));
            if (!deviceOk) return false;
            return part == "<button>" ? control.isButton : string.Equals(part, control.name, StringComparison.OrdinalIgnoreCase);
        }
    }

    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;

        public InputBinding(string path, string action = null, string groups = null)
        {
            this = default;
            this.path = path;
            this.action = action;
            this.groups = groups;
        }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        public string ToDisplayString() => InputControlPath.ToHumanReadableString(effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

        /// <summary>True when every field the mask sets agrees with this binding; groups match on any shared group.</summary>
        public bool Matches(InputBinding mask)
        {
            if (mask.groups != null)
            {
                var own = (groups ?? "").Split(';');
                if (!mask.groups.Split(';').Any(g => own.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            }
            if (mask.path != null && !string.Equals(mask.path, path, StringComparison.OrdinalIgnoreCase)) return false;
            if (mask.action != null && !string.Equals(mask.action, action, StringComparison.OrdinalIgnoreCase)) return false;
            if (mask.name != null && !string.Equals(mask.name, name, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }
    }

    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) { this.value = value; }
        public T Get<T>() => InputAction.Convert<T>(value);
    }

    [Serializable]
    public class InputAction : IDisposable
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputControl control { get; internal set; }
            internal object value;
            public TValue ReadValue<TValue>() => Convert<TValue>(value);
        }

        [SerializeField] internal string m_Name = "";
        [SerializeField] internal InputActionType m_Type;
        internal List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap map;
        bool isEnabled;
        object currentValue;
        int performedFrame = -1;
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// The interactions, processors and expectedControlType arguments are ignored in this stub,
        /// while Unity applies them to the action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name ?? "";
            m_Type = type;
            if (binding != null) m_Bindings.Add(new InputBinding(binding, m_Name));
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public bool enabled => isEnabled;
        public ReadOnlyArray<InputBinding> bindings => m_Bindings.ToArray();

        public void Enable()
        {
            if (isEnabled) return;
            isEnabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!isEnabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                Fire(canceled, InputActionPhase.Canceled, activeControl, Zero());
            isEnabled = false;
            phase = InputActionPhase.Disabled;
            currentValue = null;
            InputSystem.enabledActions.Remove(this);
        }

        public void Dispose() => Disable();

        public bool IsPressed() => isEnabled && Magnitude(currentValue) >= 0.5f;
        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;

        /// <summary>
        /// A value that cannot be turned into TValue gives default here. Unity's ReadValue throws
        /// InvalidOperationException when the requested type does not match the control's value
        /// type.
        /// </summary>
        internal static TValue Convert<TValue>(object value)
        {
            if (value is TValue t) return t;
            if (typeof(TValue) == typeof(float) && value is Vector2 v) return (TValue)(object)v.magnitude;
            if (typeof(TValue) == typeof(bool)) return (TValue)(object)(Magnitude(value) >= 0.5f);
            return default;
        }

        static float Magnitude(object v) => v is float f ? f : v is Vector2 vec ? vec.magnitude : 0f;
        object Zero() => ExpectsVector ? Vector2.zero : (object)0f;
        bool ExpectsVector => m_Bindings.Any(b => b.isComposite) || m_Bindings.Any(b => !b.isPartOfComposite && b.effectivePath != null && IsVectorPath(b.effectivePath));
        static bool IsVectorPath(string p) { var n = p.ToLowerInvariant(); return n.EndsWith("stick") || n.EndsWith("/dpad") || n.EndsWith("/position") || n.EndsWith("/delta"); }

        /// <summary>Bindings this action listens to: those in its asset's binding mask.</summary>
        internal bool InMask(InputBinding b)
        {
            var mask = map?.asset?.bindingMask;
            return mask is null || b.isComposite || b.Matches(mask.Value);
        }

        internal bool Hears(InputDevice device)
        {
            if (!device.added) return false;
            var devices = map?.asset?.devices;
            return devices is null || devices.Value.Any(d => ReferenceEquals(d, device));
        }

        /// <summary>The strongest value among the action's bindings, composites built from their parts.</summary>
        object Evaluate()
        {
            object best = null;
            float bestMag = -1f;
            var heard = InputSystem.devices.Where(Hears).ToList();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                object value;
                if (b.isComposite)
                {
                    var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                    for (int j = i + 1; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
                    {
                        var part = m_Bindings[j];
                        if (!InMask(part)) continue;
                        float v = heard.SelectMany(d => d.allControls).Where(c => c.isButton && InputControlPath.Matches(part.effectivePath, c)).Select(c => c.buttonValue).DefaultIfEmpty(0f).Max();
                        parts[part.name] = Math.Max(parts.TryGetValue(part.name, out var old) ? old : 0f, v);
                    }
                    float Get(string n) => parts.TryGetValue(n, out var v) ? v : 0f;
                    value = new Vector2(Get("right") - Get("left"), Get("up") - Get("down")).normalized;
                }
                else
                {
                    if (!InMask(b)) continue;
                    var control = heard.SelectMany(d => d.allControls).Where(c => InputControlPath.Matches(b.effectivePath, c)).OrderByDescending(c => c.Magnitude).FirstOrDefault();
                    if (control is null) continue;
                    value = control.Value;
                }
                float mag = Magnitude(value);
                if (mag > bestMag) { bestMag = mag; best = value; }
            }
            return best ?? Zero();
        }

        internal bool Listens(InputControl control)
        {
            if (!Hears(control.device)) return false;
            return m_Bindings.Any(b => !b.isComposite && InMask(b) && InputControlPath.Matches(b.effectivePath, control));
        }

        /// <summary>Started and performed when actuated, performed again when a value changes, canceled when released.</summary>
        internal void Process(InputControl control)
        {
            if (!isEnabled || !Listens(control)) return;
            object value = Evaluate();
            float mag = Magnitude(value);
            bool wasActive = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            object old = currentValue;
            currentValue = value;
            activeControl = control;
            bool actuated = m_Type == InputActionType.Button ? mag >= 0.5f : mag > 0.0001f;
            if (actuated && !wasActive)
            {
                Fire(started, InputActionPhase.Started, control, value);
                performedFrame = InputSystem.EventFrame;
                Fire(performed, InputActionPhase.Performed, control, value);
            }
            else if (actuated && m_Type != InputActionType.Button && !Equals(old, value))
            {
                performedFrame = InputSystem.EventFrame;
                Fire(performed, InputActionPhase.Performed, control, value);
            }
            else if (!actuated && wasActive)
            {
                Fire(canceled, InputActionPhase.Canceled, control, value);
                phase = InputActionPhase.Waiting;
            }
        }

        void Fire(Action<CallbackContext> callbacks, InputActionPhase newPhase, InputControl control, object value)
        {
            phase = newPhase;
            var ctx = new CallbackContext { action = this, control = control, value = value };
            if (callbacks is null) return;
            foreach (Action<CallbackContext> cb in callbacks.GetInvocationList())
            {
                try { cb(ctx); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ----- setup and rebinding, as Unity's InputActionSetupExtensions and InputActionRebindingExtensions -----

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null) =>
            m_Bindings.Add(new InputBinding(path, m_Name, groups));

        /// <summary>
        /// The interactions and processors are ignored here, and the composite's name is stored as
        /// its path. Parts added through With get lowercased names, so Evaluate finds them as "up",
        /// "down", "left" and "right".
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            m_Bindings.Add(new InputBinding { name = composite, path = composite, action = m_Name, isComposite = true });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.m_Bindings.Add(new InputBinding(binding, action.m_Name, groups) { name = name.ToLowerInvariant(), isPartOfComposite = true });
                return this;
            }
        }

        public int GetBindingIndex(InputBinding bindingMask)
        {
            for (int i = 0; i < m_Bindings.Count; i++)
                if (m_Bindings[i].Matches(bindingMask)) return i;
            return -1;
        }

        /// <summary>
        /// For a composite binding this gives an empty string, because the composite's path has no
        /// control part after a slash. Unity instead joins the display strings of the composite's
        /// parts.
        /// </summary>
        public string GetBindingDisplayString(InputBinding bindingMask)
        {
            int i = GetBindingIndex(bindingMask);
            return i < 0 ? "" : m_Bindings[i].ToDisplayString();
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = m_Bindings[bindingIndex];
            b.overridePath = path;
            m_Bindings[bindingIndex] = b;
        }

        public RebindingOperation PerformInteractiveRebinding(int bindingIndex = -1) => new RebindingOperation(this, bindingIndex);

        /// <summary>Waits for the next control actuated and makes it the binding's override.</summary>
        public class RebindingOperation : IDisposable
        {
            readonly List<string> matchPaths = new List<string>();
            readonly List<string> excluded = new List<string>();
            Action<RebindingOperation> onComplete;
            readonly int bindingIndex;
            public InputAction action { get; }

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path) { matchPaths.Add(path); return this; }
            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }

            public RebindingOperation Start()
            {
                if (action.enabled) throw new InvalidOperationException("Cannot rebind action '" + action.name + "' while it is enabled");
                InputSystem.rebinds.Add(this);
                return this;
            }

            public void Cancel() => InputSystem.rebinds.Remove(this);
            public void Dispose() => Cancel();

            static bool PathMatchesDevice(string p, InputControl c) =>
                InputControlPath.Matches(p.Contains("/") && !p.EndsWith("/") ? p : p.TrimEnd('/') + "/" + c.name, c);

            internal bool Offer(InputControl control)
            {
                if (control.Magnitude < 0.5f) return false;
                if (matchPaths.Count > 0 && !matchPaths.Any(p => PathMatchesDevice(p, control))) return false;
                if (excluded.Any(p => PathMatchesDevice(p, control))) return false;
                InputSystem.rebinds.Remove(this);
                if (bindingIndex >= 0) action.ApplyBindingOverride(bindingIndex, control.path);
                onComplete?.Invoke(this);
                return true;
            }
        }
    }

    [Serializable]
    public class InputActionMap
    {
        [SerializeField] internal string m_Name = "";
        internal List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset asset;

        public InputActionMap(string name) { m_Name = name; }

        public string name => m_Name;

        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            var a = m_Actions.FirstOrDefault(x => string.Equals(x.name, actionName, StringComparison.OrdinalIgnoreCase));
            if (a is null && throwIfNotFound) throw new ArgumentException("No action '" + actionName + "' in map '" + m_Name + "'");
            return a;
        }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var a = new InputAction(name, type, binding) { map = this };
            m_Actions.Add(a);
            return a;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
    }

    public struct InputControlScheme
    {
        public string name { get; internal set; }
        internal List<string> requiredDevices;
        /// <summary>
        /// Only the layout names of required devices are compared here. Unity matches full control
        /// paths and also counts a scheme's optional devices.
        /// </summary>
        public bool SupportsDevice(InputDevice device) =>
            requiredDevices != null && requiredDevices.Any(p => string.Equals(p.Trim('<', '>'), device.layout, StringComparison.OrdinalIgnoreCase));

        public struct ControlSchemeSyntax
        {
            readonly InputActionAsset asset;
            readonly int index;
            internal ControlSchemeSyntax(InputActionAsset asset, int index) { this.asset = asset; this.index = index; }
            public ControlSchemeSyntax WithRequiredDevice(string controlPath)
            {
                asset.m_Schemes[index].requiredDevices.Add(controlPath);
                return this;
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal List<InputActionMap> m_Maps = new List<InputActionMap>();
        internal InputControlScheme[] m_Schemes = new InputControlScheme[0];

        public ReadOnlyArray<InputControlScheme> controlSchemes => m_Schemes;
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public InputBinding? bindingMask { get; set; }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            m_Maps.Add(map);
            return map;
        }

        public InputControlScheme.ControlSchemeSyntax AddControlScheme(string name)
        {
            m_Schemes = m_Schemes.Append(new InputControlScheme { name = name, requiredDevices = new List<string>() }).ToArray();
            return new InputControlScheme.ControlSchemeSyntax(this, m_Schemes.Length - 1);
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Maps are found by name only in this stub, while Unity also accepts a map's id.
            var m = m_Maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m is null && throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "' in '" + name + "'");
            return m;
        }

        /// <summary>"Action" searches every map; "Map/Action" that map only.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are looked up here. An action id, which Unity also accepts, finds nothing
            // and gives null, or throws when throwIfNotFound is set.
            int slash = actionNameOrId.IndexOf('/');
            InputAction a = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x is not null);
            if (a is null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'");
            return a;
        }

        public void Disable() { foreach (var m in m_Maps) m.Disable(); }

        /// <summary>A copy has the same maps, actions, bindings and schemes; overrides, devices and mask stay behind.</summary>
        internal override Object CloneObject()
        {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name;
            copy.m_Schemes = m_Schemes.Select(s => new InputControlScheme { name = s.name, requiredDevices = s.requiredDevices.ToList() }).ToArray();
            foreach (var m in m_Maps)
            {
                var map = copy.AddActionMap(m.name);
                foreach (var a in m.m_Actions)
                {
                    var action = map.AddAction(a.name, a.type);
                    action.m_Bindings.AddRange(a.m_Bindings.Select(b => { b.overridePath = null; return b; }));
                }
            }
            return copy;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    /// <summary>The device registry and event routing the host feeds.</summary>
    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputAction.RebindingOperation> rebinds = new List<InputAction.RebindingOperation>();

        /// <summary>Input reaches the scripts before the next frame's Update, so "this frame" is that one.</summary>
        internal static int EventFrame => Time.frameCount + 1;

        internal static void Reset()
        {
            foreach (var a in enabledActions.ToList()) a.Disable();
            devices.Clear();
            rebinds.Clear();
            Keyboard.current = null;
            Gamepad.current = null;
            Mouse.current = null;
        }

        internal static void AddDevice(InputDevice device)
        {
            if (device.added) return;
            device.added = true;
            devices.Add(device);
            if (device is Keyboard k) Keyboard.current = k;
            if (device is Gamepad g) Gamepad.current = g;
            if (device is Mouse m) Mouse.current = m;
            foreach (var player in PlayerInput.all.ToList()) player.DeviceAdded(device);
        }

        internal static void RemoveDevice(InputDevice device)
        {
            if (!device.added) return;
            foreach (var c in device.allControls.ToList())
                if (c.Magnitude > 0f) Change(c, 0f, Vector2.zero);
            device.added = false;
            devices.Remove(device);
            if (device == Keyboard.current) Keyboard.current = devices.OfType<Keyboard>().LastOrDefault();
            if (device == Gamepad.current) Gamepad.current = devices.OfType<Gamepad>().LastOrDefault();
            if (device == Mouse.current) Mouse.current = devices.OfType<Mouse>().LastOrDefault();
            foreach (var player in PlayerInput.all.ToList()) player.DeviceRemoved(device);
        }

        internal static void Change(InputControl control, float button, Vector2 vector)
        {
            if (!control.device.added) return;
            control.buttonValue = button;
            control.vectorValue = vector;
            rebinds.FirstOrDefault()?.Offer(control);
            foreach (var action in enabledActions.ToList()) action.Process(control);
        }
    }

    /// <summary>One player: its own copy of the actions, paired devices and control scheme; sends
    /// "On" + action name to its object's scripts.</summary>
    public class PlayerInput : MonoBehaviour
    {
        internal static readonly List<PlayerInput> all = new List<PlayerInput>();
        static int pendingIndex = -1;
        static string pendingScheme;
        static InputDevice[] pendingDevices;

        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultControlScheme;
        [SerializeField] string m_DefaultActionMap = "Player";
        [SerializeField] InputSystemUIInputModule m_UIInputModule;

        readonly List<InputDevice> paired = new List<InputDevice>();
        readonly List<InputDevice> lost = new List<InputDevice>();
        int index = -1;
        bool initialized;

        public int playerIndex => index;
        public string currentControlScheme { get; private set; }
        public ReadOnlyArray<InputDevice> devices => paired.ToArray();
        public bool hasMissingRequiredDevices => lost.Count > 0;
        public InputSystemUIInputModule uiInputModule { get => m_UIInputModule; set => m_UIInputModule = value; }
        public string defaultControlScheme { get => m_DefaultControlScheme; set => m_DefaultControlScheme = value; }

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (ReferenceEquals(value, m_Actions)) return;
                bool wasInitialized = initialized;
                if (wasInitialized) UninitializeActions();
                m_Actions = value;
                if (wasInitialized) InitializeActions();
            }
        }

        public static PlayerInput GetPlayerByIndex(int playerIndex) => all.FirstOrDefault(p => p.index == playerIndex);

        public static PlayerInput Instantiate(GameObject prefab, int playerIndex = -1, string controlScheme = null, int splitScreenIndex = -1, InputDevice pairWithDevice = null) =>
            Instantiate(prefab, playerIndex, controlScheme, splitScreenIndex, pairWithDevice is null ? null : new[] { pairWithDevice });

        /// <summary>
        /// The splitScreenIndex argument is passed along but never used in this stub, while Unity
        /// uses it for split-screen placement.
        /// </summary>
        public static PlayerInput Instantiate(GameObject prefab, int playerIndex = -1, string controlScheme = null, int splitScreenIndex = -1, params InputDevice[] pairWithDevices)
        {
            if (playerIndex >= 0 && GetPlayerByIndex(playerIndex) is not null)
            {
                Debug.LogError("Player index #" + playerIndex + " is already taken by player " + GetPlayerByIndex(playerIndex));
                return null;
            }
            pendingIndex = playerIndex;
            pendingScheme = controlScheme;
            pendingDevices = pairWithDevices;
            try
            {
                return Object.Instantiate(prefab).GetComponentInChildren<PlayerInput>();
            }
            finally
            {
                pendingIndex = -1;
                pendingScheme = null;
                pendingDevices = null;
            }
        }

        void OnEnable()
        {
            index = pendingIndex >= 0 ? pendingIndex : Enumerable.Range(0, 64).First(i => GetPlayerByIndex(i) is null);
            string scheme = pendingScheme ?? m_DefaultControlScheme;
            var requested = pendingDevices?.Where(d => d is not null).ToList();
            pendingIndex = -1;
            pendingScheme = null;
            pendingDevices = null;
            all.Add(this);
            paired.Clear();
            lost.Clear();
            if (m_Actions is not null)
            {
                var schemes = m_Actions.controlSchemes;
                if (requested is null || requested.Count == 0)
                {
                    if (string.IsNullOrEmpty(scheme))
                        scheme = schemes.FirstOrDefault(s => InputSystem.devices.Any(d => s.SupportsDevice(d))).name;
                    var fit = schemes.FirstOrDefault(s => s.name == scheme);
                    // With no devices requested, at most one device the scheme supports gets
                    // paired. For a keyboard-and-mouse scheme that means only the first of those
                    // devices in the registry, whereas Unity pairs a device for each device the
                    // scheme requires.
                    requested = InputSystem.devices.Where(d => fit.name != null && fit.SupportsDevice(d)).Take(1).ToList();
                }
                else if (string.IsNullOrEmpty(scheme))
                    scheme = schemes.FirstOrDefault(s => requested.Any(d => s.SupportsDevice(d))).name;
            }
            currentControlScheme = scheme;
            paired.AddRange(requested ?? new List<InputDevice>());
            InitializeActions();
            PlayerInputManager.instance?.NotifyPlayerJoined(this);
        }

        void OnDisable()
        {
            UninitializeActions();
            all.Remove(this);
            PlayerInputManager.instance?.NotifyPlayerLeft(this);
        }

        void InitializeActions()
        {
            initialized = true;
            if (m_Actions is null) return;
            if (all.Any(p => p != this && ReferenceEquals(p.m_Actions, m_Actions)))
                m_Actions = Object.Instantiate(m_Actions);
            ApplyUser();
            foreach (var map in m_Actions.m_Maps)
                foreach (var a in map.m_Actions)
                {
                    a.performed += OnActionPerformed;
                    a.canceled += OnActionCanceled;
                }
            (m_Actions.FindActionMap(m_DefaultActionMap) ?? m_Actions.m_Maps.FirstOrDefault())?.Enable();
        }

        void UninitializeActions()
        {
            initialized = false;
            if (m_Actions is null) return;
            foreach (var map in m_Actions.m_Maps)
                foreach (var a in map.m_Actions)
                {
                    a.performed -= OnActionPerformed;
                    a.canceled -= OnActionCanceled;
                }
            m_Actions.Disable();
        }

        void ApplyUser()
        {
            if (m_Actions is null) return;
            m_Actions.devices = paired.ToArray();
            m_Actions.bindingMask = string.IsNullOrEmpty(currentControlScheme) ? (InputBinding?)null : InputBinding.MaskByGroup(currentControlScheme);
        }

        void OnActionPerformed(InputAction.CallbackContext ctx) => SendAction(ctx);
        void OnActionCanceled(InputAction.CallbackContext ctx)
        {
            if (ctx.action.type != InputActionType.Button) SendAction(ctx);
        }

        void SendAction(InputAction.CallbackContext ctx)
        {
            if (destroyed || !isActiveAndEnabled) return;
            // Only the Send Messages behaviour is imitated here. Unity's other notification
            // behaviours, which raise Unity events or C# events, have no counterpart in this stub.
            Engine.Send(gameObject, "On" + ctx.action.name, new InputValue(ctx.ReadValue<object>()));
        }

        public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (devices.Any(d => d is null || !d.added)) throw new InvalidOperationException("Cannot pair a device that is not connected");
            currentControlScheme = controlScheme;
            paired.Clear();
            paired.AddRange(devices);
            lost.Clear();
            ApplyUser();
            Engine.Send(gameObject, "OnControlsChanged", this);
        }

        internal void DeviceRemoved(InputDevice device)
        {
            if (!paired.Remove(device)) return;
            lost.Add(device);
            ApplyUser();
            Engine.Send(gameObject, "OnDeviceLost", this);
            Engine.Send(gameObject, "OnControlsChanged", this);
        }

        internal void DeviceAdded(InputDevice device)
        {
            if (!lost.Remove(device)) return;
            paired.Add(device);
            ApplyUser();
            Engine.Send(gameObject, "OnDeviceRegained", this);
            Engine.Send(gameObject, "OnControlsChanged", this);
        }
    }

    public class PlayerInputManager : MonoBehaviour
    {
        [Serializable] public class PlayerJoinedEvent : UnityEvent<PlayerInput> { }
        [Serializable] public class PlayerLeftEvent : UnityEvent<PlayerInput> { }

        public static PlayerInputManager instance { get; private set; }

        [SerializeField] GameObject m_PlayerPrefab;
        [SerializeField] int m_MaxPlayerCount = -1;
        [SerializeField] PlayerJoinedEvent m_PlayerJoinedEvent = new PlayerJoinedEvent();
        [SerializeField] PlayerLeftEvent m_PlayerLeftEvent = new PlayerLeftEvent();

        public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
        public int maxPlayerCount { get => m_MaxPlayerCount; set => m_MaxPlayerCount = value; }
        public int playerCount => PlayerInput.all.Count;
        public PlayerJoinedEvent playerJoinedEvent => m_PlayerJoinedEvent;
        public PlayerLeftEvent playerLeftEvent => m_PlayerLeftEvent;

        void OnEnable()
        {
            if (instance == null) instance = this;
        }

        void OnDisable()
        {
            if (instance == this) instance = null;
        }

        /// <summary>
        /// Both bodies are empty in this stub, so joining is never switched on or off. Unity makes
        /// the manager listen to its join action, but here players join only through JoinPlayer or
        /// JoinPlayerFromActionIfNotAlreadyJoined.
        /// </summary>
        public void EnableJoining() { }
        public void DisableJoining() { }

        bool CanJoin()
        {
            if (m_PlayerPrefab is null)
            {
                Debug.LogError("playerPrefab must be set in order to be able to join new players");
                return false;
            }
            if (m_MaxPlayerCount >= 0 && playerCount >= m_MaxPlayerCount)
            {
                Debug.LogError("Have reached maximum player count of " + m_MaxPlayerCount);
                return false;
            }
            return true;
        }

        public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, params InputDevice[] pairWithDevices)
        {
            if (!CanJoin()) return null;
            return PlayerInput.Instantiate(m_PlayerPrefab, playerIndex, controlScheme, splitScreenIndex, pairWithDevices);
        }

        /// <summary>Joins with the pressed device and the first control scheme that fits it, unless a player has that device.</summary>
        public void JoinPlayerFromActionIfNotAlreadyJoined(InputAction.CallbackContext context)
        {
            // Whether joining is enabled is not checked here, unlike Unity's manager, which joins
            // only while joining is enabled.
            var device = context.control?.device;
            if (device is null || PlayerInput.all.Any(p => p.devices.Contains(device))) return;
            if (!CanJoin()) return;
            PlayerInput.Instantiate(m_PlayerPrefab, pairWithDevice: device);
        }

        internal void NotifyPlayerJoined(PlayerInput player) => m_PlayerJoinedEvent.Invoke(player);
        internal void NotifyPlayerLeft(PlayerInput player) => m_PlayerLeftEvent.Invoke(player);
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module: holds the UI actions (move, point) of an actions asset and enables them.</summary>
    public class InputSystemUIInputModule : EventSystems.UIBehaviour
    {
        [SerializeField] InputActionAsset m_ActionsAsset;
        InputActionReference m_Move, m_Point;

        public InputActionReference move => m_Move ??= InputActionReference.Create(m_ActionsAsset?.FindAction("UI/Move"));
        public InputActionReference point => m_Point ??= InputActionReference.Create(m_ActionsAsset?.FindAction("UI/Point"));

        public InputActionAsset actionsAsset
        {
            get => m_ActionsAsset;
            set
            {
                m_ActionsAsset = value;
                m_Move = m_Point = null;
                if (isActiveAndEnabled) EnableActions();
            }
        }

        void OnEnable() => EnableActions();

        /// <summary>
        /// The move and point actions are only enabled in this stub. Unlike Unity's module, it
        /// turns no input into pointer, navigation or click events for the event system.
        /// </summary>
        void EnableActions()
        {
            move.action?.Enable();
            point.action?.Enable();
        }
    }

    public class MultiplayerEventSystem : EventSystems.EventSystem { }
}
