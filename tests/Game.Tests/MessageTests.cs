/*
 * Drives the message screen's text-to-speech and voice-recording panels end to end through
 * Sessions. Helpers navigate (Message, Type, Story, Record), write a synthetic microphone WAV, and
 * start online sessions against a local StoryServers, buying packs through Session.Buy. Assertions
 * read printed lines (speech, playing, recording, store, alert) and screen text. Lip sync is
 * checked by matching a character's viseme weights with Speaking. Some tests pass a session's
 * DataFolder to a later Session to check what survives into the next run. SpeechFact tests need
 * espeak-ng on PATH.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>A test whose line is spoken by Debian's espeak-ng (CI installs it); skipped only where it is absent.</summary>
sealed class SpeechFactAttribute : FactAttribute
{
    public SpeechFactAttribute()
    {
        // PATH is split on the platform's separator, and the test is skipped unless some entry
        // holds a file named espeak-ng. A missing PATH is read as empty.
        if (!(Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Any(d => File.Exists(Path.Combine(d, "espeak-ng"))))
            Skip = "espeak-ng is not installed";
    }
}

public class MessageTests
{
    /// <summary>`show` of a character whose mouth says a viseme (one of FaceBlender's, its weight 0.1 or more).</summary>
    const string Speaking = @"playing: .*\b(Aa|Ae_Ax_Ah|Ao|Aw|Ay|D_T_N|Er|Ey_Eh_Uh|F_V|H|K_G_Ng|L|Ow|Oy|P_M_B|R|Sh_Ch_Jh_Zh|S_Z|Th_Dh|W_Uw|Y_Iy_Ih_Ix) (0\.[1-9]|1\.00)";

    /// <summary>A WAV the phone's microphone hears: 4 s at 8 kHz, a loud half second then a quiet one, in turn.</summary>
    static string Microphone()
    {
        string path = Path.Combine(Path.GetTempPath(), "story-tests", "microphone.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        const int rate = 8000;
        // i/(rate/2) counts half seconds of 4000 samples, and its parity picks the amplitude.
        // Samples 0–3999 swing to 20000, 4000–7999 to 300, and so on alternately for 32000
        // samples.
        short[] samples = Enumerable.Range(0, 4 * rate)
            .Select(i => (short)(Math.Sin(i * 0.3) * (i / (rate / 2) % 2 == 0 ? 20000 : 300))).ToArray();
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // This is a 44-byte PCM header. The RIFF size is 36 plus the data bytes: 36 + 64000 =
            // 64036 for 32000 samples.
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk is size 16, format 1 (PCM), one channel, 8000 Hz, byte rate 16000,
            // block align 2 and 16 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(samples.Length * 2);
            foreach (short s in samples) w.Write(s);
        }
        return path;
    }

    /// <summary>From the home screen: CREATE (past the onboarding of a new install), then MESSAGE.</summary>
    static void Message(Session s)
    {
        s.Do("wait 1");
        s.TapOn("[create-up]");
        s.Do("wait 1");
        // The how-to exit shows only on a new install's onboarding. Checking first lets a reused
        // data folder pass straight through.
        if (s.Screen().Contains("\"EXIT\\nHOW TO\"")) s.TapOn("\"EXIT\\nHOW TO\"");
        s.Do("wait 1");
        s.TapOn("\"MESSAGE\"");
        s.Do("wait 1");
    }

    /// <summary>Online against the servers, on the message screen, with the packs the test bought.</summary>
    static Session Online(Servers.StoryServers servers, string data, params string[] packs)
    {
        // A null data folder makes Session create a new one. The written WAV is given to the
        // device as its microphone.
        var s = new Session(data, "--online", "--servers", "127.0.0.1:" + servers.Port, "--microphone", Microphone());
        Message(s);
        // Packs are bought only once the message screen is open. Each purchase is answered through
        // UnityGate and followed by a short wait.
        foreach (string pack in packs) s.Buy(pack);
        return s;
    }

    /// <summary>TEXT, TYPE, then the text typed on the keyboard; returns what typing printed.</summary>
    static string Type(Session s, string text)
    {
        // TEXT is tapped only when the text panel's prompt is not already showing.
        if (!s.Screen().Contains("\"TYPE A MESSAGE\"")) s.TapOn("\"TEXT\"");
        s.Do("wait 1");
        s.TapOn("\"TYPE\"");
        s.Do("wait 1");
        return s.Do("type " + text);
    }

    /// <summary>From the message screen with a panel open back to the story screen.</summary>
    static void Story(Session s)
    {
        s.TapOn("\"BACK\"");
        s.Do("wait 1");
        s.TapOn("\"BACK\"");
        s.Do("wait 1");
    }

    static string Record(Session s, float seconds)
    {
        s.TapOn("\"RECORD\"");
        s.Do("wait " + seconds);
        // Returns what STOP printed, which includes the analysis and stop lines. The half-second
        // wait that follows lets the screen return to the message panel.
        string stop = s.TapOn("\"STOP\"");
        s.Do("wait 0.5");
        return stop;
    }

    [Fact]
    public void TextPanelOpensButWithoutTheTtsPackTypePromptsThePurchaseAndPreviewOnlyShowsTheDefaultText()
    {
        using (var s = new Session())
        {
            Message(s);
            s.TapOn("\"TEXT\"");
            s.Do("wait 1");
            Assert.Contains("\"TYPE A MESSAGE\"", s.Screen());
            // The lock icon is drawn with exactly the TYPE button's rect, which marks TYPE as
            // locked without the TTS pack.
            Assert.Equal(s.RectOf("\"TYPE\""), s.RectOf("[locked]"));
            Assert.Contains("store: prompts the purchase of com.ixterex.pack.tts", s.TapOn("\"TYPE\""));
            s.Do("wait 1");
            // Tapping the locked TYPE opened no keyboard, so the type command answers with this
            // line.
            Assert.Equal("no keyboard is open", s.Do("type Hello"));
            Assert.Contains("alert: Hello there! Tap on the speech bubble", s.TapOn("\"PREVIEW\""));
            Assert.DoesNotContain("\"STOP PREVIEW\"", s.Screen());
        }
    }

    [Fact]
    public void TextPanelIsRefusedWithTheServersMessageWhenTheTtsCapabilityIsOff()
    {
        string data = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        // The servers read capabilities.json from this folder. TTS is disabled with a message, and
        // the app shows that message instead of opening the panel.
        File.WriteAllText(Path.Combine(data, "capabilities.json"), "{\"TTS\": {\"status\": \"disabled\", \"message\": \"Speech is resting.\"}}");
        using (var servers = new Servers.StoryServers(data))
        using (var s = new Session(null, "--online", "--servers", "127.0.0.1:" + servers.Port))
        {
            Message(s);
            Assert.Contains("alert: Speech is resting.", s.TapOn("\"TEXT\""));
            s.Do("wait 1");
            Assert.DoesNotContain("\"TYPE A MESSAGE\"", s.Screen());
        }
    }

    [SpeechFact]
    public void TypedLineIsSpokenAndPlaysWithLipSyncOnlineAndOfflineTheCodeSaysSo()
    {
        string data;
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers, null, "com.ixterex.pack.tts"))
        {
            string typed = Type(s, "Hello from the park.");
            Assert.Matches(@"speech: spoke ""Hello from the park\."" with en-us\+f3[\s\S]*plays .*/device/tts/usenglishfemale\w+\.wav \((1\.\d\d) s\)", typed);
            // Reads the clip length from the play line, for example "(1.23 s)" gives 1.23, using
            // the invariant culture. Waiting that long below outlasts the clip, and STOP PREVIEW
            // goes away.
            float length = float.Parse(Regex.Match(typed, @"\.wav \((\d\.\d\d) s\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.Contains("\"STOP PREVIEW\"", s.Screen());
            s.Do("wait 0.5");
            // Half a second into playback, sop-f's mouth shows a viseme with enough weight.
            Assert.Matches(Speaking, s.Do("show sop-f"));
            s.Do("wait " + length);
            Assert.DoesNotContain("\"STOP PREVIEW\"", s.Screen());
            data = s.DataFolder;
        }
        // The same data folder reopened offline: typing now needs the Internet, so only the alert
        // comes back.
        using (var offline = new Session(data))
        {
            Message(offline);
            Assert.Contains("alert: No Internet access detected.", Type(offline, " Bye."));
        }
    }

    [SpeechFact]
    public void VoiceListShowsEightVoicesFemaleFirstAndTheChosenOnePreviewsAndSpeaks()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers, null, "com.ixterex.pack.tts"))
        {
            s.TapOn("\"TEXT\"");
            s.Do("wait 1");
            string[] voices = { "EMMA", "ZOE", "AKIKO", "KYLIE", "PETER", "DAVID", "LIAM", "HIRO" };
            // Sorting the expected names by each label's y leaves them unchanged, so the list runs
            // top to bottom in exactly this order.
            Assert.Equal(voices, voices.OrderBy(v => s.RectOf("\"" + v + "\"")[1]).ToArray());
            Assert.Contains("[audio] sop-f plays Zoe", s.TapOn("\"ZOE\""));
            Assert.Matches(@"spoke ""Cheerio\."" with en-gb\+f3 into .*/ukenglishfemale\w+\.wav", Type(s, "Cheerio."));
        }
    }

    [Fact]
    public void RecordThenStopAnalysesTheVoiceAndPreviewPlaysItWithLipSync()
    {
        using (var s = new Session(null, "--microphone", Microphone()))
        {
            Message(s);
            Assert.Contains("\"RECORD YOUR VOICE\"", s.Screen());
            Assert.Contains("store: prompts the purchase of com.ixterex.pack.extended_gami", s.TapOn("\"90-SECOND GAMI\""));
            Assert.Contains("recording: started", s.TapOn("\"RECORD\""));
            s.Do("wait 2");
            // The counter counts down from the 30.0 limit; after about two seconds it reads 27.x
            // or 28.x.
            Assert.Matches("\"2[78]\\.\\d\"", s.Screen());
            string stop = s.TapOn("\"STOP\"");
            // STOP passes through the analysing panel, reports a length of 2.xx s, then returns to
            // the message panel, in that order.
            Assert.Matches(@"PANEL:AnalyzingVoiceRecordingScreen[\s\S]*recording: stopped, 2\.\d\d s[\s\S]*PANEL:message", stop);
            s.Do("wait 0.5");
            Assert.Contains("\"RECORD YOUR VOICE\"", s.Screen());
            Assert.Contains("recordings/voice.wav (2.", s.TapOn("\"PREVIEW\""));
            Assert.Matches(Speaking, s.Do("show sop-f"));
            Assert.Contains("stops playing", s.TapOn("\"STOP PREVIEW\""));
            Assert.Contains("\"PREVIEW\"", s.Screen());
        }
    }

    [Fact]
    public void PreviewOnTheStoryScreenPlaysTheRecordingWithoutTheTtsPackAndEndsAfterIt()
    {
        using (var s = new Session(null, "--microphone", Microphone()))
        {
            Message(s);
            Record(s, 2);
            Story(s);
            Assert.Contains("plays ", s.TapOn("\"PREVIEW\""));
            s.Do("wait 1");
            Assert.Contains("\"STOP\"", s.Screen());
            // Two and a half seconds after PREVIEW, the two-second recording has ended and the
            // button reads PREVIEW again.
            s.Do("wait 1.5");
            Assert.Contains("\"PREVIEW\"", s.Screen());
        }
    }

    [SpeechFact]
    public void RecordedVoiceAndTypedTextSurviveLeavingTheStoryIntoTheNextRun()
    {
        string data = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
        using (var servers = new Servers.StoryServers())
        {
            using (var s = Online(servers, data, "com.ixterex.pack.tts"))
            {
                Type(s, "Hello again.");
                // Gives the typed line's preview time to play out before switching to the VOICE
                // panel.
                s.Do("wait 3");
                s.TapOn("\"VOICE\"");
                s.Do("wait 1");
                Record(s, 2);
                Story(s);
                // info-up leaves the story before the session closes. The next Session reuses the
                // data folder to find the recording and the typed text.
                s.TapOn("[info-up]");
                s.Do("wait 1");
            }
            using (var next = new Session(data, "--online", "--servers", "127.0.0.1:" + servers.Port, "--microphone", Microphone()))
            {
                next.Do("wait 1");
                next.TapOn("[create-up]");
                next.Do("wait 1");
                Assert.Contains("recordings/voice.wav (2.", next.TapOn("\"PREVIEW\""));
                next.Do("wait 3");
                next.TapOn("\"MESSAGE\"");
                next.Do("wait 1");
                // The new text is appended to the saved "Hello again.", so the spoken line holds
                // both.
                Assert.Contains("spoke \"Hello again. Bye.\"", Type(next, " Bye."));
            }
        }
    }

    [SpeechFact]
    public void TypedTextStopsAt450CharactersAnd1350WithTheLongerPack()
    {
        // 92 copies of "Word " make 460 characters, which is past the 450 limit; only the first
        // 450 are spoken.
        string line = string.Concat(Enumerable.Repeat("Word ", 92));
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers, null, "com.ixterex.pack.tts"))
        {
            string typed = Type(s, line);
            Assert.Contains("alert: You have entered the maximum number of characters", typed);
            Assert.Contains("spoke \"" + line.Substring(0, 450) + "\"", typed);
            s.Do("wait 1");
            s.Buy("com.ixterex.pack.extended_gami");
            // With the extended pack the limit rises, so typing continues after the 450 kept
            // characters.
            Assert.Contains("spoke \"" + line.Substring(0, 450) + "Word Word\"", Type(s, "Word Word"));
        }
    }

    [Fact]
    public void RecordingStopsItselfAfter30SecondsAnd90WithTheLongerPack()
    {
        using (var s = new Session(null, "--microphone", Microphone()))
        {
            Message(s);
            Assert.Contains("\"30.0\"", s.Screen());
            s.TapOn("\"RECORD\"");
            // Without the extended pack, recording stops itself at 30.0 s, inside the 31-second
            // wait.
            Assert.Contains("recording: stopped, 30.0", s.Do("wait 31"));
        }
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers, null, "com.ixterex.pack.extended_gami"))
        {
            Assert.Contains("\"90.0\"", s.Screen());
            Assert.DoesNotContain("\"90-SECOND GAMI\"", s.Screen());
            s.TapOn("\"RECORD\"");
            // With the extended pack the limit is 90 s, so 31 s pass without a stop and STOP
            // reports 31.x.
            Assert.DoesNotContain("recording: stopped", s.Do("wait 31"));
            Assert.Contains("recording: stopped, 31.", s.TapOn("\"STOP\""));
        }
    }

    [Fact]
    public void TheVoicePanelIsOpenOnEachReturnToTheMessageScreen()
    {
        using (var s = new Session(null, "--microphone", Microphone()))
        {
            Message(s);
            // Three round trips to the story screen check that the voice panel is open on every
            // return, not only the first.
            for (int visit = 0; visit < 3; visit++)
            {
                Assert.Contains("\"RECORD YOUR VOICE\"", s.Screen());
                Story(s);
                s.TapOn("\"MESSAGE\"");
                s.Do("wait 1");
            }
        }
    }

    [SpeechFact]
    public void SpeechAskedForWithoutACallbackIsKeptWithoutAnError()
    {
        // No Session here: Phone, UnityGate and TTSCache are built in this context after
        // Engine.Reset, and Debug lines are collected.
        Engine.Reset();
        var log = new List<string>();
        Action<string> logged = log.Add;
        Debug.Logged += logged;
        try
        {
            new Device.Phone(new Device.DeviceSettings { DataFolder = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N")) });
            new GameObject("UnityGate").AddComponent<UnityGate>();
            TTSCache cache = new GameObject("TTSCache").AddComponent<TTSCache>();
            // The callback is null. After one frame the request must still be cached, and no
            // logged line may start with "Exception".
            cache.FetchRequest("usenglishmale", "Hi.", null);
            Engine.Frame();
            Assert.NotNull(cache.GetRequest("usenglishmale", "Hi."));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
        finally { Debug.Logged -= logged; }
    }
}
