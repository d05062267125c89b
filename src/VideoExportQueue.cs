/// <summary>
/// Turns save and share requests into a JobQueue run of ordered steps: record the story to video,
/// upload it, then pass the URL or file to a share target, or copy the file to the camera roll.
/// Each step starts work in a QueuedJob delegate and finishes when the stored JobEvent holding that
/// job's JobCompleted is invoked, from the recorder poll, the upload callback or the share call.
/// Story JSON snapshots taken after a finished recording or upload let later requests skip those
/// steps while the story is unchanged. OnExportCancelRequest clears the queue, stops recording and
/// upload, and drops pending callbacks.
/// </summary>
public class VideoExportQueue {
	
	/// <summary>
	/// ShareJob treats a null check as always available.
	/// </summary>
	protected delegate bool JobAvalaibleCheck();
	
	protected QueuedJobBase.JobEvent OnVideoExportDone;
	protected QueuedJobBase.JobEvent OnVideoUploadDone;
	public QueuedJobBase.JobEvent OnVideoCopyDone;
	public QueuedJobBase.JobEvent OnSharingJobDone;

	/// <summary>
	/// Set by the upload callback. When it is empty, the URL share targets skip their share call
	/// but still complete their job.
	/// </summary>
	private string VideoSharingURL;
	
	private GiraffeAppState mAppState;
	
	/// <summary>
	/// Story JSON at the time the last recording and upload finished; a match lets the append
	/// methods skip that step.
	/// </summary>
	private string mVideoFileStoryJSON = string.Empty;
	private string mVideoShareURLStoryJSON = string.Empty;
	
	private DelayedCall VideoExportUpdater;
	
	private JobQueue mExportingJobQueue;
	
	/// <summary>
	/// The export-done event held back while the video is not yet ready, until ResumeEvent fires
	/// it.
	/// </summary>
	private QueuedJobBase.JobEvent deferredEvent;
	
	public VideoExportQueue(GiraffeAppState appState) {
		mAppState = appState;
	}
	
	/// <summary>
	/// Queues recording (or nothing if cached), then a camera-roll copy. No upload or share step is
	/// involved.
	/// </summary>
	public void ExportVideo() {
		if (!CanExportVideo()) return;
		
		if (AppendVideoRecordJob()) {
			CreateQueueIfNecessary();
			var exportJob = new QueuedJob(StartVideoCopyToCamRoll);
			mExportingJobQueue.AddJob(exportJob);
			// Added with += here, while the other step events are replaced with =.
			OnVideoCopyDone += exportJob.JobCompleted;
			mExportingJobQueue.Start();
		}
	}
	
	public void EmailShare() {		
		ShareJob(StartEmailSharing, UnityGate.CanUseEMail, "Please configure your email application before using this feature");
	}
	
	public void FacebookShare() {
		ShareJob(StartFacebookSharing, UnityGate.CanUseFacebook, "Please configure your Facebook application and allow access before using this feature");
	}
	
	public void SMSShare() {
		ShareJob(StartSMSSharing, UnityGate.CanUseSMS, "Please configure your Messaging application before using this feature");
	}
	
	public void TwitterShare() {
		ShareJob(StartTwitterSharing, UnityGate.CanUseTwitter, "This feature requires a Twitter account. Please add an account in Settings > Twitter.");
	}
	
	public void NativeLinkShare() {
		ShareJob(StartNativeLinkSharing, null, "Please configure your sharing application before using this feature");
	}
	
	public void NativeVideoShare() {
		ShareJob(StartNativeVideoSharing, null, "Please configure your sharing application before using this feature", true);
	}

	/// <summary>
	/// Refuses in this order: export not possible, no internet, then the target's own check. Only
	/// if all pass is the job chain queued.
	/// </summary>
	protected void ShareJob(QueuedJob.QueuedJobDelegate job, JobAvalaibleCheck check, string unavailableMessage, bool skipUpload = false) {
		if (!CanExportVideo()) return;
		
		if (UnityGate.InternetConnectionAvailable()) {
			if (check == null || check()) {
				AppendSharingJobIfPossible(job, skipUpload);
			} else {
				UnityGate.AlertMessage(unavailableMessage);
			}
		} else {
			UnityGate.AlertMessage("No Internet access detected. You need to be online to use this app.");
		}
	}
	
	private void CreateQueueIfNecessary() {
		if (mExportingJobQueue == null) {
			mExportingJobQueue = new JobQueue();
			mExportingJobQueue.OnJobQueueFinished += OnQueueFinished;
		}
	}
	
	/// <summary>
	/// Quietly refuses during playback, during recording, or while a queue runs. Only missing TTS
	/// shows an alert.
	/// </summary>
	private bool CanExportVideo() {
		// Canceling cases
		if (mAppState.StoryIsPlaying()) {
			return false;
		}
		if (!mAppState.IsTTSUsedAndAvailable()) {
			UnityGate.AlertMessage("No Internet access detected. You need to be online to use this app.");
			return false;
		}
		if (VideoRecorder.Instance.IsRecording()) {
			return false;
		}
		if (mExportingJobQueue != null && mExportingJobQueue.IsRunning()) {
			return false;
		}
		return true;
	}
	
	// JobQueue calls for a sharing task
	
	private void StartVideoExport() {
		VideoRecorder.Instance.StartRecording(GiraffeStoryController.Instance.GetStory()); 
		mAppState.GetStoryController().GetStory().OnStoryStarted += mAppState.LogExportAnalytics;
		mAppState.SetProgressMessage("CREATING YOUR GAMI...");
		mAppState.GoToProgressScreen();
		VideoExportUpdater = new DelayedCall(0.2f, UpdateVideoExport);
		VideoExportUpdater.oneShot = false;
	}
	
	/// <summary>
	/// While recording, it reports progress. Once recording stops, it completes the export job, or
	/// defers that if the file is not ready. It then unhooks analytics, stops polling and snapshots
	/// the story.
	/// </summary>
	protected void UpdateVideoExport(){
		if (VideoRecorder.Instance != null) {
			if (VideoRecorder.Instance.IsRecording()) {
				mAppState.VideoExportProgress(VideoRecorder.Instance.GetProgressPercent());	
			} else {
				if (OnVideoExportDone != null) {
					if (!VideoRecorder.Instance.IsVideoReady()) {
						DeferEvent(OnVideoExportDone);
					} else {
						OnVideoExportDone();
					}
				}
				mAppState.GetStoryController().GetStory().OnStoryStarted -= mAppState.LogExportAnalytics;
				// No more tasks
				VideoExportUpdater.Cancel();
				VideoExportUpdater = null;
				// This snapshot is the cache that AppendVideoRecordJob's fast pass compares
				// against.
				mVideoFileStoryJSON = mAppState.GetStoryAsJSON();
			}
		} else if (VideoExportUpdater != null) {
			VideoExportUpdater.Cancel();
			VideoExportUpdater = null;
		}
	}
	
	private void StartVideoUpload() {
		UnityGate.DebugLog("Uploading the gami!");
		UnityGate.UploadMovie();
		mAppState.OnVideoUploadCompleted += OnVideoUploadCompleted;	
		mAppState.SetProgressMessage("UPLOADING YOUR GAMI...");
		mAppState.GoToProgressScreen();
	}	
	
	/// <summary>
	/// An empty URL clears the snapshot, so the next share uploads again.
	/// </summary>
	private void OnVideoUploadCompleted(string url) {
		UnityGate.DebugLog("VideoUpload Done with URL:" + url);
		VideoSharingURL = url;
		if (url != string.Empty) {
			mVideoShareURLStoryJSON = mAppState.GetStoryAsJSON();	
		} else {
			mVideoShareURLStoryJSON = string.Empty;
		}
		if (OnVideoUploadDone != null) OnVideoUploadDone.Invoke();
		
		mAppState.GoToShareScreen();
	}
	
	/// <summary>
	/// The fast pass adds no job and still reports success. It returns false only when there is no
	/// recorder or it is already recording.
	/// </summary>
	private bool AppendVideoRecordJob() {
		// Fast pass
		if (mVideoFileStoryJSON == mAppState.GetStoryAsJSON()) {
			UnityGate.DebugLog("Video is identical as before. Skipping video encoding");
			return true;
		}
		if (VideoRecorder.Instance != null && !VideoRecorder.Instance.IsRecording()) {
			CreateQueueIfNecessary();
			var exportJob = new QueuedJob(StartVideoExport);
			mExportingJobQueue.AddJob(exportJob);
			// Replaces any earlier handler, so the poll completes only this job.
			OnVideoExportDone = exportJob.JobCompleted;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Always returns true; when the story matches the upload snapshot, no job is added.
	/// </summary>
	private bool AppendVideoUploadJob() {
		// Fast pass
		if (mVideoShareURLStoryJSON == mAppState.GetStoryAsJSON()) {
			return true;
		}
		CreateQueueIfNecessary();
		var uploadJob = new QueuedJob(StartVideoUpload);
		mExportingJobQueue.AddJob(uploadJob);
		OnVideoUploadDone = uploadJob.JobCompleted;
		return true;
	}
	
	private bool AppendSharingJob(QueuedJob.QueuedJobDelegate sharingType) {
		CreateQueueIfNecessary();
		var sharingJob = new QueuedJob(sharingType);
		mExportingJobQueue.AddJob(sharingJob);
		OnSharingJobDone = sharingJob.JobCompleted;
		
		return true;
	}
	
	/// <summary>
	/// Builds record, then upload (unless skipUpload is set), then share. Does nothing while a
	/// queue runs. If a step cannot be appended, the queue is cleared and dropped; otherwise it
	/// starts.
	/// </summary>
	private void AppendSharingJobIfPossible(QueuedJob.QueuedJobDelegate d, bool skipUpload = false) {
		if (mExportingJobQueue == null || !mExportingJobQueue.IsRunning()) {
			var clearJobs = true;
			if (AppendVideoRecordJob()) {
				if (skipUpload || AppendVideoUploadJob()) {
					if (AppendSharingJob(d)) {
						clearJobs = false;
					}
				}
			}
			if (clearJobs) {
				if (mExportingJobQueue != null) {
					mExportingJobQueue.Clear();
					mExportingJobQueue = null;
				}
			} else {
				mExportingJobQueue.OnJobQueueFinished += OnQueueFinished;
				mExportingJobQueue.Start();
			}
		}
	} 
	
	/// <summary>
	/// Completes synchronously right after the copy call.
	/// </summary>
	private void StartVideoCopyToCamRoll() {
		UnityGate.CopyExportedVideoToCameraRoll();
		if (OnVideoCopyDone != null) OnVideoCopyDone();
	}
	
	private void StartEmailSharing() {
		if (VideoSharingURL != string.Empty) {
			UnityGate.EmailShare(VideoSharingURL);		
		}
		SharingDone();
	}
	
	private void StartFacebookSharing() {
		if (VideoSharingURL != string.Empty) {
			UnityGate.FacebookShare(VideoSharingURL);		
		}	
		SharingDone();
	}
	
	private void StartTwitterSharing() {
		if (VideoSharingURL != string.Empty) {
			UnityGate.TwitterShare(VideoSharingURL);		
		}	
		SharingDone();
	}
	
	private void StartSMSSharing() {
		if (VideoSharingURL != string.Empty) {
			UnityGate.SMSShare(VideoSharingURL);		
		}	
		SharingDone();
	}
	
	private void StartNativeLinkSharing() {
		if (VideoSharingURL != string.Empty) {
			UnityGate.NativeShare(VideoSharingURL);		
		}
		SharingDone();
	}
	
	private void StartNativeVideoSharing() {
		UnityGate.NativeVideoShare();
		SharingDone();
	} 
	
	/// <summary>
	/// Dropping the reference makes the next request build a new queue.
	/// </summary>
	private void OnQueueFinished() {
		mAppState.GoToShareScreen();
		mExportingJobQueue = null;
	}
	
	// Cleanup

	private void SharingDone() {
		CleanupUploadAnimation();
		if (OnSharingJobDone != null) OnSharingJobDone();
	}
	
	private void CleanupUploadAnimation() {		
		mAppState.OnVideoUploadCompleted -= OnVideoUploadCompleted;
	}
	
	public void OnExportCancelRequest() {
		if (mExportingJobQueue != null) {
			mExportingJobQueue.Clear();
			mExportingJobQueue = null;
		}

		if (VideoRecorder.Instance.IsRecording()) {
			UnityGate.DebugLog("CANCELING RECORDING!!!");
			VideoRecorder.Instance.CancelRecording();
		}
		// The updater outlives the recording until its next poll, which would cache a video whose
		// encoding failed, so it is stopped and the cache dropped whether or not recording still runs.
		mVideoFileStoryJSON = string.Empty;
		if (VideoExportUpdater != null) {
			VideoExportUpdater.Cancel();
			VideoExportUpdater = null;
		}
		mAppState.GetStoryController().GetStory().OnStoryStarted -= mAppState.LogExportAnalytics;
		deferredEvent = null;
		// Upload cancellation and callback removal run even when no upload started.
		UnityGate.CancelMovieUpload();
		CleanupUploadAnimation();
	}
	
	/// <summary>
	/// Fires the deferred event once at most, then clears it.
	/// </summary>
	public void ResumeEvent() {
		if (deferredEvent != null) {
			deferredEvent();
			deferredEvent = null;
		}
	}
	
	private void DeferEvent(QueuedJobBase.JobEvent evt) {
		deferredEvent = evt;
	}
}
