// Stand-in for Unity's legacy Animation: clips are placeholders with a name and a length; each AnimationState
// keeps its time, weight, speed, layer, wrap mode and enabled flag and advances every frame; Play, CrossFade,
// Blend, Stop, IsPlaying and PlayQueued act on them. No pose is sampled, except the local position and scale
// curves a clip was given with SetCurve (a walk's root travel, the idles' head scale), which a playing state
// writes onto its transform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationBlendMode { Blend, Additive }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public class AnimationEvent
    {
        /// <summary>
        /// Only time is kept; Unity's AnimationEvent also carries the function name and the
        /// parameter values it passes to that function.
        /// </summary>
        public float time;
    }

    public class AnimationClip : Object
    {
        public float length = 1;
        public WrapMode wrapMode;
        public Bounds localBounds;
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
        internal readonly List<KeyValuePair<string, AnimationCurve>> curves = new List<KeyValuePair<string, AnimationCurve>>();
        /// <summary>Only Transform "localPosition.x|y|z" and "localScale.x|y|z" curves are kept.</summary>
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            // The type argument is ignored, and any curve is stored under its path and property.
            // Sample writes localScale curves to scale and every other curve to position, where
            // Unity would animate the named property of the given type.
            curves.Add(new KeyValuePair<string, AnimationCurve>(relativePath + ":" + propertyName, curve));
        }
    }

    public class AnimationState
    {
        internal Animation owner;
        internal float fadeTarget = -1, fadeSpeed;
        internal bool queued;
        public AnimationClip clip { get; internal set; }
        public string name;
        public float time;
        public float speed = 1;
        public float weight;
        public bool enabled;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        internal readonly List<Transform> mixing = new List<Transform>();
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
        public void AddMixingTransform(Transform t) { mixing.Add(t); }
        /// <summary>
        /// Mixing transforms are only recorded here: recursive is ignored, and sampling is not
        /// limited to them. In Unity they restrict the state to those transforms, and to their
        /// children when recursive.
        /// </summary>
        public void AddMixingTransform(Transform t, bool recursive) { mixing.Add(t); }
        internal WrapMode EffectiveWrap
        {
            get { return wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode; }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public bool isPlaying { get { return states.Any(s => s.enabled); } }

        bool autoPlayed;

        public void AddClip(AnimationClip c, string name)
        {
            RemoveClip(name);
            states.Add(new AnimationState { owner = this, clip = c, name = name });
            if (clip == null) clip = c;
        }
        /// <summary>
        /// firstFrame and lastFrame are ignored and the whole clip is added, where Unity makes a
        /// clip from that frame range.
        /// </summary>
        public void AddClip(AnimationClip c, string name, int firstFrame, int lastFrame) { AddClip(c, name); }
        /// <summary>Instantiate's copy: the copied states become this Animation's own, as each instance has its own
        /// in Unity, with their mixing transforms mapped into the copied tree.</summary>
        internal void OwnStates(System.Func<Transform, Transform> map)
        {
            for (int i = 0; i < states.Count; i++)
            {
                AnimationState s = states[i];
                AnimationState n = new AnimationState
                {
                    owner = this, clip = s.clip, name = s.name, time = s.time, speed = s.speed, weight = s.weight, enabled = s.enabled,
                    layer = s.layer, wrapMode = s.wrapMode, blendMode = s.blendMode, fadeTarget = s.fadeTarget, fadeSpeed = s.fadeSpeed, queued = s.queued
                };
                n.mixing.AddRange(s.mixing.Select(map));
                states[i] = n;
            }
        }
        public void RemoveClip(string name) { states.RemoveAll(s => s.name == name); }
        public void RemoveClip(AnimationClip c) { states.RemoveAll(s => s.clip == c); }
        public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }

        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(clip.name); }
        /// <summary>
        /// The mode is ignored here; Unity stops the other states according to it.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState o in states.Where(o => o != s && (mode == PlayMode.StopAll || o.layer == s.layer))) Halt(o);
            s.enabled = true;
            s.weight = 1;
            s.fadeTarget = -1;
            if (s.time >= s.length && s.speed > 0) s.time = 0;
            return true;
        }

        public void CrossFade(string name) { CrossFade(name, 0.3f, PlayMode.StopSameLayer); }
        public void CrossFade(string name, float fadeLength) { CrossFade(name, fadeLength, PlayMode.StopSameLayer); }
        public void CrossFade(string name, float fadeLength, PlayMode mode)
        {
            AnimationState s = this[name];
            if (s == null) return;
            foreach (AnimationState o in states.Where(o => o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)))
                FadeTo(o, 0, fadeLength);
            if (!s.enabled) { s.time = 0; s.weight = 0; }
            s.enabled = true;
            FadeTo(s, 1, fadeLength);
        }
        public void Blend(string name) { Blend(name, 1, 0.3f); }
        public void Blend(string name, float targetWeight) { Blend(name, targetWeight, 0.3f); }
        public void Blend(string name, float targetWeight, float fadeLength)
        {
            AnimationState s = this[name];
            if (s == null) return;
            if (!s.enabled) { s.time = 0; s.weight = 0; }
            s.enabled = true;
            FadeTo(s, targetWeight, fadeLength);
        }
        static void FadeTo(AnimationState s, float target, float length)
        {
            if (length <= 0) { s.weight = target; s.fadeTarget = -1; if (target == 0) s.enabled = false; return; }
            s.fadeTarget = target;
            s.fadeSpeed = 1 / length;
        }

        public AnimationState PlayQueued(string name) { return PlayQueued(name, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string name, QueueMode mode)
        {
            AnimationState s = this[name];
            if (s == null) return null;
            if (mode == QueueMode.PlayNow || !states.Any(o => o.enabled && o.layer == s.layer)) { Play(name); return s; }
            // The named state itself is marked to start when its layer's playing state ends, and
            // it is returned. Unity instead returns a new clone of the state, which plays once the
            // others complete.
            s.queued = true;
            return s;
        }

        public void Stop() { foreach (AnimationState s in states) { Halt(s); s.queued = false; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) Halt(s); }
        static void Halt(AnimationState s) { s.enabled = false; s.time = 0; s.weight = 0; s.fadeTarget = -1; }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }

        void Sample(AnimationState s)
        {
            foreach (KeyValuePair<string, AnimationCurve> c in s.clip.curves)
            {
                string[] pathAndProperty = c.Key.Split(':');
                Transform t = pathAndProperty[0].Length == 0 ? transform : transform.Find(pathAndProperty[0]);
                if (t == null) continue;
                bool scale = pathAndProperty[1].StartsWith("localScale");
                Vector3 p = scale ? t.localScale : t.localPosition;
                p["xyz".IndexOf(pathAndProperty[1][pathAndProperty[1].Length - 1])] = c.Value.Evaluate(Mathf.Min(s.time, s.length));
                if (scale) t.localScale = p; else t.localPosition = p;
            }
        }

        internal void Advance(float dt)
        {
            if (!autoPlayed && (autoPlayed = true) && playAutomatically && clip != null) Play(clip.name);
            foreach (AnimationState s in states.Where(s => s.enabled).ToList())
            {
                s.time += dt * s.speed;
                Sample(s);
                if (s.fadeTarget >= 0)
                {
                    s.weight = Mathf.MoveTowards(s.weight, s.fadeTarget, dt * s.fadeSpeed);
                    if (s.weight == s.fadeTarget)
                    {
                        if (s.fadeTarget == 0) Halt(s);
                        s.fadeTarget = -1;
                    }
                }
                if (s.enabled && s.time >= s.length)
                {
                    switch (s.EffectiveWrap)
                    {
                        // Time wraps back into the clip here, while in Unity a looping state's
                        // time keeps growing past its length.
                        case WrapMode.Loop: s.time = s.length > 0 ? s.time % s.length : 0; break;
                        // The state's speed changes sign here, which Unity's PingPong does not do.
                        case WrapMode.PingPong: s.speed = -s.speed; s.time = s.length; break;
                        case WrapMode.ClampForever: s.time = s.length; break;
                        default:
                            Halt(s);
                            AnimationState next = states.FirstOrDefault(q => q.queued && q.layer == s.layer);
                            if (next != null) { next.queued = false; Play(next.name); }
                            break;
                    }
                }
            }
        }
    }
}
