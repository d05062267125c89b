/*
 * Wraps a Story and drives it through the first TextEvent, AnimationEvent, RecordedVoiceEvent and
 * MoodControl found among its children. The properties read and write those components and fall
 * back to an empty string when a component is absent. Story callbacks are forwarded through this
 * object's own delegates, so listeners stay attached when SetStory swaps in a new story. The
 * static Instance refers to the most recently constructed controller.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class GiraffeStoryController
{
	public const int EXTENDED_TEXT_LENGTH = 1350;
	private const string defaultMessage = "Hello there! Tap on the speech bubble to tell me what to say. You can type your text or record your own voice!";
	
	public const int DEFAULT_TEXT_LENGTH = 450;
	
	public static GiraffeStoryController Instance;
	public int mMaxTextLength = DEFAULT_TEXT_LENGTH;
	
	private Story mStory;
	
	
	private TextEvent mTextEvent;
	private AnimationEvent mAnimationEvent;
	private RecordedVoiceEvent mRecordedVoiceEvent;
	private MoodControl mMoodControl;

	public Story.StoryStarted OnStoryStarted;
	public Story.StoryFinished OnStoryFinished;
	public Story.StoryStopped OnStoryStopped;
	public Story.StoryReady OnStoryReady;
	
	public GiraffeStoryController (Story story)
	{
		GiraffeStoryController.Instance = this;
		mStory = story;
		this.RefreshEventReferences();
		// The constructor assumes the story contains both a text event and a recorded voice event,
		// and it starts in text mode.
		mRecordedVoiceEvent.Enabled = false;
		mTextEvent.Enabled = true;
		mStory.OnStoryReady += DispatchStoryReady;
		mStory.OnStoryStarted += DispatchStoryStarted;
		mStory.OnStoryFinished += DispatchStoryFinished;
	}
	
	public void RefreshEventReferences ()
	{
		mTextEvent = this.FindFirstEventInStory<TextEvent> ();
		mAnimationEvent = this.FindFirstEventInStory<AnimationEvent> ();
		mRecordedVoiceEvent = this.FindFirstEventInStory<RecordedVoiceEvent> ();
		mMoodControl = this.FindFirstEventInStory<MoodControl> ();
	}
	
	public Story GetStory ()
	{
		return mStory;
	}
	
	private T FindFirstEventInStory<T> () where T : StoryEvent
	{
		// Returns the first matching component in GetComponentsInChildren order, or null when
		// there is none.
		return mStory.gameObject.GetComponentsInChildren<T> ().FirstOrDefault ();
	}
	
	public void PlayStory ()
	{
		this.mStory.Play ();
	}
	
	public void StopStory ()
	{
		// After stopping, listeners are told through OnStoryStopped and queued mood actions are
		// cancelled.
		this.mStory.Stop ();
		if (OnStoryStopped != null)
			OnStoryStopped ();

		if (this.mMoodControl != null)
			this.mMoodControl.CancelQueuedActions ();
	}
	
	public bool StoryIsPlaying ()
	{
		// Both Starting and Running count as playing.
		return this.mStory.CurrentState == Story.State.Starting || this.mStory.CurrentState == Story.State.Running;
	}
	
	public void ActivateText ()
	{
		// Text mode and recording mode are kept mutually exclusive.
		mRecordedVoiceEvent.Enabled = false;
		mTextEvent.Enabled = true;
	}
	
	public void ActivateRecording ()
	{
		mRecordedVoiceEvent.Enabled = true;
		mTextEvent.Enabled = false;
	}
	
	public bool RecordingActivated ()
	{
		return mRecordedVoiceEvent.Enabled;
	}
	
	public bool TextActivated ()
	{
		return mTextEvent.Enabled;
	}
	
	public void TTSPrefetchDone ()
	{
		UnityGate.DebugLog ("Story::TTSPrefetchDone");
		if (mTextEvent != null) {
			PlayStory();
		}
	}
	
	public string StoryText {
		get {
			if (mTextEvent != null) {
				return mTextEvent.Text;
			}
			return string.Empty;
		}
		set {
			if (mTextEvent != null) {				
				// Longer text is cut to mMaxTextLength. For example, 500 characters with the
				// default of 450 keep the first 450.
				if(value.Length > mMaxTextLength)
					mTextEvent.Text = value.Substring(0, mMaxTextLength);
				else
					mTextEvent.Text = value;
			}
		}
	}

	public string StoryVoice {
		get {
			if (mTextEvent != null) {
				return mTextEvent.Voice;
			}
			return string.Empty;
		}
		set {
			if (mTextEvent != null) {
				mTextEvent.Voice = value;
			}
		}
	}

	public string StoryGesture {
		get {
			if (mAnimationEvent != null) {
				return mAnimationEvent.ClipName;
			}
			return string.Empty;
		}
		set {
			if (mAnimationEvent != null) {
				mAnimationEvent.ClipName = value;
			}
		}
	}

	public string StoryMood {
		get {
			if (mMoodControl != null) {
				return mMoodControl.Mood;
			}
			return string.Empty;
		}
		set {
			if (mMoodControl != null) {
				mMoodControl.Mood = value;
				// A new mood is pushed to the current actor immediately.
				this.ApplyMoodChangeToActor();
			}
		}
	}
	
	public string GetDefaultText ()
	{
		return defaultMessage;
	}
	
	public bool UsingDefaultText ()
	{
		// True only while the text exactly equals the built-in default message.
		return this.StoryText == defaultMessage;
	}
	
	public void PrefetchVoice (TextEvent.PrefetchCompleteDelegate d)
	{
		if (mTextEvent != null)
			mTextEvent.PrefetchVoice (d);
	}
	
	//Actor
	public void SetActiveCharacter (GameObject actor)
	{
		if (mStory != null) {
			if (mAnimationEvent != null) {
				mAnimationEvent.Actor = actor;
			}
			if (mTextEvent != null) {
				mTextEvent.Actor = actor;
			}
			if (mRecordedVoiceEvent != null) {
				mRecordedVoiceEvent.Actor = actor;
			}
			if (mMoodControl != null) {
				mMoodControl.Actor = actor;
				// The mood is reapplied so that the newly assigned actor shows the current mood.
				this.ApplyMoodChangeToActor();
			}
		}
	}
	
	public void ApplyMoodChangeToActor(){
		if (mMoodControl != null) {
			// Queued mood actions are cancelled first. Then the face expression is set if the
			// actor has a FaceBlender, and the mood is applied to the idles over 0.5.
			mMoodControl.CancelQueuedActions ();
			FaceBlender fb = FaceBlender.Get (mMoodControl.Actor);
			if (fb != null) {
				fb.SelectExpression(this.mMoodControl.Mood);
			}
			mMoodControl.ApplyMoodToIdles (0.5f);
		}
	}
	
	public void SetRecordedVisemes (TgaTag[] tags)
	{
		mRecordedVoiceEvent.mVisemes = tags;
	}
	
	public void SetStory (Story s)
	{
		if (mStory != null) {
			// A story that is still playing is stopped and reported as finished, so listeners see
			// it end before it is destroyed.
			if (this.StoryIsPlaying ()) {
				this.StopStory ();
				this.DispatchStoryFinished ();
			}
			// The old story's callbacks are detached before its object is destroyed.
			mStory.OnStoryReady -= DispatchStoryReady;
			mStory.OnStoryStarted -= DispatchStoryStarted;
			mStory.OnStoryFinished -= DispatchStoryFinished;
			GameObject.Destroy (mStory.gameObject);
		}
		
		mStory = s;
		
		mStory.OnStoryReady += DispatchStoryReady;
		mStory.OnStoryStarted += DispatchStoryStarted;
		mStory.OnStoryFinished += DispatchStoryFinished;
		
		// The component references must be refreshed so they point into the new story before it is
		// validated and used.
		this.RefreshEventReferences ();
		
		if (this.IsValid ()) {
			//reload the recorded voice file
			if (RecordingActivated())
				UnityGate.ReloadRecordingVisemeFile ();
			this.ApplyMoodChangeToActor();
		}
	}
	
	private void DispatchStoryStarted(){
		if(OnStoryStarted!=null)
			this.OnStoryStarted();
	}
	
	private void DispatchStoryFinished(){
		if(OnStoryFinished!=null)
			this.OnStoryFinished();	
	}
	
	private void DispatchStoryReady(){
		if(OnStoryReady!=null)
			this.OnStoryReady();	
	}
	
	public bool IsValid ()
	{
		return mTextEvent != null &&  mRecordedVoiceEvent != null;
	}
	
	public void AddStoryAnalyticsParameters(Dictionary<string, string> storyExportParams){
		// Dictionary.Add throws if a key is already present, so the dictionary passed in must not
		// already hold these keys.
		storyExportParams.Add ("story-length", "" + this.mStory.Length);
		storyExportParams.Add ("uses-tts", "" + this.TextActivated ());
		if(this.TextActivated())
			storyExportParams.Add ("tts-voice", this.StoryVoice);
		storyExportParams.Add ("uses-voice-recording", "" + this.RecordingActivated ());
		storyExportParams.Add ("character-mood",this.StoryMood);
	}
	
	public bool IsTTSUsedAndAvailable(){
		// Returns true when text-to-speech is not in use. Otherwise it needs an internet
		// connection or a cached result.
		if(this.mTextEvent.Enabled == false)
			return true;
		if(UnityGate.InternetConnectionAvailable())
			return true;
		if(this.mTextEvent.IsResultCached())
			return true;
		return false;
	}
}
