/*
 * Finger controller that sends the app state to its default screen whenever a tap falls outside
 * its screen's rect.
 */
using UnityEngine;

public class BackToDefaultFingerController : FingerEventsController
{

	private BaseAppController mAppState;
	private GiraffeScreen mScreen;
	
	public BackToDefaultFingerController(GiraffeScreen bg, BaseAppController isc){
		this.mAppState = isc;
		this.mScreen = bg;
	}
	
	public override void OnTap (Vector2 fingerPos)
	{
		// Taps inside the screen's rect are ignored here.
		if(!this.mScreen.rect.Contains(fingerPos)){
			this.mAppState.GoToDefaultScreen();
		}
	}
}
