// Stand-in for the Unity engine's objects (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour): a live object is listed until it is destroyed, and a destroyed one equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static List<Object> _live = new List<Object>();
        internal static List<Object> _toDestroy = new List<Object>();
        internal bool _destroyed;

        public Object()
        {
            _live.Add(this);
        }

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            return (aNull || bNull) ? aNull == bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        // Destroyed at the end of the frame: OnDestroy first, then its children.
        public static void Destroy(Object obj)
        {
            _toDestroy.Add(obj);
        }
        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            (target is Component c ? c.gameObject : (GameObject)target)._keepOnLoad = true;
        }
        public static Object FindObjectOfType(Type type)
        {
            // Gives the first listed object of the type even when its GameObject is inactive;
            // Unity's FindObjectOfType skips inactive objects.
            return _live.FirstOrDefault(type.IsInstanceOfType);
        }
        public static Object[] FindObjectsOfTypeIncludingAssets(Type type)
        {
            return _live.Where(type.IsInstanceOfType).ToArray();
        }
        // Only a prefab that Resources.Load read is instantiated: each call builds a new copy.
        public static Object Instantiate(Object original)
        {
            return Prefab.Build(((GameObject)original)._prefab);
        }

        internal void Forget()
        {
            _destroyed = true;
            _live.Remove(this);
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                foreach (Component c in go._components.ToArray())
                    DestroyNow(c);
                foreach (Transform child in go.transform._children.ToArray())
                    DestroyNow(child.gameObject);
                go.transform._parent?._children.Remove(go.transform);
            }
            else if (obj is Component component)
            {
                component.Call("OnDestroy");
                component.gameObject._components.Remove(component);
            }
            obj.Forget();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal bool _keepOnLoad;
        internal string[] _prefab;
        bool _active = true;
        Transform _transform;

        public GameObject(string name)
        {
            this.name = name;
            _transform = (Transform)AddComponent(typeof(Transform), false);
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return _active; } }
        internal bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            // Only stores the flag: no OnEnable or OnDisable runs, unlike in Unity.
            _active = value;
        }
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T), true);
        }
        internal Component AddComponent(Type type, bool awake)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            _components.Add(c);
            // Awake runs at once even on an inactive GameObject; Unity waits until the object
            // becomes active.
            if (awake)
                c.Call("Awake");
            return c;
        }
        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault();
        }
        internal IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !_active)
                return Enumerable.Empty<T>();
            return _components.OfType<T>().Concat(transform._children.SelectMany(t => t.gameObject.InChildren<T>(includeInactive)));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return gameObject.InChildren<T>(includeInactive).ToArray();
        }
        // Runs a message such as Awake, Start, Update or OnDestroy when the script has it.
        internal object Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return m == null ? null : m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> _children = new List<Transform>();
        internal Transform _parent;
        public Vector3 localPosition;

        public Vector3 position
        {
            // Only parent positions add up: there is no rotation or scale, unlike Unity's
            // Transform.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }
        // A new parent keeps the world position, as in the engine.
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 world = position;
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
                position = world;
            }
        }
        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool _started;

        // Runs the named method's coroutine up to its first yield; `yield return null` resumes next frame.
        public void StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)Call(methodName);
            // Whatever the routine yields, it resumes next frame; Unity's waits, such as
            // WaitForSeconds, have no effect here.
            if (routine.MoveNext())
                EngineLoop._coroutines.Add((this, routine));
        }
    }
}
