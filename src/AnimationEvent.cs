/*
 * Plays one named animation clip on the actor's CharacterAnimationController as a story event.
 * Intro finds the controller and starts the clip, IsDone polls until the clip stops playing, and
 * Length reports the clip's duration so the event can be scheduled.
 */
using UnityEngine;

[AddComponentMenu("Ixterex/Story/AnimationEvent")]
public class AnimationEvent : StoryEvent {

    public string ClipName = string.Empty;
    private CharacterAnimationController mController;

    public override float Length {
        get {
            // Until Intro has found a controller, no clip is found and Length is just ForcedLength
            // plus Delay; afterwards, for example, ForcedLength 1, clip 2.5 and Delay 0.5 give
            // max(1, 2.5) + 0.5 = 3.
            AnimationClip clip = (null != mController) ? mController.animation.GetClip(ClipName) : null;
            return System.Math.Max(ForcedLength, ((null != clip) ? clip.length : 0)) + Delay;
        }
    }

    public override StoryBlockItem GetInternalBlockItem() {
        AnimationBlockItem abi = new AnimationBlockItem();
        abi.ClipName = ClipName;
        return abi;
    }

    public override void Init() {
    }

    public override void Intro () { 
        if(Actor) {
            mController = Actor.GetComponent<CharacterAnimationController>();
        }

        // With no controller on the actor, or an empty ClipName, nothing is played.
        if(mController) {
            if (string.IsNullOrEmpty(ClipName))
                return;
            mController.PlayAnimation(ClipName);
        }
    }

    public override void Tick() {
    }

    public override void Outro() {

    }

    public override bool IsDone()
    {
        // Without a controller the event counts as finished at once; otherwise it waits while the
        // clip is still playing.
        return (mController == null || !mController.animation.IsPlaying(ClipName));
    }

    public override string ToString()
    {
        return string.Format("{0} : {1} '{2}'", this.GetType().Name, Actor.name, ClipName);
    }
}
