/*
 * Plays an AudioClip once through the actor's AudioSource, derives its length from the clip, and
 * finishes once the elapsed time passes the clip's duration.
 */
using UnityEngine;

[AddComponentMenu("Ixterex/Story/StoryEvent")]
public class SoundEvent : StoryEvent {


    public AudioClip Clip;

    public override float Length {
        get {
            // For example, a 2 s clip with ForcedLength 1 and Delay 0.5 gives max(1, 2) + 0.5 =
            // 2.5.
            return System.Math.Max(ForcedLength, (Clip != null) ? Clip.length : 0) + Delay;
        }
    }

    public override StoryBlockItem GetInternalBlockItem() {
        SoundBlockItem sbi = new SoundBlockItem();
        sbi.Clip = Clip;
        return sbi;
    }

    public override void Intro() {
        // The clip, the actor and an AudioSource on the actor are all needed; if any is missing,
        // nothing plays.
        if (Clip && Actor && Actor.audio) {
            Actor.audio.PlayOneShot(Clip);
        }
    }

    public override void Init() {
    }

    // Update is called once per frame
    public override void Tick() {
    }

    public override void Outro() {        

    }

    public override bool IsDone()
    {
        // Finishing is measured against the clip's own length, not the Length property, so Delay
        // and ForcedLength do not extend it.
        return (null == Clip || null == Actor || Elapsed > Clip.length);
    }

    public override string ToString()
    {
        return string.Format("{0} : '{1}'", this.GetType().Name, (Clip ? Clip.name : "none"));
    }
}
