/*
 * Action is a node in a graph of scripted steps: Type picks the activity that runs it, and
 * NextActions holds the actions that follow once it finishes. StageMapping marks a type whose
 * values must be rebuilt against a Stage, and names the static converter to call for that.
 * StagedActor<T> uses that converter to name an actor; its clone for a stage looks the actor up
 * and takes its T component.
 */
using UnityEngine;
using System.Collections.Generic;

public class Action
{
	public string Type = "undefined";

	List<Action> mNextActions = new List<Action>();

	public List<Action> NextActions 
	{
		get{ return mNextActions; }
		set{ mNextActions = value; }
	}
}

[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct)]
public class StageMapping : System.Attribute
{
	public System.Type ConverterClass;
	public string ConverterStaticMethodName;

	public StageMapping(System.Type converterClass, string converterStaticMethodName)
	{
		ConverterClass = converterClass;
		ConverterStaticMethodName = converterStaticMethodName;
	}
}

public abstract class StagedActorBase
{
	protected abstract StagedActorBase GetMappedClone(Stage stage);

	public static object ConvertStagedActor(object originalStagedActor, Stage stage)
	{
		return (originalStagedActor as StagedActorBase).GetMappedClone(stage);
	}
}

[StageMapping(typeof(StagedActorBase), "ConvertStagedActor")]
public class StagedActor<T> : StagedActorBase
	where T : ActorState
{
	public string Name;
	public T State;

	public StagedActor(string name)
	{
		Name = name;
	}

	protected override StagedActorBase GetMappedClone(Stage stage)
	{
		StagedActor<T> mappedStagedActor = new StagedActor<T>(Name);
		mappedStagedActor.MapToStage (stage);

		return mappedStagedActor;
	}

	void MapToStage(Stage stage)
	{
		// Stage.GetActor(string) returns the first actor with this name; on a miss State stays
		// null and only a log line is written.
		Actor actor = stage.GetActor (Name);

		if (actor == null)
		{
			Debug.Log ("StagedActor : Cannot map staged actor " + Name + " since it does not exist on the stage");
			return;
		}

		GameObject objectState = actor.GameObject;

		State = objectState.GetComponent<T>();
		
		if (State == null)
		{
			Debug.Log ("StagedActor : Cannot map staged actor " + Name + " since it does not contain an ActorState of type " + typeof(T).Name);		
		}
	}
}
