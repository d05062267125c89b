/*
 * Full-screen export progress view with a message label near mid-screen, a progress bar below it
 * and a CANCEL button beside the bar. Callers set Message and Progress, or call OnProgress with an
 * integer percent. A CANCEL click is passed on to whatever delegate is stored in OnCancel.
 */
using UnityEngine;

public class ExportProgressScreen : GiraffeMainAppScreen
{
    public UAbstractButton.ClickedDelegate OnCancel;
    private ULabel mExportMessage;
    private UProgressBar mExportProgress;

    public ExportProgressScreen(UWidget parent, LayoutMargins l, GiraffeAppState isc)
        : base(parent, l, isc, UWidget.Orientation.Vertical)
    {
        SetFullScreen();
        mExportMessage = new ULabel(this, string.Empty);
        Rect labelRect = ActivatedRect;
        // The label sits one button height above the vertical middle of the screen and is half a
        // button tall.
        labelRect.y = ScreenHelper.Height() / 2f - l.ButtonHeight;
        labelRect.height = l.ButtonHeight / 2;
        mExportMessage.rect = labelRect;

        // Setup the Progress Bar!
        float progressWidth = (4 * l.ButtonWidth) + (l.HorizontalMargin + l.ButtonWidth);
        // The bar is centred using the full computed width but then drawn half a button narrower.
        // For example, ButtonWidth 100 and HorizontalMargin 20 give 520, so on a 1000-wide screen
        // x is 240 and the bar is 470 wide.
        labelRect.x = (ScreenHelper.Width() - progressWidth) / 2.0f;
        labelRect.y += l.ButtonHeight / 2;
        labelRect.width = progressWidth - (l.ButtonWidth / 2);

        mExportProgress = new UProgressBar(this);
        mExportProgress.ProgressImageScaling = layout.scalingRatio;
        mExportProgress.rect = labelRect;

        Background = "Splashes/Ixterex_Splash_BlueBG";
        color = Color.white;

        UButton cancelButton = new UButton(this, "CANCEL");
        // The cancel button takes the slot after the bar's rect and is one button wide.
        Rect minButtonRect = l.NextHorizontal(labelRect);
        minButtonRect.width = l.ButtonWidth;
        cancelButton.rect = minButtonRect;
        cancelButton.OnClick += OnCancelPressed;
    }

    public string Message {
        get { return mExportMessage.Text; }
        set { mExportMessage.Text = value; }
    }

    public float Progress {
        get { return mExportProgress.Percentage; }
        set { mExportProgress.Percentage = value; }
    }

    public void OnProgress(int percent)
    {
        UnityGate.DebugLog("Updating Progress!" + percent);
        mExportProgress.Percentage = percent;
    }

    void OnCancelPressed()
    {
        // With no subscriber the click does nothing.
        if (OnCancel != null) {
            OnCancel();
        }
    }
}
