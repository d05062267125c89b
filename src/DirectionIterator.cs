/*
 * Action source over a Direction: it returns the graph's initial actions and, when an action
 * completes, logs and returns that action's own NextActions list itself, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectionIterator : ActionSource
{
	Direction mDirection;

	public DirectionIterator(Direction direction)
	{
		mDirection = direction;
	}

	public List<Action> GetInitialActions()
	{
		return mDirection.ActionGraph.InitialActions;
	}
	
	public List<Action> CompleteAndGetNext(Action action)
	{
		Debug.Log ("action " + action.Type + " is finished! There are " + action.NextActions.Count + " next activities");
		return action.NextActions;
	}
}
