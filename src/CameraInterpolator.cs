/*
 * Each call to Update moves the camera one step between a start keyframe and an end keyframe. When
 * both keyframes are given a focus point, the camera's distance to a moving focus is interpolated
 * separately, so the path bends around that focus. After the duration ends, it snaps to the end
 * values and unregisters from TimeUpdated.
 */
using UnityEngine;

/* A callback-based interpolator that moves the Camera position and rotation linearly between two keyframes */
internal class CameraInterpolator : TimedInterpolator
{
	
	private Camera cam;
	
	private Vector3 startPosition;
	private Vector3 endPosition;
	
	private float startDistance;
	private float endDistance;
	
	private Vector3 startFocusPosition;
	private Vector3 endFocusPosition;
	
	private Quaternion startRotation;
	private Quaternion endRotation;
	
	private float startFOV;
	private float endFOV;
	
	private bool interpolateDistanceFromFocus;
	
	private Transform camTransform;
	
	public CameraInterpolator (Camera c, float duration) : base(duration)
	{
		cam = c;
		camTransform = c.transform;
	}
	
	public void SetStartValue (Vector3 position, Quaternion orientation, float fov)
	{
		interpolateDistanceFromFocus = false;
	}
	
	public void SetEndValue (Vector3 position, Quaternion orientation, float fov)
	{
		interpolateDistanceFromFocus = false;
	}
	
	public void SetStartValue (Vector3 position, Quaternion orientation, float fov, Vector3 focusPoint)
	{
		startPosition = position;
		startRotation = orientation;
		startFOV = fov;
		
		startFocusPosition = focusPoint;
		// The distance to the focus is stored for each keyframe so that Update can interpolate the
		// radius on its own.
		startDistance = Vector3.Distance(position, focusPoint);
		
		interpolateDistanceFromFocus = true;
	}
	
	public void SetEndValue (Vector3 position, Quaternion orientation, float fov, Vector3 focusPoint)
	{
		endPosition = position;
		endRotation = orientation;
		endFOV = fov;
		
		endFocusPosition = focusPoint;
		endDistance = Vector3.Distance(position, focusPoint);
		
		interpolateDistanceFromFocus = true;
	}
	
	protected override void Update (float currentTime)
	{
		
		// Updates apply only after startTime and up to startTime + Duration inclusive. At or
		// before startTime nothing changes.
		if (currentTime > this.startTime && currentTime <= this.startTime + this.Duration) {
			
			float t = GetInterpolationFactor (currentTime);
			
			Vector3 newPosition = Vector3.Lerp(startPosition,endPosition,t);
			
			if(interpolateDistanceFromFocus){
				
				//interpolate position on a sphere (make the movement path curved)
				Vector3 newFocus = Vector3.Lerp(startFocusPosition,endFocusPosition,t);
				float newDistance = startDistance + (endDistance-startDistance)*t;
				// For example, with both distances at 3, the camera stays 3 units from the
				// interpolated focus along the direction of the straight-line position, instead of
				// cutting closer on the chord.
				Vector3 dir = (newPosition - newFocus).normalized;
				
				camTransform.position = newFocus + dir*newDistance;

			}
			else camTransform.position = newPosition;
			
			camTransform.rotation = Quaternion.Slerp(startRotation,endRotation,t);
			cam.fieldOfView = startFOV + (endFOV - startFOV)*t;
			
		} else if (currentTime > this.startTime + Duration){
			camTransform.position = endPosition;
			camTransform.rotation = endRotation;
			cam.fieldOfView = endFOV;
			TimeUpdated.Unregister(this);
		}
	}
}
