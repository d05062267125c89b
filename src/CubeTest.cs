/*
 * Test driver: on Start it builds a scene with one cube at (0,1,0) and chains two three-second
 * moves, by (5,5,0) then (0,-5,0). It plays them through the Performer on this GameObject; both
 * factories are assigned before Play because those setters create the stage and sequencer that
 * Play needs.
 */
using UnityEngine;

public class CubeTest : MonoBehaviour
{
	Performer mPerformer;
	Scene mScene;
	
	void Start()
	{
		mScene = new Scene();

		//setup cast

		Cube cube = new Cube ();
		cube.Name = "the cube";
		cube.Position = new Vector3 (0,1,0);
		cube.Rotation = Quaternion.identity;
		cube.Scale = Vector3.one;
		
		mScene.Cast.Members.Add (cube);

		//setup actions

		TranslateAction immediateTranslation = new TranslateAction ();
		// The name must equal cube.Name, since the target is found on the stage by name.
		immediateTranslation.Target = new StagedActor<ObjectState> ("the cube");
		immediateTranslation.Translation = new Vector3(5, 5, 0);
		immediateTranslation.Time = 3;
		mScene.Direction.ActionGraph.InitialActions.Add (immediateTranslation);

		TranslateAction nextTranslation = new TranslateAction ();
		nextTranslation.Target = new StagedActor<ObjectState> ("the cube");
		nextTranslation.Translation = new Vector3(0, -5, 0);
		nextTranslation.Time = 3;
		immediateTranslation.NextActions.Add (nextTranslation);

		//setup performer

		mPerformer = GetComponent<Performer>();
		mPerformer.ActorFactory = new ActorFactoryFromResources("cast");
		mPerformer.ActivityFactory = new ActivityFactoryFromResources("activities");

		mPerformer.Play (mScene.Cast, new DirectionIterator(mScene.Direction));

	}

	void Reset()
	{

	}
	void Update()
	{

	}
}
