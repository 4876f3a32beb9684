// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): hierarchy, names, components, activation and Unity's order of messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = string.Empty;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) => Host.Destroy(o);

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            // Unity accepts only root objects here and warns otherwise; this stub instead marks
            // the root of whatever hierarchy the object is in.
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Cloner.Clone(source, parent);
            if (original is GameObject)
            {
                return (T)(Object)copy;
            }
            int index = source.components.IndexOf((Component)(Object)original);
            return (T)(Object)copy.components[index];
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool prefab;
        internal bool keepOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as its first component, where Unity gives non-UI
            // objects a plain Transform.
            components.Add(new RectTransform { gameObjectValue = this });
            Host.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return true;
            }
        }

        internal bool InScene
        {
            get
            {
                GameObject root = transform.root.gameObject;
                return !root.prefab && !root.destroyed && !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            List<GameObject> tree = transform.Tree().Select(t => t.gameObject).ToList();
            Dictionary<GameObject, bool> before = tree.ToDictionary(g => g, g => g.activeInHierarchy);
            activeSelfValue = value;
            foreach (GameObject g in tree)
            {
                if (before[g] != g.activeInHierarchy) Host.Activated(g, g.activeInHierarchy);
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentValue)
            {
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObjectValue = this;
            // As Unity's serializer does, every public event field starts as an empty event.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null) f.SetValue(component, Activator.CreateInstance(f.FieldType));
            }
            components.Add(component);
            if (!Host.building && InScene && activeInHierarchy) Host.Wake(component);
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue.transform;
        public override string name { get => gameObjectValue.name; set => gameObjectValue.name = value; }

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectValue.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObjectValue.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && gameObject.activeInHierarchy && gameObject.InScene)
                {
                    Host.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped: unlike Unity, AddComponent here never adds the required component.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 eulerAngles { get; set; }

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;

        public Vector3 position
        {
            // World position is the sum of local positions up the parent chain; parent rotation
            // and scale, which Unity applies, are ignored.
            get => parentValue == null ? localPosition : parentValue.position + localPosition;
            set => localPosition = parentValue == null ? value : value - parentValue.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            bool wasInScene = gameObject.InScene;
            if (parentValue != null)
            {
                parentValue.children.Remove(this);
            }
            else
            {
                Host.roots.Remove(gameObject);
            }
            parentValue = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else if (!gameObject.prefab)
            {
                Host.roots.Add(gameObject);
            }
            if (worldPositionStays)
            {
                position = world;
            }
            if (!wasInScene && gameObject.InScene && !Host.building)
            {
                Host.WakeTree(gameObject);
            }
            else if (wasActive != gameObject.activeInHierarchy && gameObject.InScene)
            {
                foreach (Transform t in Tree()) Host.Activated(t.gameObject, t.gameObject.activeInHierarchy);
            }
        }

        public Transform GetChild(int index) => children[index];

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex() => parentValue == null ? Host.roots.IndexOf(gameObject) : parentValue.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            IList list = parentValue == null ? (IList)Host.roots : parentValue.children;
            object self = parentValue == null ? (object)gameObject : this;
            list.Remove(self);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), self);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void Rotate(Vector3 eulers)
        {
            Vector3 e = eulerAngles + eulers;
            // Angles are added per axis and wrapped into 0 to 360, rather than composed as
            // rotations as Unity does.
            eulerAngles = new Vector3((e.x % 360 + 360) % 360, (e.y % 360 + 360) % 360, (e.z % 360 + 360) % 360);
        }

        internal IEnumerable<Transform> Tree()
        {
            yield return this;
            foreach (Transform child in children.ToList())
            {
                foreach (Transform t in child.Tree()) yield return t;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
        /// <summary>
        /// Unity offsets the rect by the pivot (x = -pivot.x * width); here it always starts at 0,
        /// 0.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>Instantiate: copies a hierarchy and points references inside it at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = Host.building;
            Host.building = true;
            GameObject copy = CopyTree(source, parent, map, true);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            Host.building = wasBuilding;
            if (!Host.building && copy.InScene) Host.WakeTree(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, bool isRoot)
        {
            var copy = new GameObject(isRoot ? source.name + "(Clone)" : source.name) { activeSelfValue = source.activeSelfValue };
            map[source] = copy;
            var from = (RectTransform)source.transform;
            var to = (RectTransform)copy.transform;
            map[from] = to;
            to.SetParent(parent, false);
            // Only these transform values are copied; the source's anchors and Euler angles are
            // not, unlike Unity's Instantiate.
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.sizeDelta = from.sizeDelta;
            to.pivot = from.pivot;
            foreach (Component c in source.components.Skip(1))
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                component.gameObjectValue = copy;
                if (c is Behaviour b) ((Behaviour)component).enabledValue = b.enabledValue;
                copy.components.Add(component);
                map[c] = component;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, to, map, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool stubField = f.DeclaringType.Assembly == typeof(Cloner).Assembly;
                    // Private fields of types outside this assembly are skipped even where Unity
                    // would serialize them.
                    if ((!f.IsPublic && !stubField) || f.IsNotSerialized) continue;
                    f.SetValue(to, Map(f.GetValue(from), map));
                }
            }
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped)) return mapped;
            if (value is Events.UnityEventBase e) return e.CloneFor(target => target is Object t && map.TryGetValue(t, out Object m) ? m : target);
            Type type = value?.GetType();
            if (type == null || !type.IsClass || type.Assembly == typeof(object).Assembly || !type.IsDefined(typeof(SerializableAttribute), true)) return value;
            object copy = type.GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public)) f.SetValue(copy, Map(f.GetValue(value), map));
            return copy;
        }
    }
}
