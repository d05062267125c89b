/*
 * Bridges Unity code and a native Android layer in both directions. Each outgoing static method
 * opens a Java class by name, makes one static call and disposes the handle, returning nothing, a
 * bool or a string. Incoming entry points, mostly the instance methods with Android-prefixed
 * names, forward results to the app-state components found by GameObject name, to Store, or to the
 * static setters. The build name and server environment are cached statics that are fetched from
 * native code on first read unless set earlier, and an event fires each time one of them is set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class UnityGate : MonoBehaviour {
    /// <summary>
    /// Development has the default value 0, so environment holds Development until SetEnvironment
    /// matches one of the known strings.
    /// </summary>
    public enum ServerEnvironment {
        Development,
        Stage,
        Production
    };

    /// <summary>
    /// These are the separators InvokeMethod parses: a space ends the type-and-method part, ':'
    /// splits the type from the method, and '|' splits the parameters.
    /// </summary>
    public const string SPEC_SEPARATOR = " ";
    public const char METHOD_SEPARATOR = ':';
    public const char PARAM_SEPARATOR = '|';

    /// <summary>
    /// The flag, not the value, decides whether Environment queries native code, because an
    /// unmatched string still sets the flag.
    /// </summary>
    private static ServerEnvironment environment;
    private static bool environmentInitialized = false;

    /// <summary>
    /// The "IOS" default is never returned by BuildName on its own: while buildInitialized is
    /// false, the getter fetches the name from native code first.
    /// </summary>
    private static string buildName = "IOS";
    private static bool buildInitialized = false;

    /// <summary>
    /// Start and OnEnable assign this field. SaveTextureToDisk reads it to get the copy material,
    /// so a UnityGate component must have been enabled before that call.
    /// </summary>
    public static UnityGate Instance;
    private Material m_CopyMaterial;
    public Shader copyShader;
    /// <summary>
    /// Each event fires after every SetEnvironment or SetBuild call, including the lazy first read
    /// through the properties and calls that repeat the current value.
    /// </summary>
    public static event System.Action EnvironmentSet;
    public static event System.Action BuildSet;

    /// <summary>
    /// The first read without an earlier SetEnvironment calls the native getter and passes the
    /// result through SetEnvironment, which also raises EnvironmentSet.
    /// </summary>
    public static ServerEnvironment Environment {
        get {
            if (!environmentInitialized) {
                SetEnvironment(GetEnvironment());
            }
            return environment;
        }
    }

    public static string BuildName {
        get {
            if (!buildInitialized) {
                SetBuild(GetBuildName());
            }
            return buildName;
        }
    }

    /// <summary>
    /// Every wrapper below follows one pattern: create an AndroidJavaClass for the named Java
    /// class, make a single static call, and dispose the handle through using. The generic
    /// CallStatic&lt;T&gt; form returns the Java result converted to bool or string, and the plain
    /// form returns nothing. AndroidJavaClass needs the Android runtime, so these calls only work
    /// in an Android player.
    /// </summary>
    public static bool CanUploadMovie() {
        using (AndroidJavaClass VideoDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VideoDelegate")) {
            return VideoDelegateAndroidPlugin.CallStatic<bool>("canUploadMovie");
        }
    }

    public static bool UploadMovie() {
        using (AndroidJavaClass VideoDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VideoDelegate")) {

            return VideoDelegateAndroidPlugin.CallStatic<bool>("uploadMovie");
        }
    }

    public static void CancelMovieUpload() {
        using (AndroidJavaClass VideoDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VideoDelegate")) {
            // Uses the bool-returning form of the call but discards the result.
            VideoDelegateAndroidPlugin.CallStatic<bool>("cancelMovieUpload");
        }
    }

    public static void GetCameraRollImage() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("getCameraRollImage");
        }
    }

    public static void CopyExportedVideoToCameraRoll() {
        using (AndroidJavaClass videoDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VideoDelegate")) {
            videoDelegateAndroidPlugin.CallStatic("copyExportedVideoToCameraRoll");
        }
    }

    public static bool EmailShare(string urlToWatchPage) {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("emailShare", urlToWatchPage);
        }
    }

    public static bool FacebookShare(string urlToWatchPage) {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("facebookShare", urlToWatchPage);
        }
    }

    public static bool TwitterShare(string urlToWatchPage) {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("twitterShare", urlToWatchPage);
        }
    }

    public static bool SMSShare(string urlToWatchPage) {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("smsShare", urlToWatchPage);
        }
    }

    public static bool HasInternetConnection() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<bool>("hasInternetConnection");
        }
    }

    public static bool HasMicrophone() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<bool>("hasMicrophone");
        }
    }

    public static bool HasCamera() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<bool>("hasCamera");
        }
    }

    /// <summary>
    /// These availability checks live on ShareDelegate, not JavaUtils.
    /// </summary>
    public static bool CanUseEMail() {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("canUseEmail");
        }
    }

    public static bool CanUseFacebook() {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("canUseFacebook");
        }
    }

    public static bool CanUseTwitter() {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("canUseTwitter");
        }
    }

    public static bool CanUseSMS() {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("canUseSMS");
        }
    }

    public static void AlertMessage(string message) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("alertMessage", message);
        }
    }

    public static void AlertServerMessage(string message) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("alertServerMessage", message);
        }
    }

    public static bool AlertYesNoMessage(string message) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
            new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<bool>("alertYesNoMessage", message);
        }
    }

    public static void ShowTOS() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showTOS");
        }
    }

    public static void ShowShareAppPage() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showShareAppPage");
        }
    }

    public static void ShowRateAppPage() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showRateAppPage");
        }
    }

    public static void ShowPrivacyPolicy() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showPrivacyPolicy");
        }
    }

    public static void ShowCopyrightPolicy() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showCopyrightPolicy");
        }
    }

    public static void ShowContactUs() {
        using (AndroidJavaClass StaticContentDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.StaticContentDelegate")) {
            StaticContentDelegateAndroidPlugin.CallStatic("showContactUs");
        }
    }
	
    public static bool UserHasBeenOnBoarded() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<bool>("userHasBeenOnBoarded");
        }
    }

    /// <summary>
    /// The int goes to Java unchanged; no mapping to true or false happens on this side.
    /// </summary>
    public static void SetUserHasBeenOnBoarded(int value) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("setUserHasBeenOnBoarded", value);
        }
    }

    public static void PlayFullScreenVideo(string filename) {
        using (AndroidJavaClass VideoDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VideoDelegate")) {
            VideoDelegateAndroidPlugin.CallStatic("playFullScreenVideo", filename);
        }
    }

    public static void AskForResetConfirmation() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("askForResetConfirmation");
        }
    }

    public static string GetBuildNumber() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<string>("getBuildNumber");
        }
    }

    /// <summary>
    /// Returns the raw identifier; BuildName passes it through SetBuild to get the short code.
    /// </summary>
    public static string GetBuildName() {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            return JavaUtilsAndroidPlugin.CallStatic<string>("getBuildName");
        }
    }

    /// <summary>
    /// Environment feeds this string into SetEnvironment, which matches only the exact lowercase
    /// names.
    /// </summary>
    public static string GetEnvironment() {
        using ( AndroidJavaClass JavaUtilsAndroidPlugin = new AndroidJavaClass( "com.ixterex.JavaUtils" ) ) {
            return JavaUtilsAndroidPlugin.CallStatic<string>( "getServerEnvironment" );
        }
    }

    public static void LogAnalyticsCheckpoint(string checkpoint) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
            new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("logAnalyticsCheckpoint", checkpoint);
        }
    }

    /// <summary>
    /// jsonParams is sent as given; LogAnalyticsCheckpointWithParameters builds it from a
    /// dictionary.
    /// </summary>
    public static void LogAnalyticsCheckpointWithParams(string checkpoint, string jsonParams) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
            new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("logAnalyticsCheckpointWithParams", checkpoint, jsonParams);
        }
    }

    public static void LogError(string name, string message) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("logError", name, message);
        }
    }

    /// <summary>
    /// Takes a native GPU texture handle plus its size, so the texture must still exist while the
    /// call runs. SaveTextureToDisk destroys its render texture only after this returns.
    /// </summary>
    public static void SaveGLTextureToDisk(int textureID, int width, int height, string filename) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("saveGLTextureToDisk", textureID, width, height, filename);
        }
    }

    public static void LoadStoryFromDisk(string filename) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("loadStoryFromDisk", filename);
        }
    }

    public static void SaveStoryToDisk(string filename, string json) {
        using (AndroidJavaClass JavaUtilsAndroidPlugin =
        new AndroidJavaClass("com.ixterex.JavaUtils")) {
            JavaUtilsAndroidPlugin.CallStatic("saveStoryToDisk", filename, json);
        }
    }

    public static void ReloadRecordingVisemeFile() {
        using (AndroidJavaClass voiceDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VoiceRecordDelegate")) {
            voiceDelegateAndroidPlugin.CallStatic("reloadRecordingVisemeFile");
        }
    }

    public static void RequestProducts(string productIds) {
        using (AndroidJavaClass storeDelegatePlugin =
        new AndroidJavaClass("com.ixterex.StoreDelegate")) {
            storeDelegatePlugin.CallStatic("requestProducts", productIds);
        }
    }

    public static bool IsProductUnlocked(string productId) {
        using (AndroidJavaClass storeDelegatePlugin =
        new AndroidJavaClass("com.ixterex.StoreDelegate")) {
            return storeDelegatePlugin.CallStatic<bool>("isProductUnlocked", productId);
        }
    }


    public static void PurchaseProduct(string productId) {
        using (AndroidJavaClass storeDelegatePlugin =
        new AndroidJavaClass("com.ixterex.StoreDelegate")) {
            storeDelegatePlugin.CallStatic("purchaseProduct", productId);
        }
    }


    public static void PromptPurchaseProduct(string productId) {
        using (AndroidJavaClass storeDelegatePlugin =
        new AndroidJavaClass("com.ixterex.StoreDelegate")) {
            storeDelegatePlugin.CallStatic("promptForPurchase", productId);
        }
    }


    public static void RecoverPurchases() {
        using (AndroidJavaClass storeDelegatePlugin =
        new AndroidJavaClass("com.ixterex.StoreDelegate")) {
            storeDelegatePlugin.CallStatic("recoverPurchases");
        }
    }

    public static void DebugLog(string message) {
    }

    /// <summary>
    /// Logs through Unity with the message on one line and a single stack frame, reduced by
    /// GetLastStackItem, on the next.
    /// </summary>
    public static void ErrorLog(string message) {
        string stack = System.Environment.StackTrace;
        stack = GetLastStackItem(stack);
        Debug.LogError(string.Format("{0}\n{1}", message, stack));
    }

    /// <summary>
    /// Picks one frame from a full stack trace and shortens it. With more than three lines it takes
    /// the third line (index 2); with three or fewer it keeps the whole text. If that text contains
    /// ") in " and "/Assets/" anywhere after its first character, the result is a slice of the
    /// frame text, then " at ", then the path. Otherwise the text is returned unchanged.
    /// </summary>
    private static string GetLastStackItem(string stack) {
        string[] lines = stack.Split('\n');
        if (lines.Length > 3) {
            stack = lines[2];
        }
        int index = stack.IndexOf(") in ");
        if (index > 0) {
            int path = stack.LastIndexOf("/Assets/");
            if (path > 0) {
                // Taking the substring from path + 1 drops the leading '/', so the path part
                // begins at "Assets/".
                stack = string.Format("{0} at {1}", stack.Substring(6, index - 4), stack.Substring(path + 1));
            }
        }

        return stack;
    }

    /// <summary>
    /// Start and OnEnable both assign Instance. OnEnable also runs on re-enabling, so when several
    /// components exist, the last one enabled is the one used.
    /// </summary>
    void Start() {
        Instance = this;
    }

    void OnEnable() {
        Instance = this;
    }

    /// <summary>
    /// The copy material is created with HideAndDontSave, which stops Unity from unloading it on
    /// its own, so it is destroyed and cleared here. The copyMaterial getter recreates it on next
    /// use.
    /// </summary>
    void OnDisable() {
        if (m_CopyMaterial) {
            DestroyImmediate(m_CopyMaterial);
            m_CopyMaterial = null;
        }
    }

    public static void StartRecordVoice() {
        using (AndroidJavaClass voiceDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VoiceRecordDelegate")) {
            voiceDelegateAndroidPlugin.CallStatic("startVoiceRecord");
        }
    }

    public static bool InternetConnectionAvailable() {
        return HasInternetConnection();
    }

    public static void StopRecordVoice() {
        using (AndroidJavaClass voiceDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VoiceRecordDelegate")) {
            voiceDelegateAndroidPlugin.CallStatic("stopVoiceRecord");
        }
    }

    public static void PlayRecordedVoice() {
        using (AndroidJavaClass voiceDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VoiceRecordDelegate")) {
            voiceDelegateAndroidPlugin.CallStatic("playVoiceRecord");
        }
    }

    public static void StopPlayingRecordedVoice() {
        using (AndroidJavaClass voiceDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.VoiceRecordDelegate")) {
            voiceDelegateAndroidPlugin.CallStatic("stopPlayingVoiceRecord");
        }
    }

    public static bool NativeShare(string urlToWatchPage) {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("nativeShare", urlToWatchPage);
        }
    }

    public static bool NativeVideoShare() {
        using (AndroidJavaClass shareDelegateAndroidPlugin =
        new AndroidJavaClass("com.ixterex.ShareDelegate")) {
            return shareDelegateAndroidPlugin.CallStatic<bool>("nativeVideoShare");
        }
    }

    /// <summary>
    /// Native analytics receives at most ten parameters. A larger dictionary is copied into a new
    /// one, taking entries in enumeration order until ten are in, and the caller's dictionary is
    /// left unchanged. JsonConvert.ToString quotes and escapes each key and value, and pairs are
    /// joined by a comma and a newline, so entries a=1 and b=2 become {"a": "1",\n"b": "2"}. An
    /// empty dictionary yields "{}".
    /// </summary>
    public static void LogAnalyticsCheckpointWithParameters(string checkpoint, Dictionary<string, string> parameters) {
        string json = "{";
        bool first = true;
        if (parameters.Count > 10) {
            DebugLog("Too Many Parameters in event: " + checkpoint);
            Dictionary<string, string> temp = parameters;
            parameters = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> item in temp) {
                parameters.Add(item.Key, item.Value);
                if (parameters.Count == 10) {
                    break;
                }
            }
        }
        foreach (KeyValuePair<string, string> item in parameters) {
            if (!first) {
                json += ",\n";
            }
            first = false;
            json += string.Format("{0}: {1}", Newtonsoft.Json.JsonConvert.ToString(item.Key), Newtonsoft.Json.JsonConvert.ToString(item.Value));
        }
        json += "}";
        LogAnalyticsCheckpointWithParams(checkpoint, json);
    }

    /// <summary>
    /// Finds the state component on the active GameObject named Backdrop. GameObject.Find skips
    /// inactive objects, and GetComponent gives null when the component is absent, so every caller
    /// here checks for null.
    /// </summary>
    public static GiraffeAppState GetAppState() {
        GameObject backdrop = GameObject.Find("Backdrop");
        if (backdrop != null) {
            return backdrop.GetComponent<GiraffeAppState>();
        }
        return null;
    }

    public static GiraffeHomeAppState GetHomeAppState() {
        GameObject homeScreen = GameObject.Find("HomeScreen");
        if (homeScreen != null) {
            return homeScreen.GetComponent<GiraffeHomeAppState>();
        }
        return null;
    }

    /// <summary>
    /// The string argument is ignored; it only gives this handler the single-string form the other
    /// callbacks share.
    /// </summary>
    public static void VoiceRecordingFailed(string unused) {
        GiraffeAppState state = GetAppState();
        if (state != null) {
            state.VoiceRecordingFailed();
        }
    }

    /// <summary>
    /// Parses the JSON exactly as AssignLipsync does; the only difference is that
    /// RecordedVisemesReady gets true here and false there.
    /// </summary>
    public static void PlayLipsyncOnActiveCharacter(string json) {
        GiraffeAppState app = GetAppState();
        if (app != null) {
            TgaTag[] lipsync = TgaTag.ParseFromJSON(json);
            app.RecordedVisemesReady(lipsync, true);
        }
    }

    public static void PreviewStory() {
        GiraffeStoryController.Instance.PlayStory();
    }

    public static void AssignLipsync(string json) {
        GiraffeAppState app = GetAppState();
        if (app != null) {
            TgaTag[] lipsync = TgaTag.ParseFromJSON(json);
            app.RecordedVisemesReady(lipsync, false);
        }
    }

    private static void VideoUploadCompleted(string urlToWatchPage) {
        GiraffeAppState state = GetAppState();
        if (state != null) {
            state.VideoUploadCompleted(urlToWatchPage);
        }
    }

    /// <summary>
    /// The percentage must be an integer string: "42" becomes 42, while "42.5" or an empty string
    /// makes int.Parse throw a FormatException. Nothing is parsed when no app state is found.
    /// </summary>
    private static void VideoUploadProgress(string percentage) {
        GiraffeAppState state = GetAppState();
        if (state != null) {
            int percent = int.Parse(percentage);
            state.VideoUploadProgress(percent);
        }
    }

    /// <summary>
    /// Hands the url to the stage background loader; with no app state, it only passes a message to
    /// DebugLog.
    /// </summary>
    private static void SetBackgroundFromCameraRoll(string url) {
        GiraffeAppState state = GetAppState();
        if (state != null) {
            state.GetStage().Background.LoadImageBackground(url);
        } else {
            DebugLog("UnityGate: app state is null");
        }
    }

    private static void ExecuteReset(string unused) {
        GiraffeAppState state = GetAppState();
        if (state != null) {
            state.ResetToInitialPositions();
        }
    }

    /// <summary>
    /// Created on first use from copyShader and kept until OnDisable, so copyShader must be
    /// assigned on the component before the first texture save.
    /// </summary>
    protected Material copyMaterial {
        get {
            if (m_CopyMaterial == null) {
                m_CopyMaterial = new Material(copyShader);
                m_CopyMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_CopyMaterial;
        }
    }

    /// <summary>
    /// Copies t through the copy material into a new ARGB32 sRGB render texture with a 24-bit depth
    /// buffer, sized by scalingRatio. It hands the texture's native id to the Java saver, then
    /// destroys it. Sizes truncate: a 1000x750 texture at 0.5 gives 500x375, and a width of 333 at
    /// 0.5 gives 166, since 166.5 is cast to int.
    /// </summary>
    public static void SaveTextureToDisk(Texture t, string filename, float scalingRatio = 1.0f) {
        RenderTexture tex = new RenderTexture((int)(t.width * scalingRatio), (int)(t.height * scalingRatio), 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        Graphics.Blit(t, tex, Instance.copyMaterial);
        SaveGLTextureToDisk(tex.GetNativeTextureID(), tex.width, tex.height, filename);
        Destroy(tex);
    }

    /// <summary>
    /// Written by SetSavedGlTexturePath, which AndroidSetSavedGlTexturePath forwards to. It is a
    /// plain static with no change event.
    /// </summary>
    public static string glTexturePath;

    public static void SetSavedGlTexturePath(string path) {
        glTexturePath = path;
    }

    /// <summary>
    /// An empty string is ignored. Otherwise the JSON is passed on, with a null second argument,
    /// only when an app state is found.
    /// </summary>
    public static void LoadStoryJSON(string json) {
        if (json.Length > 0) {
            GiraffeAppState app = GetAppState();
            if (app != null) {
                UnityGate.DebugLog("UnityGate Loading JSON: " + json);
                app.LoadStoryJSON(json, null);
            }
        }
    }

    /// <summary>
    /// Maps known store identifiers to three-letter codes, for example "googleplay" to "GGP". Any
    /// other string, including a different casing such as "GooglePlay", is stored as given. Every
    /// call marks the build as initialized and raises BuildSet.
    /// </summary>
    public static void SetBuild(string build) {
        if (build == "ios") {
            buildName = "IOS";
        } else if (build == "googleplay") {
            buildName = "GGP";
        } else if (build == "amplify") {
            buildName = "AMP";
        } else if (build == "samsungapps") {
            buildName = "SSA";
        } else if (build == "amazonapps") {
            buildName = "AMZ";
        } else {
            buildName = build;
        }

        buildInitialized = true;
        if (BuildSet != null) {
            BuildSet();
        }
    }

    /// <summary>
    /// Only the lowercase strings "production", "stage" and "development" change the value. Any
    /// other string, such as "prod", keeps the previous environment (Development if none was set),
    /// yet still marks it initialized and raises EnvironmentSet, so Environment will not query
    /// native code again.
    /// </summary>
    public static void SetEnvironment(string env) {
        if (env == "production") {
            environment = ServerEnvironment.Production;
        } else if (env == "stage") {
            environment = ServerEnvironment.Stage;
        } else if (env == "development") {
            environment = ServerEnvironment.Development;
        }
        environmentInitialized = true;
        if (EnvironmentSet != null) {
            EnvironmentSet();
        }
    }

    /// <summary>
    /// Calls a method by name through reflection. For example, "MyTool:Run a|b" splits at the first
    /// space into "MyTool:Run" and "a|b", then into type "MyTool", method "Run" and arguments {"a",
    /// "b"}. The spec must contain a space. Type.GetType must be able to resolve the type name; for
    /// a name without an assembly, it searches the calling assembly and mscorlib.
    /// </summary>
    public void InvokeMethod(string methodSpec) {
        int paramsSepIndex = methodSpec.IndexOf(SPEC_SEPARATOR);

        string classAndMethod = methodSpec.Substring(0, paramsSepIndex);
        string paramsString = methodSpec.Substring(paramsSepIndex + 1);

        string[] classAndMethodParts = classAndMethod.Split(METHOD_SEPARATOR);
        // Trimming before the split removes only the outer spaces, so "a | b" still yields "a "
        // and " b".
        string[] paramsStringTokens = paramsString.Trim().Split(PARAM_SEPARATOR);

        Type classType = Type.GetType(classAndMethodParts[0]);
        MethodInfo methodInfo = classType.GetMethod(classAndMethodParts[1]);
        // A new instance is created for every call, so the type needs a public parameterless
        // constructor. Every parameter is passed as a string; a method without parameters gets none.
        object classInstance = Activator.CreateInstance(classType, null);
        methodInfo.Invoke(classInstance, methodInfo.GetParameters().Length == 0 ? null : paramsStringTokens);
    }

    public void AndroidLipsyncCallback(string json) {
        PlayLipsyncOnActiveCharacter(json);
    }

    /// <summary>
    /// The argument order changes here: the event constructor takes isEraserPen before
    /// sideButtonPressed.
    /// </summary>
    public void StylusEventCallback(float x_position, float y_position, float pressure, bool sideButtonPressed, bool isEraserPen) {
        SPenEvent sPenEvent = new SPenEvent(x_position, y_position, pressure, isEraserPen, sideButtonPressed);
        SPenInput.EnqueueEvent(sPenEvent);
    }

    /// <summary>
    /// The instance methods from here on each take a single string and forward it to a static
    /// handler, an app-state component or Store; several of them ignore the string.
    /// </summary>
    public void AndroidSetBuild(string build) {
        SetBuild(build);
    }
    public void AndroidSetEnvironment(string env) {
        SetEnvironment(env);
    }

    public void AndroidSetBackgroundFromCameraRoll(string url) {
        SetBackgroundFromCameraRoll(url);
    }

    /// <summary>
    /// Targets the home-screen component found on the HomeScreen object, not the Backdrop app state
    /// the other handlers use.
    /// </summary>
    public void AndroidGoToStoryScreen(string unused) {
        GiraffeHomeAppState state = GetHomeAppState();
        if (state != null) {
            state.GoToStoryScreen();
        }
    }

    public void AndroidVideoUploadCompleted(string url) {
        VideoUploadCompleted(url);
    }

    public void AndroidVideoUploadProgress(string progress) {
        VideoUploadProgress(progress);
    }

    public void AndroidSetSavedGlTexturePath(string path) {
        SetSavedGlTexturePath(path);
    }

    public void AndroidExecuteReset(string unused) {
        ExecuteReset(unused);
    }

    public void AndroidLoadStoryJSON(string json) {
        LoadStoryJSON(json);
    }

    /// <summary>
    /// Only the exact string "error" cancels the export queue; any other result, including an empty
    /// string, resumes it.
    /// </summary>
    public void AndroidVideoEncodingFinished(string result) {
        GiraffeAppState state = GetAppState();
        if (result == "error") {
            state.CancelVideoExportQueue();
        }
        else {
            state.ResumeVideoExportQueue();
        }
    }

    public void AndroidProductInfoFailure(string error) {
        Store.ProductInfoError(error);
    }

    public void AndroidProductsRequestCompleted(string invalidIds) {
        Store.ProductsRequestCompleted(invalidIds);
    }

    public void AndroidProductsRequestFailed(string error) {
        Store.ProductsRequestFailed(error);
    }

    /// <summary>
    /// Records the id as bought before unlocking it through Store.
    /// </summary>
    public void AndroidPurchaseCompleted(string id) {
        Store.boughtProducts.Add(id, true);
        Store.Unlock(id);
    }
}
