// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the messages (Awake, OnEnable,
// Start, Update, OnDisable, OnDestroy), coroutines and Invoke, driven by EngineHost's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.tag == t; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }

        internal virtual void Activate() { }
        internal virtual void Deactivate() { }
        /// <summary>
        /// The copy Instantiate makes: a copy of the fields in which events start with no runtime listeners and
        /// lists and dictionaries are new containers, as Unity's serialization copy has them.
        /// </summary>
        internal virtual Component CloneForInstantiate()
        {
            var c = (Component)MemberwiseClone();
            c.isDestroyed = false;
            c.awoken = false;
            for (var t = GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(this);
                    // Unlike Unity's serialization copy, arrays and other reference fields stay
                    // shared with the original, and a list or dictionary gets a new container that
                    // still holds the same elements.
                    if (v == null || f.FieldType.IsValueType || v is string || v is Object) continue;
                    var type = v.GetType();
                    if (v is Events.UnityEventBase)
                        f.SetValue(c, Activator.CreateInstance(type, true));
                    else if ((v is IList || v is IDictionary) && type.IsGenericType)
                        f.SetValue(c, Activator.CreateInstance(type, v));
                }
            return c;
        }
        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (owner != null && owner.activeInHierarchy && !(this is Transform)) Deactivate();
            if (awoken && this is MonoBehaviour mb) Messages.Call(mb, "OnDestroy");
            owner?.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool enabledCalled;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner == null || !owner.activeInHierarchy) return;
                if (value) Activate(); else Deactivate();
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && owner != null && owner.activeInHierarchy; } }

        internal override void Activate()
        {
            if (!awoken) { awoken = true; OnAwake(); }
            if (isEnabled && !enabledCalled && !isDestroyed) { enabledCalled = true; OnEnabled(); }
        }
        internal override void Deactivate()
        {
            if (enabledCalled) { enabledCalled = false; OnDisabled(); }
        }
        internal override Component CloneForInstantiate()
        {
            var c = (Behaviour)base.CloneForInstantiate();
            c.enabledCalled = false;
            return c;
        }
        internal virtual void OnAwake() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invocations = new List<Invocation>();

        internal override void OnAwake() { Messages.Call(this, "Awake"); }
        internal override void OnEnabled() { Messages.Call(this, "OnEnable"); }
        internal override void OnDisabled()
        {
            Messages.Call(this, "OnDisable");
            if (!gameObject.activeInHierarchy || isDestroyed) StopAllCoroutines();
        }
        internal override Component CloneForInstantiate()
        {
            var c = (MonoBehaviour)base.CloneForInstantiate();
            c.started = false;
            typeof(MonoBehaviour).GetField("coroutines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, new List<Coroutine>());
            typeof(MonoBehaviour).GetField("invocations", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, new List<Invocation>());
            return c;
        }
        internal override void DestroyNow()
        {
            base.DestroyNow();
            StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName);
            // A name that matches no method throws NullReferenceException in this stub, unlike
            // Unity, which logs an error and starts nothing.
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(routine);
            co.methodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.Root == routine) StopCoroutine(c); }
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) StopCoroutine(c); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) StopCoroutine(c); }

        public void Invoke(string methodName, float time) { invocations.Add(new Invocation { method = methodName, at = Time.time + time }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invocations.Add(new Invocation { method = methodName, at = Time.time + time, repeat = repeatRate });
        }
        public void CancelInvoke() { invocations.Clear(); }
        public void CancelInvoke(string methodName) { invocations.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return invocations.Exists(i => i.method == methodName); }
        public static void print(object message) { Debug.Log(message); }

        internal class Invocation { public string method; public float at; public float repeat; }
    }

    /// <summary>Finds and calls the message methods (public or not) that a script declares.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethod) { m = candidate; break; }
            return cache[(type, name)] = m;
        }

        internal static bool Has(MonoBehaviour target, string name) { return Find(target.GetType(), name) != null; }

        internal static void Call(MonoBehaviour target, string name, object value = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
                // Any message that returns an IEnumerator, Awake and Update included, is run as a
                // coroutine here; Unity does that only for Start and a few event messages.
                if (result is IEnumerator routine && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
        }
    }
}
