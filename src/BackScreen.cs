/*
 * Builds a narrow panel on the right edge of the screen that holds a HOME button and a RESET
 * button. Its finger controller calls the app state's GoToDefaultScreen when a tap lands outside
 * the panel. The button handlers are the app state's own methods, so the panel keeps no navigation
 * state of its own.
 */
using UnityEngine;

public class BackScreen : GiraffeMainAppScreen
{
    public BackScreen(UWidget parent, LayoutMargins margins, GiraffeAppState isc)
        : base(parent, margins, isc, UWidget.Orientation.Vertical)
    {
        Rect r = this.rect;

        this.name = "back";
        this.mFingerController = new BackToDefaultFingerController(this, isc);
        // The width fits exactly one button column with a margin on each side. For example, a
        // margin of 10 and a button width of 80 give 100, and x becomes the screen width minus
        // 100, so the panel sits flush right.
        r.width = this.layout.HorizontalMargin * 2 + this.layout.ButtonWidth;
        r.x = ScreenHelper.Width() - r.width;
        this.rect = r;
        this.ActivatedRect = r;

        UButton home = new UButton(this, "HOME");
        Rect homeArea = layout.TopLeftButtonRect();
        // HOME takes the top-left button size but is moved to the bottom of the panel, one
        // vertical margin above its lower edge.
        homeArea.y = r.yMax - homeArea.height - layout.VerticalMargin;
        home.name = "home";
        home.rect = homeArea;
        home.OnClick += this.mAppState.GoToHomeScreen;

        UButton reset = new UButton(this, "RESET");
        reset.name = "reset";
        reset.rect = layout.TopLeftButtonRect();
        reset.OnClick += this.mAppState.ResetToInitialPositions;
        // Both handlers are subscribed, with the reset subscribed first and the move to the story
        // screen second.
        reset.OnClick += this.mAppState.GoToStoryScreen;
        this.AutoLoadButtonsIcons();
    }

}
