/*
 * Takes a GameObject from the base factory for the action's Type, names it after that type, and
 * sets up its Activity component with the action and stage.
 */
using UnityEngine;

class ActivityFactoryFromResources : GameObjectFromResourcesFactory, ActivityFactory
{
	public ActivityFactoryFromResources(string root) : base(root)
	{
		
	}

	public Activity Create(Action action, Stage stage)
	{
		GameObject gameObject = Create (action.Type);
		gameObject.name = action.Type;
		Activity activity = gameObject.GetComponent<Activity>();

		activity.Setup (action, stage);

		return activity;

	}
}
