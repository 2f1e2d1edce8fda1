// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform, ScriptableObject): a plain world of objects
// with Unity's lifecycle messages, null semantics and Instantiate. No rendering or physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name = "";
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public int GetInstanceID() => _id;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;

        public override int GetHashCode() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o._destroyed;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => World.Clone(original, parent, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => World.Clone(original, null, position);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => World.Clone(original, parent, position);

        public static void Destroy(Object obj) => Destroy(obj, 0);

        public static void Destroy(Object obj, float t)
        {
            if (obj) World.PendingDestroys.Add((obj, Time.time + t));
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            World.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroy = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _prefab;
        internal bool _dontDestroy;

        public string tag { get; set; } = "Untagged";

        public GameObject(string name = "GameObject", params Type[] components) : this(name, false)
        {
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
                AddComponent(type);
        }

        internal GameObject(string name, bool raw)
        {
            this.name = name;
            World.Objects.Add(this);
        }

        public Transform transform => (Transform)_components[0];

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            _activeSelf && !_prefab && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            World.Refresh(this);
        }

        public bool CompareTag(string value) => tag == value;

        internal T Attach<T>(T component) where T : Component
        {
            component._gameObject = this;
            _components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            var component = Attach((Component)Activator.CreateInstance(type, true));
            World.Refresh(this);
            return component;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => World.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<T>()).ToArray();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            World.Objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public void SendMessage(string methodName) => World.SendMessage(this, methodName, Array.Empty<object>());

        public void SendMessage(string methodName, object value) => World.SendMessage(this, methodName, new[] { value });
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }

        public bool CompareTag(string value) => _gameObject.CompareTag(value);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour) World.Refresh(gameObject);
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _onEnabled, _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { _owner = this, _routine = routine };
            World.Coroutines.Add(coroutine);
            World.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }

        internal void StopAllCoroutines()
        {
            foreach (var c in World.Coroutines.Where(c => c._owner == (object)this)) c._done = true;
        }
    }

    public class Transform : Component
    {
        [SerializeField] private Vector3 _localPosition;
        [SerializeField] private Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _localPosition;
            set => _localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays) position = world;
            World.Refresh(gameObject);
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        [SerializeField] private Vector2 _size = new Vector2(100, 100);

        public Rect rect => new Rect(-_size.x / 2, -_size.y / 2, _size.x, _size.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) _size.x = size;
            else _size.y = size;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>The object world: every GameObject, the running coroutines and the pending
    /// destroys, and the lifecycle rules that drive the messages.</summary>
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> PendingDestroys = new List<(Object, float)>();
        internal static int Frame;

        private static readonly Dictionary<(Type, string, Type), MethodInfo> Messages = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform._children.ToArray().SelectMany(c => Tree(c.gameObject)));

        /// <summary>Brings each behaviour of the hierarchy in line with its object's state: Awake at
        /// the first activation, then OnEnable or OnDisable when its live state changes.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var g in Tree(go))
            {
                foreach (var b in g._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b._destroyed) continue;
                    if (g.activeInHierarchy && !b._awoken)
                    {
                        b._awoken = true;
                        Send(b, "Awake");
                    }
                    var on = b.isActiveAndEnabled && b._awoken;
                    if (on == b._onEnabled) continue;
                    b._onEnabled = on;
                    if (!on && !g.activeInHierarchy) b.StopAllCoroutines();
                    Send(b, on ? "OnEnable" : "OnDisable");
                }
            }
        }

        private static MethodInfo FindMessage(Type type, string name, object[] args)
        {
            var key = (type, name, args.Length == 1 ? args[0]?.GetType() ?? typeof(object) : null);
            if (Messages.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                var methods = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name).ToArray();
                found = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length &&
                                                    (args.Length == 0 || m.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])))
                        ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            return Messages[key] = found;
        }

        internal static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var method = FindMessage(b.GetType(), name, args);
            if (method == null) return;
            try
            {
                method.Invoke(b, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                EngineHost.LogException(e.InnerException);
            }
        }

        internal static void SendMessage(GameObject go, string name, object[] args)
        {
            foreach (var b in go._components.OfType<MonoBehaviour>().ToArray())
                if (!b._destroyed && go.activeInHierarchy) Send(b, name, args);
        }

        internal static void Step(Coroutine c)
        {
            try
            {
                if (!c._routine.MoveNext())
                {
                    c._done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c._done = true;
                EngineHost.LogException(e);
                return;
            }
            c._wait = c._routine.Current;
            c._frame = Frame;
            c._until = c._wait is WaitForSeconds w ? Time._time + w._seconds
                : c._wait is WaitForSecondsRealtime r ? Time._time + r._seconds : 0;
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c._wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || c._frame >= Frame) return false;
            switch (c._wait)
            {
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    return Time._time + 1e-6 >= c._until;
                case Coroutine other:
                    return other._done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in Coroutines.ToArray())
                if (!c._done && Ready(c, endOfFrame)) Step(c);
            Coroutines.RemoveAll(c => c._done);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                // The object is deactivated first: every enabled behaviour of it is disabled before any is destroyed.
                foreach (var b in Tree(go).SelectMany(g => g._components).OfType<MonoBehaviour>().Where(b => b._onEnabled).ToArray())
                {
                    b._onEnabled = false;
                    Send(b, "OnDisable");
                }
                foreach (var child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go._components.ToArray()) DestroyNow(c);
                go.transform._parent?._children.Remove(go.transform);
                Objects.Remove(go);
            }
            else if (obj is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b._onEnabled)
                {
                    b._onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (b._awoken) Send(b, "OnDestroy");
            }
            if (obj is Component component && !(obj is Transform)) component.gameObject._components.Remove(component);
            obj._destroyed = true;
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            foreach (var g in Tree(source))
            {
                var c = new GameObject(g.name, true) { tag = g.tag, _activeSelf = g._activeSelf, _prefab = true };
                map[g] = c;
                foreach (var comp in g._components)
                    map[comp] = c.Attach((Component)Activator.CreateInstance(comp.GetType(), true));
            }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component comp) CopyFields(comp, pair.Value, map);
                else if (((GameObject)pair.Key).transform._parent is Transform p && map.TryGetValue(p, out var cp))
                    ((GameObject)pair.Value).transform.SetParent((Transform)cp, false);
            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            foreach (var g in map.Values.OfType<GameObject>()) g._prefab = false;
            Refresh(root);
            return (T)map[original];
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                default:
                    return value;
            }
        }
    }
}
