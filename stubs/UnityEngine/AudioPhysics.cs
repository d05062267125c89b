// Stand-in for Unity's audio (clips decoded from WAV, sources that keep play time; nothing is heard) and
// physics (Physics.Raycast against the scene's sphere, box and capsule colliders by their transforms).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool GetData(float[] target, int offsetSamples)
        {
            // Reading stops at the clip's end and leaves the rest of target unchanged, and true is
            // always returned. Unity's GetData wraps past the end to the clip's start.
            Array.Copy(data, Math.Min(offsetSamples * channels, data.Length), target, 0, Math.Min(target.Length, Math.Max(0, data.Length - offsetSamples * channels)));
            return true;
        }

        /// <summary>Decodes a PCM WAV file (8, 16 or 32-bit); null when it is not one.</summary>
        public static AudioClip FromWav(string name, byte[] b)
        {
            if (b == null || b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[8] != 'W') return null;
            int ch = 1, rate = 0, bits = 16, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ") { ch = BitConverter.ToInt16(b, pos + 10); rate = BitConverter.ToInt32(b, pos + 12); bits = BitConverter.ToInt16(b, pos + 22); }
                else if (id == "data")
                {
                    size = Math.Min(size < 0 ? int.MaxValue : size, b.Length - pos - 8);
                    int bytes = bits / 8, count = size / bytes;
                    float[] d = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int o = pos + 8 + i * bytes;
                        d[i] = bits == 8 ? (b[o] - 128) / 128f : bits == 16 ? BitConverter.ToInt16(b, o) / 32768f : BitConverter.ToInt32(b, o) / 2147483648f;
                    }
                    return new AudioClip { name = name, channels = ch, frequency = rate, samples = count / Math.Max(ch, 1), data = d };
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }

    /// <summary>Keeps what plays and for how long; Played lists every clip started, for the host to report.</summary>
    public class AudioSource : Behaviour
    {
        public static event System.Action<AudioSource, AudioClip> Played;
        public AudioClip clip;
        public float pitch = 1;
        public bool loop, playOnAwake = true, mute;
        public float time;
        bool playing;
        float oneShotLeft;
        public bool isPlaying { get { return playing || oneShotLeft > 0; } }
        public void Play() { if (clip == null) return; playing = true; time = 0; if (Played != null) Played(this, clip); }
        /// <summary>
        /// The delay is ignored and the clip starts at once, unlike Unity, which waits that many
        /// samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void Stop() { playing = false; oneShotLeft = 0; time = 0; }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            oneShotLeft = Mathf.Max(oneShotLeft, c.length);
            if (Played != null) Played(this, c);
        }
        internal void Advance(float dt)
        {
            oneShotLeft = Mathf.Max(0, oneShotLeft - dt);
            if (!playing) return;
            time += dt * pitch;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0) time %= clip.length;
                else { playing = false; time = 0; }
            }
        }
    }
    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        /// <summary>
        /// Never set in this stub, so normal stays zero, where Unity gives the surface normal at
        /// the hit.
        /// </summary>
        public Vector3 normal { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Built from the transform's position and scale, whatever the collider's shape, center or
        /// size, where Unity gives the world bounds of the collider's own shape.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        /// <summary>Distance along the ray to this collider's surface, or -1.</summary>
        internal virtual float Hit(Ray ray) { return -1; }
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            float d = Hit(ray);
            hit = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d) };
            return d >= 0 && d <= maxDistance;
        }
        // Ray against a sphere in world space.
        internal static float Sphere(Ray ray, Vector3 c, float r)
        {
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0) return -1;
            float s = Mathf.Sqrt(disc), t = -b - s;
            // A ray starting inside the sphere hits its far side here, and the box test does the
            // same. Unity does not report colliders that contain the ray's origin.
            if (t < 0) t = -b + s;
            return t < 0 ? -1 : t;
        }
        internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override float Hit(Ray ray) { return Sphere(ray, transform.TransformPoint(center), radius * MaxAbs(transform.lossyScale)); }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        // Slab test in the box's local space.
        internal override float Hit(Ray ray)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformDirection(ray.direction);
            Vector3 s = transform.lossyScale;
            d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2;
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i]) > half) return -1; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            if (tmax < Mathf.Max(tmin, 0)) return -1;
            Vector3 local = o + d * (tmin >= 0 ? tmin : tmax) + center;
            return Vector3.Distance(ray.origin, transform.TransformPoint(local));
        }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        // Nearest hit of the spheres swept along the capsule's axis, sampled.
        internal override float Hit(Ray ray)
        {
            Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
            float scale = MaxAbs(transform.lossyScale), r = radius * scale;
            Vector3 a = transform.TransformPoint(center - axis * Mathf.Max(0, height / 2 - radius));
            Vector3 b = transform.TransformPoint(center + axis * Mathf.Max(0, height / 2 - radius));
            float best = -1;
            // The capsule is approximated by 17 spheres along its axis, so a grazing ray can miss
            // where it would hit Unity's exact capsule.
            for (int i = 0; i <= 16; i++)
            {
                float t = Sphere(ray, Vector3.Lerp(a, b, i / 16f), r);
                if (t >= 0 && (best < 0 || t < best)) best = t;
            }
            return best;
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// sharedMesh is ignored: the collider is tested as a sphere of half the largest scale
        /// around the transform's position, not by the mesh's triangles as in Unity.
        /// </summary>
        internal override float Hit(Ray ray) { return Sphere(ray, transform.position, 0.5f * MaxAbs(transform.lossyScale)); }
    }
    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public Vector3 velocity;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(ray, distance, layerMask);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
        }
        public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject g in Engine.SceneObjects().Where(g => g.activeInHierarchy && ((1 << g.layer) & layerMask) != 0))
                foreach (Collider c in g.GetComponents<Collider>().Where(c => c.enabled))
                {
                    RaycastHit h;
                    if (c.Raycast(ray, out h, distance)) hits.Add(h);
                }
            // Sorted nearest first, where Unity's RaycastAll returns its hits in no guaranteed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
