// Stand-in for UnityEngine.GameObject: name, tag, layer, activation with Awake/OnEnable/OnDisable,
// components, Instantiate's deep copy, and the Find family over the live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every constructed object in the shared live list that the Find family, Physics2D and
    /// the EventSystem search. Activation changes go through ChangeActivation, which compares the
    /// subtree's active objects before and after. Clone builds the copy inactive, remaps its
    /// references by reflection, then activates it.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        Transform ownTransform;

        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        /// <summary>Set by the missing-art rule on blank placeholders (Resources).</summary>
        internal bool isPlaceholder;
        /// <summary>Set on the parts a prefab outline declares (Resources).</summary>
        internal bool isOutlined;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.FirstOrDefault(c => typeof(Transform).IsAssignableFrom(c)) ?? typeof(Transform);
            ownTransform = (Transform)Activator.CreateInstance(t, true);
            Attach(ownTransform);
            live.Add(this);
            foreach (var c in components) if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !isDestroyed && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }
        public bool CompareTag(string t) { return tag == t; }

        void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (active != value) ChangeActivation(() => active = value);
        }

        /// <summary>Makes a change to the hierarchy, then sends OnDisable/OnEnable (and a first Awake) to the objects it turned off or on.</summary>
        internal void ChangeActivation(Action change)
        {
            var before = Subtree().Where(g => g.activeInHierarchy).ToList();
            change();
            foreach (var g in before) if (!g.activeInHierarchy) g.OnBecameInactive();
            foreach (var g in Subtree().Where(g => g.activeInHierarchy && !before.Contains(g)).ToList()) g.OnBecameActive();
        }

        internal void OnBecameActive()
        {
            foreach (var c in components.ToArray()) c.Activate();
        }

        internal void OnBecameInactive()
        {
            foreach (var c in components.ToArray()) c.Deactivate();
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in ownTransform.children.ToArray())
                foreach (var g in child.gameObject.Subtree()) yield return g;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(ownTransform)) return ownTransform;
                return ReplaceTransform(type);
            }
            foreach (var required in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var r in required.types) if (GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Resources.FillSerializedReferences(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            var old = ownTransform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.CopyFrom(old);
            components[components.IndexOf(old)] = t;
            t.owner = this;
            ownTransform = t;
            old.isDestroyed = true;
            return t;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            var found = components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));
            // Unlike Unity, where GetComponent gives null when the type is absent, a placeholder
            // object adds the missing component and returns it.
            if (found == null && isPlaceholder && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type))
                found = AddComponent(type);
            return found;
        }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.isDestroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return components.Where(c => !c.isDestroyed).OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            // missing art: on a blank placeholder the object itself stands for the child that would carry T
            return found == null && isPlaceholder ? (T)(object)GetComponent(typeof(T)) : found;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = ownTransform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (c != null) return c;
            }
            // missing art: on a blank placeholder the object itself stands for the parent that would carry T
            return isPlaceholder ? (T)(object)GetComponent(typeof(T)) : default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) Messages.Call(mb, methodName, value);
        }
        public void BroadcastMessage(string methodName) { foreach (var g in Subtree().ToArray()) g.SendMessage(methodName); }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (activeInHierarchy) OnBecameInactive();
            foreach (var child in ownTransform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.DestroyNow();
            ownTransform.SetParentRaw(null);
            live.Remove(this);
            base.DestroyNow();
        }

        /// <summary>Instantiate: copies the hierarchy and its components, pointing references inside the copy at the copy.</summary>
        internal GameObject Clone(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(map, parent);
            copy.name = name + "(Clone)";
            foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            if (copy.activeInHierarchy) foreach (var g in copy.Subtree().Where(g => g.activeInHierarchy).ToList()) g.OnBecameActive();
            return copy;
        }

        GameObject CopyTree(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name, ownTransform.GetType()) { tag = tag, layer = layer, active = false, isPlaceholder = isPlaceholder, isOutlined = isOutlined };
            map[this] = copy;
            map[ownTransform] = copy.ownTransform;
            copy.ownTransform.CopyFrom(ownTransform);
            copy.ownTransform.SetParentRaw(parent);
            foreach (var c in components.Where(c => !(c is Transform) && !c.isDestroyed))
            {
                var cc = c.CloneForInstantiate();
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in ownTransform.children) child.gameObject.CopyTree(map, copy.ownTransform);
            copy.active = active;
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        var v = f.GetValue(c) as Object;
                        if (!ReferenceEquals(v, null) && map.TryGetValue(v, out var mapped)) f.SetValue(c, mapped);
                    }
                    else if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && f.GetValue(c) is Array arr)
                    {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object o && map.TryGetValue(o, out var m)) copy.SetValue(m, i);
                        f.SetValue(c, copy);
                    }
                }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in live.Where(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            // Unity gives null when nothing matches; here a miss goes to EngineHost.MissingObject,
            // so its result decides what callers get.
            return live.FirstOrDefault(g => g.activeInHierarchy && g.name == name) ?? EngineHost.MissingObject(name, null);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Unity throws for an undefined tag and gives null when none matches; this stub checks
            // no tag and hands a miss to EngineHost.MissingObject.
            return live.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag) ?? EngineHost.MissingObject(null, tag);
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = live.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
            if (found.Length > 0) return found;
            var made = EngineHost.MissingObject(null, tag);
            return made == null ? new GameObject[0] : new[] { made };
        }
    }
}
