/*
 * Drives a scene camera in three ways. It snaps the main camera to a given pose. While a timed
 * move is active, it eases the camera from a stored start pose to an end pose. It also orbits,
 * pans or dollies targetCamera around the center of targetObject from input deltas. Orbit is the
 * shared primitive: ChangePitch, ChangeYaw and SetPitch each turn an angle into a rotation about
 * the pivot from GetTargetObjectCenter. The static Instance is set in Start and again every frame
 * in Update.
 */
using UnityEngine;

public class CameraInteractor : MonoBehaviour
{
	public GameObject targetCamera; 
	public GameObject targetObject;
	public static CameraInteractor Instance = null;
	
	float StartTime = 0.0f;
	float EndTime;
	
	Vector3 startPosition;
	Vector3 endPosition;
	
	Quaternion startRotation;
	Quaternion endRotation;
	
	float startFOV;
	float endFOV;
	
	public float pitchSpeed = 0.1f;
	public float yawSpeed = 0.1f;
	public float pinchSpeed = 0.1f;
	
	public float panningSensitivity = 0.01f;

	/// <summary>
	/// Uses the world-space center of a capsule collider when targetObject has one, so orbits pivot
	/// on the body's middle rather than its transform origin; any other collider, or none, falls
	/// back to the transform position.
	/// </summary>
	private Vector3 GetTargetObjectCenter()
	{
		CapsuleCollider col = targetObject.collider as CapsuleCollider;
		if (col != null) 
		{
			return targetObject.transform.TransformPoint(col.center);
		}
		else
		{
			return targetObject.transform.position;
		}	
	}
	
	// Use this for initialization
	void Start () 
	{
		Instance = this;
	}

	public void MoveCameraTo(Vector3 nextPos, Quaternion nextRot, float fov, float TotalTime)
	{
		Camera.main.transform.position = nextPos;
		Camera.main.transform.rotation = nextRot;
		Camera.main.fieldOfView = fov;
	}
	/// <summary>
	/// Overloads without a FOV argument keep the main camera's current field of view.
	/// </summary>
	public void MoveCameraTo(Vector3 nextPos, Quaternion nextRot, float TotalTime)
	{
		MoveCameraTo(nextPos, nextRot, Camera.main.fieldOfView, TotalTime);
	}
	
	public void MoveCameraTo(Transform t, float fov, float TotalTime)
	{
		MoveCameraTo(t.position, t.rotation, fov, TotalTime);
	}
	public void MoveCameraTo(Transform t, float TotalTime)
	{
		MoveCameraTo(t, Camera.main.fieldOfView, TotalTime);
	}

	/// <summary>
	/// Takes the FOV from obj's own Camera component when it has one; otherwise the main camera's
	/// current FOV is kept.
	/// </summary>
	public void MoveCameraTo(GameObject obj, float TotalTime)
	{
		float fov = Camera.main.fieldOfView;
		Camera camera = obj.camera;
		if (camera != null)
		{
			fov = camera.fieldOfView;
		}
		else
		{
			endFOV = startFOV;
		}
		
		MoveCameraTo(obj.transform, fov, TotalTime);
		
	}
	
	// Update is called once per frame
	public void Update () 
	{
		Instance = this;
		
		// A positive StartTime marks an active timed move; once now passes EndTime the end pose is
		// applied exactly and StartTime is reset to 0 to stop the move.
		if (this.StartTime > 0.0f)
		{
			float now = Time.time;
			if (now > EndTime)
			{
				Camera.main.transform.position = endPosition;
				Camera.main.transform.rotation = endRotation;
				Camera.main.fieldOfView = endFOV;
				StartTime = 0.0f;
			}
			else
			{
				// Example: StartTime 2, EndTime 4, now 3 gives a raw percent of 0.5, which is
				// eased before Lerp, Slerp and the linear FOV blend use it.
				float percent = (now - StartTime)/(EndTime - StartTime);
				percent = Interpolator.EaseInOut(percent, EasingType.Cubic);
				Camera.main.transform.position = Vector3.Lerp(startPosition, endPosition, percent);
				Camera.main.transform.rotation = Quaternion.Slerp(startRotation, endRotation, percent);
				Camera.main.fieldOfView = (startFOV + (endFOV - startFOV)*percent);
			}
			
		}

	}
	
	public void Orbit( float angle, Vector3 axis, Vector3 center ) 
	{
		Quaternion rotate = Quaternion.AngleAxis( angle, axis );
		Vector3 p = targetCamera.transform.localPosition;
		Quaternion r = targetCamera.transform.localRotation;
		// Rotates the offset from center and adds center back, so the camera moves on a circle
		// around the pivot; applying the same rotation to r keeps the camera's facing fixed
		// relative to that pivot.
		p = rotate * (p - center) + center;
		r = rotate * r;
		
		targetCamera.transform.localPosition = p;
		targetCamera.transform.localRotation = r;
	}
	
	/// <summary>
	/// Orbits about the camera's right axis until its angle of elevation toward the target center
	/// equals pitchAngle degrees; magnitudes under 0.1 are pushed out to plus or minus 0.1.
	/// </summary>
	public void SetPitch(float pitchAngle)
	{
		if (Mathf.Abs(pitchAngle) < .1f)
		{
			if (pitchAngle < 0)
			{
				pitchAngle = -.1f;
			}
			else
			{
				pitchAngle = .1f;
			}
		}
		
		Vector3 cameraPos = targetCamera.transform.position;
		Vector3 targetCenter = GetTargetObjectCenter();
		Vector3 forward = targetCenter - cameraPos;
		Vector3 planarCenter = new Vector3(cameraPos.x, targetCenter.y, cameraPos.z);
		Vector3 planar = targetCenter - planarCenter;
		
		// currentAngle is the angle between the camera-to-center line and its horizontal
		// projection; it is negated when forward.y is positive, that is, when the camera sits
		// below the center.
		float currentAngle = Vector3.Angle(planar, forward);
		if (Mathf.Sign(-forward.y) < 0)
		{
			currentAngle = -currentAngle;
		}
		
		// The 0.1-degree dead band skips negligible orbits.
		if (Mathf.Abs(currentAngle-pitchAngle) > .1f)
		{
			Orbit(pitchAngle-currentAngle, targetCamera.transform.right, GetTargetObjectCenter());
		}

	}
	
	public void ChangePitch(float delta)
	{
		float angle = delta * pitchSpeed;
		Orbit(angle, targetCamera.transform.right, GetTargetObjectCenter());
	}
	
	public void ChangeYaw(float delta)
	{
		float angle = delta * yawSpeed;
		Orbit(angle, Vector3.up, GetTargetObjectCenter());
	}

	/// <summary>
	/// Positive delta moves against the ray direction; for example, delta 10 with pinchSpeed 0.1
	/// moves the camera 1 unit backward along it.
	/// </summary>
	public void ChangeDistance(Ray direction, float delta)
	{
		float displacement = -delta * pinchSpeed;
		targetCamera.transform.position += direction.direction*displacement;
	}
	
	public void Pan(Vector2 delta)
	{
		// Moves within the camera's own right/up plane, scaled by panningSensitivity, without
		// changing rotation.
		Vector3 displacement = panningSensitivity * (targetCamera.transform.right * delta.x + targetCamera.transform.up * delta.y);
		targetCamera.transform.position += displacement;
	}
}
