/*
 * Cast member with position, rotation and scale; scale defaults to zero, rotation to identity.
 */
using UnityEngine;

public abstract class ObjectCastMember : CastMember
{
	public Vector3 Position = default(Vector3);
	public Quaternion Rotation = Quaternion.identity;
	public Vector3 Scale = default(Vector3);
}
