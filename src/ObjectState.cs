/*
 * ActorState for scene objects: Initialize copies position, rotation and scale from an
 * ObjectCastMember onto this transform and ignores any other cast member; MoveTo sets position
 * directly.
 */
using UnityEngine;

public abstract class ObjectState : ActorState
{
	void Start()
	{

	}

	public void MoveTo(Vector3 position)
	{
		transform.position = position;
	}

	public void Translate(Vector3 translation)
	{

	}

	public override void Initialize(CastMember castMember)
	{
		if (!(castMember is ObjectCastMember)) return;

		ObjectCastMember objectCastMember = (ObjectCastMember)castMember;

		transform.position = objectCastMember.Position;
		transform.rotation = objectCastMember.Rotation;
		transform.localScale = objectCastMember.Scale;
	}
}
