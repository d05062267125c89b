/*
 * Moves a camera to a point in front of a character over 0.5 seconds, using a CameraInterpolator.
 * When timing is positive it also schedules a DelayedCall to RevertToPreviousCameraPosition. Only
 * one move and one pending revert are kept at a time.
 */
using UnityEngine;

internal class CameraFocusAnimation
{

	private Camera mTargetCamera = null;
	private CameraInterpolator mCurrentInterpolator = null;
	private DelayedCall mRevertCall = null;

	public CameraFocusAnimation (Camera TargetCamera)
	{
		this.mTargetCamera = TargetCamera;
	}

	public void PlaceCameraOnCharacter (GameObject character, float timing, float distance = 3f, float elevation = 0.5f, float pitchAngle = 0)
	{
		// Any running move is cancelled first so two interpolators never drive the camera at once,
		// and so is an earlier placement's pending revert, so it cannot stop this move.
		if (this.mCurrentInterpolator != null) {
			this.mCurrentInterpolator.Cancel ();
			this.mCurrentInterpolator = null;
		}
		if (this.mRevertCall != null) {
			this.mRevertCall.Cancel ();
			this.mRevertCall = null;
		}
		
		// The move always lasts 0.5 seconds. The timing argument only decides when the revert call
		// fires.
		this.mCurrentInterpolator = new CameraInterpolator (mTargetCamera, 0.5f);
		
		#region Camera Placement
		Transform t = character.transform;
		Vector3 newPosition = t.position;
		
		// The target lies distance units along the character's forward axis and elevation units up
		// its up axis.
		newPosition = newPosition + (t.forward * distance ) + (t.up * elevation);
		Quaternion newLocalOrientation = t.rotation;
		// The 180 degree yaw turns the camera back toward the character, and pitchAngle then tilts
		// it.
		newLocalOrientation *= Quaternion.Euler (pitchAngle, 180f, 0f);
		#endregion
		
		// Using the character's position as the focus point at both ends makes the interpolator
		// keep the camera's distance to the character along the path.
		this.mCurrentInterpolator.SetStartValue (this.mTargetCamera.transform.position, this.mTargetCamera.transform.rotation,this.mTargetCamera.fieldOfView,t.position);
		this.mCurrentInterpolator.SetEndValue (newPosition, newLocalOrientation,this.mTargetCamera.fieldOfView,t.position);
		
		this.mCurrentInterpolator.Start ();
		
		#region Revert Callback
		// A timing of zero or less schedules no revert.
		if (timing > 0) {
			this.mRevertCall = new DelayedCall (timing, new DelayedCall.DelayedDelegate (this.RevertToPreviousCameraPosition));
		}
		#endregion
	}
	
	/// <summary>
	/// Stops only the running interpolator. A pending revert call stays scheduled.
	/// </summary>
	public void Cancel ()
	{
		if (this.mCurrentInterpolator != null) {
			this.mCurrentInterpolator.Cancel ();
			this.mCurrentInterpolator = null;
		}
	}

	public void RevertToPreviousCameraPosition ()
	{
		this.Cancel ();
		UnityGate.DebugLog ("Reverting to previous camera position");
	}
	
}
