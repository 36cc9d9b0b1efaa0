// Stand-in for the Unity engine's object model: objects, components, behaviours and transforms.
// Only what the mod calls, plus what the host needs to build a world.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        public string name;

        /// <summary>False for null and for destroyed objects, as in Unity.</summary>
        public static implicit operator bool(Object o) => o is not null && !o._destroyed;

        /// <summary>A copy with the active state of the original: a prefab's copy does not wake.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var clone = Clone(original);
            clone.SetActive(original.activeSelf);
            return clone;
        }

        /// <summary>Clones, places and wakes the copy.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = Clone(original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(true);
            return clone;
        }

        // An inactive copy of the object and its components' fields.
        static GameObject Clone(GameObject original)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.SetActive(false);
            foreach (var c in original._components.Where(c => c is not Transform))
            {
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = clone;
                if (copy is MonoBehaviour b) b.Reset();
                clone._components.Add(copy);
            }
            return clone;
        }

        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var c in go._components.ToArray()) Destroy(c);
                Engine.Objects.Remove(go);
            }
            else if (o is Component c)
            {
                c.gameObject._components.Remove(c);
                if (c is MonoBehaviour b && b._awake)
                {
                    Engine.Live.Remove(b);
                    Engine.Send(b, "OnDestroy");
                }
            }
            o._destroyed = true;
        }

        public static void DestroyImmediate(Object o) => Destroy(o);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Components added to an active object wake at once; on an inactive one (a prefab) they don't.</summary>
        public Component AddComponent(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            c.gameObject = this;
            _components.Add(c);
            if (activeSelf && c is MonoBehaviour b) b.Wake();
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) foreach (var b in _components.OfType<MonoBehaviour>().ToArray()) b.Wake();
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;

        public GameObject gameObject
        {
            get => _gameObject;
            internal set { _gameObject = value; name = value.name; }
        }

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>Position and rotation; a child keeps its local place under its parent as the parent moves.</summary>
    public class Transform : Component
    {
        Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => _parent ? _parent.position + _parent.rotation * localPosition : localPosition;
            set => localPosition = _parent ? Quaternion.Inverse(_parent.rotation) * (value - _parent.position) : value;
        }

        public Quaternion rotation
        {
            get => _parent ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            _parent = parent;
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool _awake;
        internal bool _started;
        internal List<Coroutine> _coroutines = new List<Coroutine>();

        // A clone starts life with none of its original's engine state.
        internal void Reset()
        {
            _awake = _started = false;
            _coroutines = new List<Coroutine>();
        }

        internal void Wake()
        {
            if (_awake) return;
            _awake = true;
            Engine.Live.Add(this);
            Engine.Send(this, "Awake");
        }

        /// <summary>Runs to the first yield at once, like Unity, then on in the frame loop.</summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var c = new Coroutine(routine);
            _coroutines.Add(c);
            c.Resume();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stopped = true;
        }
    }
}
