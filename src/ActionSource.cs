using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Supplies the actions a Sequencer plays: the first ones, then the ones that follow each
/// finished action.
/// </summary>
public interface ActionSource
{
	List<Action> GetInitialActions();
	List<Action> CompleteAndGetNext(Action action);
}
