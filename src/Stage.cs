/*
 * Holds the actors built for a cast, each parented under this object. AssembleCast reuses and
 * re-initializes an actor already bound to the same cast member object, and otherwise asks the
 * factory for a new one. A null result from the factory is skipped. Actors are found by cast
 * member reference or by the first matching name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Stage : MonoBehaviour
{
	ActorFactory mActorFactory;
	
	List<Actor> mActors = new List<Actor>();

	public ActorFactory ActorFactory
	{
		set{mActorFactory = value;}
	}

	public void AssembleCast(Cast cast)
	{
		if (mActorFactory == null)
		{
			Debug.Log ("Stage has no factory; cannot assemble cast");
			return;
		}

		foreach (CastMember member in cast.Members)
		{
			AssignActor (member);
		}
	}

	public void Rewind()
	{
		//for all actors, rewind
		foreach (Actor a in mActors)
		{
			a.Rewind();
		}
	}

	public Actor GetActor(CastMember castMember)
	{
		return mActors.Find(
			delegate(Actor actor)
		{
			return actor.Is(castMember);
		}
		);
	}

	public Actor GetActor(string name)
	{
		return mActors.Find(
			delegate(Actor actor)
			{
				return actor.CastMember.Name == name;
			}
		);
	}

	void AssignActor(CastMember castMember)
	{
		Actor existingActor = GetActor (castMember);
		
		if (existingActor == null)
		{
			AddActor (castMember);
		}
		else
		{
			existingActor.Initialize(castMember);
		}
	}

	void AddActor(CastMember castMember)
	{
		Actor actor = mActorFactory.Create (castMember);

		if (actor != null)
		{
			actor.GameObject.transform.parent = transform;
			mActors.Add (actor);
		
		}
	}
}
