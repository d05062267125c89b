/*
 * Points a character toward a screen position using four gesture clips, chosen by the quadrant the
 * target lies in relative to the face. ScanAnimationClips fills these clips from the controller's
 * gesture/present animations, and Update rescans until one is found. PointTo measures the target
 * against the face's screen position, ramps PointToTargetFactor from 0 to 1, schedules its reset
 * to 0, and cross-fades to the chosen clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class PointController : MonoBehaviour {

	AnimationState upLeft;
	AnimationState upRight;
	AnimationState downLeft;
	AnimationState downRight;
	float pointInterpolationTime;

	Vector2 pointPosition;
	Vector2 facePosition;
	
	
	float startTime;
	float endTime;
	float pointDuration;
	
	public float horizontalSpan = 300.0f;
	public float verticalSpan = 300.0f;
	
	DelayedCall endPointCall;
	PropertyInterpolator pointInterpolator;
	AnimationState firstTarget;
	float firstTargetEndWeight;
	float secondTargetEndWeight;
	
	private Animation mAnimComponent;
	// Use this for initialization
	void ScanAnimationClips()
	{
		mAnimComponent = animation;
		CharacterAnimationController ctrl = CharacterAnimationController.Get(gameObject);
		if (ctrl != null)
		{
			List<string> animations = ctrl.GetAnimationsWithTags("gesture","present");	
			foreach(string anim in  animations)
			{
				// Each clip is stored in the horizontally mirrored field: a name containing
				// "downleft" goes to downRight, "upright" goes to upLeft, and so on.
				if (anim.IndexOf("downleft") >= 0)
				{
					downRight = mAnimComponent[anim];	
				}
				else
				if (anim.IndexOf("downright") >= 0)
				{
					downLeft = mAnimComponent[anim];	
				}
				else
				if (anim.IndexOf("upleft") >= 0)
				{
					upRight = mAnimComponent[anim];	
				}
				else
				if (anim.IndexOf("upright") >= 0)
				{
					upLeft = mAnimComponent[anim];	
				}
			}
		}
		if (downLeft != null)
		{
			// The ramp time of PointToTargetFactor is taken from this clip's length.
			pointInterpolationTime = downLeft.clip.length;
		}
	}
	
	void OnEnable()
	{
		ScanAnimationClips();
	}
	
	public float PointToTargetFactor
	{
		get;
		set;
	}
	public void PointTo(Vector2 screenPosition,float duration)
	{
		//Which face position?
		FaceBlender fb = FaceBlender.Get(gameObject);
		if (fb != null)
		{
			facePosition = Camera.main.WorldToScreenPoint(fb.GetFacePosition());
			// Flips y so the face is compared with screenPosition with y counted down from the top
			// of the screen.
			facePosition.y = ScreenHelper.Height() - facePosition.y;
		}
		
		// Cancels the previous ramp and reset, so a new call restarts both.
		if (endPointCall != null)
		{
			endPointCall.Cancel();
		}
		if (pointInterpolator != null)
		{
			pointInterpolator.Cancel();	
		}
		// The reset comes at duration minus the ramp time, but never sooner than the ramp itself:
		// ramp 0.5 with duration 3 gives 2.5, and with duration 0.8 gives 0.5.
		pointDuration = Mathf.Max(pointInterpolationTime,duration - pointInterpolationTime);
		
		pointInterpolator = new PropertyInterpolator(pointInterpolationTime);
		pointInterpolator.SetTarget(this,"PointToTargetFactor");
		pointInterpolator.startValue = 0.0f;
		pointInterpolator.endValue = 1.0f;
		pointInterpolator.easingType = EasingType.Linear;
		pointInterpolator.Start();

		endPointCall = new DelayedCall(pointDuration,EndPointTo);
		//Make point...
		Vector2 delta = screenPosition - facePosition;
		Vector2 deltaAbs = new Vector2(Mathf.Abs(delta.x),Mathf.Abs(delta.y));

		Debug.Log(string.Format("Point To: {0} \nFace : {1}\ndelta: {2}",screenPosition,facePosition,delta));
		// The quadrant follows the signs of delta; with y counted downward, a negative y means the
		// target is above the face. The weights are |dy| over verticalSpan and 1 minus |dx| over
		// horizontalSpan, clamped to 0..1, so a delta of (-150, -300) with spans of 300 gives 1
		// and 0.5.
		if (delta.x < 0)
		{
			if (delta.y < 0)
			{
				Debug.Log("Up-Left");	
				firstTarget = upLeft;
				Debug.Log("up-down major axis");	
				firstTargetEndWeight = deltaAbs.y / verticalSpan;
				secondTargetEndWeight = 1.0f-deltaAbs.x / horizontalSpan;
			}
			else
			{
				Debug.Log("down-left");	
				firstTarget = downLeft;
				Debug.Log("up-down major axis");	
				firstTargetEndWeight = deltaAbs.y / verticalSpan;
				secondTargetEndWeight = 1.0f-deltaAbs.x / horizontalSpan;
			}
		}
		else
		{
			if (delta.y < 0)
			{
				Debug.Log("Up-Right");	
				firstTarget = upRight;
				Debug.Log("Up-Down major axis");	
				firstTargetEndWeight =  deltaAbs.y / verticalSpan;
				secondTargetEndWeight = 1.0f-deltaAbs.x / horizontalSpan;
			}
			else
			{
				Debug.Log("Down-Right");	
				firstTarget = downRight;
				Debug.Log("Up-Down major axis");	
				firstTargetEndWeight = deltaAbs.y / verticalSpan;
				secondTargetEndWeight = 1.0f-deltaAbs.x / horizontalSpan;
			}
		}
		Debug.Log(string.Format("Factors {0} ,  {1} " ,firstTargetEndWeight,secondTargetEndWeight));
		secondTargetEndWeight = Mathf.Clamp01(secondTargetEndWeight);
		firstTargetEndWeight = Mathf.Clamp01(firstTargetEndWeight);
		
		// Cross-fades over 0.25 s to the chosen quadrant's clip.
		animation.CrossFade(firstTarget.name,0.25f);		
	}
	
	void EndPointTo()
	{
		PointToTargetFactor = 0.0f;
	}
	
		
	/// <summary>
	/// Draws nothing; it only returns the next x, 40 px further on.
	/// </summary>
	int DisplayFacialSlider(float value,int sliderX)
	{
		int sliderY = 10;
		int w = 30;
		sliderY += 40;
		
		return sliderX + w + 10;
	}
	void OnGUI()
	{
		int x = 100;
		
		x = DisplayFacialSlider(PointToTargetFactor,x);
		if (firstTarget != null)
		{
			x = DisplayFacialSlider(firstTarget.weight,x);
			x = DisplayFacialSlider(firstTarget.normalizedTime,x);
		}
	}
	void Update () 
	{
		if (upLeft == null)
		{
			ScanAnimationClips();
		}
		if (upLeft == null)
		{
			Debug.Log("No Point Clip Found");
		}
		// Pointing is active while the factor is nonzero; EndPointTo sets it back to 0.
		if (PointToTargetFactor == 0.0f)
		{
			return; //Not pointing.
		}
		Debug.Log("Point Factor:" + PointToTargetFactor);
	}
}
