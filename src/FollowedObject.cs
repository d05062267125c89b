using System;
using UnityEngine;

[AddComponentMenu("Ixterex/Character/FollowedObject")]
public class FollowedObject : MonoBehaviour {

	public GameObject LockedObject; //using public for direct access
	public bool lockVerticalRotation = true;

	/// <summary>
	/// Copies world position, local scale and rotation from this object onto LockedObject every
	/// frame; nothing happens while LockedObject is null.
	/// </summary>
	void Update () {
	
		if (this.LockedObject != null) {
			
			//Set LockedObject eqquals to Object where the script is placed
			this.LockedObject.transform.position = this.gameObject.transform.position;
			this.LockedObject.transform.localScale = this.gameObject.transform.localScale;
		
			//Set LockedObject rotation equals to Object where the script is placed
			if (lockVerticalRotation) {
				// Only the Y euler angle is zeroed, so the follower keeps the source's pitch and
				// roll but always faces yaw zero.
				Vector3 sourceEulerAngles = this.gameObject.transform.eulerAngles;
				sourceEulerAngles.y = 0.0f;
				this.LockedObject.transform.eulerAngles = sourceEulerAngles;
			} else {

				this.LockedObject.transform.rotation = this.gameObject.transform.rotation;
			}
		}
	}

}
