// Stand-in for the phone's native side: the com.ixterex.* Java classes that UnityGate and TTSCache call
// through AndroidJavaClass/AndroidJavaObject. Each prints what the phone would show or do
// and answers the game through UnityPlayer.UnitySendMessage where the phone would. Billing answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Device
{
    /// <summary>What this phone has and is set to; the host's options fill it in.</summary>
    public class DeviceSettings
    {
        public bool Online;
        public string BuildNumber = "1.0 (host)";
        public string BuildName = "googleplay";
        public string ServerEnvironment = "production";
        /// <summary>Where the phone's store looks up the app's products (ids appended): the catalog service's
        /// listing, which holds each pack's price and description.</summary>
        public string StoreListingUrl = "https://catalog-service.example/api/1/metadata/?include_disabled=true&ids=";
        /// <summary>The WAV file the microphone hears, and the image the camera sees; none means the phone has none.</summary>
        public string MicrophoneFile, CameraFile;
        /// <summary>Folder where the phone keeps its own state (the onboarding flag).</summary>
        public string DataFolder = Application.persistentDataPath;
    }

    /// <summary>The phone: registers its Java classes and says what it was asked.</summary>
    public class Phone
    {
        /// <summary>The GameObject the Java side sends its answers to.</summary>
        public const string GateObject = "UnityGate";
        public readonly DeviceSettings Settings;
        /// <summary>Raised for each line the phone shows.</summary>
        public event System.Action<string> Said;
        /// <summary>The answer to the open yes/no dialog, if one is open.</summary>
        internal System.Action<bool> PendingDialog;

        public Phone(DeviceSettings settings)
        {
            Settings = settings;
            AndroidJavaObject.Register("com.ixterex.JavaUtils", new JavaUtils(this));
            AndroidJavaObject.Register("com.ixterex.StaticContentDelegate", new StaticContentDelegate(this));
            AndroidJavaObject.Register("com.ixterex.StoreDelegate", new StoreDelegate(this));
            AndroidJavaObject.Register("com.ixterex.VideoDelegate", new VideoDelegate(this));
            AndroidJavaObject.Register("com.ixterex.ShareDelegate", new ShareDelegate(this));
            AndroidJavaObject.Register("com.ixterex.TTSDelegate", new TTSDelegate(this));
            AndroidJavaObject.Register("com.ixterex.VoiceRecordDelegate", new VoiceRecordDelegate(this));
        }

        internal void Say(string line)
        {
            Console.WriteLine("[device] " + line);
            if (Said != null) Said(line);
        }
        internal void Send(string method, string arg) { UnityPlayer.UnitySendMessage(GateObject, method, arg); }
        /// <summary>Runs the action on the game's loop once the request has its answer.</summary>
        internal void WhenDone(WWW request, System.Action action)
        {
            Engine.RunNextFrame(() => { if (request.isDone) action(); else WhenDone(request, action); });
        }

        /// <summary>The user answers the open dialog; false when none is open.</summary>
        public bool Answer(bool yes)
        {
            System.Action<bool> dialog = PendingDialog;
            PendingDialog = null;
            if (dialog == null) return false;
            Say("dialog answered " + (yes ? "yes" : "no"));
            dialog(yes);
            return true;
        }
    }

    public class JavaUtils
    {
        readonly Phone phone;
        public JavaUtils(Phone phone) { this.phone = phone; }
        string OnboardedFile { get { return Path.Combine(phone.Settings.DataFolder, "onboarded"); } }

        public bool hasInternetConnection() { return phone.Settings.Online; }
        public bool hasMicrophone() { return File.Exists(phone.Settings.MicrophoneFile); }
        public bool hasCamera() { return File.Exists(phone.Settings.CameraFile); }
        public string getBuildNumber() { return phone.Settings.BuildNumber; }
        public string getBuildName() { return phone.Settings.BuildName; }
        public string getServerEnvironment() { return phone.Settings.ServerEnvironment; }
        public void logAnalyticsCheckpoint(string checkpoint) { phone.Say("analytics " + checkpoint); }
        public void logAnalyticsCheckpointWithParams(string checkpoint, string parameters) { phone.Say("analytics " + checkpoint + " " + parameters); }
        public void alertMessage(string message) { phone.Say("alert: " + message); }
        /// <summary>A message from the app service; dismissing it (yes or no) tells the game it was seen.</summary>
        public void alertServerMessage(string message)
        {
            phone.Say("server message: " + message + " (yes/no dismisses it)");
            phone.PendingDialog = yes => UnityPlayer.UnitySendMessage("ServerMessageController", "AndroidServerMessageSeen", "");
        }
        public bool userHasBeenOnBoarded() { return File.Exists(OnboardedFile); }
        public void setUserHasBeenOnBoarded(int value)
        {
            Directory.CreateDirectory(phone.Settings.DataFolder);
            if (value != 0) File.WriteAllText(OnboardedFile, "1");
            else File.Delete(OnboardedFile);
        }
        public void askForResetConfirmation()
        {
            phone.Say("dialog: Reset the story? (yes/no)");
            phone.PendingDialog = yes => { if (yes) phone.Send("AndroidExecuteReset", ""); };
        }

        /// <summary>The picker hands back the newest picture of the phone's camera-roll folder.</summary>
        public void getCameraRollImage()
        {
            string folder = Path.Combine(phone.Settings.DataFolder, "camera-roll");
            FileInfo newest = null;
            foreach (FileInfo f in Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles() : new FileInfo[0])
                if (f.Extension.ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" && (newest == null || f.LastWriteTimeUtc > newest.LastWriteTimeUtc))
                    newest = f;
            if (newest == null) { phone.Say("camera roll: no pictures in " + folder); return; }
            phone.Say("camera roll: picked " + newest.Name);
            phone.Send("AndroidSetBackgroundFromCameraRoll", new Uri(newest.FullName).AbsoluteUri);
        }

        /// <summary>Keeps the texture as a picture of its size (no renderer, so its pixels are blank) under the
        /// phone's data folder and hands its path back before returning: the caller (StorySet) reads the path
        /// right after the call.</summary>
        public void saveGLTextureToDisk(int textureId, int width, int height, string filename)
        {
            Directory.CreateDirectory(phone.Settings.DataFolder);
            string path = Path.Combine(phone.Settings.DataFolder, filename);
            File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
            phone.Say(string.Format("saved texture {0} as {1} ({2}x{3})", textureId, filename, width, height));
            GameObject.Find(Phone.GateObject).SendMessage("AndroidSetSavedGlTexturePath", new Uri(path).AbsoluteUri);
        }
    }

    public class StaticContentDelegate
    {
        readonly Phone phone;
        public StaticContentDelegate(Phone phone) { this.phone = phone; }
        public void showTOS() { phone.Say("opens page: terms of service"); }
        public void showPrivacyPolicy() { phone.Say("opens page: privacy policy"); }
        public void showCopyrightPolicy() { phone.Say("opens page: copyright policy"); }
        public void showContactUs() { phone.Say("opens page: contact us"); }
        public void showShareAppPage() { phone.Say("opens page: share the app"); }
        public void showRateAppPage() { phone.Say("opens page: rate the app"); }
    }

    /// <summary>Billing: nothing is ever bought here. Products are looked up in the store's listing, prompts are
    /// only shown, and restoring finds no purchase.</summary>
    public class StoreDelegate
    {
        readonly Phone phone;
        public StoreDelegate(Phone phone) { this.phone = phone; }
        /// <summary>Each requested product on sale (a listed pack with a price) is answered with its price and
        /// description, not owned; the rest are named invalid when the request completes.</summary>
        public void requestProducts(string productIds)
        {
            phone.Say("store: products requested " + productIds);
            WWW listing = new WWW(phone.Settings.StoreListingUrl + productIds);
            phone.WhenDone(listing, () =>
            {
                if (listing.error != null)
                {
                    phone.Send("AndroidProductsRequestFailed", "The store could not be reached: " + listing.error);
                    return;
                }
                var invalid = new List<string>();
                JsonElement[] listed = JsonDocument.Parse(listing.text).RootElement.GetProperty("objects").EnumerateArray().ToArray();
                foreach (string id in productIds.Split(','))
                {
                    JsonElement pack = listed.FirstOrDefault(p => p.GetProperty("id").GetString() == id);
                    JsonElement price;
                    if (pack.ValueKind == JsonValueKind.Object && pack.TryGetProperty("price", out price) && price.GetString() != "0.00")
                    {
                        JsonElement about;
                        string description = pack.TryGetProperty("description", out about) ? about.GetString() : "";
                        phone.Send("InvokeMethod", "Store:ProductInfoSuccess " + id + "|" + price.GetString() + "|" + description + "|false");
                    }
                    else invalid.Add(id);
                }
                phone.Say("store: products listed; not on sale: " + (invalid.Count > 0 ? string.Join(",", invalid) : "none"));
                phone.Send("AndroidProductsRequestCompleted", string.Join(",", invalid));
            });
        }
        public void recoverPurchases() { phone.Say("store: restoring purchases: none found"); }
        public void purchaseProduct(string productId) { phone.Say("store: purchase of " + productId + " asked (nothing is bought here)"); }
        public void promptForPurchase(string productId) { phone.Say("store: prompts the purchase of " + productId); }
        public bool isProductUnlocked(string productId) { return false; }
    }
}
