// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyQueued;
        [NonSerialized] int m_Id = ++s_NextId;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public int GetInstanceID() { return m_Id; }

        /// <summary>Host side: numbers objects from the start again, so a reset engine repeats itself.</summary>
        internal static void ResetIds() { s_NextId = 0; }

        /// <summary>A shallow copy under a new identity (Instantiate of an asset).</summary>
        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_Id = ++s_NextId;
            return copy;
        }

        /// <summary>
        /// Returns the bare name; Unity's Object.ToString appends the type in brackets, as in "Cube
        /// (UnityEngine.GameObject)", so logged text differs.
        /// </summary>
        public override string ToString() { return name; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode() { return m_Id; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, position, rotation);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsPrefab;
        [NonSerialized] internal int m_SceneId;
        /// <summary>
        /// A plain field that takes any string; in Unity tag is a property whose setter throws for
        /// a tag not defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_SceneId = Engine.SceneId;
            m_Transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            AttachComponent(m_Transform);
            Engine.RegisterObject(this);
            foreach (var t in components)
                if (t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            m_SceneId = Engine.SceneId;
            m_Transform = transform;
            AttachComponent(m_Transform);
            Engine.RegisterObject(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsPrefab || !m_ActiveSelf) return false;
                var p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (Engine.Building || before == after) return;
            if (after) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public bool CompareTag(string t) { return tag == t; }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            foreach (var child in go.m_Transform.m_Children.ToArray())
                CollectChildren(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            var all = GetComponentsInParent<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components)
                    if (!c.m_Destroyed && c is T x) list.Add(x);
            }
            return list.ToArray();
        }

        /// <summary>Calls the method on every script of the object, disabled ones included, as Unity does.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    Messages.Call(mb, methodName, value);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.m_Transform; } }

        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public bool CompareTag(string t) { return m_GameObject.tag == t; }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null) { m_GameObject.SendMessage(methodName, value); }

        /// <summary>Host side: a component added at run time joins at once.</summary>
        internal virtual void OnAttached() { }

        /// <summary>Called as the object becomes active in the hierarchy (or inactive).</summary>
        internal virtual void OnActiveChanged(bool active) { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !Engine.Building && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    if (value) Engine.EnableBehaviour(mb);
                    else Engine.DisableBehaviour(mb);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_OnEnableCalled;
        [NonSerialized] internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_Routine == routine); }

        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.m_MethodName == methodName); }

        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Discards min and max; Unity's RangeAttribute keeps them in public min and max fields for
        /// the inspector, so nothing here can read the range back.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Discards the types, which Unity keeps in fields and uses to add the required components
        /// alongside this one; with nothing stored, no code can learn from this attribute which
        /// types are required.
        /// </summary>
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// Discards oldName; Unity exposes it as the oldName property, and its serializer uses it
        /// to load data saved under the old field name.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
