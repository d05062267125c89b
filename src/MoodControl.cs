/*
 * Sets a mood on the actor by cross-fading to an idle clip tagged with that mood and passing the
 * mood to the eyes controller. It then schedules random conversational gestures across the
 * enclosing StoryBlock's length as delayed calls. Intro does all of this and marks the event done
 * at once, so the story can move on while the queued gestures fire later. CancelQueuedActions
 * cancels the gestures that are still pending, and Init clears the done flag before the next run.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ixterex/Story/MoodControl")]
public class MoodControl : StoryEvent 
{
    public string Mood;
    /// <summary>
    /// Intro and Tick set this flag and Init clears it; IsDone reads it.
    /// </summary>
    bool done = false;

    /// <summary>
    /// Holds the delayed gesture calls created by the most recent Intro; CancelQueuedActions walks
    /// this list.
    /// </summary>
    List<BaseDelayedCall> enqueuedActions;

    public override float Length {
        get {
            // Gesture and idle clip durations are not counted; only ForcedLength and Delay are.
            return ForcedLength + Delay;
        }
    }

    public override StoryBlockItem GetInternalBlockItem() {
        MoodBlockItem vbi = new MoodBlockItem();
        vbi.Mood = Mood;
        return vbi;
    }

    /// <summary>
    /// Prefers clips tagged both "idle" and the mood, and falls back to any "idle" clip; the first
    /// match is cross-faded in. The eyes get the mood even when no animation controller exists.
    /// </summary>
    public void ApplyMoodToIdles(float crossFade = 0.5f)
    {
        CharacterAnimationController controller = CharacterAnimationController.Get(Actor);
        if (controller != null)
        {
            List<string> availClips = controller.GetAnimationsWithTags("idle", Mood);
            if (availClips.Count == 0) {
                availClips = controller.GetAnimationsWithTag("idle");
            }
            if (availClips.Count > 0) {
                UnityGate.DebugLog("Applying idle:" + availClips[0]);
                controller.CrossFadeAnimation(availClips[0], crossFade);
            } else {
                UnityGate.DebugLog("Found no idle clip for tags:" + Mood);
            }
        }
        EyesController eyesController = EyesController.Get(Actor);
        if (eyesController != null)
        {
            eyesController.ApplyMoodValues(Mood);
        }
    }

    /// <summary>
    /// A shallow copy, so removing clips from the working list leaves the saved pool intact.
    /// </summary>
    private List<string> CloneList(List<string> toClone)
    {
        List<string> output = new List<string>();
        foreach (string s in toClone)
        {
            output.Add(s);
        }
        return output;
    }

	public override void Intro () {

        // A fresh list on each Intro; calls queued by an earlier Intro can no longer be reached
        // through CancelQueuedActions.
        enqueuedActions = new List<BaseDelayedCall>();

        UnityGate.DebugLog("Mood -- Intro");
        
        
        ApplyMoodToIdles();
        EnqueueConversationGestures();
        // The event completes immediately; gestures play later through their delayed calls.
        done = true;
	    
	}

    public void CancelQueuedActions()
    {
        // Before the first Intro there is nothing to cancel.
        if (enqueuedActions == null) {
            return;
        }
        foreach (BaseDelayedCall callback in enqueuedActions)
        {
            // Only calls that are still registered are cancelled.
            if (callback.Registered)
            {
                callback.Cancel();
            }
        }
    }

    /// <summary>
    /// Builds a gesture timeline. Each step waits a random 1–3.5 s gap, picks a random clip without
    /// replacement, schedules it at that offset, and then advances past the clip's length. For
    /// example, with duration 10: a gap of 2 puts a 3 s clip at 2, moving the offset to 5; a gap of
    /// 1.5 puts the next clip at 6.5; and so on, until a gap lands at or past 10.
    /// </summary>
    private void EnqueueConversationGestures()
    {
        CharacterAnimationController controller = CharacterAnimationController.Get(Actor);
        if (controller != null)
        {
            float currentOffset = 0f;
            StoryBlock block = this.gameObject.GetComponent<StoryBlock>();
            // This requires a StoryBlock on the same GameObject; the block's total length bounds
            // the timeline.
            float duration = block.Length;

            List<string> availClips = controller.GetAnimationsWithTags("gesture", "conv");
            availClips.AddRange(controller.GetAnimationsWithTags("gesture", "neutral"));
            availClips.AddRange(controller.GetAnimationsWithTags("gesture", "joy"));
            // A snapshot of the full pool, used to refill the working list once every clip has
            // been used.
            List<string> availClipsClone = CloneList(availClips);

            if (availClips.Count > 0)
            {
                while (currentOffset < duration)
                {
                    currentOffset += Random.Range(1f, 3.5f);
                    // Checked again because the random gap can push the offset past the block's
                    // end; in that case no gesture is queued and the loop ends.
                    if (currentOffset < duration)
                    {
                        UnityGate.DebugLog(" Remaining Gesture Begore:" + availClips.Count + " offset " + currentOffset);
                        string clip = controller.GetRandomAnimation(availClips);
                        // Removing the clip keeps it from repeating until the pool is refilled.
                        availClips.Remove(clip);

                        UnityGate.DebugLog(" Appending Gesture:" + clip + " offset " + currentOffset);
                        UnityGate.DebugLog(" Remaining Gesture:" + availClips.Count + " offset " + currentOffset);
                        TypedDelayedCall<string> gestureCall = new TypedDelayedCall<string>(currentOffset, controller.PlayAnimation, clip);
                        enqueuedActions.Add(gestureCall);

                        // Advancing by the clip's own length from Actor.animation keeps gestures
                        // from overlapping, so the next gap is measured from the end of this one.
                        currentOffset += Actor.animation[clip].length;
                        if (availClips.Count == 0)
                        {
                            availClips = CloneList(availClipsClone);
                        }
                    }
                }
            }
        }
    }

    public override void Init() {
        done = false;
        UnityGate.DebugLog("Mood -- Init");
    }	

    public override void Outro() {
        UnityGate.DebugLog("Mood -- Outro");
    }
	
	public override void Tick () {
        // Tick also marks the event finished.
        done = true;
        UnityGate.DebugLog("Mood -- Tick");
	}

    public override bool IsDone()
    {
        // A missing actor also counts as finished.
        return !Actor || done;
    }

    public override string ToString() {
        return string.Format("{0} : '{1}'", this.GetType().Name, Mood);
    }
}
