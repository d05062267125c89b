using UnityEngine;
using System;

public class TranslateActivity : ActivityOf<TranslateAction>
{
	float CurrentTime;
	Transform TargetTransform;

	/// <summary>
	/// Each begin appends a randomized follow-up move for "the cube", so the chain never ends.
	/// </summary>
	public override void Begin()
	{
		CurrentTime = 0;
		TargetTransform = Action.Target.State.gameObject.transform;

		TranslateAction immediateTranslation = new TranslateAction ();
		immediateTranslation.Target = new StagedActor<ObjectState> ("the cube");
		immediateTranslation.Translation = new Vector3(UnityEngine.Random.value * 10, UnityEngine.Random.value * 10, UnityEngine.Random.value * 10);
		immediateTranslation.Time = UnityEngine.Random.value * 10;

		Action.NextActions.Add(immediateTranslation);
	}
	public override void Advance(float deltaTime)
	{
		float step = Math.Min (deltaTime, Action.Time - CurrentTime);
		CurrentTime += deltaTime;
		// Clamping to the duration ends the move once time runs past it; the final step adds only
		// the share left, so the total is Translation.
		CurrentTime = Math.Min (CurrentTime, Action.Time);

		if (CurrentTime <= Action.Time)
		{
			TargetTransform.localPosition+= (Action.Translation * (step/Action.Time));
		
		}
	}
	
	public override bool IsFinished()
	{
		return CurrentTime >= Action.Time;
	}
}
