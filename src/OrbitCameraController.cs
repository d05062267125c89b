/*
 * A camera mode that orbits, zooms and pans the main camera through CameraInteractor, and can fly
 * to an object's viewpoint camera and back. While zoomedMode is set, the orbit, pinch and pan
 * gestures are ignored. Any tap, on an object or not, returns the camera to the position, rotation
 * and field of view saved before the fly-in. Objects are split into targets and _camera viewpoints
 * by name.
 */
using System;
using UnityEngine;
using System.Collections;

public class OrbitCameraController : CameraController
{
	
	ArrayList mGameObjects;
	
	ArrayList mObjectCameras;
	
	public OrbitCameraController()
	{
		this.zoomedMode = false;
		this.mGameObjects = new ArrayList();
		this.mObjectCameras = new ArrayList();
	}
	
	public override string GetName()
	{ 
		return "Free Orbit Camera";
	}
	
	public override string GetHelp()
	{ 
		return "Drag fingers to move around the character\nUse two finger drag to pan the camera\nUse pinch to zoom\nTap character and drag to move it, or rotate it with two fingers";
	}
	
	/// <summary>
	/// A vertical drag changes pitch (inverted) and a horizontal drag changes yaw.
	/// </summary>
	public override void OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (!zoomedMode)
		{
			CameraInteractor.Instance.ChangePitch(-delta.y);
	        CameraInteractor.Instance.ChangeYaw(delta.x);
		}
	}
	
	protected bool allowPanning = true;
	
	/// <summary>
	/// allowPanning stays off between pinch begin and pinch end, so the two-finger movement of a
	/// pinch is not also read as a pan.
	/// </summary>
	public override void OnPinchBegin(Vector2 fingerPos1, Vector2 fingerPos2)
	{
		this.allowPanning = false;
	}
	
	public override void OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		if (!zoomedMode)
		{
			    Vector2 fingerPos = (fingerPos1 + fingerPos2) / 2;
    		    Ray ray = Camera.main.ScreenPointToRay(fingerPos);
				CameraInteractor.Instance.ChangeDistance(ray, -delta);
		}
	}
	
	public override void OnPinchEnd(Vector2 fingerPos1, Vector2 fingerPos2)
	{
		this.allowPanning = true;
	}
	
	public override void OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (allowPanning && !zoomedMode)
		{
			Ray ray = Camera.main.ScreenPointToRay(fingerPos);
			RaycastHit rayHit;
			// The pan is scaled by the distance to whatever the finger's ray hits, so distant
			// surfaces pan faster; with no hit the factor is 1. Example: a delta of (3, -2) over a
			// hit at distance 10 gives Pan((-30, 20)).
			float distance = 1;
			if (Physics.Raycast(ray, out rayHit))
			{
				distance = rayHit.distance;
			}
			CameraInteractor.Instance.Pan(-delta * distance);
		}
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
	
	bool zoomedMode;
	Vector3 oldCameraPos;
	Quaternion oldCameraRot;
	float oldCameraFov;
	
	public override void OnObjectTapped(GameObject obj)
	{
		// While zoomed, a tap on any object only exits; it is not looked up as a new viewpoint.
		if (zoomedMode)
		{
			this.ExitZoomedMode();
			return;
		}
		
		string cameraName = obj.name + "_camera";
		for(int i = 0; i < this.mObjectCameras.Count; i++)
		{
			GameObject camObj = this.mObjectCameras[i] as GameObject;
			if (camObj.name == cameraName)
			{
				// The pose is saved before the move so ExitZoomedMode can return to it.
				this.oldCameraPos = Camera.main.transform.position;
				this.oldCameraRot = Camera.main.transform.rotation;
				this.oldCameraFov = Camera.main.fieldOfView;
				
	            CameraInteractor.Instance.MoveCameraTo(camObj, 0.5f);
				
				this.zoomedMode = true;
			}
		}
		
	}
	
	public override void OnTap(Vector2 fingerPos)
	{
		this.ExitZoomedMode();
		
	}
	
	void ExitZoomedMode()
	{
		if (this.zoomedMode)
		{
			CameraInteractor.Instance.MoveCameraTo(oldCameraPos, oldCameraRot, oldCameraFov, 0.5f);
				
			this.zoomedMode = false;
		}
	}
}
