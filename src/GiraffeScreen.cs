/*
 * Base panel for the app's screens. It docks as a half-transparent column on the right or a strip
 * along the top, and starts deactivated. It also manages a title box: temporary messages replace
 * the base title, and a DelayedCall later restores the base title or hides the box. Subclasses set
 * mFingerController, which GetEventController exposes.
 */
using UnityEngine;

public class GiraffeScreen : UActivatedPanel
{

    protected BaseAppController mAppController;
    private string mTitleMessage = string.Empty;
    protected LayoutMargins layout;
    private UBoxLabel mTitleBox;
    private DelayedCall resetTitleBoxCall = null;
    protected FingerEventsController mFingerController;

    public GiraffeScreen(UWidget parent, LayoutMargins margins, BaseAppController isc, UWidget.Orientation defaultOrientation = UWidget.Orientation.Vertical)
        : base(parent)
    {

        this.mAppController = isc;
        this.layout = margins;
		this.SetFlatColor("DefaultPanel", new Color(0,0,0,0.5f));
        Rect newPanelRect = parent.rect.Copy();
        if (defaultOrientation == UWidget.Orientation.Vertical)
        {
            // The vertical layout gives two button columns, right-aligned. For example, margin 10,
            // button 80 and spacing 5 give 20 + 160 + 5 = 185.
            newPanelRect.width = 2 * layout.HorizontalMargin + 2 * layout.ButtonWidth + layout.HorizontalSpacing;
            newPanelRect.x = parent.rect.width - newPanelRect.width;
            this.alignment = Alignment.Right;
        }
        else if (defaultOrientation == UWidget.Orientation.Horizontal)
        {
            // The horizontal layout gives a strip of two button rows along the top.
            newPanelRect.height = 2 * layout.VerticalMargin + 2 * layout.ButtonHeight + layout.VerticalSpacing;
            newPanelRect.y = 0;
            this.alignment = Alignment.Top;
        }
        
        this.ActivatedRect = newPanelRect;
        // Every screen starts deactivated until it is activated.
        this.DeactivateImmediate();
    }

    protected UBoxLabel CreateTitleBox(string message)
    {

        Rect titleArea = layout.TopLeftButtonRect();
        titleArea.height = layout.LabelHeight();
        titleArea.width = titleArea.width * 4;
        // For example, a panel width of 200, a screen width of 1000 and a title width of 400 give
        // x = 200 - 700 = -500.
        titleArea.x = (rect.width - (ScreenHelper.Width() + titleArea.width) / 2);
        UBoxLabel title = new UBoxLabel(this, message);
        title.name = "TitleBox";
        title.rect = titleArea;
        title.FitSizeToText(true, false);


        // The title box hides and shows along with the panel's activation.
        this.DeactivationEvent += title.Hide;
        this.ActivationEvent += title.Show;
        this.mTitleBox = title;
        // This becomes the base text that ResetTitleMessage returns to.
        mTitleMessage = message;
        return title;
    }

    protected void DisplayTitleMessage(string message, float displaySeconds)
    {
        if (mTitleBox == null)
        {
            // A box created here has an empty base text, so resetting it hides the box.
            this.CreateTitleBox(string.Empty);
        }
        this.AnimateTextBox(message);
        this.mTitleBox.Visible = true;
        if (displaySeconds > 0f)
        {
            // A pending reset is cancelled so that an older timer cannot cut short this message.
            // When displaySeconds is zero or less, the message stays up.
            if (resetTitleBoxCall != null){ resetTitleBoxCall.Cancel(); }
            resetTitleBoxCall = new DelayedCall(displaySeconds, ResetTitleMessage);
        }
    }

    void ResetTitleMessage()
    {
        // With an empty base text the box is hidden. Otherwise its text animates back to the base
        // text.
        if (mTitleMessage == string.Empty){ 
            if(this.mTitleBox != null)
            {
                this.mTitleBox.Text = mTitleMessage;
                this.mTitleBox.Visible = false;
            }
        }else{
            this.AnimateTextBox(mTitleMessage);
        }

    }

    void AnimateTextBox(string message)
    {
        // The new size is measured after fitting the text, then the old rect is restored so the
        // box animates from its old size to the new one.
        Rect oldRect = mTitleBox.rect;
        this.mTitleBox.Text = message;
        this.mTitleBox.FitSizeToText(true, false);
        Rect newRect = mTitleBox.rect;
        mTitleBox.rect = oldRect;
        mTitleBox.AnimateTo(newRect);
    }

    protected void SetFullScreen()
    {
        Rect newActivatedRect = new Rect(0, 0, ScreenHelper.Width(), ScreenHelper.Height());
        this.ActivatedRect = newActivatedRect;
        this.rect = newActivatedRect;
    }

    protected void SetSidePanelWidth(int buttonColumnCount)
    {
        Rect newActivatedRect = ActivatedRect;
        // The width fits n button columns. For example, 3 columns with margin 10, button 80 and
        // spacing 5 give 20 + 240 + 10 = 270. A right-aligned panel is moved back against the
        // parent's right edge.
        newActivatedRect.width = this.Layout.HorizontalMargin * 2 + Layout.ButtonWidth * buttonColumnCount + Layout.HorizontalSpacing * (buttonColumnCount - 1);
        if (alignment == Alignment.Right)
        {
            newActivatedRect.x = Parent.rect.width - newActivatedRect.width;
        }
        this.rect = ActivatedRect = newActivatedRect;

    }

    public FingerEventsController GetEventController()
    {
        return mFingerController;
    }
}
