/*
 * A base class of gesture callbacks that do nothing by default, so a camera mode overrides only
 * the gestures it handles. GetName and GetHelp return placeholder text unless overridden.
 * FollowCameraController and OrbitCameraController supply their own strings.
 */
using UnityEngine;

public class FingerEventsController
{
	public virtual void Update()
	{
	}
	
	public virtual string GetName()
	{
		return "Unamed Camera";
	}
	
	public virtual string GetHelp()
	{
		return "This Camera Controller has no help text";
	}
	
	public virtual void OnDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
	}
	
	public virtual void OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
	}
	
	public virtual void OnDragEnd(Vector2 fingerPos)
	{
	}
	
	public virtual void OnPinchBegin(Vector2 fingerPos1, Vector2 fingerPos2)
	{
	}
	
	/// <summary>
	/// For pinches the subclasses pass -delta to ChangeDistance, with a ray through the midpoint of
	/// the two fingers.
	/// </summary>
	public virtual void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
	}
	
	public virtual void OnPinchEnd(Vector2 fingerPos1, Vector2 fingerPos2)
	{
	}
	
	public virtual void OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta)
	{
	}
	
	public virtual void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
	}
	
	public virtual void OnTwoFingerSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
	}
	
	public virtual void OnObjectTapped(GameObject obj)
	{
	}
	
	public virtual void OnTap(Vector2 fingerPos)
	{
	}
	
	public virtual void OnAcceleration(Vector3 accelerometerValues)
	{
	}
	
	public virtual void OnRotationMove(Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta)
	{
	}
}
