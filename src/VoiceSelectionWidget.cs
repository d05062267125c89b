/*
 * Shows a "VOICES" label above a scroll area that lists voice buttons in two vertical groups
 * separated by a divider. The group matching the active character comes first: female voices lead
 * when the character's GameObject name contains "-f". Refresh rebuilds the list, while Update only
 * re-applies the toggle state.
 */
using UnityEngine;

public class VoiceSelectionWidget : UWidget {
    private VoiceSelectionUIController mVoiceSelectionController;
    private UScrollArea mScroller;
    private GiraffeAppState mAppState;

    public VoiceSelectionWidget(UWidget parent, GiraffeAppState appState, Rect sizeRect) : base (parent) {
        mVoiceSelectionController = new VoiceSelectionUIController(appState);
        mAppState = appState;

        Rect topButtonRect = Layout.TopLeftButtonRect();

        ULabel tip = new ULabel(this, "VOICES");
        topButtonRect.height = Layout.LabelHeight();
        tip.rect = topButtonRect;
        topButtonRect = Layout.NextVertical(topButtonRect);

        mScroller = new UScrollArea(this);
        // The scroll area starts just below the label and fills the rest of sizeRect's height.
        Rect rect = new Rect(0, topButtonRect.y, sizeRect.width, 0);
        rect.height = sizeRect.height - rect.y;
        mScroller.rect = rect;
        topButtonRect = Layout.TopLeftButtonRect();
        topButtonRect.y = 0;
        topButtonRect.height = Layout.LabelHeight()*2;
        Refresh();
        this.rect = sizeRect;
    }

    public void Update() {
        mVoiceSelectionController.ApplySelectedVoice ();
    }

    public void Refresh() {
        // Clearing the viewport first keeps repeated Refresh calls from stacking duplicate
        // buttons.
        mScroller.Viewport().ClearChildren();

        Rect topButtonRect = Layout.TopLeftButtonRect();
        topButtonRect.y = 0;
        topButtonRect.height = Layout.LabelHeight()*2;
        GameObject stageChar = mAppState.GetStage().GetActiveCharacter();
        // With no active character, male voices are listed first.
        if (stageChar != null && stageChar.name.Contains("-f"))
        {
            topButtonRect = mVoiceSelectionController.AddVoicesButtons(mScroller, topButtonRect, VoiceSelector.Voice.Gender.Female, UWidget.Orientation.Vertical);
            topButtonRect = Layout.AddDivider(mScroller.Viewport(), topButtonRect);
            mVoiceSelectionController.AddVoicesButtons(mScroller, topButtonRect, VoiceSelector.Voice.Gender.Male, UWidget.Orientation.Vertical);
        } else {
            topButtonRect = mVoiceSelectionController.AddVoicesButtons(mScroller, topButtonRect, VoiceSelector.Voice.Gender.Male, UWidget.Orientation.Vertical);
            topButtonRect = Layout.AddDivider(mScroller.Viewport(), topButtonRect);
            mVoiceSelectionController.AddVoicesButtons(mScroller, topButtonRect, VoiceSelector.Voice.Gender.Female, UWidget.Orientation.Vertical);
        }
    }
}
