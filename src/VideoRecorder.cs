/**
 * This script uses platform-dependent encoders to encode uncompressed stereo audio and textures to movies.
 */

using Debug = UnityEngine.Debug;
using System.Collections;
using System.Collections.Generic; // to use lists
using UnityEngine; // to use Unity stuff
using System; // to use Exception
using System.Runtime.CompilerServices;

[AddComponentMenu("Ixterex/Camera/VideoRecorder")]
public class VideoRecorder : MonoBehaviour
{
	/// <summary>
	/// Points at the latest instance; Start and every Update reassign it.
	/// </summary>
	public static VideoRecorder Instance;
	/// <summary>
	/// Nominal rate; the rate actually used is half of it, so 15 gives 7 frames per second.
	/// </summary>
	public int captureFrameRate = 15;
	/// <summary>
	/// Seconds to record when StartRecording gets no story; a story uses its own Length.
	/// </summary>
	public float captureTime = 5.0f;
	/// <summary>
	/// Output size in pixels; the camera renders at twice each dimension.
	/// </summary>
	public int width = 640;
	public int height = 480;
    /// <summary>
    /// Time.time at which a timed capture stops; -1 means none, and IsRecording treats any positive
    /// value as recording.
    /// </summary>
    private float endRecordTime = -1.0f;

    private bool exportingPostRoll = false;
    /// <summary>
    /// Still-image frames left to emit after the story ends, counted down in FrameRendered.
    /// </summary>
    private int remainingPostRollFrames = 0;

    // Members used for rendering at double resolution and downsampling to
    // remove aliasing.
    RenderTexture videoRecorderTexture;
	RenderTexture outputRecorderTexture;

	/// <summary>
	/// Resource path of the still image appended after recording; loaded in StartRecording.
	/// </summary>
	public string PostRollImagePath;
    Texture2D PostRollImage;
    /// <summary>
    /// Seconds of still image to append; zero, or an image that fails to load, skips the post-roll.
    /// </summary>
    public float PostRollTime;

    /// <summary>
    /// Saved from the first recorded frame; an empty name turns the thumbnail off.
    /// </summary>
    public string thumbnailFilename = "Thumbnail.jpg";

    // Value used to keep track of what frame in the recording we are in.
    int startFrameCount;

    private Story exportingStory;

	public Shader exportShader;
	public Shader yuvShader;

    /// <summary>
    /// Starts true, then takes the native answer each time a recording ends.
    /// </summary>
    private bool videoReady = true;

	protected virtual void Start()
	{
		Instance = this;

		// Without image-effect support or a supported export shader the component disables itself,
		// so Update never runs.
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}

		if (!exportShader || !exportShader.isSupported)
			enabled = false;
	}

	private Material m_Material;
	/// <summary>
	/// Made on first use from yuvShader and hidden from the scene and saving; OnDisable destroys it
	/// and the next access makes a new one.
	/// </summary>
	protected Material material
	{
		get
		{
			if (m_Material == null)
			{
				m_Material = new Material(yuvShader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}

	protected virtual void OnDisable()
	{
		if (m_Material)
		{
			DestroyImmediate(m_Material);
			m_Material = null;
		}
	}
    
	int GetPlatformCaptureFrameRate()
	{
        // Integer division halves the rate: 15 gives 7, and any value below 2 gives 0.
        return captureFrameRate / 2;
	}

    public void StartRecording(Story story)
    {
        // Reloaded on every start, so a changed path applies to the next recording.
        PostRollImage = ResourceLocator.FindResource<Texture2D>(PostRollImagePath);

        // With no story, a timed capture of captureTime seconds starts straight away.
        if (story == null)
        {
            RecordingReady();
            return;
        }
            
        exportingStory = story;
        
        // Capture begins when the story reports its start and stops on its finish event;
        // FinishEncoding removes both handlers.
        exportingStory.OnStoryStarted += RecordingReady;
        exportingStory.OnStoryFinished += StopRecording;
        
        exportingStory.Play();
    }
    
    /// <summary>
    /// Tells the native side that the stream has ended, then restores normal frame timing,
    /// detaches the camera from the capture textures and destroys them. A timed capture has no
    /// story to unsubscribe from.
    /// </summary>
    void FinishEncoding()
    {
        // Clean Up
        using (var videoDelegate = new AndroidJavaClass("com.ixterex.VideoDelegate"))
        {
            // This answer is what IsVideoReady reports afterwards.
            videoReady = videoDelegate.CallStatic<bool>("notifyEndRecording");
        }

        exportingPostRoll = false;

        endRecordTime = -1;

        Time.captureFramerate = 0;

        // With no clearing and an empty culling mask, this camera renders nothing once detached.
        camera.clearFlags = CameraClearFlags.Nothing;
        camera.cullingMask = 0;
        camera.targetTexture = null;

        RenderTexture.active = null;

        Destroy(videoRecorderTexture);
        Destroy(outputRecorderTexture);
        videoRecorderTexture = null;
        outputRecorderTexture = null;

        if (exportingStory != null)
        {
            exportingStory.OnStoryStarted -= RecordingReady;
            exportingStory.OnStoryFinished -= StopRecording;
        }
        exportingStory = null; 
    }
    
    public void CancelRecording()
    {
        UnityGate.DebugLog("Cancel Recording");
        FinishEncoding();
    }

	void StopRecording()
	{
        UnityGate.DebugLog("Stopping Recording");

        // Config export post-roll
        if (PostRollTime > 0 && PostRollImage != null)
        {
            exportingPostRoll = true;
            
            // Truncated frame count: 2.5 seconds at 15 configured (7 per second) gives 17 frames.
            remainingPostRollFrames = (int)(PostRollTime * GetPlatformCaptureFrameRate());
        }

        UnityGate.DebugLog("End Recording");
        // With post-roll pending, encoding continues and Update finishes it once the frames run
        // out.
        if (!exportingPostRoll)
        {
            FinishEncoding();
        }
    }

	IEnumerator ExportPostRollFrame()
    {
        yield return new WaitForEndOfFrame();
        
        Graphics.Blit(PostRollImage, outputRecorderTexture, material);
        
        using (var videoDelegate = new AndroidJavaClass("com.ixterex.VideoDelegate"))
        {
            videoDelegate.CallStatic("notifyFrameRendered");
        }
    }

	/// <summary>
	/// During the post-roll of a timed capture endRecordTime stays positive, so this stays true
	/// until FinishEncoding resets it.
	/// </summary>
	public bool IsRecording()
	{
        return exportingStory != null || (endRecordTime > 0);
    }

	public bool IsVideoReady()
	{
		return videoReady;
    }

	public void RecordSoundPlayback(AudioClip audio)
    {
        // Copies the whole clip as interleaved floats, samples × channels long, and sends it
        // tagged with the frames elapsed since recording began.
        var data = new float[audio.samples * audio.channels];
        audio.GetData(data, 0);
        
        var recordFrame = Time.frameCount - startFrameCount;
        
        using (var videoDelegate = new AndroidJavaClass("com.ixterex.VideoDelegate"))
        {
            
            videoDelegate.CallStatic("notifyRecordSound", recordFrame, audio.samples, audio.channels, audio.frequency, data);
        }
    }

	public int GetProgressPercent()
	{
		// Expected frames = halved rate × (duration + post-roll); 15 configured, 5 s and 1 s of
		// post-roll give 7 × 6 = 42, so 21 frames in gives 50 percent.
		int totalFrames = (int)(GetPlatformCaptureFrameRate() * (captureTime + PostRollTime));
        
        if (exportingStory != null)
        {
            totalFrames = (int)(GetPlatformCaptureFrameRate() * (exportingStory.Length + PostRollTime));
        }

        // A zero total, as when the halved rate is 0, returns a fixed 10 instead of dividing by
        // zero.
        if (totalFrames == 0)
        {
            return 10;
        }
        
		// Not capped, so frames past the estimate give more than 100.
		return ((Time.frameCount - startFrameCount) * 100) / totalFrames;
    }
	void Update()
	{
        Instance = this;
        
        if (IsRecording())
        {
            // Only a timed capture stops on the clock; a story capture stops on its finish event,
            // and post-roll ignores the clock.
            if (Time.time > endRecordTime && exportingStory == null && !exportingPostRoll)
            {
                StopRecording();
                
                return;
            }

            if (!exportingPostRoll)
            {
                // Copies the main camera's pose and field of view each frame so the recording
                // matches the main view.
                transform.position = Camera.main.transform.position;
                transform.rotation = Camera.main.transform.rotation;
                camera.fieldOfView = Camera.main.fieldOfView;

                // Ensure that FixedUpdate() of all scripts execute BEFORE we record the frame.
                StartCoroutine(FrameRendered());
            }
            else
            {
                // Each frame with post-roll left queues one more still frame; at zero, encoding
                // finishes.
                if (remainingPostRollFrames > 0)
                {
                    StartCoroutine(FrameRendered());
                }
                else
                {
                    FinishEncoding();
                }
            }
        }
	}

	IEnumerator FrameRendered()
	{
		// Waiting for the end of the frame lets the camera finish rendering before its texture is
		// copied.
		yield return new WaitForEndOfFrame();

        if (exportingPostRoll)
        {
            // Blit the pixels on texture to the RenderTexture
            Graphics.Blit(PostRollImage, outputRecorderTexture, material);

            --remainingPostRollFrames;
        }
        else
        {
            // Blit the pixels on texture to the RenderTexture
            Graphics.Blit(videoRecorderTexture, outputRecorderTexture, material);
        }
        
		// Tells the native side that outputRecorderTexture holds a new frame.
		using (var videoDelegate = new AndroidJavaClass("com.ixterex.VideoDelegate")) 
		{
			videoDelegate.CallStatic("notifyFrameRendered");
		}
        
        if (!exportingPostRoll)
        {
            // We want to save the first frame
            var thumbnailFrame = 1;
            
            // We can't take a screen shot on iOS, but we can access the render textures directly.
            var currentFrame = Time.frameCount - startFrameCount;
            
            // Fires once, one frame past startFrameCount, and saves from the double-size render
            // rather than the downsampled output.
            if (currentFrame == thumbnailFrame && thumbnailFilename.Length > 0)
            {		
                UnityGate.SaveTextureToDisk(videoRecorderTexture, thumbnailFilename, 0.5f);
            }
        }
    }

	void RecordingReady()
	{
        if (exportingStory != null)
        {
            // The end time counts from the story's start event, not from StartRecording.
            endRecordTime = Time.time + exportingStory.Length;
        }
        else
        {
            endRecordTime = Time.time + captureTime;
        }

        exportingPostRoll = false;
        
        // Render at double resolution and downsample after renders to get nice free anti-aliasing effect
        Time.captureFramerate = GetPlatformCaptureFrameRate();
        // Progress, thumbnail timing and sound placement all count frames from this value.
        startFrameCount = Time.frameCount;

        // Only the smaller output texture is handed to the native side, by its native texture id
        // below; the larger one is the camera's target.
        videoRecorderTexture = new RenderTexture(width * 2, height * 2, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		outputRecorderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

		camera.targetTexture = videoRecorderTexture;
		camera.clearFlags = Camera.main.clearFlags;
		camera.cullingMask = Camera.main.cullingMask;
		// Aspect follows the texture: 1280×960 gives about 1.333.
		camera.aspect = (float)videoRecorderTexture.width / videoRecorderTexture.height;

        using (var videoDelegate = new AndroidJavaClass("com.ixterex.VideoDelegate"))
        {
            videoDelegate.CallStatic("notifyStartRecording",
                width, height, GetPlatformCaptureFrameRate(), outputRecorderTexture.GetNativeTextureID());
        }
    }
}
