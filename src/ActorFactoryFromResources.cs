/*
 * Builds an actor's GameObject from the base factory by the member's ResourceType and names it
 * after the member. It places the object at the member's position and rotation, or at the origin
 * when the member is not an ObjectCastMember.
 */
using UnityEngine;

class ActorFactoryFromResources : GameObjectFromResourcesFactory, ActorFactory
{
	public ActorFactoryFromResources(string root) : base(root)
	{

	}

	public Actor Create(CastMember castMember)
	{
		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;

		if (castMember is ObjectCastMember)
		{
			ObjectCastMember objectCastMember = castMember as ObjectCastMember;
			pos = objectCastMember.Position;
			rot = objectCastMember.Rotation;
		}

		GameObject gameObject = Create (castMember.ResourceType);

		gameObject.name = castMember.Name;
		gameObject.transform.position = pos;
		gameObject.transform.rotation = rot;

		Actor actor = new Actor(castMember, gameObject);

		return actor;
	}
}
