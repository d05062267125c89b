// Stand-in for Unity's WWW (HTTP GET and file:// reads, in the background; the hosts the game names reach this
// machine through WWW.HostMap), AssetBundle (a zip whose entries are the assets, e.g. "<name>.png"), and the
// Android bridge (AndroidJavaClass/AndroidJavaObject call the object registered for a Java class name;
// UnityPlayer.UnitySendMessage answers back on the next frame, as the phone's native side does).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>Host or domain name → "127.0.0.1:port": requests to that host (or any host in that domain) go
        /// there over plain HTTP.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] data;
        string mError;
        AssetBundle mBundle;
        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(() => Fetch(url));
            lock (inFlight) inFlight.Add(task);
        }

        /// <summary>Requests not yet waited for by a frame. Answers come in real time while frames step a fixed
        /// time, so each frame first lets the requests of earlier frames finish: a request is answered by the
        /// next frame, however fast the frames run.</summary>
        static readonly List<Task> inFlight = new List<Task>();
        internal static void FinishEarlierRequests()
        {
            Task[] started;
            lock (inFlight) { started = inFlight.ToArray(); inFlight.Clear(); }
            Task.WaitAll(started);
        }

        async Task Fetch(string address)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
                    throw new IOException("Couldn't open file " + address);
                if (uri.IsFile) { data = File.ReadAllBytes(uri.LocalPath); return; }
                // The host itself or, failing that, its nearest parent domain in the map.
                string target = null;
                for (string h = uri.Host; h != null && !HostMap.TryGetValue(h, out target); h = h.Contains('.') ? h.Substring(h.IndexOf('.') + 1) : null) { }
                if (target != null)
                    uri = new Uri("http://" + target + uri.PathAndQuery);
                using (HttpResponseMessage r = await client.GetAsync(uri))
                {
                    data = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) mError = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// progress is only ever 0 or 1 here, unlike Unity, where it rises through the download.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        internal void Wait() { task.Wait(); }
        /// <summary>
        /// error, bytes and every getter built on them block until the request ends, whereas
        /// Unity's properties do not wait.
        /// </summary>
        public string error { get { Wait(); return mError; } }
        public byte[] bytes { get { Wait(); return data ?? new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public int size { get { return bytes.Length; } }
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
                t.LoadImage(bytes);
                return t;
            }
        }
        public Texture2D textureNonReadable { get { return texture; } }
        public void LoadImageIntoTexture(Texture2D t) { t.LoadImage(bytes); }
        public AudioClip audioClip { get { return AudioClip.FromWav(Path.GetFileNameWithoutExtension(url), bytes); } }
        public AssetBundle assetBundle
        {
            get
            {
                if (mBundle == null && error == null) mBundle = AssetBundle.FromZip(bytes, Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath));
                return mBundle;
            }
        }
        /// <summary>
        /// Disposing does nothing here, unlike Unity, where Dispose aborts a request still running.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static AssetBundle FromZip(byte[] zip, string name)
        {
            AssetBundle b = new AssetBundle { name = name };
            try
            {
                using (ZipArchive z = new ZipArchive(new MemoryStream(zip)))
                    foreach (ZipArchiveEntry e in z.Entries.Where(e => e.Length > 0))
                    {
                        var ms = new MemoryStream();
                        using (Stream s = e.Open()) s.CopyTo(ms);
                        string n = Path.GetFileNameWithoutExtension(e.FullName);
                        Object o = Resources.FromBytes(n, Path.GetExtension(e.FullName).ToLowerInvariant(), ms.ToArray());
                        if (o != null) b.assets[n] = o;
                    }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            return b;
        }

        public bool Contains(string name) { return assets.ContainsKey(name); }
        public Object Load(string name) { Object o; return assets.TryGetValue(name, out o) ? o : null; }
        public Object Load(string name, Type type) { Object o = Load(name); return o != null && type.IsInstanceOfType(o) ? o : null; }
        public T Load<T>(string name) where T : Object { return Load(name, typeof(T)) as T; }
        public Object[] LoadAll() { return assets.Values.ToArray(); }
        public Object[] LoadAll(Type type) { return assets.Values.Where(type.IsInstanceOfType).ToArray(); }
        /// <summary>
        /// The flag is ignored: only the bundle's own table is emptied, while Unity with true also
        /// destroys the objects already loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { assets.Clear(); }
    }

    /// <summary>A Java class on the phone: calls go to the object registered under its name with Register.</summary>
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, object> natives = new Dictionary<string, object>();
        public static void Register(string javaClass, object implementation) { natives[javaClass] = implementation; }
        internal static void Reset() { natives.Clear(); }

        protected readonly string className;
        /// <summary>
        /// The constructor arguments are ignored and nothing is built; Unity calls the Java
        /// constructor with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        protected object Dispatch(string method, object[] args)
        {
            object impl;
            if (!natives.TryGetValue(className, out impl))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            args = args ?? new object[0];
            // The first method with the right name and argument count wins; Unity picks the Java
            // method from the argument types.
            MethodInfo m = impl.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + method);
            try
            {
                return m.Invoke(impl, args.Zip(m.GetParameters(), (a, p) => a == null ? null : Convert.ChangeType(a, p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                throw new AndroidJavaException(ex.InnerException.Message);
            }
        }
        public void Call(string method, params object[] args) { Dispatch(method, args); }
        public T Call<T>(string method, params object[] args) { return (T)Dispatch(method, args); }
        /// <summary>
        /// Static and instance calls reach the same registered object, unlike Unity, which calls a
        /// Java static method here.
        /// </summary>
        public void CallStatic(string method, params object[] args) { Dispatch(method, args); }
        public T CallStatic<T>(string method, params object[] args) { return (T)Dispatch(method, args); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>The native side's way back into the game: a message to a GameObject, delivered next frame.</summary>
    public static class UnityPlayer
    {
        public static void UnitySendMessage(string objectName, string method, string arg)
        {
            Engine.RunNextFrame(() =>
            {
                GameObject g = GameObject.Find(objectName);
                if (g == null) Debug.LogError("UnitySendMessage: no object named " + objectName);
                else g.SendMessage(method, arg);
            });
        }
    }
}
