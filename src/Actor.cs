/*
 * Pairs a cast member with the GameObject playing it. Rewind re-applies the member to every
 * ActorState on that object; Initialize swaps the member first, and Is compares by reference.
 */
using UnityEngine;

public class Actor
{
	public CastMember CastMember;
	public GameObject GameObject;

	public Actor(CastMember castMember, GameObject go)
	{
		CastMember = castMember;
		GameObject = go;
	}

	public void Initialize(CastMember castMember)
	{
		CastMember = castMember;
		Rewind ();
	}

	public void Rewind()
	{
		ActorState[] actorStates = GameObject.GetComponents<ActorState>();
		
		foreach (ActorState actorState in actorStates)
		{
			actorState.Initialize(CastMember);
		}
	}

	public bool Is(CastMember castMember)
	{
		return CastMember == castMember;
	}
}
