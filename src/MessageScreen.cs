using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Main message screen. It switches between a voice-recording panel and a typed-text panel, and it
/// runs the timed recording that ends on the analysis screen.
/// </summary>
public class MessageScreen : GiraffeMainAppScreen
{
	// If the user goes back one screen (from Message to Mood for instance), the title label will
	// automatically change to "USE AN EXPRESSION TO MAKE YOUR GAMI MOVE AND TO GIVE THEM EMOTION".
	// We set this member to "CREATE A MESSAGE" to override that standard title label.
	private string DefaultMessage = "CREATE A MESSAGE";

    #region Fields

	// One recording at a maximum lasts for MaxRecordTime seconds
	// This value can be extended by the user if he owns the "Extended Gami Pack".
	private float MaxRecordTime = DEFAULT_RECORD_TIME;
	/// <summary>
	/// Recording length without the Extended Gami Pack. MaxRecordTime starts at this value.
	/// </summary>
	private const int DEFAULT_RECORD_TIME = 30;
	/// <summary>
	/// Recording length once the user is entitled to FEATURE_LONGER_GAMI. CheckExtendedGamiPack
	/// copies it into MaxRecordTime.
	/// </summary>
	private const int EXTENDED_RECORD_TIME = 90;

	// Buttons for recording and sentence settings
    private UButton mRecordButton;
    private UButton mStopRecordButton;
    private UButton mPlayVoicePreviewButton;
    private UButton mStopVoicePreviewButton;
    private UButton mPlayTextPreviewButton;
    private UButton mStopTextPreviewButton;
    private UButton mEditTextButton;
    private UButton mTextPanelButton;

    private AnalyzingVoiceRecordingScreen mAnalyzingVoiceRecordingScreen;

    /// <summary>
    /// Pending automatic stop for the current recording. It is non-null only between
    /// TalkButtonClicked and StopRecording.
    /// </summary>
    private DelayedCall mStopRecordCall;
    private VoiceDetailPanel mVoiceDetailPanel;
    private TextDetailPanel mTextDetailPanel;
    private BackToDefaultFingerController fingerControl;

	protected TimerLabel mChronoLabel;

	// if we go back from Voice or Sentences panel to mood, come back to here when
	// the user taps the panel again.
    private System.Action mOpenLastPanel;
    
    #endregion

    #region Constructors
    public MessageScreen(UWidget parent, LayoutMargins layout, GiraffeAppState appState)
        : base(parent, layout, appState, Orientation.Vertical)
    {
	    fingerControl = new BackToDefaultFingerController(this,appState);
	    // The same controller is kept in fingerControl so that StopRecording can restore it after
	    // a recording clears mFingerController.
	    mFingerController = fingerControl;
        this.name = "message";
	    SetSidePanelWidth(1);

	    //
        // Buttons on the left
        //
        Rect rect = layout.TopLeftButtonRect();

        UButton menubutton = null;

		// First button in the left panel:
		// When clicked, flip to the tab with Voice option
        menubutton = new UButton(this, "VOICE");
        menubutton.OnClick += VoiceButtonClicked;
        menubutton.rect = rect;
        menubutton.name = "voice";
		// Greyout the button if the app has no microphone access
        if (UnityGate.HasMicrophone()==false)
        {
            menubutton.Enabled = false;
        }

		// Second button in the left panel.
		// Do the same for Sentences, à la iOS.
        rect = layout.NextVertical(rect);
        mTextPanelButton = menubutton = new UButton(this, "TEXT");
        menubutton.rect = rect;
        menubutton.OnClick += TextButtonClicked;
        menubutton.name = "text";

		// let's rock in the right panel
        Rect rightSide = this.rect;
	    // Sets the activated position of both panels one full screen width to the left of this
	    // screen.
	    rightSide.x = -this.rect.width;
	    rightSide.y = 0;

	    //
        // Activated Panels
        //
	    mVoiceDetailPanel = new VoiceDetailPanel(this, appState);
	    mVoiceDetailPanel.ActivatedRect = rightSide;
		
	    // Both panels must be built before the store checks below. CheckTTSButton uses
	    // mEditTextButton, created by TextDetailPanel, and CheckExtendedGamiPack uses
	    // mChronoLabel, created by VoiceDetailPanel.
	    mTextDetailPanel  = new TextDetailPanel (this,appState,this.rect);
	    mTextDetailPanel.ActivatedRect = rightSide;

        // 
        // Sentences are a locked feature (DLC #2)
        // The panel must be updated according to purchase status
        //

	    Store.StoreInitialized += OnStoreInitialized;

	    // Handles a store that finished initializing before this screen subscribed. Otherwise
	    // OnStoreInitialized does the same checks later.
	    if (Store.IsInitialized)
	    {
	        CheckTTSButton(null);
	        CheckExtendedGamiPack(null);
	    }

        //
        // Refresh feature locks on premium pack purchases 
        //

		// Sentences Pack
        Store.PackUnlocked += CheckTTSButton;

		// Extended Gamis Pack
        Store.PackUnlocked += CheckExtendedGamiPack;

			
		// Create the screen that will appear when the user has finished creating a Voice Gami.
        mAnalyzingVoiceRecordingScreen = new AnalyzingVoiceRecordingScreen(parent, layout, appState);
        // The analysis screen is registered here so that StopRecording can switch to it with
        // SetActiveScreen.
        appState.AddScreen(mAnalyzingVoiceRecordingScreen);
		
	    this.ActivationEvent += OnActivate;
	    this.DeactivationEvent += OnDeactivate;
		
        // this screen will be hidden at first
	    UWidget titleBox = CreateTitleBox(DefaultMessage);
        // A zero animation time makes the title appear without a transition.
        titleBox.AnimationTime = 0;

        // smart button icons 
        AutoLoadButtonsIcons();
    }

    void OnStoreInitialized()
    {
        CheckTTSButton(null);
        CheckExtendedGamiPack(null);
    }

    /// <summary>
    /// A null packId forces a re-check whatever was bought. PackUnlocked passes the unlocked pack's
    /// id, so other packs are ignored.
    /// </summary>
    void CheckTTSButton(string packId = null)
    {
        if (packId == null || packId == Store.TTS_PACK)
        {
            if (mAppState.IsEntitledTo(Store.FEATURE_TTS))
            {
                mEditTextButton.RemoveBadgeLayer();
            }
            else
            {
                mEditTextButton.AddBadgeLayer("UI/locked");
            }
        }
    }

    /// <summary>
    /// Only ever raises the limit: nothing here lowers MaxRecordTime if the entitlement is missing.
    /// </summary>
    void CheckExtendedGamiPack(string packId = null)
    {
        if (packId == null || packId == Store.EXTENDED_GAMI_PACK)
        {
            if (mAppState.IsEntitledTo(Store.FEATURE_LONGER_GAMI))
            {
                // If the user buys the Extended Gami Pack, they will now be able
                // to record for 90 seconds.
                MaxRecordTime = EXTENDED_RECORD_TIME;
                // Applies to the next recording only. A DelayedCall that is already running keeps
                // the duration it was created with, for example 30 seconds.
                mChronoLabel.CountDownStartTime = MaxRecordTime;
                mChronoLabel.ResetDisplay();
                // The purchase button is hidden once the pack is owned. It stays visible when the
                // entitlement is missing.
                mVoiceDetailPanel.ShowProGamiButton(false);
            }
        }

    }

    #endregion

    /// <summary>
    /// Panels are closed instantly and then one is reopened, so the screen never shows both panels
    /// at once.
    /// </summary>
    private void OnActivate()
    {
        mVoiceDetailPanel.DeactivateImmediate();
        mTextDetailPanel.DeactivateImmediate();
        mTextDetailPanel.RefreshVoiceList();

        // Preview is only offered when the story controller reports that a recording exists.
        if(GiraffeStoryController.Instance.RecordingActivated() == true){
            mPlayVoicePreviewButton.Enabled = true;
        } else {
            mPlayVoicePreviewButton.Enabled = false;
        }

        // Reopens whichever panel was last opened. If TTS is no longer usable, it falls back to
        // the voice panel so the text panel is never shown without access.
        if (mOpenLastPanel != null && mAppState.CanUseTTS() == true)
        {
            // !!! Ick! Work around for nav button state change :( !!!
            // The replayed handlers add themselves again, so the list is emptied before they run.
            System.Action openLastPanel = mOpenLastPanel;
            mOpenLastPanel = null;
            openLastPanel();
        }
        else
        {
            VoiceButtonClicked();
        }

        // Handlers are added on activation and removed in OnDeactivate, so they don't pile up
        // across visits.
        mAppState.GetStoryController().OnStoryStarted += ShowStopPreview;
        mAppState.GetStoryController().OnStoryFinished += ShowPlayPreview;
        // Sets the preview buttons from the current playback state, because a story may already be
        // playing when the screen opens.
        if (mAppState.GetStoryController().StoryIsPlaying())
        {
            ShowStopPreview();
        }
        else
        {
            ShowPlayPreview();
        }
    }

    private void OnDeactivate()
    {
        // Leaving the screen while recording ends the recording. That also switches to the
        // analysis screen.
        StopRecording();
        mAppState.GetStoryController().OnStoryStarted -= ShowStopPreview;
        mAppState.GetStoryController().OnStoryFinished -= ShowPlayPreview;
    }

    //
    // Voice/Sentences detail panels
    //

    private void VoiceButtonClicked()
    {
        // Acts as a toggle: a second tap closes the voice panel and removes it from
        // mOpenLastPanel.
        if (mVoiceDetailPanel.Activated)
        {
            mVoiceDetailPanel.Deactivate();

            DisplayTitleMessage(DefaultMessage, 0f);

            ToggleButton("--");

            mOpenLastPanel -= VoiceButtonClicked;
        }
        else
        {
            // The text panel is closed first so that only one panel is active.
            mTextDetailPanel.Deactivate();
            mVoiceDetailPanel.Activate();

            DisplayTitleMessage("RECORD YOUR VOICE", 0f);

            ToggleButton("voice");

            mOpenLastPanel += VoiceButtonClicked;
        }
    }

    

    private void TextButtonClicked()
    {
        if (mTextDetailPanel.Activated)
        {
            mTextDetailPanel.Deactivate();
            DisplayTitleMessage(DefaultMessage, 0f);

            ToggleButton("--");

		    // Removes the handler so OnActivate won't reopen this panel.
		    mOpenLastPanel -= TextButtonClicked;
        }
        else if (mAppState.CanUseTTS() == true)
        {
            mVoiceDetailPanel.Deactivate();
            mTextDetailPanel.Activate();

            DisplayTitleMessage("TYPE A MESSAGE", 0f);

            ToggleButton("text");

            mOpenLastPanel += TextButtonClicked;
        }
        else 
        {
            UnityGate.AlertMessage(mAppState.GetTTSStatusMessage());
        }
    }
    
    //
    // Recording Methods
    //

    private void TalkButtonClicked()
    {
        // The record button's visibility doubles as the "not recording" state. A tap while
        // recording does nothing.
        if (mRecordButton.Visible)
        {
            // Any playing story is stopped before the microphone starts.
            mAppState.GetStoryController().StopStory();
            UnityGate.StartRecordVoice();
            // No finger controller while recording. StopRecording puts fingerControl back.
            mFingerController = null;
            mStopRecordButton.Visible = true;
            mRecordButton.Visible = false;
            mPlayVoicePreviewButton.Visible = false;
            mStopVoicePreviewButton.Visible = false;
            GiraffeStoryController.Instance.ActivateRecording();

            // Ends the recording automatically after MaxRecordTime seconds, either 30 or 90.
            mStopRecordCall = new DelayedCall(MaxRecordTime, StopRecordingAtMaxRecordingLength);
			
            // During recording the chrono counts down from CountDownStartTime.
            mChronoLabel.CountDown = true;
            mChronoLabel.Start ();
        }
    }

	public void reset()
	{
		mChronoLabel.ResetDisplay ();
	}

	/// <summary>
	/// Swaps the voice and text preview buttons to their stop versions and hides record while a
	/// story plays.
	/// </summary>
	public void ShowStopPreview()
	{
		mPlayVoicePreviewButton.Visible = false;
		mPlayTextPreviewButton.Visible = false;
		mRecordButton.Visible = false;
		mStopVoicePreviewButton.Visible = true;
		mStopTextPreviewButton.Visible = true;
	}
	
	public void ShowPlayPreview()
	{
		mPlayVoicePreviewButton.Visible = true;
		mPlayTextPreviewButton.Visible = true;
		mRecordButton.Visible = true;
		mStopVoicePreviewButton.Visible = false;
		mStopTextPreviewButton.Visible = false;
	}

	/// <summary>
	/// Timer callback. The chrono display is reset here only, so a manual stop leaves the elapsed
	/// time shown.
	/// </summary>
	private void StopRecordingAtMaxRecordingLength()
	{
		StopRecording();
		mChronoLabel.ResetDisplay();
	}

    private void StopRecording()
    {
        // Does the stop work only while a recording is running. Preview taps and deactivation
        // therefore pass through without switching screens.
        if (mStopRecordButton.Visible)
        {
            mFingerController = fingerControl;
            mAppState.SetActiveScreen(mAnalyzingVoiceRecordingScreen);

            // Cancels the automatic stop so it can't fire after a manual stop and trigger a second
            // StopRecording.
            if (mStopRecordCall != null)
            {
                mStopRecordCall.Cancel();
                mStopRecordCall = null;
            }
            mChronoLabel.Stop ();
            mChronoLabel.CountDown = false;
            UnityGate.StopRecordVoice();
            mStopRecordButton.Visible = false;
            mRecordButton.Visible = true;
            GiraffeStoryController.Instance.ActivateRecording();
        }
        // Outside the guard, so the voice preview button is always shown after any call.
        mPlayVoicePreviewButton.Visible = true;
    }

    public void VoiceRecordingFailed()
    {
        UnityGate.ErrorLog("made it into MessageScreen VoiceRecordingFailed, fatal ????");
    }

	/// <summary>
	/// Closes an open panel and reports the back press as handled. It returns false when no panel
	/// is open, so the caller handles the press.
	/// </summary>
	public override bool PerformBackAction()
	{
		if(mVoiceDetailPanel.Activated)
		{
			mVoiceDetailPanel.Deactivate();
			return true;
		}
		if(mTextDetailPanel.Activated)
		{
			mTextDetailPanel.Deactivate();
			return true;
		}
		return false;
	}

    #region Sub screens

    /// <summary>
    /// Voice panel. It creates the voice preview, record and stop buttons plus the chrono, and
    /// stores them on the parent screen.
    /// </summary>
    private class VoiceDetailPanel : UDrawerPanel
    {
	    private MessageScreen mParentScreen;

		private GiraffeAppState mAppState;
		private UButton mLongerGamiButton;


        public VoiceDetailPanel(MessageScreen parent, GiraffeAppState appState)
            : base(parent)
        {
            mParentScreen = parent;
		    mAppState = appState;

        // buttons content

        Rect rect = Layout.TopLeftButtonRect();
	
        UButton menubutton = null;
        // play pane!

        mParentScreen.mPlayVoicePreviewButton = menubutton = new UButton(this, "PREVIEW");
        menubutton.rect = rect;
		// Handlers run in the order added, so a recording in progress is stopped before playback
		// begins.
		menubutton.OnClick += mParentScreen.StopRecording;
        menubutton.OnClick += appState.PlayStory;
        menubutton.name = "play";

		mParentScreen.mStopVoicePreviewButton = menubutton = new UButton(this, "STOP PREVIEW");
        // Play and stop preview share one rect. Only one of the two is visible at a time.
        menubutton.rect = mParentScreen.mPlayVoicePreviewButton.rect;
        menubutton.OnClick += appState.StopStory;
        menubutton.OnClick += mParentScreen.ShowPlayPreview;
        menubutton.name = "stop";

        mParentScreen.mStopVoicePreviewButton.Visible = false;

        // record pane!

        rect = Layout.NextVertical(rect);

        mParentScreen.mRecordButton = menubutton = new UButton(this, "RECORD");
        menubutton.OnClick += mParentScreen.TalkButtonClicked;
        menubutton.rect = rect;
        menubutton.name = "record";

        mParentScreen.mStopRecordButton = menubutton = new UButton(this, "STOP");
        menubutton.OnClick += mParentScreen.StopRecording;
        // Stop replaces record in the same spot while recording.
        menubutton.rect = mParentScreen.mRecordButton.rect;
        menubutton.name = "stop";

		mParentScreen.mStopRecordButton.Visible = false;
            

		// Add a chrono

		// a little divider first
		rect = Layout.AddDivider(this,menubutton.rect);
		// The chrono box is three quarters of the divider-returned height.
		rect.height *= .75f;

		// We put the chrono in a div.
		// We do that because the mButton component borders look a little bit wird
		// when they are the same height.
		// Therefore, the chrono is contained in a UBox the same height as any other buttons
		// Then we introduce an outer margin of Layout.HorizontalMargin, to have the timer label 
		// be the the same size as the other two.
		// We don't want to use a different Layout for this
		UBox div = new UBox(this);//a PlaneSquared of a timer box


		div.rect = rect;
		// create the Chronometer
		mParentScreen.mChronoLabel = new TimerLabel(div);

		// passing the div rect to the chrono in positionned at 0,0
		Rect dRect = div.rect.Copy();
		// Insets the label by HorizontalSpacing on every side. For example, a 200×60 div with
		// spacing 10 gives x=10, y=10 and a size of 180×40.
		dRect.x = Layout.HorizontalSpacing;
		dRect.width -= Layout.HorizontalSpacing*2;
		dRect.y = Layout.HorizontalSpacing;
		dRect.height -= Layout.HorizontalSpacing*2;
		mParentScreen.mChronoLabel.rect = dRect;


		// if extended gami video has already been purchased, the button to purchase it videos should not appear
		// who knows??? well, we do. The MessageScreen must respond to the ExtendedGamiVideo purchase event

		// a little divider first
		rect = Layout.AddDivider(this,rect);
		// The purchase button gets the full button height, unlike the shortened chrono row.
		rect.height = Layout.ButtonHeight;
		
		// button to extend the length of the gami video
		mLongerGamiButton = menubutton = new UButton(this, "90-SECOND GAMI");
		menubutton.Style = GetSkin().customStyles[5];
		menubutton.OnClick += LongerGamiButtonClicked;
		menubutton.rect = rect;
		// puts the lock Icon on top of the button, to reinfore the fact that this button is for pro user.
		menubutton.AddBadgeLayer("ui/locked");
		menubutton.name = "extend";

		mParentScreen.mChronoLabel.CountDown = true;
		// Starts at the base limit. CheckExtendedGamiPack raises it later if the pack is owned.
		mParentScreen.mChronoLabel.CountDownStartTime = mParentScreen.MaxRecordTime;
		mParentScreen.mChronoLabel.ResetDisplay();
		// binds chrono drawing start to start of story!
		mAppState.GetStoryController().OnStoryStarted += mParentScreen.mChronoLabel.Start;
		mAppState.GetStoryController().OnStoryFinished += mParentScreen.mChronoLabel.Stop;
        mAppState.GetStoryController().OnStoryStopped += mParentScreen.mChronoLabel.Stop;

        }


		/// called to hide the button 'Get Longer Gami Pack' if the DLC has been already purchased
		public void ShowProGamiButton(bool show)
		{
			if( show == true )
			{
				mLongerGamiButton.Show();
			}
			else
			{
				mLongerGamiButton.Hide();
			}
		}


		private void LongerGamiButtonClicked()
		{
			UnityGate.PromptPurchaseProduct(Store.EXTENDED_GAMI_PACK);
		}

    }


    /// <summary>
    /// Text panel. It holds the text preview buttons, the locked TYPE button and the voice
    /// selection list.
    /// </summary>
    private class TextDetailPanel : UDrawerPanel
    {
 	    private GiraffeAppState mAppState;
	    private MessageScreen mParentScreen;
	    private VoiceSelectionWidget mVoiceSelection;

        public TextDetailPanel(MessageScreen parent, GiraffeAppState appstate, Rect rect)
            : base(parent)
        {
	        mParentScreen = parent;
		    mAppState = appstate;

            Rect newRect = Layout.TopLeftButtonRect();

            UButton menuButton = null;

            // Play pane

            mParentScreen.mPlayTextPreviewButton = menuButton = new UButton(this, "PREVIEW");
            menuButton.rect = newRect;
			menuButton.OnClick += mParentScreen.StopRecording;
            menuButton.OnClick += mAppState.PlayStory;
            menuButton.name = "play";

            mParentScreen.mStopTextPreviewButton = menuButton = new UButton(this, "STOP PREVIEW");
            menuButton.rect = mParentScreen.mPlayTextPreviewButton.rect;
            menuButton.OnClick += mAppState.StopStory;
            menuButton.OnClick += mParentScreen.ShowPlayPreview;
            menuButton.name = "stop";

            mParentScreen.mStopTextPreviewButton.Visible = false;


            // Enter text pane
            newRect = Layout.NextVertical(newRect);

            mParentScreen.mEditTextButton = menuButton = new UButton(this, "TYPE");
            menuButton.OnClick += ABCButtonClicked;
            menuButton.rect = newRect;
            menuButton.name = "abc";
            // Locked by default. CheckTTSButton removes the badge once the user is entitled.
            menuButton.AddBadgeLayer("UI/locked");

            newRect = Layout.AddDivider(this, newRect);

            // The voice list fills the rest of the panel height below the divider.
            Rect voiceRect = new Rect(0, newRect.y,
                                      rect.width, rect.height - newRect.y);

            // Voice selection pane
            CreateVoiceSelection(voiceRect);
        }

        private void ABCButtonClicked()
        {
            // Entitlement is checked again on each tap, so the button works as soon as a purchase
            // completes.
            if (mParentScreen.mAppState.IsEntitledTo(Store.FEATURE_TTS))
            {
                mParentScreen.mAppState.PushKeyboardScreen();
            }
            else
            {
                UnityGate.PromptPurchaseProduct(Store.TTS_PACK);
            }
        }

        private void CreateVoiceSelection(Rect sizeRect)
        {
            mVoiceSelection = new VoiceSelectionWidget(this, mAppState, sizeRect);

            // Update the View when the panel is activated
            mParentScreen.ActivationEvent += mVoiceSelection.Update;
        }

        public void RefreshVoiceList()
        {
            mVoiceSelection.Refresh();
            mVoiceSelection.Update();
        }
    }


#endregion
}

/// <summary>
/// The analyzing voice recording screen.
/// </summary>
class AnalyzingVoiceRecordingScreen : GiraffeMainAppScreen
{


    //
    // Constructors
    // 

    public AnalyzingVoiceRecordingScreen(UWidget parent, LayoutMargins layout, GiraffeAppState isc)
        : base(parent, layout, isc)
    {
        // Title
        UBoxLabel titleBox = CreateTitleBox("ANALYZING YOUR VOICE...");

        // disable toolbar
        ActivationEvent += isc.HideToolBar;
        // The toolbar is hidden while analyzing and shown again on deactivation.
        ActivationEvent += OnActivation;
        DeactivationEvent += isc.ShowToolBar;
        DeactivationEvent += OnDeactivation;
        

        // the animation beside the Title doesn't matching the height of the letters in the font ... :(

        ULabel l = new ULabel(this);

        Rect r = layout.NextHorizontal(titleBox.rect);
        r.width = layout.ButtonWidth;
        l.rect = r;

        Rect r2 = titleBox.rect;
        // Widens the title so that it also covers the animation label placed to its right.
        r2.width += r.width + layout.HorizontalSpacing;
        titleBox.rect = r2;



        ULabelAnimator anim = new ULabelAnimator(l);
        anim.FrameRate = 15f;
        anim.LoadTextures("Loading/Loading");
        anim.StartAnimation();

		// No background, or it would garble the animation of the screen behind
		Background = string.Empty;
		

    }

    void OnActivation()
    {
        // Disables every button under the top window while analysis runs. OnDeactivation
        // re-enables them.
        UWidget.SetSubButtonsEnabled(mAppState.TopWindow(), false);
    }

    void OnDeactivation()
    {
        UWidget.SetSubButtonsEnabled(mAppState.TopWindow(), true);
    }
}
