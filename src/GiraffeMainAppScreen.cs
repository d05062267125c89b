/*
 * Base for screens that belong to a GiraffeAppState. It keeps a typed reference to that state and
 * forwards the stage and story controller lookups to it.
 */
using UnityEngine;


public class GiraffeMainAppScreen : GiraffeScreen
{
    protected GiraffeAppState mAppState; 

	public GiraffeMainAppScreen(UWidget parent, LayoutMargins margins, GiraffeAppState isc, UWidget.Orientation defaultOrientation = UWidget.Orientation.Vertical)
        : base(parent, margins, isc, defaultOrientation)
    {

        this.mAppState = isc;
	}
	
	/// <summary>
	/// Returns false by default. Subclasses override it to handle a back action and report true.
	/// </summary>
	public virtual bool PerformBackAction(){
		return false;
	}

    public StageController GetStage()
    {
        return this.mAppState.GetStage();
    }

    public GiraffeStoryController GetStoryController()
    {
        return this.mAppState.GetStoryController();
    }


}
