using System;
using System.IO;
using System.Linq;
using Xunit;

public class MessageTests
{
    /// <summary>A WAV the phone's microphone hears: 4 s at 8 kHz, a loud half second then a quiet one, in turn.</summary>
    static string Microphone()
    {
        string path = Path.Combine(Path.GetTempPath(), "story-tests", "microphone.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        const int rate = 8000;
        short[] samples = Enumerable.Range(0, 4 * rate)
            .Select(i => (short)(Math.Sin(i * 0.3) * (i / (rate / 2) % 2 == 0 ? 20000 : 300))).ToArray();
        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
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
        if (s.Screen().Contains("\"EXIT\\nHOW TO\"")) s.TapOn("\"EXIT\\nHOW TO\"");
        s.Do("wait 1");
        s.TapOn("\"MESSAGE\"");
        s.Do("wait 1");
    }

    /// <summary>RECORD, the given seconds, STOP; returns what STOP printed.</summary>
    static string Record(Session s, float seconds)
    {
        s.TapOn("\"RECORD\"");
        s.Do("wait " + seconds);
        string stop = s.TapOn("\"STOP\"");
        s.Do("wait 0.5");
        return stop;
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
            Assert.Matches("\"2[78]\\.\\d\"", s.Screen());
            string stop = s.TapOn("\"STOP\"");
            Assert.Matches(@"PANEL:AnalyzingVoiceRecordingScreen[\s\S]*recording: stopped, 2\.\d\d s[\s\S]*PANEL:message", stop);
            s.Do("wait 0.5");
            Assert.Contains("\"RECORD YOUR VOICE\"", s.Screen());
            Assert.Contains("recordings/voice.wav (2.", s.TapOn("\"PREVIEW\""));
            Assert.Matches(@"playing: .*\b(Aa|Ae_Ax_Ah|Ey_Eh_Uh) 0\.[1-9]", s.Do("show sop-f"));
            Assert.Contains("stops playing", s.TapOn("\"STOP PREVIEW\""));
            Assert.Contains("\"PREVIEW\"", s.Screen());
        }
    }
}
