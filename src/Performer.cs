/*
 * Front end owning a Stage and a Sequencer, each on its own child GameObject that is created the
 * first time its factory is assigned. Play assembles the cast on the stage, then starts the
 * sequencer with the action source. It logs and returns if either was never created, so both
 * factory setters must be called first; Rewind also needs both to exist.
 */
using UnityEngine;

public class Performer : MonoBehaviour
{
	Stage mStage;
	Sequencer mSequencer;

	public ActorFactory ActorFactory
	{
		set{ GetStage().ActorFactory = value; }
	}

	public ActivityFactory ActivityFactory
	{
		set{ GetSequencer().ActivityFactory = value; }
	}

	Stage GetStage()
	{
		if (mStage == null)
		{
			GameObject stageGO = new GameObject ("stage");
			stageGO.transform.parent = transform;

			mStage = stageGO.AddComponent<Stage>();
		}

		return mStage;
	}

	Sequencer GetSequencer()
	{
		if (mSequencer == null)
		{
			GameObject sequencerGO = new GameObject ("sequencer");
			sequencerGO.transform.parent = transform;
			
			mSequencer = sequencerGO.AddComponent<Sequencer>();
		}
		
		return mSequencer;
	}

	public void Rewind()
	{
		mStage.Rewind ();
		mSequencer.Rewind ();
	}
	
	public void Play(Cast cast, ActionSource actionSource)
	{
		if (mStage == null)
		{
			Debug.Log ("Cannot play since no Stage was set up for this performer");
            return;
		}
		
		if (mSequencer == null)
		{
			Debug.Log ("Cannot play since no Sequencer was set up for this performer");
            return;
		}

		mStage.AssembleCast (cast);
		mSequencer.Play (actionSource, mStage);
	}
}
