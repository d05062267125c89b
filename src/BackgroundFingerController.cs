/*
 * Turns finger gestures into zoom and pan on the background camera texture, and turns device tilt
 * into camera pitch. Pinch changes the texture scale and drag moves its offset, both through a
 * TextureTransformer created lazily. The draggingPanel flag is set when a drag begins and cleared
 * on drag end or swipe. While it is set, drags that started on the background screen's panel do
 * not pan the texture.
 */
using UnityEngine;

public class BackgroundFingerController : FingerEventsController
{
    private GiraffeAppState mAppState;
    private BackgroundScreen mBGScreen;
    private TextureTransformer mTextureTransform;

    public float pnchScaling = 500.0f;
	private int count = 0;
	private bool draggingPanel = false;
    public BackgroundFingerController(BackgroundScreen bg, GiraffeAppState isc)
    {
        mAppState = isc;
        mBGScreen = bg;
        mTextureTransform = null;
    }

    public override void OnAcceleration(Vector3 accelerometerValues)
    {
        // Tilt readings with |y| below 0.1 leave the pitch unchanged.
        if (Mathf.Abs(accelerometerValues.y) < 0.1)
        {
            return;
        }

        float sign = 1f;

        if (accelerometerValues.z > 0)
        {
            sign = -1f;
        }

        // The pitch is (1 - |y|) * 90, negated when z is positive. For example, y = 0.5 gives 45
        // degrees, or -45 when z > 0.
        CameraInteractor.Instance.SetPitch((1 - Mathf.Clamp01(Mathf.Abs(accelerometerValues.y))) * 90 * sign);

    }

    public TextureTransformer GetTextureTransform()
    {
        // Returns null until the background exposes a camera texture, and creation is retried on
        // each call. Callers must check for null.
        if (mTextureTransform == null)
        {
            CameraTexture cTexture = this.mAppState.GetStage().Background.GetCameraTexture();
            if (cTexture != null)
            {
                mTextureTransform = new TextureTransformer(cTexture.Surface.gameObject);
            }
        }
        return mTextureTransform;
    }

    string ToLongString(Vector2 v)
    {
        return "(" + v.x + ", " + v.y + ")";
    }

    string ToLongString(Vector3 v)
    {
        return "(" + v.x + ", " + v.y + ", " + v.z + ")";
    }

    public override void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
    {

        TextureTransformer textureTransformer = GetTextureTransform();
        if (textureTransformer != null)
        {
            count++;

            this.mBGScreen.OnFingerInteraction();
            float currentScaling = textureTransformer.TextureScaling();
			
			// Coincident fingers would make the pixel distance below zero, so the division further
			// down would fail. Spreading them by 100 px on each axis gives a distance of about 283
			// px.
			if(fingerPos1 == fingerPos2){
				fingerPos1.x -= 100;
				fingerPos1.y -= 100;
				fingerPos2.x += 100;
				fingerPos2.y += 100;
			}
			
			Vector3 t1 = Camera.main.ScreenToViewportPoint(fingerPos1);
			Vector3 t2 = Camera.main.ScreenToViewportPoint(fingerPos2);
			// The ratio is viewport units per screen pixel, and it converts the pinch delta in
			// pixels into a fraction of the view.
			float magnitude =(Vector3.Distance(t1,t2))/Vector2.Distance(fingerPos1,fingerPos2);

            float initialScaling = currentScaling;
            // A positive delta lowers the scaling value, so a smaller part of the texture fills
            // the surface.
            currentScaling += (-delta) * magnitude;
            textureTransformer.SetTextureScaling(currentScaling);
            // The value is read back because SetTextureScaling clamps it to 0.1..1. When clamping
            // leaves it unchanged, the offset is left as it is.
            currentScaling = textureTransformer.TextureScaling();
            if (currentScaling != initialScaling)
            {
                Vector2 centerFingerPos = (fingerPos1 + fingerPos2) / 2.0f;
                centerFingerPos.x /= ScreenHelper.Width();
                centerFingerPos.y /= ScreenHelper.Height();
                Vector2 currentOffset = textureTransformer.TextureOffset();
                Vector2 newOffset = new Vector2(currentOffset.x, currentOffset.y);
                float scalingDelta = initialScaling - currentScaling;
                // The offset moves by the normalized pinch centre times the scale change, which
                // keeps the area under the fingers roughly in place. For example, with the centre
                // at x = 0.5 and the scale going from 1 to 0.8, the offset gains 0.1. The sign of
                // localScale accounts for a mirrored surface.
                newOffset.x += centerFingerPos.x * scalingDelta * Mathf.Sign(textureTransformer.Surface.transform.localScale.x);
                newOffset.y += centerFingerPos.y * scalingDelta * Mathf.Sign(textureTransformer.Surface.transform.localScale.y);
                textureTransformer.SetTextureOffset(newOffset);
                currentOffset = textureTransformer.TextureOffset();
            }
        }
    }
	
	public bool IsDraggingPanel(){
		return draggingPanel;
	}
	
	public override void OnDragBegin (Vector2 fingerPos, Vector2 startPos)
	{
		// A drag counts as a panel drag only when its start position lies inside the screen's
		// global rect.
		draggingPanel = mBGScreen.GlobalRect().Contains(startPos);
	}

    public override void OnDragMove(Vector2 fingerPos, Vector2 delta)
    {
		if(!draggingPanel){
	        TextureTransformer textureTransformer = GetTextureTransform();
	        // At scale 1 the offset can only be clamped back to 0, so panning is skipped.
	        if (textureTransformer != null && textureTransformer.TextureScaling() != 1f)
	        {
	            this.mBGScreen.OnFingerInteraction();
	            // The pixel delta becomes a fraction of the screen size, y is inverted, and each
	            // axis is flipped if the surface is mirrored.
	            Vector2 relDelta = new Vector2(delta.x / ScreenHelper.Width() * Mathf.Sign(textureTransformer.Surface.transform.localScale.x), (-delta.y) / ScreenHelper.Height() * Mathf.Sign(textureTransformer.Surface.transform.localScale.y));
	            Vector2 currentOffset = textureTransformer.TextureOffset();
	            // The step is multiplied by the scale so that panning moves at the speed of the
	            // visible portion. For example, at scale 0.5 a full-screen drag moves the offset
	            // by 0.5.
	            currentOffset += relDelta * textureTransformer.TextureScaling();
	            textureTransformer.SetTextureOffset(currentOffset);
	        }
		}
    }

    public override void OnDragEnd(Vector2 fingerPos)
    {
		draggingPanel = false;
    }

    public override void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
    {
		draggingPanel = false;
    }

    public override void OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta)
    {
        // A two-finger drag pans exactly like a one-finger drag.
        this.OnDragMove(fingerPos, delta);
    }
}
