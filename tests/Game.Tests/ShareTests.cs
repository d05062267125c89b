/*
 * Drives the share screen's SAVE, SHARE LINK, SHARE VIDEO and CANCEL through Sessions. Tests check
 * both the printed lines and the files the device side writes under DataFolder/device:
 * exported-video.txt, camera-roll and uploads. Story builds the common start: a tone WAV as
 * microphone, onboarding exited, a three-second recording, then the share screen. Finish polls
 * until the progress screen's text has gone, so file checks come after the export. Other tests
 * check that a repeated export reuses the video or link, and that a cancelled or failed export is
 * not reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The share screen's jobs: SAVE, SHARE LINK, SHARE VIDEO and CANCEL, through the export queue, the recorder
/// and the phone's video and share side.</summary>
public class ShareTests
{
    /// <summary>A new user records a three-second voice message and opens the share screen.</summary>
    static Session Story(params string[] options)
    {
        string wav = Path.Combine(Path.GetTempPath(), "story-tests", "voice.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(wav));
        // Five seconds of tone cover the three-second recording made below.
        WriteTone(wav, 5);
        var s = new Session(null, options.Concat(new[] { "--microphone", wav }).ToArray());
        s.Do("wait 1");
        s.TapOn("[create-up]");
        s.Do("wait 1");
        // A null data folder gives a new install, so the how-to onboarding shows here and is
        // tapped without a check.
        s.TapOn("\"EXIT\\nHOW TO\"");
        s.Do("wait 1");
        s.TapOn("\"MESSAGE\"");
        s.Do("wait 1");
        s.TapOn("\"RECORD\"");
        s.Do("wait 3");
        s.TapOn("\"STOP\"");
        s.Do("wait 1");
        Share(s);
        return s;
    }
    static void Share(Session s)
    {
        s.TapOn("\"SHARE\"");
        s.Do("wait 1");
        Assert.Contains("\"SHARE YOUR GAMI\"", s.Screen());
    }
    /// <summary>A mono 16-bit tone, loud enough to be heard as speech.</summary>
    static void WriteTone(string path, int seconds)
    {
        const int rate = 16000;
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // Data bytes: 16000 samples/s × 5 s × 2 bytes = 160000.
            int bytes = rate * seconds * 2;
            w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(bytes);
            // A 220 Hz sine at amplitude 12000, written as one 16-bit sample per step.
            for (int i = 0; i < rate * seconds; i++) w.Write((short)(12000 * Math.Sin(i * 2 * Math.PI * 220 / rate)));
        }
    }
    /// <summary>Waits until the progress screen has gone; returns everything printed meanwhile.</summary>
    static string Finish(Session s)
    {
        string printed = "";
        // The first wait runs unconditionally, covering exports whose progress screen has not
        // appeared yet. After that it polls every half second while "YOUR GAMI..." shows, at most
        // 40 times (20 s), then waits one more second for the result.
        for (int i = 0; i < 40 && (i == 0 || s.Screen().Contains("YOUR GAMI...\"")); i++) printed += s.Do("wait 0.5") + "\n";
        return printed + s.Do("wait 1");
    }
    static string Device(Session s, string path) { return Path.Combine(s.DataFolder, "device", path); }
    static string[] Files(Session s, string folder)
    {
        string dir = Device(s, folder);
        // A missing folder counts as empty, because nothing may have been written there yet.
        return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
    }
    /// <summary>The exported video's frame count, from its first line.</summary>
    static int Frames(Session s)
    {
        string head = File.ReadLines(Device(s, "exported-video.txt")).First();
        Assert.StartsWith("video 640x480, 7 frames per second, ", head);
        // Reads the count from a header such as "... 40 frames, ...".
        return int.Parse(Regex.Match(head, @"(\d+) frames,").Groups[1].Value);
    }

    /// <summary>The bar's fill follows the frames recorded against the story's length plus the two-second post-roll,
    /// at half the recorder's 15 frames per second.</summary>
    [Fact]
    public void SaveRecordsTheStoryWithProgressAndCopiesTheVideoToTheCameraRoll()
    {
        using (var s = Story())
        {
            string printed = s.TapOn("\"SAVE\"");
            Assert.Contains("video: recording 640x480 at 7 fps", printed);
            var percents = new List<int>();
            while (s.Screen().Contains("\"CREATING YOUR GAMI...\""))
            {
                string[] screen = s.Screen().Split('\n');
                int bar = Array.FindIndex(screen, l => l.EndsWith("[ProgressBackground]"));
                // The fill is drawn on the line just before ProgressBackground. Fill width over
                // background width gives the percent, for example 150 over 300 gives 50.
                percents.Add((int)Math.Round(100 * Width(screen[bar - 1]) / Width(screen[bar])));
                printed += s.Do("wait 0.03");
            }
            // The percentages never fall between polls: the list equals its own sorted copy.
            Assert.Equal(percents.OrderBy(p => p), percents);
            Assert.InRange(percents.Last(), 95, 100);
            printed += Finish(s);
            Assert.Contains("video: encoded " + Frames(s) + " frames", printed);
            // Removing the two-second post-roll (14 frames at 7 fps) leaves 21 to 28 frames, three
            // to four seconds' worth, for the three-second story.
            Assert.InRange(Frames(s) - 7 * 2, 7 * 3, 7 * 4);
            string[] roll = Files(s, "camera-roll");
            Assert.Single(roll);
            // The camera-roll file has exactly the exported video's content.
            Assert.Equal(File.ReadAllText(Device(s, "exported-video.txt")), File.ReadAllText(roll[0]));
            Assert.Contains("\"GAMI SAVED TO\\nPHOTO ALBUM\"", s.Screen());
        }
    }

    [Fact]
    public void SaveAgainReusesTheVideoUntilTheStoryChanges()
    {
        using (var s = Story())
        {
            s.TapOn("\"SAVE\"");
            Finish(s);
            // With the story unchanged, the second SAVE copies the existing video without
            // recording, which makes a second camera-roll file.
            string again = s.TapOn("\"SAVE\"") + Finish(s);
            Assert.DoesNotContain("video: recording", again);
            Assert.Contains("video: copied to the camera roll", again);
            Assert.Equal(2, Files(s, "camera-roll").Length);

            s.TapOn("\"SHARE\"");
            s.Do("wait 1");
            // Choosing HAPPY as the emotion changes the story, so the SAVE below must record
            // again.
            s.TapOn("\"EMOTION\"");
            s.Do("wait 1");
            s.TapOn("\"HAPPY\"");
            s.TapOn("\"EMOTION\"");
            s.Do("wait 1");
            Share(s);
            Assert.Contains("video: recording", s.TapOn("\"SAVE\""));
        }
    }

    [Fact]
    public void TheTestersShareButtonOpensTheShareScreen()
    {
        // The CharacterTester scene starts with onboarded data; its SHARE button must reach the
        // share screen.
        using (var s = new Session(StorySceneTests.Onboarded(), "--scene", "CharacterTester"))
        {
            s.Do("wait 1");
            Share(s);
        }
    }

    [Fact]
    public void ShareLinkRecordsUploadsAndHandsTheLinkToTheShareSheet()
    {
        using (var s = Story("--online"))
        {
            Assert.Contains("video: recording", s.TapOn("\"SHARE LINK\""));
            string printed = Finish(s);
            string[] uploads = Files(s, "uploads");
            Assert.Single(uploads);
            Assert.Equal(File.ReadAllText(Device(s, "exported-video.txt")), File.ReadAllText(uploads[0]));
            // The shared link is the uploaded file's file URI.
            Assert.Contains("share sheet: link " + new Uri(uploads[0]).AbsoluteUri, printed);
            Assert.Contains("\"SHARE YOUR GAMI\"", s.Screen());
        }
        using (var s = Story())
        {
            // Offline, SHARE LINK stops at the alert and no progress screen opens.
            Assert.Contains("alert: No Internet access detected. You need to be online to use this app.", s.TapOn("\"SHARE LINK\""));
            Assert.DoesNotContain("\"CREATING YOUR GAMI...\"", s.Screen());
        }
    }

    [Fact]
    public void ShareVideoRecordsAndHandsTheVideoToTheShareSheet()
    {
        using (var s = Story("--online"))
        {
            Assert.Contains("video: recording", s.TapOn("\"SHARE VIDEO\""));
            string printed = Finish(s);
            Assert.Contains("share sheet: video " + Device(s, "exported-video.txt"), printed);
            // Sharing as a video hands over the exported file and uploads nothing.
            Assert.Empty(Files(s, "uploads"));
        }
    }

    [Fact]
    public void CancelStopsTheRecordingAndTheUploadAndTheNextSaveRecordsAfresh()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Story("--online", "--servers", "127.0.0.1:" + servers.Port))
        {
            s.TapOn("\"SAVE\"");
            s.Do("wait 1");
            s.TapOn("\"CANCEL\"");
            // Six seconds after CANCEL, the share screen is back and nothing has reached the
            // camera roll.
            string after = s.Do("wait 6");
            Assert.Contains("\"SHARE YOUR GAMI\"", s.Screen());
            Assert.DoesNotContain("camera roll", after);
            Assert.Empty(Files(s, "camera-roll"));
            string resave = s.TapOn("\"SAVE\"");
            Assert.Contains("video: recording", resave);
            // The cancelled recording left no analytics handler behind: this export is logged once.
            Assert.Single(Regex.Matches(resave + Finish(s), "analytics export-story"));

            // The re-save made the video, so SHARE LINK goes straight to uploading without
            // recording.
            string upload = s.TapOn("\"SHARE LINK\"");
            Assert.DoesNotContain("video: recording", upload);
            Assert.Contains("\"UPLOADING YOUR GAMI...\"", s.Screen());
            s.Do("wait 0.5");
            // Cancelling half a second into the upload prints the cancellation; no share sheet and
            // no upload file follow.
            Assert.Contains("video: upload cancelled", s.TapOn("\"CANCEL\""));
            Assert.DoesNotContain("share sheet", s.Do("wait 3"));
            Assert.Empty(Files(s, "uploads"));

            // The next upload completes once, as a first one does: the cancelled one left no handler behind.
            string again = s.TapOn("\"SHARE LINK\"") + Finish(s);
            // A first SHARE LINK in a fresh session gives the baseline count of PANEL:share lines;
            // the counts must be equal.
            using (var fresh = Story("--online"))
                Assert.Equal(Regex.Matches(fresh.TapOn("\"SHARE LINK\"") + Finish(fresh), "PANEL:share").Count, Regex.Matches(again, "PANEL:share").Count);
            Assert.Contains("share sheet: link", again);
        }
    }

    [Fact]
    public void WithNoPlayableStorySaveIsRefusedAndNothingIsRecorded()
    {
        using (var s = new Session())
        {
            s.Do("wait 1");
            s.TapOn("[create-up]");
            s.Do("wait 1");
            s.TapOn("\"EXIT\\nHOW TO\"");
            s.Do("wait 1");
            // With no recording the story is not playable. This offline session answers SHARE with
            // the alert, and SAVE then prints no video line and writes no video file.
            Assert.Contains("alert: No Internet access detected. You need to be online to use this app.", s.TapOn("\"SHARE\""));
            s.Do("wait 1");
            string printed = s.TapOn("\"SAVE\"") + s.Do("wait 3");
            Assert.DoesNotContain("video:", printed);
            Assert.False(File.Exists(Device(s, "exported-video.txt")));
        }
    }

    /// <summary>
    /// Parses the width W from a drawn line's "(x,y WxH)".
    /// </summary>
    static float Width(string drawn) { return float.Parse(Regex.Match(drawn, @" ([\d.]+)x").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture); }

    /// <summary>A link shared after SAVE uploads the video already made; sharing it again reuses the link.</summary>
    [Fact]
    public void ShareLinkReusesTheSavedVideoAndThenTheUploadedLink()
    {
        using (var s = Story("--online"))
        {
            s.TapOn("\"SAVE\"");
            Finish(s);
            string first = s.TapOn("\"SHARE LINK\"") + Finish(s);
            // After SAVE, the first SHARE LINK uploads the existing video without recording. The
            // second reuses the link and leaves a single upload file.
            Assert.DoesNotContain("video: recording", first);
            Assert.Contains("video: uploading", first);
            string second = s.TapOn("\"SHARE LINK\"") + Finish(s);
            Assert.DoesNotContain("video: uploading", second);
            Assert.Contains("share sheet: link " + new Uri(Files(s, "uploads").Single()).AbsoluteUri, second);
        }
    }

    /// <summary>When the phone cannot write the video the export stops; the next SAVE records again instead of
    /// copying a video that was never made.</summary>
    [Fact]
    public void AFailedEncodingIsNotReusedByTheNextSave()
    {
        using (var s = Story())
        {
            // A directory at the video's path makes the phone's write fail. Deleting it lets the
            // next SAVE record and copy exactly one file.
            Directory.CreateDirectory(Device(s, "exported-video.txt"));
            s.TapOn("\"SAVE\"");
            Assert.Contains("video: encoding failed", Finish(s));
            Assert.Contains("\"SHARE YOUR GAMI\"", s.Screen());
            Directory.Delete(Device(s, "exported-video.txt"));
            Assert.Contains("video: recording", s.TapOn("\"SAVE\""));
            Finish(s);
            Assert.Single(Files(s, "camera-roll"));
        }
    }
}
