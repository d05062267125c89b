using UnityEngine;

/// Main UI screen for the apps welcome page.
public class HomeScreen : GiraffeScreen
{
    private GiraffeHomeAppState mAppState;
    private ULabel mVersionLabel;
    private bool buttonDisabled = false;

    public HomeScreen(UWidget parent, LayoutMargins margins, GiraffeHomeAppState isc) : base(parent, margins, isc, UWidget.Orientation.Vertical)
    {
        // The screen and its ActivatedRect both cover the whole display, and the background image
        // reuses the same rect.
        UnityEngine.Rect r = new UnityEngine.Rect(0, 0, ScreenHelper.Width(), ScreenHelper.Height());
        rect = r;
        mAppState = isc;
        name = "home";
        ActivatedRect = rect;
        AnimationTime = 0f;

        UImageWidget bg = new UImageWidget(this, ResourceLocator.FindResource<Texture2D>("Splashes/striped-bg-bar"));
        bg.rect = r;

        mVersionLabel = new ULabel(this, UnityGate.GetBuildNumber());
        mVersionLabel.Style = GetSkin().customStyles[0];
        // The label starts at the top right with button width, then FitSizeToText resizes it to
        // the build string, so x is recomputed to keep its right edge flush with the screen; e.g.
        // width 1000 and a fitted width of 120 give x = 880.
        mVersionLabel.rect = new UnityEngine.Rect(rect.width - layout.ButtonWidth, 0, layout.ButtonWidth, layout.LabelHeight());
        mVersionLabel.FitSizeToText(true);
        UAbstractButton button;
        UnityEngine.Rect r2 = mVersionLabel.rect;
        r2.x = rect.width - r2.width;
        mVersionLabel.rect = r2;
        mVersionLabel.Visible = false;

        // This button has no text and takes the label's final rect, so tapping that corner toggles
        // the label even while the label is hidden.
        UButton showVersionButton = new UButton(this, "");
        showVersionButton.Style = GetSkin().customStyles[1];
        showVersionButton.OnClick += ToggleDisplayBuildNumber;
        showVersionButton.rect = r2;

        UnityEngine.Rect r3 = layout.GetWideButtonRect(layout.TopLeftButtonRect());
        ULabel copyrightLabel = new ULabel(this, mAppState.CopyrightNotice);
        r3.height = layout.LabelHeight();
        r3.x = 0;
        r3.width = rect.width;
        r3.y = rect.height - r3.height;
        copyrightLabel.rect = r3;
        copyrightLabel.Style = GetSkin().customStyles[1];

        int legalButtonCount = 5;
        button = new UButton (this, "TERMS");
        button.Style = GetSkin().customStyles[1];
        button.OnClick += DisplayTermsOfService;
        r3.height = layout.ButtonHeight;
        r3.y -= (r3.height/2f + 2*layout.VerticalSpacing);
        r3.x = layout.HorizontalMargin;
        // Splits the width between the margins into five equal buttons with four gaps; e.g. width
        // 1000, margin 20 and spacing 10 give (1000 - 40 - 40) / 5 = 184.
        r3.width = (rect.width - 2* layout.HorizontalMargin - (legalButtonCount-1)*layout.HorizontalSpacing)/legalButtonCount;
        button.rect = r3;

        button = new UButton (this, "PRIVACY");
        button.OnClick += DisplayPrivacyPolicy;
        button.Style = GetSkin().customStyles[1];
        r3 = layout.NextHorizontal(r3);
        button.rect = r3;

        button = new UButton (this, "COPYRIGHT");
        button.OnClick += DisplayCopyrightPolicy;
        button.Style = GetSkin().customStyles[1];
        r3 =layout.NextHorizontal(r3);
        button.rect = r3;

        button = new UButton (this, "CONTACT");
        button.OnClick += DisplayContactUS;
        button.Style = GetSkin().customStyles[1];
        r3 =layout.NextHorizontal(r3);
        button.rect = r3;

        button = new UButton(this, "RESTORE");
        button.OnClick += DisplayRestorePurchases;
        button.Style = GetSkin().customStyles[1];
        r3 = layout.NextHorizontal(r3);
        button.rect = r3;
        // The top of the button row is the anchor for everything placed above it.
        float buttonY = r3.y;

        UnityEngine.Rect r_share = layout.TopLeftButtonRect();
        r_share.width *= 1.5f;
        r_share.height *= 1.5f;
        // The share pin is 1.5 times the standard top-left button and sits with its bottom edge on
        // the row's top.
        r_share.y = buttonY - r_share.height;

        button = new USkinLessButton (this, "SHARE OUR APP");
        button.OnClick += DisplayShareAppPage;
        button.name = "share-pin";
        button.rect = r_share;

        button = new USkinLessButton(this, "RATE THIS APP");
        button.OnClick += DisplayRateAppPage;
        button.name = "rate-pin";
        // The rate pin reuses the share pin's size and y and is mirrored against the right margin.
        r_share.x = rect.width - r_share.width - layout.HorizontalMargin;
        button.rect = r_share;

        // This is the gap between the screen's middle and the top of the button row.
        float topHint = buttonY - rect.height/2f;


        //create and howto buttons

        UnityEngine.Rect r2_1 = layout.GetWideButtonRect(layout.TopLeftButtonRect());
        r2_1.width = 315f;
        r2_1.height = 102f;
        // A fixed 315 by 102 base size is scaled for the device and then centered horizontally.
        r2_1 = layout.ScaleRectangle (r2_1);
        r2_1.x = ((rect.width - r2_1.width)/2f);

        // The bottom of CREATE lands halfway between mid-screen and the row, less a spacing; e.g.
        // height 1000, buttonY 800 and spacing 10 give topHint 300, so the bottom is at 645 and a
        // 100-high button gets y 545.
        float yPos = rect.height/2f + (topHint - layout.VerticalSpacing)/2f - r2_1.height;
        r2_1.y = yPos;
        button = new USkinLessButton (this, "CREATE");
        button.name = "create";
        button.rect = r2_1;
        button.Style = GetSkin().customStyles[2];
        button.OnClick += mAppState.GoToStoryScreen;


        button = new USkinLessButton (this, "HOW TO");
        button.name = "howto";
        button.rect = r2_1 = layout.NextVertical(r2_1);
        button.Style = GetSkin().customStyles[2];
        button.OnClick += mAppState.GoToHelpScreen;

        Texture2D logo = ResourceLocator.FindResource<Texture2D>("Splashes/Ixterex_Logo");
        UImageWidget logoWidget = new UImageWidget(this, logo);
        UnityEngine.Rect logoRect = r2_1;
        // The logo spans from one vertical margin below the top to two margins above CREATE, and
        // its width keeps the texture's aspect ratio.
        logoRect.height = yPos - 3*layout.VerticalMargin;
        logoRect.width = logoRect.height * logo.width/logo.height;
        logoRect.x = (ScreenHelper.Width() - logoRect.width)/2f;
        logoRect.y = layout.VerticalMargin;
        logoWidget.rect = logoRect;
        
        AutoLoadButtonsIcons();
    }

    /// <summary>
    /// While the flag is set, the link handlers ignore clicks. Each call schedules its own
    /// re-enable, so an earlier, shorter delay can clear the flag before a later, longer one ends.
    /// </summary>
    public void DisableButtons(float delay)
    {
        buttonDisabled = true;
        new DelayedCall(delay, ReenableButtons);
    }

    private void ReenableButtons()
    {
        buttonDisabled = false;
    }

    private void DisplayTermsOfService()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowTOS();
    }

    private void DisplayPrivacyPolicy()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowPrivacyPolicy();
    }

    private void DisplayCopyrightPolicy()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowCopyrightPolicy();
    }

    private void DisplayShareAppPage()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowShareAppPage();
    }

    private void DisplayRateAppPage()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowRateAppPage();
    }

    private void DisplayContactUS()
    {
        if (buttonDisabled)
            return;
        UnityGate.ShowContactUs();
    }

    private void DisplayRestorePurchases()
    {
        if (buttonDisabled)
            return;
        // Restoring purchases only proceeds when a connection is reported; otherwise the user gets
        // an alert.
        if (UnityGate.InternetConnectionAvailable())
        { 
            UnityGate.RecoverPurchases();
        } else {
            UnityGate.AlertMessage("No Internet access detected. You need to be online to use this app.");
        }
    }

    private void ToggleDisplayBuildNumber()
    {
        mVersionLabel.Visible = !mVersionLabel.Visible;
    }
}
