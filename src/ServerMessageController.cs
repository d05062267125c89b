/*
 * Fetches app capabilities and server messages over HTTP and reports the parsed results or error
 * text through public delegate fields. Init loads the ids of seen messages from PlayerPrefs, each
 * message request sends them to the server, and CommitMessages saves them again. Fetched messages
 * go into a queue whose head is shown as a native alert. Each native "seen" callback advances the
 * queue and marks non-sticky messages read. Init must run before GetMessages or MarkMessageRead,
 * because both use the seen list, and the static instance is how native callbacks reach the
 * component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class ServerMessageController : MonoBehaviour {
    private const string ProductionBaseURL = "https://app.example";
    private const string DevelopmentBaseURL = "https://dev.app.example";
    private const string KEY_SEEN_MESSAGES = "Read Messages";

    /// <summary>
    /// Only the Production environment gets the production host; every other environment value
    /// falls through to the development host.
    /// </summary>
    private static string BaseURL {
        get {
            if (UnityGate.Environment == UnityGate.ServerEnvironment.Production) {
                return ProductionBaseURL;
            } else {
                return DevelopmentBaseURL;
            }
        }
    }

    public class ServerMessage {
        public int id { get; set; }
        public string message_type { get; set; }
        public bool is_sticky { get; set; }
        public string message { get; set; }
    }

    public class AppCapabilityStatus {
        public AppCapabilityStatus(string s, string m) {
            status = s;
            message = m;
        }
        
        public string status { get; set; }
        public string message { get; set; }
    }


    public class AppCapability {
        public int id { get; set; }
        public string message_type { get; set; }
        public string message { get; set; }
        /// <summary>
        /// CapabilitiesSuccessCallback overwrites this after deserialization by parsing the
        /// capability's message string as its own JSON object.
        /// </summary>
        public AppCapabilityStatus status { get; set; } // extraneous message that apps may provide
    }

    /// <summary>
    /// Set by Init, so it is null until Start or OnEnable has run, and the most recently
    /// initialized component replaces any earlier one.
    /// </summary>
    private static ServerMessageController instance = null;

    public static ServerMessageController GetInstance () {  
        return instance;
    }

    public ServerMessageSuccess OnServerMessageSuccess;
    public ServerMessageError OnServerMessageError;
    public CapabilitiesSuccess OnCapabilitiesSuccess;
    public CapabilitiesError OnCapabilitiesError;
    public delegate void ServerMessageSuccess(ServerMessage[] messages);
    public delegate void ServerMessageError(string error);
    private List<string> seenMessages;
    private Queue<ServerMessage> messageQueue;
    public delegate void CapabilitiesSuccess(AppCapability[] caps);
    public delegate void CapabilitiesError(string error);

    public void GetCapabilities () {
        if (UnityGate.HasInternetConnection()) {
            // The request runs as a coroutine, so results arrive on later frames; without a
            // connection the error delegate fires immediately instead.
            StartCoroutine(RequestCapabilities(CapabilitiesSuccessCallback, CapabilitiesErrorCallback));
        } else {
            if (OnCapabilitiesError != null) {
                OnCapabilitiesError("Could not retrieve app capabilities because there was no network connection.");
            }
        }
    }

    public void GetMessages () {
        if (UnityGate.HasInternetConnection()) {
            StartCoroutine(RequestMessages(ServerMessageSuccessCallback, ServerMessageErrorCallback));
        } else {
            if (OnServerMessageError != null) {
                OnServerMessageError("Could not retrieve server messages because there was no network connection.");
            }
        }
    }

    public void MarkMessageRead (int messageId) {
        // Ids are kept as strings so the list can be joined straight into PlayerPrefs and the
        // query string; the Contains check keeps each id once.
        if (!seenMessages.Contains(messageId.ToString())) {
            seenMessages.Add(messageId.ToString());
        }
    }

    public void CommitMessages () {
        // Stores the ids comma-joined, for example ids 3 and 7 become "3,7", the same format Init
        // splits on.
        PlayerPrefs.SetString(KEY_SEEN_MESSAGES, string.Join(",", seenMessages.ToArray()));
        PlayerPrefs.Save();
    }

    private void CapabilitiesErrorCallback (string error) {
        if (OnCapabilitiesError != null) {
            OnCapabilitiesError("There was an error retrieving app capabilities: "+error);
        }
    }
    
    private void CapabilitiesSuccessCallback (string json) {
        try {
            AppCapability[] caps = JsonConvert.DeserializeObject<AppCapability[]>(json);
            foreach (AppCapability cap in caps) {
                // A message that does not parse as a status object throws into the catch below, so
                // one bad capability makes the whole result invalid.
                cap.status = JsonConvert.DeserializeObject<AppCapabilityStatus>(cap.message);
            }
            if (OnCapabilitiesSuccess != null) {
                OnCapabilitiesSuccess(caps);
            }
        } catch (Exception) {
            Debug.LogError("The capabilities result is invalid:\n\""+json+"\"");
            if (OnCapabilitiesError != null) {
                OnCapabilitiesError("The capabilities result is invalid");
            }
        }
    }

    private void ServerMessageErrorCallback (string error) {
        if (OnServerMessageError != null) {
            OnServerMessageError("There was an error retrieving sever messages: "+error);
        }
    }

    private void ServerMessageSuccessCallback (string json) {
        try {
            ServerMessage[] messages = JsonConvert.DeserializeObject<ServerMessage[]>(json);
            if (OnServerMessageSuccess != null) {
                OnServerMessageSuccess(messages);
            }
            
            // The success delegate has already fired at this point. An empty array leaves the
            // current queue as it is, while a non-empty one replaces it and drops any messages not
            // yet shown.
            if (messages.Length > 0) {
                messageQueue = new Queue<ServerMessage>(messages);
                // False because nothing has been shown yet, so the head is only displayed, not
                // dequeued.
                ProcessMessageQueue(false);
            }
        } catch (Exception) {
            UnityGate.DebugLog("The phone home result is invalid:\n\""+json+"\"");

            if (OnServerMessageError != null) {
                OnServerMessageError("The phone home result is invalid");
            }
        }
    }

    /// <summary>
    /// The first pass only shows the head message. A second pass comes from the native "seen"
    /// callback, which dequeues it, marks it read and stores the seen ids unless it is sticky, and then
    /// shows the next one.
    /// </summary>
    private void ProcessMessageQueue (bool secondPass) {
        if (secondPass) {
            // The head of the queue is the message whose alert was just acknowledged, so it is
            // removed before the next one is shown.
            ServerMessage msg = messageQueue.Dequeue();
            // Sticky messages never enter the seen list, so the server is asked for them again on
            // later requests.
            if (!msg.is_sticky) {
                MarkMessageRead(msg.id);
                CommitMessages();
            }
        }

        if (messageQueue.Count > 0) {
            ServerMessage m = messageQueue.Peek();
            UnityGate.AlertServerMessage(m.message);
        }
    }
    
    /// <summary>
    /// The argument is ignored. This reaches the component through the static instance, so Init
    /// must already have run.
    /// </summary>
    public static void ServerMessageSeen (string filler) {
        GetInstance().ProcessMessageQueue(true);
    }
    
    public void AndroidServerMessageSeen (string filler) {
        ServerMessageSeen(filler);
    }

    private System.Collections.IEnumerator RequestCapabilities (System.Action<string> callback, System.Action<string> errorCallback) {
        string url = string.Format("{0}/api/caps/?build={1}", BaseURL, UnityGate.BuildName);
        return ServerRequest(url, callback, errorCallback);
    }

    private System.Collections.IEnumerator RequestMessages (System.Action<string> callback, System.Action<string> errorCallback) {
        // The seen ids go into the query as a comma list, for example "3,7", so the server can
        // leave them out.
        string historyStr = (string.Join(",", seenMessages.ToArray()));

        string url = string.Format("{0}/api/phonehome/?build={1}&seen={2}", BaseURL, UnityGate.BuildName, historyStr);
        return ServerRequest(url, callback, errorCallback);
    }

    private System.Collections.IEnumerator ServerRequest (string url, System.Action<string> callback, System.Action<string> errorCallback) {

        WWW w = new WWW(url);
        // Yielding the WWW suspends the coroutine until the download finishes, and the loop below
        // waits again if it is still not done.
        yield return w;
        
        // wait until it's done
        while (!w.isDone) {
            yield return w;
        }

        // A null error counts as success, and the raw body is passed to the callback, which does
        // the JSON parsing.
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

    /// <summary>
    /// Init also runs from OnEnable, and each run rereads PlayerPrefs, so ids marked but not yet
    /// committed are lost on re-initialization.
    /// </summary>
    public void Start () {
        Init();
    }

    public void OnEnable () {
        Init();
    }

    private void Init ()
    {
        instance = this;

        string pickledMessages = PlayerPrefs.GetString(KEY_SEEN_MESSAGES);
        // An empty stored value splits into a list holding one empty entry.
        seenMessages = new List<string>(pickledMessages.Split(new char[]{','}));
    }
}
