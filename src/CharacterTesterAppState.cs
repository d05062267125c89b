/*
 * Extends the inherited toolbar with a Gesture button and registers a gesture test screen that the
 * button shows.
 */
using UnityEngine;

public class CharacterTesterAppState : GiraffeAppState 
{
    GestureTestScreen mGestureTest = null;

    protected override Rect CreateUserInterface(LayoutMargins layout)
    {
        UnityGate.DebugLog("Character Tester!!!!!");

        Rect buttonRect = base.CreateUserInterface(layout);   

        UButton gesture = new UButton(mToolbar, "Gesture");
        UnityGate.DebugLog("BUTTONRECT:" + buttonRect);
        // The button is placed from the rect the base layout returns.
        gesture.rect = layout.PreviousVertical(buttonRect);
        gesture.name = "gesture";
        gesture.OnClick += GoToGestureTestScreen;


        mGestureTest = new GestureTestScreen(TopWindow(), layout, this);
        AddScreen(mGestureTest);
                
        return buttonRect;
    }
    


    void GoToGestureTestScreen()
    {
        // The screen stack is cleared first, so popping afterwards goes to the default screen.
        SetActiveScreen(mGestureTest);
    }
}
