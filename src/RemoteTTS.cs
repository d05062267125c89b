/*
 * Asks a remote render service for synthesized speech and gathers the results. Generate is a
 * coroutine: it cleans the text, embeds voice and text in a story template and sends it, then
 * reads audio and metadata links from the JSON reply. Next it fetches the metadata and unwraps its
 * JSON, and, if asked, parses visemes and downloads the audio. Every path ends with one call to
 * CompletionDelegate, which must be set beforehand, with error null on success or holding a
 * failure message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Shape of the JSON reply; only resources is read, by its audio and metadata keys.
/// </summary>
class RemoteTTSResult {
    public string apiurl { get; set; }
    public string hostid { get; set; }
    public string job_name { get; set; }
    public string jobid { get; set; }
    public string jobstatus { get; set; }
    public Dictionary<string, string> resources { get; set; }
}

public class RemoteTTS  {

    public delegate void GenerationCompletionNotification(RemoteTTS tts);

    public GenerationCompletionNotification CompletionDelegate;

    // audio_preview
	private static readonly string STORY = @"
	<story version=""20"">
		<scene title=""wow"" description="""" archetype=""monologue"">
			<cast>
				<character name=""bob"" asset=""{{96bd6e22-8394-11de-933b-003048d28d1a}}"">
					<customization>
						<voice asset=""{0}""/>
					</customization>
				</character>
			</cast>
			<direction>
				<dialog>
					<line speaker=""bob"">
						<text>{1}</text>
					</line>
				</dialog>
			</direction>
		</scene>
	</story>";

    private const string ProductionBaseURL = "https://render.example";
    private const string DevelopmentBaseURL = "https://render-dev.example";

    /// <summary>
    /// Picked on each access from the global server environment.
    /// </summary>
    private static string BaseURL {
        get {
            if (UnityGate.Environment == UnityGate.ServerEnvironment.Production)
            {
                return ProductionBaseURL;
            }
            return DevelopmentBaseURL;    
        }
    }

    public RemoteTTS(string text) {
        this.Text = text;
        this.Voice = "{86866f7e-c187-43ce-a556-71b52d4f2672}";
    }

    public RemoteTTS(string text, string voiceId) {
        this.Text = text;
        this.Voice = voiceId;
    }

    public IEnumerator Generate(bool downloadAudio) {
		// Replaces characters that would upset the XML or URL: '<' and ';' become spaces, while
		// '@', '&', '#' and '+' become words, so 'A&B #1' becomes 'A and B  number 1'.
		string cleanedText = this.Text.Replace("@", " at ").Replace("&", " and ").Replace(";", " ").Replace("<", " ").Replace("#", " number ").Replace("+", " plus ");
        // Tabs and newlines are removed so the story is one line; doubled braces survive
        // string.Format as single ones, and {0} and {1} take the voice and cleaned text.
        string data = string.Format(STORY.Replace("\t", string.Empty).Replace("\n", string.Empty), this.Voice, cleanedText).Trim();
		// The voice and the whole story are URL-escaped into the query; the voice also fills
		// project_id.
		string url = string.Format("{0}/render?render_type=audio_preview&platform=wow&project_id={1}&data={2}", BaseURL, WWW.EscapeURL(this.Voice), WWW.EscapeURL(data));

        WWW w = new WWW(url);
        yield return w;

        while (!w.isDone) {
            yield return w;
        }

        if (w.error == null) {

            // ParseResult either fills both URLs or sets error, in which case the delegate is told
            // at once and the coroutine stops.
            this.ParseResult(w.text);
            if (this.error != null) {
                CompletionDelegate(this);
                yield break;
            }

            w = new WWW(mVisemeURL);

            while (!w.isDone) {
                yield return w;
            }

            if (w.error == null) {
                string json = w.text;
                // Keeps only the text between the first '(' and the last ')', so 'cb({"a":1})'
                // gives '{"a":1}'.
                int s = json.IndexOf('(');
                int e = json.LastIndexOf(")");
                if (s >= 0 && e > s) {
                    json = json.Substring(s + 1, e - s - 1);
                } else {
                    this.error = "Invalid JSON: " + json;
                }
                mVisemesJSON = json;
            } else {
                this.error = w.error;
            }

            // Visemes and audio are fetched only with no error and downloadAudio true; otherwise
            // mVisemesJSON may still hold the metadata while Visemes and Audio stay unset.
            if (this.error == null && downloadAudio) {

                mVisemes = TgaTag.ParseFromJSON(mVisemesJSON);

                w = new WWW(mAudioURL);
                while (!w.isDone) {
                    yield return w;
                }

                if (w.error == null) {
                    mAudioClip = w.audioClip;
                } else {
                    this.error = w.error;
                }
            }

            CompletionDelegate(this);

        } else {
            this.error = w.error;

            CompletionDelegate(this);  
        }
    }

    public TgaTag[] Visemes {
        get {
            return mVisemes;
        }
    }
    
    public string mVisemesJSON { get; set; }

    public AudioClip Audio {
        get {
            if (mAudioClip == null && !string.IsNullOrEmpty(mAudioURL)) {
            }
            return mAudioClip;
        }
    }

    public string error { get; set; }

    private System.Collections.IEnumerable FetchFromWeb(string url) {
        WWW w = new WWW(url);
        bool _isAllDone = false;
        while (!_isAllDone) {
            _isAllDone = true;
            if (!w.isDone) {
                _isAllDone = false;
                yield return null;
            }
        }
    }

    /// <summary>
    /// A missing "audio" or "metadata" key, or a reply that is not JSON, sets error.
    /// </summary>
    void ParseResult(string json) {
        try {
            RemoteTTSResult result = JsonConvert.DeserializeObject<RemoteTTSResult>(json);

            // A null reply object or resources dictionary throws here as well and lands in the
            // same catch.
            mAudioURL = result.resources["audio"];
            mVisemeURL = result.resources["metadata"];

        } catch (System.Exception) {
            UnityGate.DebugLog("The TTS farm result is invalid, please contact ixterex support. Result was \n\"" + json + "\"");
            this.error = "Invalid TTS farm result: " + json;
        }
    }

    public string Text {
        get; set;
    }

    public string Voice {
        get; set;
    }

	public string mAudioURL;
	string mVisemeURL;
	
	AudioClip mAudioClip;
	TgaTag[] mVisemes;
}
