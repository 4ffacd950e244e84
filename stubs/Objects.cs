// Stand-in for the Unity engine (not Unity's code): objects, components, transforms and behaviours,
// written from what the game's scripts, the start and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        public virtual string name { get; set; }

        public int GetInstanceID() => id;

        // A clone of the whole hierarchy; references into it point at the clone's counterparts.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            bool wasLoading = Engine.loading;
            Engine.loading = true;
            var clone = Copy(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component source)
                    CopyFields(source, (Component)pair.Value, map);
            Engine.loading = wasLoading;
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Awake(clone);
            return clone;
        }

        /// <summary>
        /// Only GameObjects are taken here, unlike Unity, where Destroy also accepts a component
        /// and a delay.
        /// </summary>
        public static void Destroy(GameObject obj) => Engine.destroyed.Add(obj);

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
                map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            copy.transform.SetParent(parent);
            foreach (Transform child in source.transform)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        // Serialised fields, as Unity copies them: public or [SerializeField].
        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            // Unlike Unity, a field is copied whatever its type, and [NonSerialized] is not
            // checked.
            for (var t = source.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly)
                        f.SetValue(copy, Map(f.GetValue(source), map));
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var counterpart) ? counterpart : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Map(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Map(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Awake(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.Awake(this);
            return component;
        }

        /// <summary>
        /// A tag that no object carries gives an empty array here, unlike Unity, which throws for a
        /// tag not defined in its settings.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.Active().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public enum Space { World, Self }

    // Turns about y alone, as the scripts do.
    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Quaternion rotation
        {
            get => new Quaternion(eulerAngles);
            set => eulerAngles = value.eulerAngles;
        }
        /// <summary>
        /// Only the y angle counts here, unlike Unity, whose forward follows the full rotation.
        /// </summary>
        public Vector3 forward => new Vector3(Mathf.Sin(eulerAngles.y * Mathf.Deg2Rad), 0, Mathf.Cos(eulerAngles.y * Mathf.Deg2Rad));
        public Vector3 up => new Vector3(0, 1, 0);

        public void Rotate(Vector3 eulers) => eulerAngles += eulers;
        /// <summary>
        /// relativeTo is ignored here, whereas Unity turns about local axes for Space.Self.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// This walks a snapshot of the children, unlike Unity, which walks the live list.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.Schedule(this, methodName, null, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.Schedule(this, methodName, null, time, repeatRate);

        public void StartCoroutine(string methodName, object value)
        {
            if (Engine.Call(this, methodName, value) is IEnumerator routine)
                Engine.Schedule(this, methodName, routine, 0, -1);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.objects.Where(type.IsInstanceOfType).ToArray();
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error here, where Unity logs to its console.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
    }
}
