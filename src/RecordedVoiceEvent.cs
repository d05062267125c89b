/*
 * Plays a recorded voice line with lip-sync. Intro hands the viseme tags to the actor's
 * FaceBlender and starts playback through UnityGate. Length comes from the viseme timing, and
 * Outro stops both voice and visemes if the event ends before that length has passed.
 */
using UnityEngine;

[AddComponentMenu("Ixterex/Story/RecordedVoiceEvent")]
public class RecordedVoiceEvent : StoryEvent {

    private FaceBlender mController;

    public TgaTag[] mVisemes;

    public override float Length {
        get {
            // Viseme time is in milliseconds, so it is divided by 1000; for example, 2500 ms gives
            // 2.5 s, and with ForcedLength 1 and Delay 0.2 the result is 0.2 + max(2.5, 1) = 2.7.
            float vis = (mVisemes != null) ? TgaTag.GetTimeLengthMS(mVisemes) / 1000f : 0;
            return Delay + System.Math.Max(vis, ForcedLength);
        }
    }

    public override StoryBlockItem GetInternalBlockItem() {
        VoiceBlockItem vbi = new VoiceBlockItem();
        return vbi;
    }

    public override void Init() {
    }

    public override void Intro () { 
        if(Actor) {
            mController = Actor.GetComponent<FaceBlender>();
        }

        // Nothing plays unless both the FaceBlender and the visemes are present, and IsDone then
        // reports true at once.
        if (mController != null && mVisemes != null) {

            mController.PerformVisemeActivation(mVisemes);
            UnityGate.PlayRecordedVoice();
        }
    }

    public override void Tick() {
    }

    public override void Outro() {
        // Stops playback only when Elapsed is still within Length, the case where the event is
        // ended before its time.
        if (mController != null && Elapsed <= this.Length) {
            UnityGate.StopPlayingRecordedVoice();
            mController.StopAllVisemeActivations();
        }
    }

    public override bool IsDone()
    {
        // Completion is reached once Elapsed passes Length, which includes Delay and ForcedLength.
        return (mController == null || null == mVisemes || Elapsed > Length);
    }

    public override string ToString()
    {
        return string.Format("{0} : {1}", this.GetType().Name, Actor.name);
    }
}
