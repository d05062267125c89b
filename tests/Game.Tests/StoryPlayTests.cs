/*
 * Checks story playback and the character tester through text-command sessions, reading animation
 * state back out of `show` output: clip weights, positions, rotations, scales and camera pitch.
 * Sessions start in one of three ways. OnStory goes to the story screen, Tester to the
 * CharacterTester scene, and Speaking goes online with a saved story whose first line is replaced
 * and the tts pack bought. The tests cover mood cross-fades, the speech bubble's placement, drag,
 * pinch and rotate gestures with their scale limits, tilt-driven camera pitch, spoken previews
 * with visemes and gestures, stopping a preview, and the order of the story controller's events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class StoryPlayTests
{
    static float Number(string text, string pattern)
    {
        // A missing pattern fails with the whole searched text; group 1 is parsed with invariant
        // culture.
        Match m = Regex.Match(text, pattern);
        Assert.True(m.Success, pattern + " not in:\n" + text);
        return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
    }
    /// <summary>The weight `show` prints for a playing clip, 0 when it is not playing.</summary>
    static float Weight(Session s, string clip)
    {
        // Reads "clip time w=weight", e.g. "idle-joy-01 0.50 w=1.0000" gives 1; a clip missing
        // from the output reads as 0 instead of failing.
        Match m = Regex.Match(s.Do("show sop-f"), Regex.Escape(clip) + @" [\d.]+ w=([\d.]+)");
        return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
    }
    static float[] Pose(Session s, string name, string what)
    {
        // Reads the three signed components after what, as in "position (-1.5, 0, -0.3)"; on
        // failure the message is a fresh `show` of the object.
        Match m = Regex.Match(s.Do("show " + name), what + @" \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)");
        Assert.True(m.Success, s.Do("show " + name));
        return Enumerable.Range(1, 3).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }
    static float Pitch(Session s)
    {
        float x = Pose(s, "Main Camera", "rotation")[0];
        // Maps Euler angles above 180 to negative ones, e.g. 340 becomes -20, so downward pitch
        // can be checked as a range around a negative number.
        return x > 180 ? x - 360 : x;
    }
    /// <summary>A session on the story screen of an onboarded user.</summary>
    static Session OnStory()
    {
        var s = new Session(StorySceneTests.Onboarded());
        StorySceneTests.Create(s);
        return s;
    }
    static Session Tester(string data = null)
    {
        // The one-second wait lets the tester scene load before the first command.
        var s = new Session(data ?? StorySceneTests.Onboarded(), "--scene", "CharacterTester");
        s.Do("wait 1");
        return s;
    }

    [Fact]
    public void EachMoodFadesInItsExpressionAndCrossFadesToItsIdle()
    {
        using (var s = OnStory())
        {
            s.TapOn("\"EMOTION\"");
            s.Do("wait 1");
            s.TapOn("\"HAPPY\"");
            // A quarter second into the change both idles are partway through the cross-fade;
            // after another second joy's idle is at full weight and the neutral idle has stopped.
            s.Do("wait 0.25");
            Assert.InRange(Weight(s, "idle-joy-01"), 0.1f, 0.9f);
            Assert.InRange(Weight(s, "idle-neutral-01"), 0.1f, 0.9f);
            float rising = Weight(s, "Joy");
            s.Do("wait 1");
            Assert.Equal(1, Weight(s, "idle-joy-01"));
            Assert.Equal(0, Weight(s, "idle-neutral-01"));
            Assert.True(Weight(s, "Joy") > rising, "the expression did not fade in");
            s.TapOn("\"ANGRY\"");
            // After a second mood the first expression has stopped and the new one is fading in.
            s.Do("wait 1.5");
            Assert.Equal(0, Weight(s, "Joy"));
            Assert.True(Weight(s, "Anger") > 0);
            Assert.Equal(1, Weight(s, "idle-anger-01"));
        }
    }

    [Fact]
    public void PreviewWithoutARecordedVoiceOrSpeechRefusesWithTheDefaultText()
    {
        using (var s = OnStory())
        {
            // With no recorded voice and no speech the preview is refused and the screen keeps
            // PREVIEW rather than switching to STOP.
            Assert.Contains("alert: Hello there! Tap on the speech bubble", s.TapOn("\"PREVIEW\""));
            s.Do("wait 1");
            Assert.Contains("\"PREVIEW\"", s.Screen());
            Assert.DoesNotContain("\"STOP\"", s.Screen());
        }
    }

    [Fact]
    public void TheBubblePointsAtTheFaceAndMovesOutOfItsWay()
    {
        using (var s = OnStory())
        {
            float x = s.RectOf("\"MESSAGE\"")[0];
            Assert.Contains("[tail-vertical]", s.Screen());
            s.Do("pinch 512 500 100 350"); // the character grows and its face rises into the bubble
            s.Do("wait 1");
            Assert.True(s.RectOf("\"MESSAGE\"")[0] > x, "the bubble stayed over the face");
            // The horizontal tail's rect is printed with a negative width.
            Assert.Matches(@"\(\d+,\d+ -\d+x-?\d+\) \[tail-horizontal\]", s.Screen());
            s.TapOn("\"MESSAGE\"");
            s.Do("wait 1");
            Assert.Contains("\"TEXT\"", s.Screen());
            Assert.Contains("\"VOICE\"", s.Screen());
        }
    }

    [Fact]
    public void DraggingAndPinchingOnTheStageMoveAndScaleTheCharacterAndItsShadow()
    {
        using (var s = OnStory())
        {
            s.Do("drag 512 500 300 550");
            float[] at = Pose(s, "sop-f", "position");
            // Dragging from (512,500) to (300,550) moves the character left and nearer, and its
            // shadow plane follows to the same position.
            Assert.True(at[0] < -1 && at[2] < 0, "the character was not dragged left and nearer: " + string.Join(",", at));
            Assert.Equal(at, Pose(s, "CharacterShadowPlane", "position"));
            s.Do("pinch 300 500 100 200");
            Assert.Equal(1.2f, Pose(s, "sop-f", "scale")[0]);
            s.Do("drag 700 700 800 700"); // on the empty set: the camera orbits, the character stays
            Assert.Equal(at, Pose(s, "sop-f", "position"));
            Assert.NotEqual(0, Pose(s, "Main Camera", "rotation")[1]);
        }
    }

    [Fact]
    public void InTheTesterATapPicksTheCharacterARotateTurnsItAndTheEmptySetMovesTheCamera()
    {
        using (var s = Tester())
        {
            // A tap on the character turns the selection gizmo on, and a tap on the empty set
            // turns it off.
            s.Do("tap 512 450");
            Assert.Contains("SelectionGizmo: active", s.Do("show SelectionGizmo"));
            s.Do("rotate 512 450 90");
            Assert.Equal(90, Pose(s, "sop-f", "rotation")[1]);
            s.Do("tap 300 650");
            Assert.Contains("SelectionGizmo: inactive", s.Do("show SelectionGizmo"));
            s.Do("drag 300 650 400 650");
            // A 100-pixel drag on the empty set turns the camera 10 degrees.
            Assert.Equal(10, Pose(s, "Main Camera", "rotation")[1]);
            float[] before = Pose(s, "Main Camera", "position");
            s.Do("pinch 512 400 100 300");
            float[] after = Pose(s, "Main Camera", "position");
            Assert.True(after[2] > before[2] + 1, "the pinch did not zoom in");
            s.Do("rotate 512 450 90");
            Assert.Equal(90, Pose(s, "sop-f", "rotation")[1]);
        }
    }

    [Fact]
    public void TheTesterPlaysGesturesAndWalksAndListsTheRigsGestures()
    {
        using (var s = Tester())
        {
            s.TapOn("\"GESTURE\"");
            s.Do("wait 0.5");
            Assert.Matches("gesture-[a-z-]+01 ", s.Do("show sop-f"));
            s.TapOn("\"WALK\"");
            s.Do("wait 1");
            Assert.Matches("walk-[a-z]+-01 ", s.Do("show sop-f"));
            s.Do("wait 2");
            Assert.DoesNotContain("walk-", s.Do("show sop-f"));
            Assert.Contains("idle-neutral", s.Do("show sop-f"));
            Assert.InRange(Pose(s, "sop-f", "position")[2], -2.8f, -2.2f); // 2.3 to 2.7 m forward, facing the camera
            s.TapOn("\"Gesture\"");
            s.Do("wait 1");
            Assert.Contains("\"Click on a Gesture\"", s.Screen());
            // The gesture list for this rig has 11 gesture buttons.
            Assert.Equal(11, Regex.Matches(s.Screen(), "Button .* \"gesture-").Count);
            s.TapOn("\"gesture-joy-clap-01\"");
            s.Do("wait 0.5");
            Assert.Matches("Label .* \"gesture-joy-clap-01\"", s.Screen());
            Assert.Contains("gesture-joy-clap-01 ", s.Do("show sop-f"));
        }
    }

    [Fact]
    public void TiltingThePhoneWhileTheCameraCapturesPitchesTheStoryCamera()
    {
        // A single-pixel image stands in for the camera feed passed with "--camera".
        string image = Path.Combine(AppContext.BaseDirectory, "Resources", "UI", "WhitePixel.png");
        using (var s = new Session(StorySceneTests.Onboarded(), "--camera", image))
        {
            StorySceneTests.Create(s);
            s.TapOn("\"BACKGROUND\"");
            s.Do("wait 1");
            s.TapOn("\"CAMERA\"");
            s.Do("wait 1");
            // The story camera starts pitched about 20 degrees; each tilt vector is expected to
            // give a pitch of about 45 or -45 degrees.
            Assert.InRange(Pitch(s), 19.5, 20.5);
            s.Do("tilt 0 -0.5 -0.8");
            s.Do("wait 1");
            Assert.InRange(Pitch(s), 44, 46);
            s.Do("tilt 0 -0.5 0.8");
            s.Do("wait 1");
            Assert.InRange(Pitch(s), -46, -44);
        }
    }

    [Fact]
    public void PinchScalingStopsAtATenthAndAtTen()
    {
        using (var s = OnStory())
        {
            // Pinching far in or far out stops at a scale of 0.1 and of 10.
            s.Do("pinch 512 400 600 50");
            Assert.Equal(0.1f, Pose(s, "sop-f", "scale")[0]);
            s.Do("pinch 512 400 50 6000");
            Assert.Equal(10, Pose(s, "sop-f", "scale")[0]);
        }
    }

    [Fact]
    public void AMoodChangeMidWalkEndsTheWalkWhereItGot()
    {
        using (var s = Tester())
        {
            s.TapOn("\"WALK\"");
            s.TapOn("\"EMOTION\"");
            s.Do("wait 0.5");
            s.TapOn("\"HAPPY\"");
            // The mood change ends the walk at once, and the character stays where it stopped
            // through the following 3 s.
            float z = Pose(s, "sop-f", "position")[2];
            Assert.InRange(z, -2.3f, -0.5f);
            Assert.DoesNotContain("walk-", s.Do("show sop-f"));
            s.Do("wait 3");
            Assert.Equal(z, Pose(s, "sop-f", "position")[2]);
            Assert.Contains("idle-joy", s.Do("show sop-f"));
        }
    }

    /// <summary>An onboarded data folder whose saved story is changed so.</summary>
    static string Saved(Action<JObject> change)
    {
        // Reads current.json, which the onboarded folder already holds, applies the change and
        // writes it back before any session starts.
        string data = StorySceneTests.Onboarded(), path = Path.Combine(data, "current.json");
        JObject story = JObject.Parse(File.ReadAllText(path));
        change(story);
        File.WriteAllText(path, story.ToString());
        return data;
    }
    /// <summary>Online with the servers stand-in, on the story screen, ft.tts bought by the test.</summary>
    static Session Speaking(Servers.StoryServers servers, string line)
    {
        // The first direction entry's text becomes the line to speak.
        var s = new Session(Saved(story => story["direction"][0][0]["text"] = line), "--online", "--servers", "127.0.0.1:" + servers.Port);
        StorySceneTests.Create(s);
        s.Buy("com.ixterex.pack.tts");
        return s;
    }
    /// <summary>About five seconds of speech: longer than the widest gap MoodControl leaves before a gesture.</summary>
    const string Line = "Once upon a time there was a girl who liked to walk in the park every single day.";
    static bool Shows(Session s, string label) { return s.Screen().Contains("\"" + label + "\""); }

    [Fact]
    public void PreviewPlaysTheSpokenStoryWithGesturesAndItFinishesByItself()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Speaking(servers, Line))
        {
            string preview = s.TapOn("\"PREVIEW\"");
            // The log must show the line spoken and then a wav playing for 4 to 6 seconds.
            Assert.Matches(@"speech: spoke ""Once upon a time[^""]*""[\s\S]*plays .*\.wav \([4-6]\.\d\d s\)", preview);
            Assert.True(Shows(s, "STOP") && !Shows(s, "PREVIEW"), s.Screen());
            string played = "";
            // Polls for at most 40 × 0.2 s = 8 s while STOP shows, collecting the character's
            // clips so visemes and gestures can be looked for afterwards.
            for (int i = 0; i < 40 && Shows(s, "STOP"); i++)
                played += s.Do("wait 0.2") + s.Do("show sop-f");
            // At least one mouth shape must have had a small nonzero weight while the line played.
            Assert.Matches(@"\b(Aa|Ae_Ax_Ah|Ey_Eh_Uh|Y_Iy_Ih_Ix|S_Z|Th_Dh) [\d.]+ w=0\.00[1-9]", played);
            Assert.Matches("gesture-(conv|neutral|joy)-", played);
            Assert.True(Shows(s, "PREVIEW") && !Shows(s, "STOP"), "the story did not finish by itself:\n" + s.Screen());
        }
    }

    [Fact]
    public void StopEndsTheSpeechTheMouthAndTheMoodsComingGestures()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Speaking(servers, Line))
        {
            s.TapOn("\"PREVIEW\"");
            s.Do("wait 0.5");
            Assert.Matches(@"stops playing .*\.wav", s.TapOn("\"STOP\""));
            Assert.True(Shows(s, "PREVIEW") && !Shows(s, "STOP"), s.Screen());
            s.Do("wait 0.5");
            string still = s.Do("show sop-f");
            // Half a second after STOP, none of the mouth shapes may still carry weight.
            Assert.DoesNotMatch(@"\b(Aa|Ae_Ax_Ah|Ao|Aw|Ay|D_T_N|Er|Ey_Eh_Uh|F_V|H|K_G_Ng|L|Ow|Oy|P_M_B|R|Sh_Ch_Jh_Zh|S_Z|Th_Dh|W_Uw|Y_Iy_Ih_Ix) [\d.]+ w=0\.00[1-9]", still);
            string later = "";
            // Five more seconds with no gesture clip shows that the mood's gestures still to come
            // were dropped too.
            for (int i = 0; i < 10; i++) later += s.Do("wait 0.5") + s.Do("show sop-f");
            Assert.DoesNotContain("gesture-", later);
        }
    }

    [Fact]
    public void TheStoryDoesNotStartWhileItsSpeechIsNotReady()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Speaking(servers, ""))
        {
            // An empty line cannot be turned into speech, so the preview shows an alert and
            // nothing plays.
            string preview = s.TapOn("\"PREVIEW\"");
            Assert.Contains("alert: Speech could not be made", preview);
            s.Do("wait 2");
            Assert.DoesNotContain("plays ", preview);
            Assert.True(Shows(s, "PREVIEW") && !Shows(s, "STOP"), s.Screen());
        }
    }

    [SpeechFact]
    public void AWalkStartedDuringTheStorysPostureIsNotCutOffWhenThePostureWouldHaveEnded()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = new Session(Saved(story => { story["direction"][0][0]["text"] = "Hello there."; story["direction"][0][3]["clip"] = "posture-crossarms-01"; }),
            "--online", "--servers", "127.0.0.1:" + servers.Port, "--scene", "CharacterTester"))
        {
            s.Do("wait 1");
            s.Buy("com.ixterex.pack.tts");
            s.TapOn("\"PREVIEW\"");
            s.Do("wait 2.5");
            Assert.Contains("posture-crossarms-01 ", s.Do("show sop-f"));
            s.TapOn("\"WALK\"");
            s.Do("wait 1.5"); // past the 4 s posture's end
            // The walk is still at full weight after the time the posture would have ended.
            Assert.Matches(@"walk-[a-z]+-01 [\d.]+ w=1\.0000", s.Do("show sop-f"));
        }
    }

    [Fact]
    public void PartsNarrowTheClipsATagQueryFindsWhileWorn()
    {
        // With heels worn, each of the three walks must pick the heels walk clip.
        using (var s = Tester(Saved(story => story["cast"]["Actor1"]["customization"]["shoes"] = "heels:False:black")))
        {
            Assert.Contains("heels", s.Do("show shoes"));
            for (int i = 0; i < 3; i++)
            {
                s.TapOn("\"WALK\"");
                s.Do("wait 0.5");
                Assert.Contains("walk-heels-01 ", s.Do("show sop-f"));
                s.Do("wait 2");
            }
        }
    }

    [Fact]
    public void TheControllerReportsItsFirstStoryPlayedToTheEndWithoutAFaceOrAMoodAndStopsIt()
    {
        // Builds a one-block story by hand after an engine reset. Its voice event has an actor
        // without a face and a single 5 s viseme.
        Engine.Reset();
        GameObject story = new GameObject("GiraffeStory"), block = new GameObject("Block1");
        story.AddComponent<Story>();
        block.transform.parent = story.transform;
        block.AddComponent<StoryBlock>();
        block.AddComponent<TextEvent>();
        RecordedVoiceEvent voice = block.AddComponent<RecordedVoiceEvent>();
        voice.Actor = new GameObject("no face");
        voice.mVisemes = new[] { new TgaTag { name = "Aa", durationMs = 5000 } };
        block.GetComponent<StoryBlock>().RefreshEventList();
        var seen = new List<string>();
        var controller = new GiraffeStoryController(story.GetComponent<Story>());
        controller.OnStoryStarted += () => seen.Add("started");
        controller.OnStoryFinished += () => seen.Add("finished");
        controller.OnStoryStopped += () => seen.Add("stopped");
        controller.ActivateRecording();
        controller.PlayStory();
        for (int i = 0; i < 30; i++) Engine.Frame();
        // Over 30 frames the story must report started and finished; StopStory afterwards adds
        // stopped, and the events must come in that order.
        controller.StopStory();
        Assert.Equal(new[] { "started", "finished", "stopped" }, seen);
    }
}
