/*
 * Action of type Translate: moves Target by Translation over Time seconds.
 */
using UnityEngine;

public class TranslateAction : Action
{
	public TranslateAction()
	{
		Type = "Translate";
	}

	public StagedActor<ObjectState> Target { get; set; }
	public Vector3 Translation { get; set; }
	public float Time { get; set; }
}
