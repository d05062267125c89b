/*
 * Wraps the background components found on one set object (a camera-capture texture, a selectable
 * image texture and a brush canvas) behind one controller that the rest of the app queries and
 * drives. The constructor picks up the components, drops a disabled camera or brush component,
 * and, when camera capture is available, parents the background under the main camera and
 * normalises its scale flips. Capture runs through StartCapturing, then either StopCapturing or
 * CancelCapturing; the start call records the story camera pose and surface scale that cancel
 * restores. While capturing, Update mirrors the surface to match landscape orientation.
 */
using UnityEngine;

public class BackgroundController
{
    private GiraffeAppState mAppState;

    private CameraTexture mCameraTexture;
    private TextureSelector mBackgroundTextureSelector;
    private BrushCanvasEffect mBrushCanvas;

    public delegate void CaptureEvent();
    /// <summary>
    /// Raised only when StartCapturing actually leaves the camera texture capturing.
    /// </summary>
    public CaptureEvent CaptureStarted;
    /// <summary>
    /// Raised by StopCapturing when camera support exists, and by CancelCapturing whether or not it
    /// does.
    /// </summary>
    public CaptureEvent CaptureEnded;

    /// <summary>
    /// Snapshot taken at a successful capture start; CancelCapturing puts the main camera position
    /// and rotation back from it.
    /// </summary>
    private TransformValues cameraPreCaptureValues;
    private Vector3 cameraPreCaptureScale;

    public BackgroundController(GiraffeAppState appState, GameObject setObject)
    {
        mAppState = appState;

        // With no set object every component stays null, so most methods below do nothing or
        // return false or null.
        if (setObject != null)
        {
            mCameraTexture = setObject.GetComponent<CameraTexture>();
            mBackgroundTextureSelector = setObject.GetComponent<TextureSelector>();
            mBrushCanvas = setObject.GetComponent<BrushCanvasEffect>();

            // NOTE: Bypass the camera support if it has been disabled
            if (!mBrushCanvas.enabled)
                mBrushCanvas = null;

            if (!mCameraTexture.enabled)
                mCameraTexture = null;

        }
        else
        {
            mCameraTexture = null;
            mBackgroundTextureSelector = null;
            mBrushCanvas = null;
        }

        // Only camera-backed backgrounds are reparented and flipped; an image-only background is
        // left where it is.
        if (mCameraTexture != null)
        {
            AttachBackgroundToCamera();
            MakeSureBackgroundIsVanilla();
        }
    }

    public bool HasBackground()
    {
        // An image selector alone is enough; the brush canvas does not count.
        return mCameraTexture != null || mBackgroundTextureSelector != null;
    }

    public void LoadImageBackground(string url)
    {
        if (mBackgroundTextureSelector != null)
        {
            // Clears any orientation flip left on the camera surface before the image loads.
            MakeSureBackgroundIsVanilla();
            mBackgroundTextureSelector.LoadImageBackground(url);
        }
    }

    public BrushCanvasEffect GetBrushCanvas()
    {
        return mBrushCanvas;
    }

    public bool IsCapturing()
    {
        if (mCameraTexture != null)
        {
            return mCameraTexture.IsCapturing();
        }
        return false;
    }

    public bool HasCameraSupport()
    {
        return mCameraTexture != null;
    }

    public void StartCapturing()
    {
        if (mCameraTexture != null)
        {
            mCameraTexture.StartCapturing();
            // Starting may not take effect, so the pose is saved and the event raised only after
            // checking.
            if (mCameraTexture.IsCapturing())
            {
                cameraPreCaptureValues = mAppState.GetStoryCameraTransform();
                cameraPreCaptureScale = mCameraTexture.Surface.localScale;
                if (CaptureStarted != null)
                    CaptureStarted.Invoke();
            }
        }
    }

    public void StopCapturing()
    {
        if (mCameraTexture != null)
        {
            // Pre - Capture the story camera
            TransformValues surfaceValues = new TransformValues(mCameraTexture.Surface);

            mCameraTexture.StopCapturing();

            // go back to previous story camera values to proper alignment.
            surfaceValues.Assign(mCameraTexture.Surface);

            // NOTE: Bad hack to fix shader wierdness with Server UI
            RenderSettings.ambientLight = TextureSelector.GetDefaultAmbient();
            if (CaptureEnded != null)
                CaptureEnded.Invoke();
        }
    }

    public void CancelCapturing()
    {
        if (mCameraTexture != null)
        {
            mCameraTexture.CancelCapturing();

            // Restores the pose and scale saved by StartCapturing, undoing camera moves and flips
            // made during capture.
            Camera mainCamera = mAppState.GetMainCamera();
            mainCamera.transform.position = cameraPreCaptureValues.position;
            mainCamera.transform.rotation = cameraPreCaptureValues.rotation;

            mCameraTexture.Surface.localScale = cameraPreCaptureScale;
        }
        if (CaptureEnded != null)
            CaptureEnded.Invoke();
    }

    // The background needs to check if it is right side up
    public void MakeSureBackgroundIsVanilla()
    {
        if(mCameraTexture != null)
        {
            // Forces x negative and y positive, so a scale of (2, -3, 1) becomes (-2, 3, 1);
            // values already in that form are left as they are.
            Vector3 v = mCameraTexture.Surface.localScale;
            if(v.x > 0)
                v.x *= -1;
            if(v.y < 0)
                v.y *= -1;
            mCameraTexture.Surface.localScale = v;
        }
    }

    public void MakeSureBackgroundIsUpsideDown()
    {
        if(mCameraTexture != null)
        {
            // Same sign rule as MakeSureBackgroundIsVanilla: x negative, y positive.
            Vector3 v = mCameraTexture.Surface.localScale;
            if(v.x > 0)
                v.x *= -1;
            if(v.y < 0)
                v.y *= -1;
            mCameraTexture.Surface.localScale = v;
        }
    }

    public void MakeSureBackgroundIsUpsideUp()
    {
        if(mCameraTexture != null)
        {
            // Opposite sign rule: x forced positive and y negative, so (-2, 3, 1) becomes (2, -3,
            // 1).
            Vector3 v = mCameraTexture.Surface.localScale;
            if(v.x < 0)
                v.x *= -1;
            if(v.y > 0)
                v.y *= -1;
            mCameraTexture.Surface.localScale = v;
        }
    }

    public CameraTexture GetCameraTexture()
    {
        return mCameraTexture;
    }

    public TextureSelector GetBackgroundTextureSelector()
    {
        return mBackgroundTextureSelector;
    }

    private void AttachBackgroundToCamera()
    {
        // The surface's parent is what gets attached, so the surface keeps its offset within that
        // holder.
        Transform backgroundSurface = mCameraTexture.Surface.parent;
        Camera mainCamera = mAppState.GetMainCamera();

        //store the values of the surface and camera before parenting so that we can try and preserv eit after the parent swap
        TransformValues preAdopt_surfaceTransform = new TransformValues(backgroundSurface);
        TransformValues preAdopt_mainCameraTransform = new TransformValues(mainCamera.transform);

        // Reparents only once; if the holder is already under the camera nothing changes.
        if (backgroundSurface.parent != mainCamera.transform)
        {
            backgroundSurface.parent = mainCamera.transform;

            // Writes the snapshots taken before the parent swap back onto the holder and the
            // camera.
            preAdopt_surfaceTransform.Assign(backgroundSurface);
            preAdopt_mainCameraTransform.Assign(mainCamera.transform);
        }
    }

    public bool UsesCapturedBackground()
    {
        CameraTexture cameraTexture = GetCameraTexture();
        if (cameraTexture != null)
        {
            return cameraTexture.IsUsingCameraTexture();
        }
        return false;
    }

    public bool UsesBackground()
    {
        TextureSelector textureSelector = GetBackgroundTextureSelector();
        if (textureSelector != null)
        {
            return textureSelector.IsUsingSelectedTexture();
        }
        return false;
    }

    public TextureTransformer CreateTextureTransformer()
    {
        Transform background_surface = null;


        // Attempt to retrieve a camera texture
        CameraTexture cameraTexture = GetCameraTexture();
        // The camera texture takes priority; the image selector's surface is used only when there
        // is no camera support.
        if (cameraTexture != null)
        {
            background_surface = cameraTexture.Surface;
        }
        else
        {
            TextureSelector textureSelector = GetBackgroundTextureSelector();
            if (textureSelector != null)
            {
                background_surface = textureSelector.Surface;
            }
        }

        if (background_surface != null)
        {
            return new TextureTransformer(background_surface.gameObject);
        }

        // Null when neither background source exists.
        return null;
    }

    public void Update()
    {
        // Checked each frame while capturing: LandscapeLeft gives negative x and positive y scale,
        // LandscapeRight the reverse, and any other orientation leaves the scale untouched.
        if (mCameraTexture != null && mCameraTexture.IsCapturing())
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                MakeSureBackgroundIsUpsideDown();
            }
            else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                MakeSureBackgroundIsUpsideUp();
            }
        }
    }

    public string GetSurfaceChecksum()
    {
        // Concatenates descriptions in a fixed order (selected image, captured image, brush
        // canvas) and returns an empty string when none apply.
        string description = string.Empty;

        if(UsesBackground())
        {
            description += mBackgroundTextureSelector.SurfaceDescription();
        }

        if(UsesCapturedBackground())
        {
            description += mCameraTexture.SurfaceDescription();
        }

        if (mBrushCanvas != null)
        {
            description += mBrushCanvas.SurfaceDescription();
        }

        return description;
    }
}
