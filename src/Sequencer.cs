/*
 * Runs an action graph as activities. Play spawns one activity per initial action from the action
 * source. An activity that finishes right after Begin is archived and its successors spawn at
 * once, recursively; the rest are tracked and advanced every frame until done. Finished activities
 * move under a 'finished' child and running ones under 'advancing'. CompleteAndGetNext on the
 * source decides what runs next.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sequencer : MonoBehaviour
{
	List<Activity> mCurrentActivities = new List<Activity>();

	ActivityFactory mActivityFactory;
	Stage mStage;
	ActionSource mActionSource;

	GameObject mArchivedActivitiesObject;
	GameObject mTrackedActivitiesObject;

	void Update()
	{
		AdvanceActivities (Time.deltaTime);
	}

	public void Play(ActionSource actionSource, Stage stage)
	{
		if (mActivityFactory == null)
		{
			Debug.Log ("Sequencer has no Activity factory; cannot play scene");
			return;
		}

		mActionSource = actionSource;
		mStage = stage;
		
		SpawnInitialActivities ();
	}

	/// <summary>
	/// Destroys tracked activities and the 'finished' container; the 'advancing' container stays
	/// and is reused.
	/// </summary>
	public void Rewind()
	{
		foreach (Activity activity in mCurrentActivities)
		{
			Destroy (activity.gameObject);
		}
		mCurrentActivities.Clear ();

		Destroy (mArchivedActivitiesObject);
		
		mArchivedActivitiesObject = null;
		mStage = null;
		mActionSource = null;
	}

	public ActivityFactory ActivityFactory
	{
		set{ mActivityFactory = value; }
	}

	public ActionSource ActionSource
	{
		get{ return mActionSource; }
		set{ mActionSource = value; }
	}

	void SpawnInitialActivities ()
	{
		List<Action> initialActions = mActionSource.GetInitialActions ();

		foreach (Action action in initialActions)
		{
			SpawnActivity (action);
		}
	}

	void SpawnActivity (Action action)
	{
		Activity newActivity = mActivityFactory.Create (action, mStage);

		newActivity.Begin ();

		// An activity done at Begin never enters the tracked list, so a chain of such activities
		// runs to its end inside this call.
		if (newActivity.IsFinished ())
		{
			Debug.Log ("finished");
			ArchiveActivity (newActivity);
			
			SpawnNextActivities (newActivity.Action);

		}
		else
		{
			TrackActivity(newActivity);
		}
	}
	
	void ArchiveActivity(Activity activity)
	{
		activity.gameObject.transform.parent = GetArchiveObject ().transform;
	}
	
	void TrackActivity(Activity activity)
	{
		mCurrentActivities.Add (activity);
		
		activity.gameObject.transform.parent = GetTrackObject().transform;
	}

	GameObject GetArchiveObject()
	{
		if (mArchivedActivitiesObject == null)
		{
			mArchivedActivitiesObject = new GameObject("finished");
			mArchivedActivitiesObject.transform.parent = transform;
		}

		return mArchivedActivitiesObject;
	}

	GameObject GetTrackObject()
	{
		if (mTrackedActivitiesObject == null)
		{
			mTrackedActivitiesObject = new GameObject("advancing");
			mTrackedActivitiesObject.transform.parent = transform;
		}
		
		return mTrackedActivitiesObject;
	}
	
	void SpawnNextActivities(Action action)
	{
		List<Action> nextActions = mActionSource.CompleteAndGetNext (action);

		foreach (Action nextAction in nextActions)
		{
			SpawnActivity(nextAction);
		}
	}
	
	void AdvanceActivities(float deltaTime)
	{
		// Iterates over a copy because finishing removes entries and successors may be added;
		// activities added this frame first advance next frame.
		List<Activity> tempActivityList = new List<Activity> (mCurrentActivities);
		
		foreach (Activity activity in tempActivityList)
		{
			activity.Advance (deltaTime);
			
			if (activity.IsFinished ())
			{
				mCurrentActivities.Remove(activity);
				ArchiveActivity (activity);
				
				SpawnNextActivities(activity.Action);
			}
		}
	}
}
