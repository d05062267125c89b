/*
 * A story event that speaks its text through a text-to-speech request held in TTSCache. Init or
 * PrefetchVoice resolves the request from the cache or fetches it remotely, moving the fetch state
 * from Idle through Waiting to Done, and IsReady reports Done. Intro plays the resolved audio on
 * the actor and starts the clock. IsDone ends the event once the clip's length has elapsed, and
 * Outro stops playback that was cut short.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[AddComponentMenu("Ixterex/Story/TextEvent")]
public class TextEvent : StoryEvent {
	public string Text;
	public string Voice = "usenglishfemale";
	private TTSCache.TTSRequest mTTS;
	private FetchState mFetchState;
	
	public override bool IsReady 
	{
		get { return mFetchState == FetchState.Done; }
	}
	public override float Length
	{
		// Example: a ForcedLength of 2, a 3.5 s clip and a Delay of 0.5 give 4.0; before a clip is
		// resolved only ForcedLength plus Delay counts.
		get { return Math.Max(ForcedLength, mTTS != null ? mTTS.GetTimeLength() : 0f) + Delay; }
	}
	
	public override StoryBlockItem GetInternalBlockItem()
	{
		return new TextBlockItem() { Text = Text, Voice = Voice };
	}

	private void RemoteTTSDone(TTSCache.TTSRequest tts)
	{
		mTTS = tts;
		// The state becomes Done even when tts is null, so IsReady is true after a failed request
		// too; the stored callback runs only on success.
		mFetchState = FetchState.Done;

		if (mTTS != null)
		{
			if (mPrefetchCompleteDelegate != null)
			{
				mPrefetchCompleteDelegate();
			}
			UnityGate.DebugLog("TTS request for '" + Text + "' was answered successfully.");
		}
		else
		{
			UnityGate.ErrorLog("TTS request for '" + Text + "' failed to complete.");
		}
	}
	
	public bool IsResultCached()
	{
		TTSCache resolver = TTSCache.GetInstance();
		return resolver.ContainsRequest(Voice, Text);
	}
	
	private PrefetchCompleteDelegate mPrefetchCompleteDelegate; 
	
	public delegate void PrefetchCompleteDelegate();
	
	public void PrefetchVoice(PrefetchCompleteDelegate d)
	{
		mFetchState = FetchState.Idle;
		mTTS = null;
		
		TTSCache resolver = TTSCache.GetInstance();
		// A cache hit completes synchronously and calls d before returning; a remote fetch calls
		// it later from RemoteTTSDone.
		if (resolver.ContainsRequest(Voice, Text))
		{
			UnityGate.DebugLog("Text '" + Text + "' was found in local TTS cache.");
			mTTS = resolver.GetRequest(Voice, Text);
			mFetchState = FetchState.Done;
			if (d != null)
				d();
		}
		else if(UnityGate.InternetConnectionAvailable())
		{							
			// Fetch
			UnityGate.DebugLog( "Sending request for remote TTS : '" + Text + "' " );
			mFetchState = FetchState.Waiting;
			mPrefetchCompleteDelegate = d;
			resolver.FetchRequest(Voice, Text, RemoteTTSDone);
		}
		else
		{
			// When the device is offline and nothing is cached, the event is cancelled instead of
			// waiting.
			UnityGate.AlertMessage("No Internet access detected. You need to be online to use this app.");
			Cancel();
		}
	}
	
	public void Play()
	{
		if (Actor != null && mTTS != null)
			mTTS.Play(Actor);
	}
	
	public override void Init()
	{
		// No callback is passed, so readiness is seen only through IsReady.
		if (Enabled)
		  	PrefetchVoice(null);
	}
	
	enum FetchState
	{
		Idle,
		Waiting,
		Done,
	}
	
	public override void Intro()
	{
		if (mTTS != null)
		{
			Play();
			StartTime = Time.time;
		}
		else
		{
			UnityGate.ErrorLog("Could not resolve TTS in time for event : '" + this + "'");
		}
	}
	
	public override void Tick()
	{
		// Do nothing
	}
	
	public override void Outro()
	{
		mFetchState = FetchState.Idle;
		// Audio and lip-sync visemes are stopped only while the clip may still be playing, that
		// is, when elapsed time has not passed its length.
		if (mTTS != null && Elapsed <= mTTS.GetTimeLength())
		{
			mTTS.Stop();
			if (Actor)
				Actor.GetComponent<FaceBlender>().StopAllVisemeActivations();
		}
	}
	
	public override bool IsDone() 
	{
		// The event counts as finished at once when there is no actor, Actor.audio returns nothing
		// or no TTS was resolved.
		return !Actor|| !Actor.audio || mTTS == null || Elapsed > mTTS.GetTimeLength(); 
	}
	
	public override string ToString()
	{
		return string.Format("{0} : '{1}'", GetType().Name, Text);
	}
}
