// Stand-in for the phone's speech side: com.ixterex.TTSDelegate (text-to-speech, done here by Debian's
// espeak-ng, which must be installed) and com.ixterex.VoiceRecordDelegate (the microphone, whose sound is the
// WAV file the host's --microphone option names). Both keep their WAV files with visemes beside them in the
// phone's data folder, answer the game through UnityGate.InvokeMethod, and print what the phone would play.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Device
{
    /// <summary>Speech: each spoken line is kept as &lt;key&gt;.wav with its visemes in &lt;key&gt;.json under the phone's tts folder.</summary>
    public class TTSDelegate
    {
        /// <summary>The game's voice ids (the voice list's, and the defaults a new or loaded story holds) → espeak-ng voices.</summary>
        static readonly Dictionary<string, string> Voices = new Dictionary<string, string>
        {
            { "usenglishmale", "en-us" }, { "usenglishmale2", "en-us+m3" }, { "ukenglishmale", "en-gb" },
            { "jpjapanesemale", "ja" }, { "usenglishfemale", "en-us+f3" }, { "ukenglishfemale", "en-gb+f3" },
            { "jpjapanesefemale", "ja+f3" }, { "auenglishfemale", "en-us+f4" },
            { "usenlishfemale", "en-us+f3" }, { "{8207d394-c159-11dd-91f8-003048d28d1a}", "en-us+f3" },
        };

        readonly Phone phone;
        public TTSDelegate(Phone phone) { this.phone = phone; }
        string Folder { get { return Path.Combine(phone.Settings.DataFolder, "tts"); } }

        /// <summary>A line already spoken is handed back to the game's cache.</summary>
        public void checkIfSoundPresent(string key)
        {
            string wav = Path.Combine(Folder, key + ".wav"), json = Path.Combine(Folder, key + ".json");
            if (File.Exists(wav) && File.Exists(json))
                phone.Send("InvokeMethod", "TTSCache:FetchCompleted " + key + "|" + File.ReadAllText(json) + "|" + wav);
        }

        /// <summary>Speaks the text into &lt;hash&gt;.wav and makes its visemes from espeak-ng's phonemes, spread
        /// evenly over the WAV's length; answers FetchCompleted, or FetchError when it cannot.</summary>
        public void fetchTTS(string hash, string voice, string text)
        {
            string wav = Path.Combine(Folder, hash + ".wav"), espeakVoice;
            try
            {
                if (!Voices.TryGetValue(voice ?? "", out espeakVoice)) throw new Exception("unknown voice " + voice);
                Directory.CreateDirectory(Folder);
                string phonemes = Run("espeak-ng", text, "-x", "-v", espeakVoice, "-w", wav);
                string json = Visemes.ToJson(Visemes.FromPhonemes(phonemes), Seconds(wav));
                File.WriteAllText(Path.ChangeExtension(wav, ".json"), json);
                phone.Say("speech: spoke \"" + text + "\" with " + espeakVoice + " into " + wav);
                phone.Send("InvokeMethod", "TTSCache:FetchCompleted " + hash + "|" + json + "|" + wav);
            }
            catch (Exception e)
            {
                phone.Say("speech: failed: " + e.Message);
                phone.Send("InvokeMethod", "TTSCache:FetchError Speech could not be made: " + e.Message.Replace('|', '/'));
            }
        }

        string playing;
        public void playSoundFile(string path) { playing = path; phone.Say("plays " + path + " (" + Describe(path) + ")"); }
        public void stopPlayingSound() { phone.Say("stops playing " + (playing ?? "nothing")); }

        /// <summary>Runs a program with the text on its standard input; returns its standard output.</summary>
        static string Run(string program, string input, params string[] args)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in args) start.ArgumentList.Add(a);
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd(), error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(program + " exited with " + p.ExitCode + ": " + error.Trim());
                return output;
            }
        }

        internal static float Seconds(string wav)
        {
            AudioClip clip = AudioClip.FromWav(Path.GetFileName(wav), File.ReadAllBytes(wav));
            if (clip == null) throw new Exception(wav + " is not a WAV file");
            return clip.length;
        }
        internal static string Describe(string path)
        {
            return File.Exists(path) ? Seconds(path).ToString("0.00", CultureInfo.InvariantCulture) + " s" : "no such file";
        }
    }

    /// <summary>Viseme tags named as FaceBlender's 22 viseme clips, in the JSON form TgaTag.ParseFromJSON reads.</summary>
    static class Visemes
    {
        /// <summary>espeak-ng's phoneme mnemonics (two-letter ones first) → the viseme whose mouth shape says them.</summary>
        static readonly Dictionary<string, string> Phonemes = new Dictionary<string, string>
        {
            { "aI", "Ay" }, { "aU", "Aw" }, { "OI", "Oy" }, { "oU", "Ow" }, { "@U", "Ow" }, { "eI", "Ey_Eh_Uh" },
            { "e@", "Ey_Eh_Uh" }, { "I@", "Y_Iy_Ih_Ix" }, { "U@", "W_Uw" }, { "A@", "Aa" }, { "O@", "Ao" }, { "3:", "Er" },
            { "@L", "L" }, { "tS", "Sh_Ch_Jh_Zh" }, { "dZ", "Sh_Ch_Jh_Zh" }, { "A:", "Aa" }, { "O:", "Ao" },
            { "a", "Ae_Ax_Ah" }, { "@", "Ae_Ax_Ah" }, { "V", "Ae_Ax_Ah" }, { "A", "Aa" }, { "0", "Ao" }, { "O", "Ao" },
            { "o", "Ow" }, { "E", "Ey_Eh_Uh" }, { "e", "Ey_Eh_Uh" }, { "U", "Ey_Eh_Uh" }, { "3", "Er" },
            { "I", "Y_Iy_Ih_Ix" }, { "i", "Y_Iy_Ih_Ix" }, { "j", "Y_Iy_Ih_Ix" }, { "y", "Y_Iy_Ih_Ix" },
            { "u", "W_Uw" }, { "w", "W_Uw" }, { "W", "W_Uw" }, { "h", "H" }, { "r", "R" }, { "R", "R" },
            { "l", "L" }, { "L", "L" }, { "s", "S_Z" }, { "z", "S_Z" }, { "S", "Sh_Ch_Jh_Zh" }, { "Z", "Sh_Ch_Jh_Zh" },
            { "T", "Th_Dh" }, { "D", "Th_Dh" }, { "f", "F_V" }, { "v", "F_V" }, { "t", "D_T_N" }, { "d", "D_T_N" },
            { "n", "D_T_N" }, { "k", "K_G_Ng" }, { "g", "K_G_Ng" }, { "N", "K_G_Ng" }, { "x", "K_G_Ng" },
            { "p", "P_M_B" }, { "b", "P_M_B" }, { "m", "P_M_B" },
        };

        /// <summary>One viseme per phoneme, a Silence between clauses (espeak-ng prints one a line); stress and
        /// length marks and language switches such as "(en)" are skipped.</summary>
        public static List<string> FromPhonemes(string phonemes)
        {
            var names = new List<string>();
            foreach (string clause in phonemes.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (names.Count > 0) names.Add("Silence");
                for (int i = 0; i < clause.Length; i++)
                {
                    string name;
                    if (clause[i] == '(') { int end = clause.IndexOf(')', i); i = end < 0 ? clause.Length : end; }
                    else if (i + 1 < clause.Length && Phonemes.TryGetValue(clause.Substring(i, 2), out name)) { names.Add(name); i++; }
                    else if (Phonemes.TryGetValue(clause.Substring(i, 1), out name)) names.Add(name);
                }
            }
            return names;
        }

        /// <summary>The names in turn, each an equal share of the length, the last ending at it.</summary>
        public static string ToJson(List<string> names, float seconds)
        {
            int totalMs = (int)Math.Round(seconds * 1000);
            var tags = new StringBuilder("[");
            for (int i = 0; i < names.Count; i++)
            {
                int start = totalMs * i / names.Count, end = totalMs * (i + 1) / names.Count;
                if (i > 0) tags.Append(',');
                tags.AppendFormat(CultureInfo.InvariantCulture, "{{\"name\":\"{0}\",\"offsetMs\":{1},\"durationMs\":{2}}}", names[i], start, end - start);
            }
            return tags.Append(']').ToString();
        }
    }

    /// <summary>Voice recording: the microphone hears its WAV file from the start of each recording; what it heard
    /// between start and stop (game time) is kept as recordings/voice.wav, with visemes from its loudness.
    /// A stop while nothing records does nothing.</summary>
    public class VoiceRecordDelegate
    {
        /// <summary>The loudness windows the recording's visemes are made of.</summary>
        const float Window = 0.1f;
        readonly Phone phone;
        float startedAt = -1;
        public VoiceRecordDelegate(Phone phone) { this.phone = phone; }
        string Wav { get { return Path.Combine(phone.Settings.DataFolder, "recordings", "voice.wav"); } }
        string Json { get { return Path.ChangeExtension(Wav, ".json"); } }

        public void startVoiceRecord()
        {
            if (!File.Exists(phone.Settings.MicrophoneFile)) { Fail("no microphone"); return; }
            startedAt = Time.time;
            phone.Say("recording: started");
        }

        public void stopVoiceRecord()
        {
            if (startedAt < 0) return;
            float seconds = Time.time - startedAt;
            startedAt = -1;
            AudioClip mic = AudioClip.FromWav("microphone", File.ReadAllBytes(phone.Settings.MicrophoneFile));
            if (mic == null) { Fail(phone.Settings.MicrophoneFile + " is not a WAV file"); return; }
            float[] heard = new float[mic.samples * mic.channels], voice = new float[(int)(seconds * mic.frequency)];
            mic.GetData(heard, 0);
            for (int i = 0; i < voice.Length && i < mic.samples; i++) voice[i] = heard[i * mic.channels];
            Directory.CreateDirectory(Path.GetDirectoryName(Wav));
            WriteWav(Wav, voice, mic.frequency);
            string json = Visemes.ToJson(FromLoudness(voice, mic.frequency), voice.Length / (float)mic.frequency);
            File.WriteAllText(Json, json);
            phone.Say("recording: stopped, " + TTSDelegate.Describe(Wav) + " kept in " + Wav);
            phone.Send("InvokeMethod", "UnityGate:AssignLipsync " + json);
        }

        public void playVoiceRecord() { phone.Say("plays " + Wav + " (" + TTSDelegate.Describe(Wav) + ")"); }
        public void stopPlayingVoiceRecord() { phone.Say("stops playing " + Wav); }

        /// <summary>Hands the kept recording's visemes back to the game, as after a recording.</summary>
        public void reloadRecordingVisemeFile()
        {
            if (File.Exists(Json)) phone.Send("InvokeMethod", "UnityGate:AssignLipsync " + File.ReadAllText(Json));
        }

        void Fail(string why)
        {
            phone.Say("recording: failed: " + why);
            phone.Send("InvokeMethod", "UnityGate:VoiceRecordingFailed " + why);
        }

        /// <summary>One viseme a window: the wider the mouth the louder the window against the loudest one.</summary>
        static List<string> FromLoudness(float[] voice, int rate)
        {
            int size = Math.Max(1, (int)(Window * rate));
            var levels = new List<float>();
            for (int start = 0; start < voice.Length; start += size)
                levels.Add((float)Math.Sqrt(voice.Skip(start).Take(size).Average(s => s * s)));
            float loudest = Math.Max(levels.DefaultIfEmpty(0).Max(), 1e-6f);
            return levels.Select(l => l > 0.6f * loudest ? "Aa" : l > 0.3f * loudest ? "Ae_Ax_Ah" : l > 0.1f * loudest ? "Ey_Eh_Uh" : "Silence").ToList();
        }

        static void WriteWav(string path, float[] samples, int rate)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
                foreach (float s in samples) w.Write((short)Math.Round(Math.Clamp(s, -1f, 1f) * 32767));
            }
        }
    }
}
