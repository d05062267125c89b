// Stand-in for the phone's native video and share side: the com.ixterex.VideoDelegate and com.ixterex.ShareDelegate
// Java classes that VideoRecorder and UnityGate call. There is no renderer and no encoder here: the exported video
// is a small text file that lists its frames with their size and rate. The camera roll and the upload target are
// folders of the phone; the share sheet and full-screen player print what they were handed.
using System;
using System.IO;
using UnityEngine;

namespace Device
{
    /// <summary>Records the frames the game announces, writes them out as the exported video, copies it to the
    /// camera roll and uploads it to the phone's uploads folder a little each frame.</summary>
    public class VideoDelegate
    {
        /// <summary>How fast an upload goes, so that it takes a few frames and can be cancelled.</summary>
        const int UploadBytesPerSecond = 512;
        readonly Phone phone;
        int width, height, rate, texture, frames = -1;
        /// <summary>The file the upload in progress writes; null when none is (cancelling drops it).</summary>
        string uploading;
        public VideoDelegate(Phone phone) { this.phone = phone; }

        /// <summary>The exported video, rewritten by each recording.</summary>
        internal static string VideoFileOf(Phone phone) { return Path.Combine(phone.Settings.DataFolder, "exported-video.txt"); }
        string VideoFile { get { return VideoFileOf(phone); } }

        public void playFullScreenVideo(string filename) { phone.Say("plays video full screen: " + filename); }

        public void notifyStartRecording(int width, int height, int fps, int textureId)
        {
            this.width = width; this.height = height; rate = fps; texture = textureId; frames = 0;
            phone.Say(string.Format("video: recording {0}x{1} at {2} fps from texture {3}", width, height, fps, textureId));
        }

        /// <summary>A frame announced outside a recording has no encoder to go to and is dropped.</summary>
        public void notifyFrameRendered()
        {
            if (frames >= 0) frames++;
        }

        /// <summary>Writes the video at once, so it is ready (true); with nothing recorded, or the file not written,
        /// the encoding fails (false). Either way the result is also sent as AndroidVideoEncodingFinished.</summary>
        public bool notifyEndRecording()
        {
            int count = frames;
            frames = -1;
            try
            {
                if (count <= 0) throw new InvalidOperationException("no frames were recorded");
                var lines = new string[count + 1];
                lines[0] = string.Format("video {0}x{1}, {2} frames per second, {3} frames, texture {4}", width, height, rate, count, texture);
                for (int i = 1; i <= count; i++) lines[i] = string.Format("frame {0} at {1:0.000} s", i, (i - 1) / (float)rate);
                Directory.CreateDirectory(phone.Settings.DataFolder);
                File.WriteAllLines(VideoFile, lines);
            }
            catch (Exception e)
            {
                phone.Say("video: encoding failed: " + e.Message);
                phone.Send("AndroidVideoEncodingFinished", "error");
                return false;
            }
            phone.Say(string.Format("video: encoded {0} frames ({1:0.0} s) into {2}", count, count / (float)rate, VideoFile));
            phone.Send("AndroidVideoEncodingFinished", VideoFile);
            return true;
        }

        public void copyExportedVideoToCameraRoll()
        {
            if (!File.Exists(VideoFile)) { phone.Say("video: no exported video to copy"); return; }
            string copy = NewFileIn("camera-roll");
            File.Copy(VideoFile, copy);
            phone.Say("video: copied to the camera roll as " + copy);
        }

        /// <summary>Copies the video into the uploads folder over the next frames, sending the progress, then a
        /// link to the copy; with no video or no connection the upload fails with an empty link.</summary>
        public bool uploadMovie()
        {
            if (!File.Exists(VideoFile) || !phone.Settings.Online)
            {
                phone.Say("video: upload failed: " + (phone.Settings.Online ? "no exported video" : "no connection"));
                phone.Send("AndroidVideoUploadCompleted", "");
                return false;
            }
            byte[] data = File.ReadAllBytes(VideoFile);
            string target = NewFileIn("uploads");
            File.WriteAllBytes(target, new byte[0]);
            uploading = target;
            int sent = 0;
            System.Action step = null;
            step = () =>
            {
                if (uploading != target) return;
                int n = Math.Min(data.Length - sent, Math.Max(1, (int)(UploadBytesPerSecond * Time.deltaTime)));
                using (var f = new FileStream(target, FileMode.Append)) f.Write(data, sent, n);
                sent += n;
                phone.Send("AndroidVideoUploadProgress", (sent * 100 / data.Length).ToString());
                if (sent < data.Length) { Engine.RunNextFrame(step); return; }
                uploading = null;
                string link = new Uri(target).AbsoluteUri;
                phone.Say("video: uploaded to " + link);
                phone.Send("AndroidVideoUploadCompleted", link);
            };
            phone.Say("video: uploading " + data.Length + " bytes");
            Engine.RunNextFrame(step);
            return true;
        }

        /// <summary>Stops the upload in progress and deletes what it had copied; false when none was running.</summary>
        public bool cancelMovieUpload()
        {
            if (uploading == null) return false;
            File.Delete(uploading);
            uploading = null;
            phone.Say("video: upload cancelled");
            return true;
        }

        /// <summary>gami-N.txt with the next free N in the phone's folder.</summary>
        string NewFileIn(string folder)
        {
            string dir = Path.Combine(phone.Settings.DataFolder, folder);
            Directory.CreateDirectory(dir);
            int n = 1;
            while (File.Exists(Path.Combine(dir, "gami-" + n + ".txt"))) n++;
            return Path.Combine(dir, "gami-" + n + ".txt");
        }
    }

    /// <summary>The share sheet: prints what it is handed. No mail, social or SMS account is set up on this phone.</summary>
    public class ShareDelegate
    {
        readonly Phone phone;
        public ShareDelegate(Phone phone) { this.phone = phone; }

        public bool nativeShare(string url) { phone.Say("share sheet: link " + url); return true; }
        public bool nativeVideoShare()
        {
            string file = VideoDelegate.VideoFileOf(phone);
            if (!File.Exists(file)) { phone.Say("share sheet: no video to share"); return false; }
            phone.Say("share sheet: video " + file);
            return true;
        }
        public bool canUseEmail() { return false; }
        public bool canUseFacebook() { return false; }
        public bool canUseTwitter() { return false; }
        public bool canUseSMS() { return false; }
    }
}
