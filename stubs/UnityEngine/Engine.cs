// Stand-in for the Unity engine's player loop: the scene's objects, the messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnGUI, OnPostRender, OnDisable, OnDestroy) found by reflection, coroutines, deferred
// destruction, Instantiate's copy, the scenes the host registers, and one frame at a fixed time step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        static readonly List<System.Action> nextFrame = new List<System.Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int BuildingAsset;

        /// <summary>Raised when the game calls Application.Quit.</summary>
        public static event System.Action QuitRequested;
        /// <summary>Input events (mouse down/up) the next frame's OnGUI passes deliver before Repaint.</summary>
        public static readonly Queue<Event> PendingEvents = new Queue<Event>();
        /// <summary>Where the finger last was, in GUI coordinates (origin top-left).</summary>
        public static Vector2 GuiMousePosition = new Vector2(-1000, -1000);

        public static void RegisterScene(string name, System.Action builder) { scenes[name] = builder; }
        internal static void BuildScene(string name)
        {
            System.Action b;
            if (scenes.TryGetValue(name, out b)) b();
            else Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered");
        }
        internal static void UnloadScene()
        {
            foreach (GameObject g in SceneObjects().Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(g);
        }

        /// <summary>Runs an action at the start of the next frame (a native callback arriving, a level finishing its load).</summary>
        public static void RunNextFrame(System.Action a) { lock (nextFrame) nextFrame.Add(a); }

        /// <summary>Builds an object tree outside the scene (a prefab): its behaviours get no messages.</summary>
        public static GameObject BuildAsset(Func<GameObject> builder)
        {
            BuildingAsset++;
            try { return builder(); }
            finally { BuildingAsset--; }
        }

        public static void Quit() { if (QuitRequested != null) QuitRequested(); }

        /// <summary>Forgets every object and setting, as a new start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) g.destroyed = true;
            objects.Clear(); coroutines.Clear(); pendingDestroy.Clear(); scenes.Clear(); nextFrame.Clear(); PendingEvents.Clear();
            QuitRequested = null;
            GuiMousePosition = new Vector2(-1000, -1000);
            Time.Reset(); Input.Reset(); GUI.Reset(); Resources.Reset(); PlayerPrefs.Reset(); AndroidJavaObject.Reset();
            RenderTexture.active = null; Graphics.TakeRecorded(); TouchScreenKeyboard.Reset(); Random.InitState(1);
        }

        /// <summary>Every live object of the scene, active or not.</summary>
        public static List<GameObject> AllObjects() { return SceneObjects().ToList(); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => g.live).ToList(); }
        internal static void Register(GameObject g) { if (!g.isAsset) objects.Add(g); }

        internal static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((t, name), out m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(y => y.Name == name && y.GetParameters().Length <= 1).OrderBy(y => y.GetParameters().Length).FirstOrDefault();
            methods[(t, name)] = m;
            return m;
        }

        /// <summary>Calls a message method if the component has one; an exception is logged, as Unity does.</summary>
        internal static bool Invoke(Component c, string name, object arg, bool passArg)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { passArg ? arg : null } : null);
                if (result is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return true;
        }

        static void Awake(Behaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Invoke(b, "Awake", null, false);
        }
        static void Enable(Behaviour b)
        {
            if (b.onEnableCalled || !b.isActiveAndEnabled) return;
            b.onEnableCalled = true;
            Invoke(b, "OnEnable", null, false);
        }
        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Invoke(b, "OnDisable", null, false);
        }

        /// <summary>Unity's serializer leaves no serialized string, list or array of a script null: a new
        /// component has "" and empty collections where its constructor left null.</summary>
        internal static void InitSerializedFields(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.GetValue(c) != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    if (f.FieldType == typeof(string)) f.SetValue(c, "");
                    else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
        }

        internal static void ComponentAdded(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !c.gameObject.live || !c.gameObject.activeInHierarchy) return;
            Awake(b);
            Enable(b);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.live || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { Awake(b); Enable(b); }
            else Disable(b);
        }

        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            if (!g.live) return;
            List<Behaviour> all = g.SelfAndDescendants(true).Where(x => x.activeInHierarchy == nowActive)
                .SelectMany(x => x.components.OfType<Behaviour>()).ToList();
            if (nowActive)
            {
                // A disabled behaviour gets no Awake here when its object becomes active, only
                // later through EnabledChanged once it is enabled. Unity, by contrast, calls Awake
                // on the disabled scripts of an object that turns active.
                foreach (Behaviour b in all) if (b.enabled) Awake(b);
                foreach (Behaviour b in all) Enable(b);
            }
            else
            {
                foreach (Behaviour b in all) Disable(b);
                coroutines.RemoveAll(c => c.owner != null && !c.owner.gameObject.activeInHierarchy);
            }
        }

        internal static void DestroyLater(Object o, float when) { pendingDestroy.Add(new KeyValuePair<Object, float>(o, when)); }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject g = o as GameObject;
            if (g != null)
            {
                foreach (Transform c in g.transform.Children().ToList()) DestroyNow(c.gameObject);
                foreach (Component c in g.components.ToList()) DestroyComponent(c);
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (o is Component c) DestroyComponent(c);
            else o.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && c.gameObject.live)
            {
                Disable(b);
                if (b.awoken) Invoke(b, "OnDestroy", null, false);
            }
            coroutines.RemoveAll(x => x.owner == c);
            c.destroyed = true;
            if (!(c is Transform) || c.gameObject.destroyed) c.gameObject.components.Remove(c);
        }

        /// <summary>Copies an object: a GameObject with its children and their components' fields, references
        /// inside the copied tree pointing at the copies, as Unity's Instantiate does.</summary>
        internal static Object Clone(Object original, Transform parent = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, parent, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            foreach (Animation a in map.Values.OfType<Animation>())
                a.OwnStates(t => map.TryGetValue(t, out object m) ? (Transform)m : t);
            copy.name = source.name + "(Clone)";
            if (copy.activeInHierarchy)
                ActivationChanged(copy, true);
            return original is GameObject ? copy : (Object)map[original];
        }
        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(source.name);
            g.activeSelfValue = false;
            map[source] = g;
            map[source.transform] = g.transform;
            g.tag = source.tag; g.layer = source.layer;
            g.transform.SetParent(parent, false);
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.attachedTo = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.Children()) CopyTree(child.gameObject, g.transform, map);
            g.activeSelfValue = source.activeSelfValue;
            return g;
        }
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "awoken" || f.Name == "started" || f.Name == "onEnableCalled") continue;
                    object v = f.GetValue(from);
                    object mapped;
                    if (v != null && map.TryGetValue(v, out mapped)) v = mapped;
                    else if (v is Array a && a.GetType().GetElementType().IsSubclassOf(typeof(Object)))
                    {
                        Array n = (Array)a.Clone();
                        for (int i = 0; i < n.Length; i++)
                            if (n.GetValue(i) != null && map.TryGetValue(n.GetValue(i), out mapped)) n.SetValue(mapped, i);
                        v = n;
                    }
                    else if (v is ICloneable && !(v is string) && f.FieldType.IsArray) v = ((ICloneable)v).Clone();
                    else if (v is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList n = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object x in list) n.Add(x != null && map.TryGetValue(x, out mapped) ? mapped : x);
                        v = n;
                    }
                    f.SetValue(to, v);
                }
        }
        static Object CloneAsset(Object original)
        {
            MethodInfo mc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            Object o = (Object)mc.Invoke(original, null);
            o.instanceID = Object.NewInstanceID();
            o.name = original.name + "(Clone)";
            return o;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }
        // Runs a coroutine until it yields something to wait for.
        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is Coroutine n) return n.done;
            // A yielded request is waited for here, so it always resumes on the next frame whatever the wall clock.
            if (w is WWW www) { www.Wait(); return true; }
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done || c.owner == null || c.owner.destroyed) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static List<MonoBehaviour> Live()
        {
            return objects.Where(g => g.live && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && !b.destroyed).ToList();
        }
        static void Send(string message)
        {
            foreach (MonoBehaviour b in Live())
                if (b.isActiveAndEnabled) Invoke(b, message, null, false);
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Frame()
        {
            WWW.FinishEarlierRequests();
            Time.Advance();
            List<System.Action> due;
            lock (nextFrame) { due = nextFrame.ToList(); nextFrame.Clear(); }
            foreach (System.Action a in due)
            {
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            foreach (MonoBehaviour b in Live())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Invoke(b, "Start", null, false); }
            // This frame sends no FixedUpdate message, unlike Unity, which calls FixedUpdate on
            // every fixed physics step. Code that a script keeps only in FixedUpdate never runs
            // under this stub.
            Send("Update");
            RunCoroutines(false);
            // Animations are sampled between Update and LateUpdate, so LateUpdate can override a pose.
            foreach (Animation a in objects.Where(g => g.live && g.activeInHierarchy).SelectMany(g => g.components.OfType<Animation>()).ToList())
                if (a.enabled) a.Advance(Time.deltaTime);
            foreach (AudioSource s in objects.Where(g => g.live).SelectMany(g => g.components.OfType<AudioSource>()).ToList()) s.Advance(Time.deltaTime);
            Send("LateUpdate");

            var guiEvents = PendingEvents.ToList();
            PendingEvents.Clear();
            // Queued input events each get an OnGUI pass with no Layout pass before them, and then
            // a single Layout and a single Repaint follow. Unity runs a Layout pass ahead of every
            // input event, so code that depends on that pairing sees a different order here.
            guiEvents.Add(new Event { type = EventType.Layout, mousePosition = GuiMousePosition });
            guiEvents.Add(new Event { type = EventType.Repaint, mousePosition = GuiMousePosition });
            foreach (Event e in guiEvents)
            {
                GUI.BeginPass(e);
                Send("OnGUI");
                GUI.EndPass();
            }
            foreach (Camera cam in Camera.allCameras)
                foreach (MonoBehaviour b in cam.gameObject.GetComponents<MonoBehaviour>())
                    if (b.isActiveAndEnabled) Invoke(b, "OnPostRender", null, false);
            RunCoroutines(true);
            foreach (var pair in pendingDestroy.Where(p => p.Value <= Time.time).ToList())
            {
                pendingDestroy.Remove(pair);
                DestroyNow(pair.Key);
            }
            Input.EndFrame();
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is only 0 or 1, unlike Unity, which reports values in between while the
        /// operation is still running.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
    }
}
