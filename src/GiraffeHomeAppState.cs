/*
 * Controls the home scene. When enabled, it builds the home screen and loads the scene named by
 * CreateScene additively, then disables that scene. GoToStoryScreen and GoToHelpScreen enable that
 * scene once mainSceneLoaded is true. Any change to the UI's enabled state also turns this scene's
 * Main Camera on or off.
 */
using UnityEngine;
using System.Collections;

public class GiraffeHomeAppState : BaseAppController
{
	public string CreateScene;
	
	private HomeScreen mHomeScreen;
	private bool mainSceneLoaded = false;
	
	protected override void RecreateUserInterface ()
	{
		mHomeScreen = new HomeScreen (TopWindow (), mLayoutSizes, this);
		AddScreen (mHomeScreen);
		SetActiveScreen (mHomeScreen);
	}
	
	protected override void InternalOnEnable ()
	{
		mLayoutSizes = this.DefaultLayoutSizes ();
		this.RecreateUserInterface ();
		this.UIEnabled = true;
		UnityGate.DebugLog ("Preloading next scene...");
		BaseAppController gsc = this.GetAppState (this.CreateScene);
		// An app state that already exists for CreateScene means the scene is present, so it is
		// not loaded again.
		if(gsc == null)
			StartCoroutine (PreloadNextScene ());
		else
			mainSceneLoaded = true;
	}
	
	public void GoToStoryScreen ()
	{
		WaitUntilLoaded();
		if(mainSceneLoaded){
			this.UIEnabled = false;
			this.SetAppStateEnabled (this.CreateScene, true);
			this.UIEnabled = false;
		}
	}
	
	public void GoToHelpScreen ()
	{

		WaitUntilLoaded();
		if (mainSceneLoaded) {
			this.UIEnabled = false;
			GiraffeAppState gsc = this.GetAppState (this.CreateScene) as GiraffeAppState;
			
			if (gsc != null) {
				UnityGate.DebugLog ("Forcing Onboarding...");
				// The flag is set before the scene is enabled, so it is already in place when the
				// scene's app state turns on.
				gsc.ForceLoadOnboardingTutorial = true;
			}
			
			this.SetAppStateEnabled (this.CreateScene, true);
			this.UIEnabled = false;
		}
	}
	
	private void WaitUntilLoaded(){
		if(!mainSceneLoaded){
			StartCoroutine (WaitForLoading ());
		}
	}
	
	IEnumerator PreloadNextScene ()
	{
		// The additive load keeps the home scene alive alongside the loaded one.
		AsyncOperation async = Application.LoadLevelAdditiveAsync (this.CreateScene);
		yield return async;
		UnityGate.DebugLog ("Scene Preloaded, disabling it...");
		// The loaded scene is disabled right away, so it stays hidden until a button enables it.
		this.SetAppStateEnabled (this.CreateScene, false);
		mainSceneLoaded = true;
	}
	
	IEnumerator WaitForLoading ()
	{
		yield return new WaitForEndOfFrame ();
	}
	
	protected override void OnUIEnabledChange ()
	{
		
		base.OnUIEnabledChange ();
		// Each enable or disable also blocks the home buttons for 0.5 seconds.
		this.mHomeScreen.DisableButtons (0.5f);
		UnityGate.DebugLog ("Disabling Camera:" + this.gameObject.name + "(" + this.UIEnabled + ")");
		GameObject mc = FindChildWithName(this.gameObject, "Main Camera");
		// The camera's active state follows UIEnabled.
		mc.SetActive(this.UIEnabled);
	}
}
