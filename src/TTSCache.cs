using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
 
/// <summary>
/// Single scene component: the static instance is set on Start and OnEnable so static native
/// callbacks can reach the live object.
/// </summary>
public class TTSCache : MonoBehaviour {
    private const string ProductionBaseURL = "https://app.example";
    private const string DevelopmentBaseURL = "https://dev.app.example";
    private static string BaseURL {
        get {
            if (UnityGate.Environment == UnityGate.ServerEnvironment.Production) {
                return ProductionBaseURL;
            } else {
                return DevelopmentBaseURL;
            }
        }
    }

    private static TTSCache instance = null;

    public static TTSCache GetInstance () {  
        return instance;
    }

    public class TTSStatus {
        public TTSStatus (string s, string m) {
            status = s;
            message = m;
        }

        public string status { get; set; }
        public string message { get; set; }
    }

    public TTSStatusSuccess OnTTSStatusSuccess;
    public TTSStatusError OnTTSStatusError;
    public delegate void TTSStatusSuccess(TTSStatus status);
    public delegate void TTSStatusError(TTSStatus status);
    private TTSStatus ttsstatus;

    /// <summary>
    /// Serves the cached status if one was parsed; otherwise requests it once. Without a network it
    /// reports "disabled" and caches nothing, so a later call retries.
    /// </summary>
    public void GetTTSStatus () {
        if (ttsstatus != null) {
            if (OnTTSStatusSuccess != null) {
                OnTTSStatusSuccess(ttsstatus);
            }
        } else {
            if (UnityGate.HasInternetConnection()) {
                StartCoroutine(RequestTTSStatus(
                    TTSStatusSuccessCallback,
                    TTSStatusErrorCallback
                ));
            } else {
                if (OnTTSStatusError != null) {
                    OnTTSStatusError(new TTSStatus("disabled", "This feature is currently unavailable.  Please make sure your network connection is active and restart the app."));
                }
            }
        }
    }
    
    private void TTSStatusErrorCallback (string error) {
        if (OnTTSStatusError != null) {
            OnTTSStatusError(new TTSStatus("disabled", " There was an error determining the status of the TTS feature: "+error));
        }
    }

    /// <summary>
    /// Only a successful parse is cached in ttsstatus; a parse failure leaves it null so the next
    /// GetTTSStatus asks the server again.
    /// </summary>
    private void TTSStatusSuccessCallback (string json) {
        try {
            ttsstatus = JsonConvert.DeserializeObject<TTSStatus>(json);
            if (OnTTSStatusSuccess != null) {
                OnTTSStatusSuccess(ttsstatus);
            }
        } catch (Exception e) {
            UnityGate.ErrorLog("The TTS status result is invalid:\n\""+json+"\"\n"+e.Message);
            if (OnTTSStatusError != null) {
                OnTTSStatusError(new TTSStatus("disabled", "The TTS status result is invalid:\n\""+json+"\""));
            }
        }
    }
    
    /// <summary>
    /// The first yield waits on the request; the loop keeps waiting as long as isDone is false. An
    /// error string selects the error callback, otherwise the body text goes to the success
    /// callback.
    /// </summary>
    private System.Collections.IEnumerator RequestTTSStatus (System.Action<string> callback, System.Action<string> errorCallback) {
        var url = string.Format("{0}/api/ttsstatus/", BaseURL);

        WWW w = new WWW(url);
        yield return w;
        
        // wait until it's done
        while (!w.isDone) {
            yield return w;
        }

        if (w.error == null) {
            if (callback != null) {
                callback(w.text);
            }
        } else {
            if (errorCallback != null) {
                errorCallback(w.error);
            }
        }
    }


    //////////// TTS Logic

    //CACHE
    //Now a cache stores entire TTS objects
    //This stores TTS objects, which are or are downloading.
    private Dictionary<string, TTSRequest> mCache = new Dictionary<string, TTSRequest>();
    //This stores TTS objects currently being written to the filesystem.
    private Dictionary<string, TTSRequest> mCurrentlySavingCache = new Dictionary<string, TTSRequest>();
    // This provides a notification of completion and one place to store remote data for saving
    public delegate void GenerationCompletionNotification(TTSRequest tts);
    public delegate void NativePlaybackNotification (RemoteTTS tts, string json, string audioFileURL);
    public delegate void TTSGenerationErrorNotification (string error);
    public NativePlaybackNotification NativePlaybackDelegate;
    public TTSGenerationErrorNotification OnTTSGenerationError;
    private Dictionary<string, GenerationCompletionNotification> mRequestCallbacks = new Dictionary<string, GenerationCompletionNotification>();
    
    /// <summary>
    /// This only asks the native side to check its disk cache; the key is looked up again
    /// afterwards, so it becomes true here only if that native call fills mCache before returning.
    /// </summary>
    public bool ContainsRequest (string voiceID, string text)
    {
        string key = TTSRequest.ComputeHashCode(voiceID, text);
        
        if (mCache.ContainsKey(key)) {
            return true;
        } 
        UnityGate.DebugLog("Attempting to load from disk");
        using (AndroidJavaObject unity = new AndroidJavaObject("com.ixterex.TTSDelegate", new object[0])) {
            unity.Call("checkIfSoundPresent", new string[] {key});
        }
        return mCache.ContainsKey(key);
    }
    
    //Return the TTS object for this id/text, of null
    public TTSRequest GetRequest(string voiceID, string text)
    {
        TTSRequest r = null;
        if (mCache.TryGetValue(TTSRequest.ComputeHashCode(voiceID, text), out r)) {
            return r;
        }
        return null;
    }

    /// <summary>
    /// Builds the key from the voice and text, so it matches the key FetchRequest used for the same
    /// pair.
    /// </summary>
    private void RemoteTTSDone(RemoteTTS tts)
    {
        TTSRequest r = new TTSRequest(tts.Voice, tts.Text);
        string key = r.GetKey();
        if (tts.error == null) {
            // Audio already present means the entry is added directly; the staged-save path below
            // is skipped.
            if (tts.Audio != null) { // this runs iff there was a cache miss for phone, but hit for remote server
                r.visemes = tts.Visemes;
                r.speechClip = tts.Audio;
                AddRequest(key, r);
            } else { // This was a remote TTS fetch, there were no errors, and we don't have audio data, so fetch it from phone
                // Staged here so AddCompletedRequest keeps this voice and text instead of creating
                // an empty request.
                if (!mCurrentlySavingCache.ContainsKey(key)) {
                    mCurrentlySavingCache.Add(key, r);
                }
                FetchRequestCompleted(key, tts.mVisemesJSON, string.Empty);
            }
        } else { //We got a server error.
            UnityGate.ErrorLog(string.Format("TTS failed to fetch data from server : {0}", tts.error));
            // Waiting callbacks receive null on a server error, so every listener has to handle a
            // null request.
            if (mRequestCallbacks.ContainsKey(key)) {
                mRequestCallbacks[key](null);
                mRequestCallbacks.Remove(key);
            }

            if (OnTTSGenerationError != null) {
                OnTTSGenerationError(tts.error);
            }
        }
    }

    // FetchRequest requests the genreation of a tts through the remote server API.
    // The callback parameter is optional, and shouldn't be depended on for expected behavior
    // as the cache code will also call all the remote callbacks for that server request when it's finished
    // so it's easy to have different parts of the game request assets, and it'll be fulfilled on one request
    // as long as the code depending on it checks with ContainsRequest before trying to use it, so it can fallback appropriately.
    public void FetchRequest(string voiceID, string ttsText, GenerationCompletionNotification callBack)
    {
        // Repeat requests for the same key chain onto one delegate, and all of them fire once when
        // the result arrives.
        string hashCode = TTSRequest.ComputeHashCode(voiceID, ttsText);
        
        // Don't duplicate functionality if we already have a request, but lets chain the callbacks so its either or.
        if (!mRequestCallbacks.ContainsKey(hashCode)) {
            if (callBack != null) mRequestCallbacks[hashCode] = callBack;
        } else {
            // A null callBack is harmless to chain.
            mRequestCallbacks[hashCode] += callBack;
        }
        AndroidJavaObject unity = new AndroidJavaObject("com.ixterex.TTSDelegate", new object[0]);
        try {
            unity.Call("fetchTTS", new string[] {hashCode, voiceID, ttsText});
        }
        finally {
            if (unity != null) {
                unity.Dispose();
            }
        }
    }
    
    // Called when the native side has finished a request; hands the visemes JSON and audio file path to the cache.
    private static void FetchRequestCompleted (string hashCode, string json, string audioFile)
    {
        // Relies on instance having been set by Start or OnEnable before the native side calls
        // back.
        TTSCache c = GetInstance();
        c.AddCompletedRequest(hashCode, json, audioFile);
    }
    
    // same as the above fetchrequestcompleted, except for errors.
    private static void FetchRequestError (string error)
    {
        UnityGate.AlertMessage(error);
    }

    //	 This function adds the request to the cache so you don't have to download it every time, and if there were any listeners subscribed to the RequestComplete event, these will be
    //	 triggered and passed the TTSRequest that will contain the TTS object that was downloaded from the server.
    private void AddCompletedRequest (string hashCode, string json, string audioFile)
    {
        TTSRequest answer = null;
        // Without a staged entry the result still gets cached, under a request whose voice and
        // text are empty strings.
        if (!mCurrentlySavingCache.TryGetValue(hashCode, out answer)) {
            answer = new TTSRequest(string.Empty, string.Empty);
        } else {
            mCurrentlySavingCache.Remove(hashCode);
        }
        answer.visemes = TgaTag.ParseFromJSON(json);
        answer.cachedAudioPath = audioFile;
        AddRequest(hashCode, answer);
    }

    //	 This function replaces any cached entry for the key with the request (r), unless r is null, 
    //   and then triggers and removes any callbacks waiting on that key.
    private void AddRequest (string hashCode, TTSCache.TTSRequest r)
    {
        // Replacing instead of calling Add keeps a second completion for the same key from
        // throwing on a duplicate key.
        if (this.mCache.ContainsKey(hashCode)) {
            this.mCache.Remove(hashCode);
        }
        if (r != null) {
            this.mCache.Add(hashCode, r);
        }

        // Callbacks run once and are then removed, so later fetches for the key start a fresh
        // chain.
        if (mRequestCallbacks.ContainsKey(hashCode)) {
            mRequestCallbacks[hashCode](r);
            mRequestCallbacks.Remove(hashCode);
        }
    }


    //CUSTOM REQUEST OBJECT
    // Custom TTSRequest Object
    public class TTSRequest {
        // visemes (script for a single file with a specific speech)
        public TgaTag[] visemes;
        public string cachedAudioPath;
        public AudioClip speechClip;
        private AudioSource mSpeechSource;
        public string mAudioURL;
        public TTSRequest(string voice, string t) {
            voiceID = voice;
            text = t;
        }
        public string voiceID { get; set; }
        public string text { get; set; }

        public string GetKey()
        {
            return ComputeHashCode(voiceID, text);
        }
        
        /// <summary>
        /// The key is the voice followed by the SHA-1 of the text in hex. Unlike the string hash,
        /// which changes from run to run, it finds the speech the phone kept in an earlier run.
        /// </summary>
        public static string ComputeHashCode(string voice, string t)
        {
            byte[] sha1 = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(t));
            return voice+BitConverter.ToString(sha1).Replace("-", string.Empty);
        }
        
        public void Play(GameObject character)
        {
            FaceBlender blend = character.GetComponent<FaceBlender>();
            if (blend != null) {
                blend.PerformVisemeActivation(visemes);
            }
            // Speech the server sent as a clip plays on the character; the phone plays its own files.
            if (speechClip != null && character.audio != null) {
                mSpeechSource = character.audio;
                mSpeechSource.clip = speechClip;
                mSpeechSource.Play();
            } else {
                TTSCache.GetInstance().NativePlayRequest(this, character);
            }
        }
        
        public void Stop()
        {     
            if (mSpeechSource != null) mSpeechSource.Stop();
            TTSCache.GetInstance().StopPlaying();
        }
        
        /// <summary>
        /// Converts the viseme length from milliseconds to seconds, e.g. 2500 ms gives 2.5.
        /// </summary>
        public float GetTimeLength()
        {
            return TgaTag.GetTimeLengthMS(visemes) / 1000f;
        }
    }
    
    //NATIVE PLAYBACK
    // This asks the native Android plugin to play the cached audio file of the request.
    protected void NativePlayRequest(TTSRequest r, GameObject character)
    {
 
       using (AndroidJavaObject unity = new AndroidJavaObject("com.ixterex.TTSDelegate", new object[0])) {
            unity.Call("playSoundFile", new string[] {r.cachedAudioPath});
        }            
    }
    
    // This asks the native Android plugin to stop the sound file if it is still playing.
    protected void StopPlaying()
    {
        using (AndroidJavaObject unity = new AndroidJavaObject("com.ixterex.TTSDelegate", new object[0])) {
            unity.Call("stopPlayingSound");
        }
    }
    
    //ADD IN FUNCTIONS
    // Registers this instance so the native callbacks can reach it.
    public void Start()
    {
        instance = this;
    }
    
    public void OnEnable()
    {
        instance = this;
    }
    
    /// <summary>
    /// Public instance entry points are what the native side can target by name; they forward to
    /// the static handlers.
    /// </summary>
    public void FetchCompleted(string hashCode, string json, string audioFile)
    {
        FetchRequestCompleted(hashCode, json, audioFile);
    }
    
    public void FetchError(string error)
    {
        FetchRequestError(error);
    }
}
