/*
 * Builds the save-and-share screen: a preview button that swaps places with a stop button, a save
 * button and two share buttons, set under two labelled sections. Saving and both kinds of sharing
 * go through one VideoExportQueue, which also signals when a video copy finishes so the title can
 * report it. The save and share buttons start disabled. They are enabled only when the story is
 * ready, either through the OnStoryReady event or because the story is already Finished, Running
 * or Ready when the screen activates. Story handlers are attached on activation and detached on
 * deactivation, which also disables the buttons again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShareScreen : GiraffeMainAppScreen
{
    private UScrollArea mScrollArea;
    private Rect mDivider;
    private UButton mPlayPreviewButton;
    private UButton mStopPreviewButton;
    private UButton mSaveButton;
    private UButton mShareLinkButton;
    private UButton mShareVideoButton;
    private VideoExportQueue  mVideoExportQueue;

    public ShareScreen(UWidget parent, LayoutMargins layout, GiraffeAppState appState)
        : base(parent, layout, appState)
    {
        this.name = "share";
        mFingerController = new BackToDefaultFingerController(this, appState);
        mVideoExportQueue = new VideoExportQueue(appState);

        Rect buttonRect = layout.TopLeftButtonRect();

        Rect singleRow = layout.GetWideButtonRect(buttonRect);
        ULabel label = new ULabel(this, "SAVE GAMI");
        Rect labelSize = layout.GetWideButtonRect(singleRow);
        // A section label is a third of a wide button's height, and the buttons below move down by
        // that height plus vertical spacing. For example, with a height of 60 the label is 20 high
        // and the row moves down 20 plus VerticalSpacing.
        labelSize.height = labelSize.height / 3.0f;
        label.rect = labelSize;        
        buttonRect.y = buttonRect.y + labelSize.height + layout.VerticalSpacing;

        UButton menubutton = new UButton(this, "PREVIEW");
        menubutton.OnClick += appState.PlayStory;
        menubutton.name = "play";
        menubutton.rect = buttonRect;
        mPlayPreviewButton = menubutton;

		// Switch color of the button when Video is playing
        menubutton = new UButton(this, "STOP");
        // The stop button uses the same rect as the preview button, and only one of the two is
        // visible at a time. Clicking stop restores the preview button at once instead of waiting
        // for a story event.
        menubutton.OnClick += appState.StopStory;
        menubutton.OnClick += ShowPlayPreview;
        menubutton.name = "stop";
        menubutton.rect = buttonRect;
        mStopPreviewButton = menubutton;

        menubutton = new UButton(this, "SAVE");
        menubutton.OnClick += SaveButtonClicked;
        menubutton.name = "save";
        menubutton.rect = layout.NextHorizontal(buttonRect);
        mSaveButton = menubutton;

	    Store.StoreInitialized += OnStoreInitialized;

	    if (Store.IsInitialized)
	        CheckSaveButton(null);

        Store.PackUnlocked += CheckSaveButton;

		// Share section
		buttonRect = layout.AddDivider (this,buttonRect);
        label = new ULabel(this, "SHARE GAMI");
        labelSize = layout.GetWideButtonRect(buttonRect);
        labelSize.height = labelSize.height / 3.0f;
        label.rect = labelSize;      
        buttonRect.y = buttonRect.y + labelSize.height + layout.VerticalSpacing;

        menubutton = new UButton(this, null, "SHARE LINK");
        menubutton.OnClick += LinkShareButtonClicked;
        menubutton.name = "link";
        menubutton.rect = buttonRect;
        mShareLinkButton = menubutton;
        
        buttonRect = layout.NextHorizontal(buttonRect);
        menubutton = new UButton(this, null, "SHARE VIDEO");
        // The video share button calls the export queue directly, while the link button first goes
        // through LinkShareButtonClicked for its permission check.
        menubutton.OnClick += mVideoExportQueue.NativeVideoShare;
        menubutton.name = "video";
        menubutton.rect = buttonRect;
        mShareVideoButton = menubutton;


        mVideoExportQueue.OnVideoCopyDone += OnVideoCopyCompleted;
        CreateTitleBox("SHARE YOUR GAMI");

        ActivationEvent += OnActivate;
        DeactivationEvent += OnDeactivate;

        AutoLoadButtonsIcons();
        DisableButtons();
    }

    void OnStoreInitialized()
	{
    }

    void CheckSaveButton(string packId = null)
	{
    }

    private void LinkShareButtonClicked()
    {        
        if (mAppState.CanShareLinks() == true)
        {
            // Only a sender named "link" starts a link share, so this handler does nothing for any
            // other button wired to it.
            string type = UWidget.sender().name;
            if (type == "link")
            {
                mVideoExportQueue.NativeLinkShare();
            }
        }
        else
        {
            UnityGate.AlertMessage(mAppState.GetLinkShareStatusMessage());
        }
    }
    
    private void SaveButtonClicked()
    {
        mVideoExportQueue.ExportVideo();

    }

    private void OnActivate()
    {
        mAppState.GetStoryController().OnStoryStarted += ShowStopPreview;
        mAppState.GetStoryController().OnStoryFinished += ShowPlayPreview;
        mAppState.GetStoryController().OnStoryReady += EnableButtons;

        // Handlers are attached before the current state is read, so a story that starts or
        // finishes after this point still swaps the preview and stop buttons.
        if (mAppState.GetStoryController().StoryIsPlaying())
        {
            ShowStopPreview();
        }
        else
        {
            ShowPlayPreview();
        }

        // OnStoryReady only covers readiness that happens after activation. A story that is
        // already Finished, Running or Ready enables the buttons here instead.
        if (new List<Story.State>(new Story.State[] 
			{ Story.State.Finished, 
				Story.State.Running,
				Story.State.Ready }).Contains(mAppState.GetStoryController().GetStory().CurrentState))
        {
            EnableButtons();
        }
    }

    private void OnDeactivate()
    {
        mAppState.GetStoryController().OnStoryStarted -= ShowStopPreview;
        mAppState.GetStoryController().OnStoryFinished -= ShowPlayPreview;
        mAppState.GetStoryController().OnStoryReady -= EnableButtons;
        // After leaving, the buttons stay disabled until the next activation passes the readiness
        // check again.
        DisableButtons();
    }

    private void OnVideoCopyCompleted()
    {
        // Called through the export queue's OnVideoCopyDone event after a save.
        DisplayTitleMessage("GAMI SAVED TO\nPHOTO ALBUM", 3);
    }
    
    public void EnableButtons()
    {
        mSaveButton.Enabled = true;
        mShareLinkButton.Enabled = true;
        mShareVideoButton.Enabled = true;
    }
    
    public void DisableButtons()
    {
        mSaveButton.Enabled = false;
		
        mShareLinkButton.Enabled = false;
        mShareVideoButton.Enabled = false;

    }

    public void ShowStopPreview()
    {
        mPlayPreviewButton.Visible = false;
        mStopPreviewButton.Visible = true;
    }
    
    public void ShowPlayPreview()
    {
        mPlayPreviewButton.Visible = true;
        mStopPreviewButton.Visible = false;
    }

    public void OnExportCancelRequest()
    {
        mVideoExportQueue.OnExportCancelRequest();
    }

    public void ResumeVideoExportQueue()
    {
        mVideoExportQueue.ResumeEvent();
    }
}
