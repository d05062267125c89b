/*
 * A camera mode that steps the main camera between registered scene objects on swipes and flies to
 * an object's own viewpoint camera when the object is tapped. AddGameObject sorts objects into
 * targets and, by their _camera suffix, viewpoints; the order in which targets are added sets the
 * swipe order. Every camera move goes through CameraInteractor.Instance.
 */
using System;
using UnityEngine;
using System.Collections;

public class FollowCameraController : FingerEventsController
{
	
	ArrayList mGameObjects;
	
	ArrayList mObjectCameras;
	
	/// <summary>
	/// Index into mGameObjects of the current target. OnObjectTapped may push it one below, so the
	/// next left swipe lands on the same object again.
	/// </summary>
	int currentSelected;
	
	public FollowCameraController()
	{
		this.currentSelected = 0;
		this.mGameObjects = new ArrayList();
		this.mObjectCameras = new ArrayList();
	}
	
	public override string GetName()
	{ 
		return "Directed Camera";
	}
	
	public override string GetHelp()
	{ 
		return "Use swipes to go from one camera angle to the next\nUse pinch to zoom\nTap character and drag to move it, or rotate it with two fingers\nTap on posters and some objects to look at them, swipe left to come back to previous point of view";
	}
	
	public void AddGameObject(GameObject obj)
	{
		if (obj.name.EndsWith("_camera"))
		{
			this.mObjectCameras.Add(obj);
		} else {
			this.mGameObjects.Add(obj);
		}
		
	}
	
	public override void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		Vector2 fingerPos = (fingerPos1 + fingerPos2) / 2;
		Ray ray = Camera.main.ScreenPointToRay(fingerPos);
		CameraInteractor.Instance.ChangeDistance(ray, -delta);
	}
	
	public override void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		// Up and down swipes leave the index unchanged but still move the camera back to the
		// current object.
		switch (direction)
		{
		case FingerGestures.SwipeDirection.Left:
			this.currentSelected++;
			break;
			
		case FingerGestures.SwipeDirection.Right:
			this.currentSelected--;
			break;
		}
		
		if (this.currentSelected < 0)
		{
			// Wraps both ways; with no objects no move happens.
			this.currentSelected = this.mGameObjects.Count - 1;
		}
		if (this.currentSelected >= this.mGameObjects.Count)
		{
			this.currentSelected = 0;
		}
		
		if (this.mGameObjects.Count > 0)
		{
			// Velocity is clamped to 400..5000, so the duration runs from 2.24 s at the slowest to
			// 0.4 s at the fastest. For example, 2500 gives 2 × 0.7 = 1.4 s.
			if (velocity > 5000)
			{
				velocity = 5000;
			}
			if (velocity < 400)
			{
				velocity = 400;
			}
			// 2 is our base speed
			float duration = 2.0f * (1.2f - velocity / 5000.0f);
			
			CameraInteractor.Instance.MoveCameraTo(this.mGameObjects[this.currentSelected] as GameObject, duration);
		}
	}
	
	public override void OnObjectTapped(GameObject obj)
	{
		// Objects are linked to their viewpoint by name: a tapped "poster" matches a camera object
		// named "poster_camera".
		string cameraName = obj.name + "_camera";
		for(int i = 0; i < this.mObjectCameras.Count; i++)
		{
			GameObject camObj = this.mObjectCameras[i] as GameObject;
			if (camObj.name == cameraName)
			{
	            CameraInteractor.Instance.MoveCameraTo(camObj, 0.5f);
				
				// This is so we can come back: the next left swipe returns to the current object
				this.currentSelected--;
			}
		}
	}
}
