/*
 * Checks the game's timing helpers, job queue and XML phrase reading by stepping the engine by
 * hand. Advance runs Engine.Frame and then TimeUpdated.UpdateTime once for each Time.FixedStep
 * until the requested time is covered. That stepping is what moves the delayed calls, the
 * interpolator, the fade and the video recorder forward. Each engine-based test begins with
 * Engine.Reset so that registrations from other tests do not carry over. The job queue and phrase
 * tests need no frames and run on plain calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

/// <summary>The game's own timing and job rules that the screens, the toolbar and the export rest on, and its own data reading.</summary>
public class TimingAndQueueTests
{
    /// <summary>
    /// PropertyInterpolator writes the Value property, which it finds by name.
    /// </summary>
    public class Target { public float Value { get; set; } }
    /// <summary>
    /// Calls the window's OnDisplay from OnGUI so the window is drawn while frames run.
    /// </summary>
    public class Painter : MonoBehaviour { public UWindow Window; void OnGUI() { Window.OnDisplay(); } }

    static void Advance(float seconds)
    {
        // Time advances in whole steps, so the total is rounded up to a multiple of the step. For
        // example, with a step of 0.1, Advance(0.25f) runs steps at t = 0, 0.1 and 0.2, which is
        // three frames.
        for (float t = 0; t < seconds; t += Time.FixedStep)
        {
            Engine.Frame();
            TimeUpdated.UpdateTime();
        }
    }

    [Fact]
    public void DelayedCallWaitsItsDelayAndARepeatingOneStopsWhenItCancelsItself()
    {
        Engine.Reset();
        int once = 0, repeats = 0;
        DelayedCall single = new DelayedCall(0.5f, () => once++);
        DelayedCall repeating = null;
        // The closure cancels the call on its third run, and by then repeating has already been
        // assigned.
        repeating = new DelayedCall(0.2f, () => { if (++repeats == 3) repeating.Cancel(); });
        // With oneShot false, the call fires every 0.2 instead of only once.
        repeating.oneShot = false;
        Assert.Equal(0, once);
        Advance(0.4f);
        Assert.Equal(0, once);
        // After 0.4 of its 0.5 delay, the single call is still pending and registered.
        Assert.True(single.Registered);
        Advance(2);
        Assert.Equal(1, once);
        // Both the fired one-shot call and the self-cancelled repeating call have left the
        // registry.
        Assert.False(single.Registered);
        Assert.Equal(3, repeats);
        Assert.False(repeating.Registered);
    }

    [Fact]
    public void PropertyInterpolatorEndsOnItsEndValue()
    {
        Engine.Reset();
        Target target = new Target();
        PropertyInterpolator p = new PropertyInterpolator(0.5f);
        p.SetTarget(target, "Value");
        p.startValue = 0f;
        p.endValue = 10f;
        p.Start();
        Advance(0.25f);
        // At the midpoint the value lies strictly between the two ends.
        Assert.InRange(target.Value, 0.1f, 9.9f);
        Assert.True(p.IsRunning());
        Advance(0.5f);
        // Once the run is over the value is exactly 10, not merely close to it.
        Assert.Equal(10f, target.Value);
        Assert.False(p.IsRunning());
    }

    [Fact]
    public void AFadeOutEndsCoveringAndAFadeInEndsClear()
    {
        Engine.Reset();
        UWindow window = new UWindow { rect = new Rect(0, 0, 1024, 768) };
        new GameObject("painter", typeof(ResourceLocator)).AddComponent<Painter>().Window = window;
        FadeWidget fade = new FadeWidget(window);
        fade.FadeOut(0.5f);
        Advance(1);
        Assert.True(fade.Visible);
        // A transparency of 1 at the end of the fade-out means the widget fully covers the screen.
        Assert.Equal(1f, fade.transparency);
        fade.FadeIn(0.5f);
        Advance(1);
        // A fade-in ends with the widget hidden.
        Assert.False(fade.Visible);
    }

    [Fact]
    public void JobQueueRunsJobsInTurnAndClearDropsTheRestWithoutFinishing()
    {
        var log = new List<string>();
        QueuedJob waiting = null;
        JobQueue queue = new JobQueue();
        queue.OnJobQueueFinished += () => log.Add("finished");
        QueuedJob first = null;
        // The first job completes itself while it runs, so Start moves straight on to the second
        // job.
        first = new QueuedJob(() => { log.Add("first"); first.JobCompleted(); });
        // The second job never completes by itself, so the queue stops on it.
        waiting = new QueuedJob(() => log.Add("second"));
        queue.AddJob(first);
        queue.AddJob(waiting);
        queue.AddJob(new QueuedJob(() => log.Add("third")));
        queue.Start();
        Assert.Equal(new[] { "first", "second" }, log);
        Assert.True(queue.IsRunning());
        // Clear drops the third job, so completing the second job afterwards runs nothing more and
        // does not raise the finished event.
        queue.Clear();
        waiting.JobCompleted();
        Assert.Equal(new[] { "first", "second" }, log);
        Assert.False(queue.IsRunning());

        JobQueue again = new JobQueue();
        again.OnJobQueueFinished += () => log.Add("finished");
        QueuedJob only = null;
        // A single job that completes at once lets Start finish the queue and raise
        // OnJobQueueFinished.
        only = new QueuedJob(() => only.JobCompleted());
        again.AddJob(only);
        again.Start();
        Assert.Equal("finished", log[log.Count - 1]);
        Assert.False(again.IsRunning());
    }

    [Fact]
    public void PhrasesReadBackFromXmlOneAfterAnother()
    {
        var xml = new XmlSerializer(typeof(List<Phrase>));
        var text = new StringWriter();
        xml.Serialize(text, new List<Phrase> { new Phrase("hello"), new Phrase("world") });
        // The phrases are joined through their ToString and come back in order and in upper case:
        // "hello" becomes "HELLO".
        Assert.Equal("HELLO WORLD", string.Join(" ", (List<Phrase>)xml.Deserialize(new StringReader(text.ToString()))));
    }

    /// <summary>A recording with no story (a timed one) records its time, then the post-roll still, and ends; cancelling
    /// one ends it at once. Its render textures go with it.</summary>
    [Fact]
    public void ATimedRecordingEndsAfterItsPostRollAndCancellingOneEndsItLeavingNoRenderTexture()
    {
        Engine.Reset();
        var said = new List<string>();
        // The phone gets its own fresh temporary data folder, and its Said messages are collected
        // to read the encoder's report.
        new Device.Phone(new Device.DeviceSettings { DataFolder = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N")) }).Said += said.Add;
        Resources.RegisterPrefab("UI/ResourceLocator", () => new GameObject("ResourceLocator").AddComponent<ResourceLocator>().gameObject);
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        VideoRecorder recorder = new GameObject("VideoRecorder").AddComponent<Camera>().gameObject.AddComponent<VideoRecorder>();
        recorder.exportShader = recorder.yuvShader = Shader.Find("Hidden/VideoExport");
        recorder.PostRollImagePath = "Splashes/PostRoll";
        // One second of capture plus two seconds of post-roll, both of which Advance(4) outlasts.
        recorder.PostRollTime = 2;
        recorder.captureTime = 1;
        // One frame lets the new components start before recording begins.
        Engine.Frame();

        recorder.StartRecording(null);
        // The texture is compared later with ==, so a released texture counts as null.
        RenderTexture target = recorder.camera.targetTexture;
        Advance(4);
        Assert.False(recorder.IsRecording());
        Assert.Contains(said, l => l.StartsWith("video: encoded 21 frames"));
        Assert.True(target == null, "the recording's render texture was left behind");

        // The second recording is cancelled halfway through its capture time and must stop at
        // once.
        recorder.StartRecording(null);
        Advance(0.5f);
        recorder.CancelRecording();
        Assert.False(recorder.IsRecording());
    }
}
