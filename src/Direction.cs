/*
 * Direction holds an action graph whose roots are its initial actions; later steps hang off
 * NextActions.
 */
using UnityEngine;
using System.Collections.Generic;

public class Direction
{
	public ActionGraph ActionGraph = new ActionGraph();
}

public class ActionGraph
{
	public List<Action> InitialActions = new List<Action>();
}
