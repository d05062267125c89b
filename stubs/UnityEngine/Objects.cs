// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// their messages (found by reflection), Instantiate, Destroy, SendMessage and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string mName;
        public virtual string name { get { return mName; } set { mName = value; } }
        public HideFlags hideFlags { get; set; }
        public Object() { name = ""; }

        // A field, as Unity's: a MemberwiseClone keeps it, Instantiate gives a new one.
        static int lastInstanceID;
        internal static int NewInstanceID() { return System.Threading.Interlocked.Increment(ref lastInstanceID); }
        internal int instanceID = NewInstanceID();
        public int GetInstanceID() { return instanceID; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o is Object x && x.destroyed && destroyed); }
        public override int GetHashCode() { return GetInstanceID(); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object o) { Destroy(o, 0); }
        public static void Destroy(Object o, float t)
        {
            if (o) Engine.DestroyLater(o, Time.time + t);
        }
        public static void DestroyImmediate(Object o) { DestroyImmediate(o, false); }
        /// <summary>
        /// allowAssets is not passed on, unlike Unity, where it decides whether an asset may be
        /// destroyed at all.
        /// </summary>
        public static void DestroyImmediate(Object o, bool allowAssets) { if (o) Engine.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object o = Engine.Clone(original);
            Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent); }

        public static Object FindObjectOfType(Type t) { return FindObjectsOfType(t).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type t)
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => typeof(GameObject).IsAssignableFrom(t) ? new Object[] { g } : g.components.Where(t.IsInstanceOfType).Cast<Object>())
                .ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        Transform mTransform;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset > 0;
            mTransform = new Transform();
            mTransform.attachedTo = this;
            components.Add(mTransform);
            Engine.Register(this);
        }
        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (Type t in types) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return mTransform; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
        }
        internal bool live { get { return !isAsset && !destroyed; } }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            if (before != activeInHierarchy) Engine.ActivationChanged(this, !before);
        }
        public void SetActiveRecursively(bool value)
        {
            SetActive(value);
            foreach (Transform c in transform.Children().ToList()) c.gameObject.SetActiveRecursively(value);
        }

        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t);
            Engine.InitSerializedFields(c);
            c.attachedTo = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string typeName) { return AddComponent(Engine.FindType(typeName)); }

        public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed); }
        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(string typeName) { return components.FirstOrDefault(c => c.GetType().Name == typeName && !c.destroyed); }
        public Component[] GetComponents(Type t) { return components.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
        public T[] GetComponents<T>() where T : class { return components.OfType<T>().Where(c => !(c as Object).destroyed).ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform c in transform.Children())
                foreach (GameObject g in c.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        public Component GetComponentInChildren(Type t)
        {
            return SelfAndDescendants(false).Select(g => g.GetComponent(t)).FirstOrDefault(c => c != null);
        }
        public T GetComponentInChildren<T>() where T : class { return GetComponentInChildren(typeof(T)) as T; }
        public Component[] GetComponentsInChildren(Type t) { return GetComponentsInChildren(t, false); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
        }
        public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour) received |= Engine.Invoke(c, method, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver on " + name);
        }
        /// <summary>
        /// options is ignored: each object gets DontRequireReceiver, so nothing is logged when no
        /// one answers, while Unity with RequireReceiver logs an error.
        /// </summary>
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.DontRequireReceiver)
        {
            foreach (GameObject g in SelfAndDescendants(false).ToList()) g.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }

        public bool CompareTag(string t) { return tag == t; }

        // Unity 4's shortcut properties.
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject g in Engine.SceneObjects())
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!path.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject attachedTo;
        public GameObject gameObject { get { return attachedTo; } }
        public Transform transform { get { return attachedTo == null ? null : attachedTo.transform; } }
        public override string name { get { return attachedTo == null ? base.name : attachedTo.name; } set { if (attachedTo != null) attachedTo.name = value; else base.name = value; } }
        public string tag { get { return attachedTo.tag; } set { attachedTo.tag = value; } }
        public Component GetComponent(Type t) { return attachedTo.GetComponent(t); }
        public T GetComponent<T>() where T : class { return attachedTo.GetComponent<T>(); }
        public Component GetComponent(string t) { return attachedTo.GetComponent(t); }
        public T[] GetComponents<T>() where T : class { return attachedTo.GetComponents<T>(); }
        public Component[] GetComponents(Type t) { return attachedTo.GetComponents(t); }
        public T GetComponentInChildren<T>() where T : class { return attachedTo.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type t) { return attachedTo.GetComponentInChildren(t); }
        public T[] GetComponentsInChildren<T>() where T : class { return attachedTo.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return attachedTo.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return attachedTo.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return attachedTo.GetComponentsInChildren(t, includeInactive); }
        public T GetComponentInParent<T>() where T : class { return attachedTo.GetComponentInParent<T>(); }
        public void SendMessage(string m) { attachedTo.SendMessage(m); }
        public void SendMessage(string m, object v) { attachedTo.SendMessage(m, v); }
        public void SendMessage(string m, object v, SendMessageOptions o) { attachedTo.SendMessage(m, v, o); }
        public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.DontRequireReceiver) { attachedTo.BroadcastMessage(m, v, o); }
        public bool CompareTag(string t) { return attachedTo.CompareTag(t); }

        public Animation animation { get { return attachedTo.animation; } }
        public Renderer renderer { get { return attachedTo.renderer; } }
        public Camera camera { get { return attachedTo.camera; } }
        public Collider collider { get { return attachedTo.collider; } }
        public AudioSource audio { get { return attachedTo.audio; } }
        public Rigidbody rigidbody { get { return attachedTo.rigidbody; } }
        public GUITexture guiTexture { get { return attachedTo.guiTexture; } }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        internal bool awoken, started, onEnableCalled;
        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return mEnabled && attachedTo != null && attachedTo.activeInHierarchy && attachedTo.live; } }
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        /// <summary>
        /// The call runs as a coroutine started on this behaviour, whereas Unity schedules Invoke
        /// apart from coroutines.
        /// </summary>
        public void Invoke(string method, float time) { StartCoroutine(InvokeLater(method, time)); }
        IEnumerator InvokeLater(string method, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Invoke(this, method, null, false);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
