// Stand-in for Unity's rendering: a renderer is not rebuilt. Camera does real projection maths; textures keep
// their size and pixels (PNG/JPEG sizes read from the header, EncodeToPNG writes a real PNG); materials and
// meshes keep the values they are given; Graphics and GL record what is drawn, where and with which material.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, RGB565 = 4, ARGB4444, ARGB1555, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f, farClipPlane = 1000;
        public bool orthographic;
        public float orthographicSize = 5;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        float? mAspect;

        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); }
        }
        /// <summary>
        /// Unity's current is the camera rendering at that moment and null otherwise; here it is
        /// always main.
        /// </summary>
        public static Camera current { get { return main; } }
        public static Camera[] allCameras
        {
            get
            {
                return Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>())
                    .Where(c => c.enabled).OrderBy(c => c.depth).ToArray();
            }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
            set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }
        public float aspect
        {
            get { return mAspect ?? pixelRect.width / pixelRect.height; }
            set { mAspect = value; }
        }
        /// <summary>
        /// The body is empty, so nothing is drawn, while Unity renders the camera's view at once.
        /// </summary>
        public void Render() { }
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; depth = other.depth;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        // Camera space: x right, y up, looking down +z (Unity's view looks down -z with z flipped).
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float halfH = orthographic ? orthographicSize : local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return new Vector3(0.5f + local.x / (2 * halfW), 0.5f + local.y / (2 * halfH), local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            float halfH = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), halfW = halfH * aspect;
            if (orthographic)
            {
                Vector3 o = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, nearClipPlane);
                return new Ray(transform.position + transform.rotation * o, transform.forward);
            }
            Vector3 dir = new Vector3((v.x - 0.5f) * 2 * halfW, (v.y - 0.5f) * 2 * halfH, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every shader reports support here; in Unity the answer depends on the graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue = 2000;
        /// <summary>
        /// Any name gives a new shader, one per call, while Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; renderQueue = shader == null ? 2000 : shader.renderQueue; }
        public Material(Material other)
        {
            shader = other.shader; name = other.name; renderQueue = other.renderQueue;
            foreach (var p in other.props) props[p.Key] = p.Value;
        }
        /// <summary>
        /// The source string is ignored and the shader is a blank one with an empty name.
        /// </summary>
        public Material(string contents) { shader = new Shader(); }

        T Get<T>(string prop, T dflt) { object v; return props.TryGetValue(prop, out v) ? (T)v : dflt; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        /// <summary>
        /// _Color and _MainTex count as present whatever the shader, unlike Unity, where the shader
        /// decides which properties exist.
        /// </summary>
        public bool HasProperty(string prop) { return props.ContainsKey(prop) || prop == "_Color" || prop == "_MainTex"; }
        public void SetColor(string prop, Color c) { props[prop] = c; }
        public Color GetColor(string prop) { return Get(prop, Color.white); }
        public void SetTexture(string prop, Texture t) { props[prop] = t; }
        public Texture GetTexture(string prop) { return Get<Texture>(prop, null); }
        public void SetTextureScale(string prop, Vector2 v) { props[prop + "_ST.scale"] = v; }
        public Vector2 GetTextureScale(string prop) { return Get(prop + "_ST.scale", Vector2.one); }
        public void SetTextureOffset(string prop, Vector2 v) { props[prop + "_ST.offset"] = v; }
        public Vector2 GetTextureOffset(string prop) { return Get(prop + "_ST.offset", Vector2.zero); }
        public void SetInt(string prop, int v) { props[prop] = (float)v; }
        /// <summary>
        /// The pass number is ignored and true is always returned; the material only becomes the
        /// one GL names on the quads it records.
        /// </summary>
        public bool SetPass(int pass) { GL.PassMaterial = this; return true; }
    }

    public class Renderer : Component
    {
        Material[] mMaterials = new Material[0];
        public bool enabled = true;
        /// <summary>
        /// These bounds are the transform's position and world scale, not the extent of the drawn
        /// geometry that Unity gives.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public Material[] sharedMaterials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); } }
        /// <summary>
        /// materials hands out the same Material objects as sharedMaterials; Unity gives this
        /// renderer its own copies on first access.
        /// </summary>
        public Material[] materials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set { if (mMaterials.Length == 0) mMaterials = new Material[1]; mMaterials[0] = value; }
        }
        /// <summary>
        /// material is the shared material itself, so a change reaches every renderer using it,
        /// unlike Unity, which gives this renderer its own copy.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
        public Bounds localBounds;
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// mesh is the shared mesh, with no per-filter copy as Unity makes.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public int[] triangles = new int[0];
        public int subMeshCount = 1;
        public Bounds bounds;
        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// Only vertices, triangles and uv are emptied; normals, colors, uv2, boneWeights and
        /// bindposes keep their arrays, while Unity clears all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 a = vertices[0], b = vertices[0];
            foreach (Vector3 v in vertices)
            {
                a = new Vector3(Mathf.Min(a.x, v.x), Mathf.Min(a.y, v.y), Mathf.Min(a.z, v.z));
                b = new Vector3(Mathf.Max(b.x, v.x), Mathf.Max(b.y, v.y), Mathf.Max(b.z, v.z));
            }
            bounds = new Bounds((a + b) / 2, b - a);
        }
        /// <summary>
        /// Only positions, uv and triangles are merged; normals, colors and other channels are
        /// dropped, and all triangles stay in one list even when subMeshCount counts the instances,
        /// where Unity keeps a submesh per instance.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (CombineInstance c in combine.Where(c => c.mesh != null))
            {
                int start = verts.Count;
                verts.AddRange(useMatrices ? c.mesh.vertices.Select(v => c.transform.MultiplyPoint(v)) : c.mesh.vertices);
                uvs.AddRange(c.mesh.uv);
                tris.AddRange(c.mesh.triangles.Select(i => i + start));
            }
            vertices = verts.ToArray(); uv = uvs.ToArray(); triangles = tris.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
            RecalculateBounds();
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public int GetNativeTextureID() { return GetInstanceID(); }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format = TextureFormat.ARGB32;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { this.format = format; }

        Color32[] Pixels
        {
            get
            {
                if (pixels == null || pixels.Length != width * height) pixels = new Color32[width * height];
                return pixels;
            }
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        /// <summary>
        /// Apply does nothing here, as there is no GPU copy to upload.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = null; return true; }
        public bool Resize(int w, int h, TextureFormat f, bool mipmap) { format = f; return Resize(w, h); }
        /// <summary>Reads the pixels of the active render target: no renderer draws here, so they are its clear colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Each pixel read is set to black, unlike Unity, which copies the rendered pixels.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }
        public void ReadPixels(Rect source, int destX, int destY, bool mipmap) { ReadPixels(source, destX, destY); }

        /// <summary>Takes the image's size from its PNG or JPEG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            width = w; height = h; pixels = null;
            return true;
        }
        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            return false;
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            Color32[] px = Pixels;
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = px[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new List<byte>();
            ihdr.AddRange(BigEndian(width)); ihdr.AddRange(BigEndian(height)); ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            s.Write(BigEndian(data.Length));
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            s.Write(BigEndian((int)~crc));
        }

        public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }
        /// <summary>Places the textures side by side in one row and returns their UV rects.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int w = textures.Sum(t => t.width + padding), h = textures.Length == 0 ? 1 : textures.Max(t => t.height);
            Resize(Math.Max(w, 1), h);
            var rects = new Rect[textures.Length];
            int x = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                rects[i] = new Rect((float)x / width, 0, (float)textures[i].width / width, (float)textures[i].height / height);
                x += textures[i].width + padding;
            }
            return rects;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        public bool isPowerOfTwo, useMipMap;
        bool created;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite rw) : this(width, height, depth, format) { }
        /// <summary>
        /// Create and Release only set a flag; no GPU resource is made or freed.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        /// <summary>Nothing is pooled here: each temporary is a new render texture of the size asked.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>The device camera: it sees the image file that WebCamTexture.ImagePath names (a host setting).</summary>
    public class WebCamTexture : Texture
    {
        public static string ImagePath;
        public static WebCamDevice[] devices
        {
            get { return string.IsNullOrEmpty(ImagePath) ? new WebCamDevice[0] : new[] { new WebCamDevice { name = "Camera" } }; }
        }
        public string deviceName;
        public float requestedFPS;
        public int requestedWidth, requestedHeight;
        public bool isPlaying { get; private set; }
        public WebCamTexture() { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName; this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
            width = requestedWidth; height = requestedHeight;
        }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this(null, requestedWidth, requestedHeight, 30) { }
        public void Play()
        {
            int w, h;
            if (!string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath) && Texture2D.ImageSize(File.ReadAllBytes(ImagePath), out w, out h))
            {
                width = w; height = h;
                isPlaying = true;
            }
        }
        public void Stop() { isPlaying = false; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1);
    }

    /// <summary>Blits and draws change no pixels here, as no renderer is rebuilt; each is recorded as a line (what
    /// went where, with which material) until the host takes them.</summary>
    public static class Graphics
    {
        const int Kept = 5000;
        static readonly Queue<string> recorded = new Queue<string>();
        internal static void Record(string line)
        {
            if (recorded.Count == Kept) recorded.Dequeue();
            recorded.Enqueue(line);
        }
        /// <summary>The lines drawn since the last call.</summary>
        public static List<string> TakeRecorded()
        {
            var lines = recorded.ToList();
            recorded.Clear();
            return lines;
        }
        internal static string Name(Texture t) { return t == null ? "none" : t.name == "" ? t.GetType().Name : t.name; }
        internal static string Name(Material m) { return m == null ? "none" : m.shader == null || m.shader.name == m.name ? m.name : m.name + " (" + m.shader.name + ")"; }
        internal static string Format(Rect r)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##},{1:0.##} {2:0.##}x{3:0.##})", r.x + 0f, r.y + 0f, r.width, r.height); // + 0 prints -0 as 0
        }

        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }
        /// <summary>As in Unity, the source becomes the material's _MainTex.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { if (mat != null) mat.mainTexture = source; Record("Blit " + Name(source) + " -> " + Name(dest) + " with " + Name(mat)); }
        /// <summary>
        /// The pass number is ignored.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Blit(source, dest, mat); }
        public static void Blit(Texture source, Material mat) { Blit(source, null, mat); }
        public static void DrawTexture(Rect r, Texture t) { DrawTexture(r, t, null); }
        public static void DrawTexture(Rect r, Texture t, Material mat)
        {
            Record("DrawTexture " + Name(t) + " at " + Format(r) + " on " + Name(RenderTexture.active) + " with " + Name(mat));
        }
        /// <summary>
        /// The source rect and border sizes are ignored; the whole texture is recorded as drawn
        /// into r.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t, Rect source, int l, int r2, int t2, int b, Material mat = null) { DrawTexture(r, t, mat); }
    }

    /// <summary>Immediate-mode drawing: each quad is recorded with where it lands on the active target (in its pixels,
    /// origin bottom-left, through the loaded pixel matrix), where the [0,1] square of its second texture
    /// coordinates falls on it, and its material's main texture.</summary>
    public static class GL
    {
        public const int QUADS = 7, LINES = 1;
        static int depth, mode = -1;
        static float[] pixelMatrix;
        static readonly Vector2[] texCoords = new Vector2[2];
        static readonly List<Vector3> vertices = new List<Vector3>();
        static readonly List<Vector2[]> vertexCoords = new List<Vector2[]>();
        internal static Material PassMaterial;

        /// <summary>
        /// Push and Pop only count; unlike Unity, PopMatrix does not restore the matrix saved by
        /// PushMatrix, so a LoadPixelMatrix made in between stays in force after it.
        /// </summary>
        public static void PushMatrix() { depth++; }
        public static void PopMatrix() { depth--; }
        public static void LoadPixelMatrix() { pixelMatrix = null; }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { pixelMatrix = new[] { left, right, bottom, top }; }
        /// <summary>
        /// Only QUADS are recorded: vertices given in any other mode, LINES included, are dropped
        /// at End.
        /// </summary>
        public static void Begin(int mode) { GL.mode = mode; vertices.Clear(); vertexCoords.Clear(); }
        public static void End() { mode = -1; vertices.Clear(); vertexCoords.Clear(); }
        public static void Vertex(Vector3 v) { Vertex3(v.x, v.y, v.z); }
        public static void Vertex3(float x, float y, float z)
        {
            vertices.Add(new Vector3(x, y, z));
            vertexCoords.Add((Vector2[])texCoords.Clone());
            if (mode == QUADS && vertices.Count == 4)
            {
                RecordQuad();
                vertices.Clear();
                vertexCoords.Clear();
            }
        }
        /// <summary>
        /// Only units 0 and 1 are kept; coordinates for higher units are ignored.
        /// </summary>
        public static void MultiTexCoord2(int unit, float x, float y) { if (unit >= 0 && unit < texCoords.Length) texCoords[unit] = new Vector2(x, y); }
        /// <summary>
        /// Color, Clear and Viewport do nothing here; in particular a viewport does not change
        /// where quads are placed.
        /// </summary>
        public static void Color(Color c) { }
        public static void Clear(bool depth, bool color, Color background) { }
        public static void Viewport(Rect r) { }

        /// <summary>From two opposite corners of the quad: its rect and the rect where coordinates 0..1 of
        /// texture unit 1 fall, both in the target's pixels.</summary>
        static void RecordQuad()
        {
            RenderTexture target = RenderTexture.active;
            float w = target != null ? target.width : Screen.width, h = target != null ? target.height : Screen.height;
            float[] m = pixelMatrix ?? new[] { 0, w, 0, h };
            Func<float, float> px = x => (x - m[0]) / (m[1] - m[0]) * w, py = y => (y - m[2]) / (m[3] - m[2]) * h;
            Vector3 a = vertices[0], c = vertices[2];
            Vector2 ta = vertexCoords[0][1], tc = vertexCoords[2][1];
            Func<float, float, float, float, float, float> at = (p0, p1, t0, t1, t) => p0 + (t - t0) / (t1 - t0) * (p1 - p0);
            Func<float, float, float, float, Rect> rect = (x0, y0, x1, y1) =>
                new Rect(Mathf.Min(px(x0), px(x1)), Mathf.Min(py(y0), py(y1)), Mathf.Abs(px(x1) - px(x0)), Mathf.Abs(py(y1) - py(y0)));
            string line = "GL quad on " + Graphics.Name(target) + " " + Graphics.Format(rect(a.x, a.y, c.x, c.y)) + " with " + Graphics.Name(PassMaterial);
            if (ta.x != tc.x && ta.y != tc.y)
                line += ": texture 1 at " + Graphics.Format(rect(at(a.x, c.x, ta.x, tc.x, 0), at(a.y, c.y, ta.y, tc.y, 0), at(a.x, c.x, ta.x, tc.x, 1), at(a.y, c.y, ta.y, tc.y, 1)));
            if (PassMaterial != null) line += "; main texture " + Graphics.Name(PassMaterial.mainTexture);
            Graphics.Record(line);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }
}
