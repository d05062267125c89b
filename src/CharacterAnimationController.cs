/*
 * Sorts the clips of the legacy Animation component by name prefix into idles, walks, postures and
 * gestures, and indexes them under the dash-separated parts of their names so that callers can
 * pick clips by tag. RefreshCharacterAnimations rebuilds this state on Start and OnEnable, and a
 * tag query rebuilds it if it has never been built. Playing a walk starts a DelayedCall timer that
 * runs EndWalk, which moves the character forward by the distance the walk root covered and
 * returns to the current idle. Playing a posture starts a timer that fades back to that idle. A
 * CharacterCustomizer on the same object can add tag filters to every query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ixterex/Character/AnimationController")]
public class CharacterAnimationController : MonoBehaviour
{
    /// <summary>
    /// Describes one clip as sorted by RefreshCharacterAnimations. For walks, timeLength is the
    /// speed-adjusted length, so a 2 s clip at speed 1.2 gives about 1.67 s, and endOffset holds
    /// the clip bounds' z size less 0.5.
    /// </summary>
    public class AnimationDesc
    {
        public enum AnimationType
        {
            GESTURE,
            POSTURE,
            IDLE,
            WALK
        }

        public string name;

        public AnimationType mAnimType;

        public float timeLength;

        public Vector3 endOffset;

        public string label;

        public AnimationDesc(string animName, AnimationType animType, string animLabel)
        {
            name = animName;
            label = animLabel;
            timeLength = 0f;
            endOffset = new Vector3(0f, 0f, 0f);
            mAnimType = animType;
        }

        public AnimationDesc(string animName, AnimationType animType, string animLabel, float time, Vector3 delta)
        {
            name = animName;
            label = animLabel;
            timeLength = time;
            endOffset = delta;
            mAnimType = animType;
        }
    }

    /// <summary>
    /// Layers set in RefreshCharacterAnimations; idles, walks and postures share layer 3, below
    /// gestures on 5.
    /// </summary>
    private const int ANIM_IDLE_LAYER = 3;

    private const int ANIM_WALK_LAYER = 3;

    private const int ANIM_GESTURE_LAYER = 5;

    /// <summary>
    /// Path from this transform to the bone whose local z offset EndWalk takes as the distance
    /// walked.
    /// </summary>
    public string walkRootTransformPath = "master/reference/body_locator/sacroiliac";

    private bool hasWalks;

    private bool hasIdles;

    private bool hasGestures;

    private DelayedCall walkingCall;

    private DelayedCall postureCall;

    private Dictionary<string, List<string>> mTagNames;

    private Dictionary<string, AnimationDesc> mAnimations;

    private string mIdleAnimationName = string.Empty;

    private string mLastPlayedGestureAnimation = string.Empty;

    /// <summary>
    /// Looks the component up by its type name; a null object gives null.
    /// </summary>
    public static CharacterAnimationController Get(GameObject go)
    {
        if (go != null)
        {
            return go.GetComponent("CharacterAnimationController") as CharacterAnimationController;
        }
        return null;
    }

    public void PlayAnimation(string clipName)
    {
        CrossFadeAnimation(clipName, 0.25f);
    }

    /// <summary>
    /// Names not found by RefreshCharacterAnimations, such as facial clips, are ignored without any
    /// error.
    /// </summary>
    public void CrossFadeAnimation(string clipName, float crossFade)
    {
        if (mAnimations.ContainsKey(clipName))
        {
            CrossFadeAnimation(mAnimations[clipName], crossFade);
        }
    }

    /// <summary>
    /// Switching to a posture, idle or walk ends any current walk first, so EndWalk commits the
    /// walked distance before the root is reset, and drops a posture's pending fade back to idle.
    /// Gestures play over a walk or a posture.
    /// </summary>
    public void CrossFadeAnimation(AnimationDesc anim, float crossFade)
    {
        if (anim != null)
        {
            switch (anim.mAnimType)
            {
                case AnimationDesc.AnimationType.POSTURE:
                case AnimationDesc.AnimationType.IDLE:
                case AnimationDesc.AnimationType.WALK:
                    if (IsWalking())
                    {
                        EndWalk();
                    }
                    if (postureCall != null)
                    {
                        postureCall.Cancel();
                        postureCall = null;
                    }
                    break;
            }
            base.animation.CrossFade(anim.name, crossFade);
            switch (anim.mAnimType)
            {
                case AnimationDesc.AnimationType.WALK:
                    walkingCall = new DelayedCall(anim.timeLength, EndWalk);
                    break;
                case AnimationDesc.AnimationType.IDLE:
                    mIdleAnimationName = anim.name;
                    break;
                case AnimationDesc.AnimationType.POSTURE:
                    // Starts the fade back to idle crossFade seconds before the posture ends, so
                    // the fade finishes with the clip. The call is kept, so a walk, idle or
                    // posture started before then cancels it.
                    postureCall = new DelayedCall(base.animation[anim.name].length - crossFade, EndPostureHack);
                    break;
            }
        }
    }

    /// <summary>
    /// Gestures and postures report the clip's own length, while walks report the speed-adjusted
    /// timeLength that also times EndWalk. Idles and unknown names return 0.
    /// </summary>
    public float GetAnimationLength(string clipName)
    {
        if (mAnimations.ContainsKey(clipName))
        {
            AnimationDesc animationDesc = mAnimations[clipName];
            switch (animationDesc.mAnimType)
            {
                case AnimationDesc.AnimationType.GESTURE:
                case AnimationDesc.AnimationType.POSTURE:
                    return base.animation[animationDesc.name].length;
                case AnimationDesc.AnimationType.WALK:
                    return animationDesc.timeLength;
                default:
                    return 0f;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so every index is valid, but the list
    /// must not be empty.
    /// </summary>
    public string GetRandomAnimation(List<string> animationList)
    {
        int index = UnityEngine.Random.Range(0, animationList.Count);
        return animationList[index];
    }

    public bool HasGestures()
    {
        return hasGestures;
    }

    /// <summary>
    /// Falls back to every GESTURE-typed clip when no name contains a "gesture" part; hasGestures
    /// ensures that fallback is not empty. Returns the name of the last gesture played, which does
    /// not change when there are no gestures.
    /// </summary>
    public string PlayRandomGesture()
    {
        if (HasGestures())
        {
            List<string> animationsWithTag = GetAnimationsWithTag("gesture");
            if (animationsWithTag.Count == 0)
            {
                foreach (KeyValuePair<string, AnimationDesc> mAnimation in mAnimations)
                {
                    if (mAnimation.Value.mAnimType == AnimationDesc.AnimationType.GESTURE)
                    {
                        animationsWithTag.Add(mAnimation.Key);
                    }
                }
            }
            PlayNextAnimation(animationsWithTag, ref mLastPlayedGestureAnimation);
        }
        return mLastPlayedGestureAnimation;
    }

    public bool HasWalks()
    {
        return hasWalks;
    }

    /// <summary>
    /// walkingCall is cleared only by EndWalk, so this stays true from the start of a walk until
    /// its timer fires or another posture, idle or walk replaces it.
    /// </summary>
    public bool IsWalking()
    {
        return walkingCall != null;
    }

    public void PlayRandomWalk()
    {
        if (HasWalks())
        {
            List<string> animationsWithTag = GetAnimationsWithTag("walk");
            if (animationsWithTag.Count > 0)
            {
                PlayAnimation(GetRandomAnimation(animationsWithTag));
            }
        }
    }

    /// <summary>
    /// Reports idle clips, which ChangeToRandomPosture cycles through.
    /// </summary>
    public bool HasPostures()
    {
        return hasIdles;
    }

    public void ChangeToRandomPosture()
    {
        if (HasPostures())
        {
            // Passing mIdleAnimationName by ref makes the chosen clip the new idle, the same as
            // starting an idle through CrossFadeAnimation.
            PlayNextAnimation(GetAnimationsWithTag("idle"), ref mIdleAnimationName);
        }
    }

    /// <summary>
    /// Moves the root motion into the transform. For example, a walk root at local z 1.5 moves the
    /// character 1.5 along its facing and resets the root's z to 0, so the body stays where it
    /// appears.
    /// </summary>
    private void EndWalk()
    {
        Transform walkRoot = base.transform.Find(walkRootTransformPath);
        if (walkRoot != null)
        {
            base.transform.position += base.transform.rotation * new Vector3(0f, 0f, walkRoot.localPosition.z);
            walkRoot.localPosition += new Vector3(0f, 0f, -walkRoot.localPosition.z);
        }
        // Cancelling matters when CrossFadeAnimation ends a walk early, since otherwise the timer
        // would run EndWalk a second time.
        if (walkingCall != null)
        {
            walkingCall.Cancel();
            walkingCall = null;
        }
        // Play is used without a fade, so the idle replaces the walk at once; nothing plays when
        // no idle has been set yet.
        if (mIdleAnimationName.Length > 0)
        {
            base.animation.Play(mIdleAnimationName);
        }
    }

    private void EndPostureHack()
    {
        if (mIdleAnimationName.Length > 0)
        {
            base.animation.CrossFade(mIdleAnimationName, 0.25f);
        }
    }

    /// <summary>
    /// Cycles through the list in order. With [a, b, c], a last clip of b gives c, a last clip of c
    /// wraps to a, and a name not in the list makes IndexOf return -1, so the index becomes 0. The
    /// list must not be empty.
    /// </summary>
    private void PlayNextAnimation(List<string> animations, ref string lastPlayedAnimationName)
    {
        int index = animations.IndexOf(lastPlayedAnimationName) + 1;
        if (index < 0 || index >= animations.Count)
        {
            index = 0;
        }
        string nextName = animations[index];
        lastPlayedAnimationName = nextName;
        PlayAnimation(nextName);
    }

    /// <summary>
    /// Indexes the original name under each lower-cased dash part; "Walk-Slow" is listed under
    /// "walk" and "slow", and a name is never listed twice under one tag.
    /// </summary>
    private void AddAnimationToTagNames(string animName)
    {
        foreach (string tag in animName.ToLower().Split('-'))
        {
            if (mTagNames.ContainsKey(tag))
            {
                if (!mTagNames[tag].Contains(animName))
                {
                    mTagNames[tag].Add(animName);
                }
            }
            else
            {
                mTagNames.Add(tag, new List<string> { animName });
            }
        }
    }

    /// <summary>
    /// Builds a new list because GetAnimationsWithTags appends the customizer's filters to the list
    /// it is given.
    /// </summary>
    public List<string> GetAnimationsWithTag(string tagName)
    {
        List<string> list = new List<string>();
        list.Add(tagName);
        return GetAnimationsWithTags(list);
    }

    public List<string> GetAnimationsWithTags(string firstTag, string secondTag)
    {
        List<string> list = new List<string>();
        list.Add(firstTag);
        list.Add(secondTag);
        return GetAnimationsWithTags(list);
    }

    /// <summary>
    /// Returns the clips listed under every tag, matched without regard to case. With tags walk and
    /// slow, where walk lists walk-slow and walk-fast and slow lists walk-slow and idle-slow, the
    /// result is walk-slow. Any unknown tag, or an empty intersection, ends the loop early with an
    /// empty list, and an empty tag list also yields an empty list. The passed list is extended in
    /// place with the customizer's filters.
    /// </summary>
    public List<string> GetAnimationsWithTags(List<string> tagNames)
    {
        List<string> result = null;
        if (mTagNames == null)
        {
            RefreshCharacterAnimations();
        }
        CharacterCustomizer customizer = base.gameObject.GetComponent<CharacterCustomizer>();
        if (customizer != null)
        {
            tagNames.AddRange(customizer.GatherAnimationFilters(tagNames));
        }
        foreach (string tagName in tagNames)
        {
            string key = tagName.ToLower();
            if (mTagNames.ContainsKey(key))
            {
                List<string> tagged = mTagNames[key];
                if (result == null)
                {
                    result = new List<string>();
                    foreach (string name in tagged)
                    {
                        result.Add(name);
                    }
                }
                else
                {
                    List<string> common = new List<string>();
                    foreach (string name in result)
                    {
                        if (tagged.Contains(name))
                        {
                            common.Add(name);
                        }
                    }
                    result = common;
                }
            }
            else
            {
                result = new List<string>();
            }
            if (result.Count == 0)
            {
                return result;
            }
        }
        if (result != null)
        {
            return result;
        }
        return new List<string>();
    }

    /// <summary>
    /// Replaces every map and flag, and clears the current idle, so clips added or removed since
    /// the last run are picked up. The prefix checks are case-sensitive, while tags are
    /// lower-cased.
    /// </summary>
    public void RefreshCharacterAnimations()
    {
        mAnimations = new Dictionary<string, AnimationDesc>();
        mTagNames = new Dictionary<string, List<string>>();
        mIdleAnimationName = string.Empty;
        hasWalks = false;
        hasIdles = false;
        hasGestures = false;
        foreach (AnimationState item in base.animation)
        {
            if (item.name.StartsWith("idle"))
            {
                item.wrapMode = WrapMode.Loop;
                item.layer = ANIM_IDLE_LAYER;
                AnimationDesc animationDesc = new AnimationDesc(item.name, AnimationDesc.AnimationType.IDLE, item.name);
                hasIdles = true;
                mAnimations.Add(item.name, animationDesc);
                AddAnimationToTagNames(item.name);
                continue;
            }
            if (item.name.StartsWith("walk"))
            {
                // The walk speed has to be set before timeLength is taken from length / speed.
                item.speed = 1.2f;
                AnimationDesc walkDesc = new AnimationDesc(item.name, AnimationDesc.AnimationType.WALK, item.name, item.length / item.speed, new Vector3(0f, 0f, item.clip.localBounds.size.z - 0.5f));
                item.layer = ANIM_WALK_LAYER;
                hasWalks = true;
                mAnimations.Add(item.name, walkDesc);
                AddAnimationToTagNames(item.name);
                continue;
            }
            // When the object has facial animation, its facial clips are skipped entirely, so they
            // never get a layer or an entry.
            bool isBodyClip = true;
            if (FaceBlender.HasFacialAnimation(base.gameObject))
            {
                isBodyClip = !FaceBlender.Get(base.gameObject).IsFacialAnimationClip(item.name);
            }
            if (isBodyClip)
            {
                item.layer = ANIM_GESTURE_LAYER;
                AnimationDesc animationDesc = new AnimationDesc(item.name, AnimationDesc.AnimationType.GESTURE, item.name);
                // Ordinary gestures play only on the bone found as a mixing transform and its
                // children, so they run over a walk or posture; postures get no mixing transform
                // and drive the whole body.
                if (!item.name.StartsWith("posture"))
                {
                    Transform mixingTransform = base.transform.Find(FaceBlender.bodyBase);
                    if (mixingTransform == null)
                    {
                        mixingTransform = base.transform.Find("Container/dst:master/dst:reference/dst:body_locator/dst:sacroiliac/dst:vl5");
                    }
                    if (mixingTransform != null)
                    {
                        item.AddMixingTransform(mixingTransform);
                    }
                }
                else
                {
                    animationDesc.mAnimType = AnimationDesc.AnimationType.POSTURE;
                    item.layer = 3;
                }
                // Postures alone do not count as gestures, since PlayRandomGesture plays none of them.
                hasGestures |= animationDesc.mAnimType == AnimationDesc.AnimationType.GESTURE;
                mAnimations.Add(item.name, animationDesc);
                AddAnimationToTagNames(item.name);
            }
        }
    }

    /// <summary>
    /// Start and OnEnable both rebuild, so re-enabling the component picks up a changed clip set.
    /// </summary>
    private void Start()
    {
        RefreshCharacterAnimations();
    }

    private void Awake()
    {
    }

    private void OnEnable()
    {
        RefreshCharacterAnimations();
    }

    private void Update()
    {
    }
}
