/*
 * Lists the active character's gesture animations as buttons in a scroll area and plays the one
 * clicked. The list is rebuilt through RefreshList on every activation. Each button is named after
 * its animation, and GestureButtonPressed reads that name back from the sender to play it and show
 * it as a title.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestureTestScreen : GiraffeMainAppScreen
{
    private ULabel mGestureNameLabel;
    private UScrollArea mGestureList;

	public GestureTestScreen(UWidget parent, LayoutMargins margins, GiraffeAppState isc)
		: base(parent, margins, isc, UWidget.Orientation.Vertical) {
        name = "GestureTest";
        ShowOnlyConversation = false;

        mGestureList = new UScrollArea(this);
        Rect gestureListRect = rect;
        // Zeroing the origin makes the scroll area take this screen's size from its own top-left
        // corner, not from the screen's offset position.
        gestureListRect.x = gestureListRect.y = 0;
        mGestureList.rect = gestureListRect;

        // Now for the display:
        CreateTitleBox("Click on a Gesture");
        ActivationEvent += RefreshList;
    }	

    public bool ShowOnlyConversation {
        get;
        set;
    }

    void GestureButtonPressed()
    {
        // RefreshList names each button after its animation, so the name doubles as the animation
        // key.
        string gestureName = sender().name;
        
        CharacterAnimationController cac = CharacterAnimationController.Get(GetStage().GetActiveCharacter());
        if (cac != null)
        {
            cac.PlayAnimation(gestureName);
        }
        DisplayTitleMessage(gestureName, 2.0f);
    }

    void RefreshList() 
    {
        CharacterAnimationController cac = CharacterAnimationController.Get(GetStage().GetActiveCharacter());

        mGestureList.DisplayBorders = true;
        UnityGate.DebugLog("GestureList REct:" + mGestureList.rect);
        mGestureList.Visible = true;
        
        if (cac != null) {
            Rect curRect = layout.GetWideButtonRect(layout.TopLeftButtonRect());
            curRect.height = layout.LabelHeight();

            List<string> anims = null;
            // Conversation mode joins three queries in the order conv, neutral, joy, each also
            // requiring the gesture tag. Otherwise every animation tagged gesture is listed.
            if (ShowOnlyConversation) {
                anims = cac.GetAnimationsWithTags("gesture", "conv");
                anims.AddRange(cac.GetAnimationsWithTags("gesture", "neutral"));
                anims.AddRange(cac.GetAnimationsWithTags("gesture", "joy"));
            } else {
                anims = cac.GetAnimationsWithTag("gesture");
            }
            foreach (string gestureName in anims) {
                UButton curButton = new UButton(mGestureList.Viewport(), gestureName);
                UnityGate.DebugLog("Adding gesture... " + gestureName + " : " + curRect);

                curButton.name = gestureName;
                curButton.OnClick += GestureButtonPressed;
                curButton.rect = curRect;

                // Buttons stack downward from the wide top-left slot, each one label height tall.
                curRect = layout.NextVertical(curRect);
            }
        } else {
            UnityGate.DebugLog("NO CHARACTER!");
        }
    }
}
