/*
 * A side panel for choosing the stage background. It stacks camera, cancel, library and doodle
 * buttons and a list of store packs in a scroll area. Picking a pack opens a drawer that loads the
 * pack's asset bundle and lists its backgrounds; picking one of those hands its id to the texture
 * selector. The fields mPack, mBundle, mOldBundle and mBackgroundItem are shared by every handler.
 * A pack is always deselected before another is selected, and the bundle of the pack left behind
 * is unloaded only after a background from the new bundle is applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundScreen : GiraffeMainAppScreen
{
	private const string PacksLabelName = "packs_label";
	/// <summary>
	/// Marks pack buttons so LoadPacks and DeselectPack can find them among the other children of
	/// the viewport, such as the camera, library and doodle buttons and the label.
	/// </summary>
	private const int PackButtonTag = 333;

	/// <summary>
	/// True while a finger interaction hides the panels, so that ActivateCheck and DeactivateCheck
	/// return early and hiding does not deselect the pack.
	/// </summary>
	private bool mIsTemporarilyHidingUI;

	private ButtonCornerAnim mCaptureButtonAnim;
	private ButtonCornerAnim mCancelCaptureButtonAnim;
	private UButton mCancelCaptureButton;

	private BackgroundController mBackgroundController;

	private TextureSelector mBackgroundTextureSelector;

	private UScrollArea mScrollArea;
	private DetailPanel mBackgroundDetailPanel;

	private DoodleScreen mDoodleScreen;

	private AssetPack mPack;
	private AssetBundle mBundle;
	/// <summary>
	/// Bundle of the pack last deselected. It stays loaded so the background on show stays valid,
	/// and is unloaded in the SelectPackBackground callback once a background from mBundle has been
	/// applied.
	/// </summary>
	private AssetBundle mOldBundle;

	private BackgroundItem mBackgroundItem;

	/// <summary>
	/// Pending ShowSidePanels call. Each finger interaction replaces it, so the panels come back
	/// one second after the last interaction.
	/// </summary>
	private DelayedCall mReactivatePanelCall;

	public BackgroundScreen( UWidget parent, LayoutMargins margins, GiraffeAppState isc ) : base( parent, margins, isc )
	{
		name = "background";

		SetSidePanelWidth( 1 );

		// StoreInitialized handlers take no argument, so the lambda calls LoadPacks with no
		// unlocked pack id; the other two events pass a string straight through.
		Store.StoreInitialized += () => LoadPacks( null );

		Store.PackUnlocked += LoadPacks;
		Store.RecoveredPurchase += LoadPacks;

		mFingerController = new BackgroundFingerController( this, isc );

		// The drawer's activated rect is shifted left by one full width, e.g. a width of 300 gives
		// x = -300, y = 0.
		Rect detailPanelActiveRect = rect;
		detailPanelActiveRect.x = -rect.width;
		detailPanelActiveRect.y = 0;

		mBackgroundDetailPanel = new DetailPanel( this, rect );
		mBackgroundDetailPanel.ActivatedRect = detailPanelActiveRect;

		ActivationEvent += ActivateCheck;

		Rect buttonRect = layout.GetWideButtonRect( layout.TopLeftButtonRect() );
		buttonRect.width = Layout.ButtonWidth;
		buttonRect.height = Layout.ButtonHeight;

		mScrollArea = new UScrollArea( this );
		mScrollArea.rect = new Rect( 0, 0, rect.width, rect.height );

		mBackgroundController = mAppState.GetStage().Background;

		// Take a picture
		if ( mBackgroundController.HasCameraSupport() )
		{
			UButton captureButton = new UButton( mScrollArea.Viewport(), "CAMERA" );
			captureButton.rect = buttonRect;
			captureButton.OnClick += CaptureButtonClicked;
			captureButton.name = "camera";
			captureButton.Tooltip = "Take a picture";

			mCaptureButtonAnim = new ButtonCornerAnim( captureButton, layout );

			// Without a camera the button is still built and laid out, but it is disabled.
			if ( !UnityGate.HasCamera() )
				captureButton.Enabled = false;

			mCancelCaptureButton = new UButton( mScrollArea.Viewport(), "CANCEL" );
			// The cancel button takes the slot below the camera button, which the library button
			// reuses later; it stays hidden until CaptureStarted moves it beside the capture
			// button.
			mCancelCaptureButton.rect = layout.NextVertical( buttonRect );
			mCancelCaptureButton.OnClick += CancelCaptureButtonClicked;
			mCancelCaptureButton.name = "cancel";
			mCancelCaptureButton.Visible = false;

			mCancelCaptureButtonAnim = new ButtonCornerAnim( mCancelCaptureButton, layout );

			mBackgroundController.CaptureStarted += CaptureStarted;
			mBackgroundController.CaptureEnded += CaptureEnded;
		}

		// Browse camera roll
		{
			mBackgroundTextureSelector = mBackgroundController.GetBackgroundTextureSelector();
			if ( mBackgroundTextureSelector != null )
			{
				buttonRect = layout.NextVertical( buttonRect );
				UButton libraryButton = new UButton( mScrollArea.Viewport(), null, "LIBRARY" );
				libraryButton.rect = buttonRect;
				libraryButton.OnClick += LibraryButtonClicked;
				libraryButton.name = "library";
				libraryButton.Tooltip = "Select a picture";

				bool hasDoodleCanvas = ( mBackgroundController.GetBrushCanvas() != null );

				if ( hasDoodleCanvas )
				{
					buttonRect = layout.NextVertical( buttonRect );
					UButton doodleButton = new UButton( mScrollArea.Viewport(), null, "DOODLE" );
					doodleButton.rect = buttonRect;
					doodleButton.OnClick += DoodleButtonClicked;
					doodleButton.name = "doodle";
					doodleButton.Tooltip = "Draw over your background";
				}

				buttonRect = layout.NextVertical( buttonRect );
				Rect labelRect = buttonRect;
				// The label is a quarter of a button high; LoadPacks places the first pack button
				// just below it.
				labelRect.height *= .25f;
				ULabel packsLabel = new ULabel( mScrollArea.Viewport(), "PACKS" );
				packsLabel.rect = labelRect;
				packsLabel.name = PacksLabelName;
			}
		}

		// Create a title box
		CreateTitleBox( "CHANGE THE BACKGROUND" );

		AutoLoadButtonsIcons();

		DeactivationEvent += DeactivateCheck;

		// If the store finished initializing before this screen was built, the StoreInitialized
		// event has already fired, so packs are loaded here directly, once the pack list exists.
		if ( Store.IsInitialized )
			LoadPacks();
	}

	/// <summary>
	/// Rebuilds the pack list from scratch on store init, unlock and recovered purchase, so lock
	/// badges match the store's current state.
	/// </summary>
	private void LoadPacks( string unlockedPack = null )
	{
		// remove the current packs from view
		List< UWidget > packButtons = mScrollArea.Viewport().FindChildrenWithTag( PackButtonTag );
		foreach ( UWidget packButton in packButtons )
			packButton.SetParent( null );

		UWidget packsLabel = FindChild( PacksLabelName );
		Rect labelRect = packsLabel.rect;

		// add a button for each pack
		Rect packRect = layout.GetWideButtonRect( layout.TopLeftButtonRect() );
		packRect.width = Layout.ButtonWidth;
		packRect.height = Layout.ButtonHeight;
		// The first pack sits at the label's bottom plus vertical spacing, e.g. label y 400,
		// height 20, spacing 10 gives 430.
		packRect.y = labelRect.y + labelRect.height + layout.VerticalSpacing;

		List< AssetPack > packs = Store.GetBackgroundPacks();
		foreach ( AssetPack pack in packs )
		{
			var button = AddPackButton( pack, packRect ); 
			// Re-toggles the open pack so a rebuild keeps the selection visible.
			if ( mPack != null && pack == mPack )
				button.Toggled = true;

			packRect = layout.NextVertical( packRect );
		}
	}

	private UButton AddPackButton( AssetPack pack, Rect buttonRect )
	{
		UButton packButton = new UButton( mScrollArea.Viewport(), pack.thumbnail, pack.name.ToUpper() );
		packButton.rect = buttonRect;
		// The name holds the pack id; PackButtonClicked passes button.name to SelectPack.
		packButton.name = pack.id;
		packButton.tag = PackButtonTag;
		packButton.OnClick += PackButtonClicked;

		if ( !pack.isUnlocked )
		{
			packButton.AddBadgeLayer( "UI/locked" );
		}

		return packButton;
	}

	/// <summary>
	/// Clears selection state and the drawer, then checks the pack. It shows a loading label with
	/// an animation below it and starts an AssetLoader; the drawer is filled from the loader's
	/// callbacks.
	/// </summary>
	private void SelectPack( string id )
	{
		mPack = null;
		mBundle = null;
		mBackgroundItem = null;

		// this clears the buttons from the scrollarea's view
		mBackgroundDetailPanel.ScrollArea().Viewport().ClearChildren();

		AssetPack pack = Store.GetPack( id );

		if ( pack == null )
		{
			UnityGate.ErrorLog( "ERROR - failed to find pack with id: " + id );
			DeselectPack();
			return;
		}

		if ( pack.bundles == null )
		{
			UnityGate.ErrorLog( String.Format( "ERROR - pack with id '{0}' does not have any bundles, BAD PACK!", pack.id ) );
			DeselectPack();
			return;
		}

		mPack = pack;

		Dictionary< string, string > bundleDescriptor = null;

		// find the bundle descriptor for the Android platform
		bundleDescriptor = mPack.bundles.Find( b => b[ "platform" ] == "Android" );

		if ( bundleDescriptor == null )
		{
			UnityGate.ErrorLog( "ERROR - failed to find bundle descriptor for platform" );
			return;
		}

		Rect loadingRect = layout.GetWideButtonRect( layout.TopLeftButtonRect() );
		loadingRect.width = layout.ButtonWidth;
		loadingRect.height = layout.LabelHeight();
		ULabel loadingLabel = new ULabel( mBackgroundDetailPanel.ScrollArea().Viewport(), "LOADING" );
		loadingLabel.rect = loadingRect;
		loadingRect.y = loadingRect.y + loadingRect.height;

		// The animated label sits directly below the "LOADING" label, because loadingRect.y was
		// advanced by one label height.
		ULabelAnimator animator = new ULabelAnimator( new ULabel( mBackgroundDetailPanel.ScrollArea().Viewport() ) { rect = loadingRect } );
		animator.FrameRate = 15.0f;
		animator.LoadTextures( "Loading/Loading" );
		animator.StartAnimation();

		AssetLoader loader = AssetLoader.Create( mPack.id );

		loader.AssetsLoaded += ( AssetLoader ldr ) =>
		{
			// A pack left or replaced before its bundle loaded lists nothing.
			if ( mPack != pack )
			{
				ldr.Dispose();
				return;
			}

			// A newly loaded bundle replaces mBundle while the one of the pack left before stays in
			// mOldBundle (DeselectPack), so the background shown stays valid until a background
			// from the new bundle has been applied; reopening that pack takes it back.
			if ( ldr.assetBundle.Bundle != mBundle )
			{
				// Returning to the pack held in mOldBundle reuses that bundle, so mOldBundle is
				// cleared and the bundle is not unloaded later while in use.
				if ( ldr.assetBundle.Bundle == mOldBundle )
					mOldBundle = null;
				mBundle = ldr.assetBundle.Bundle;
			}

			// now add buttons for each background in the pack
			Rect packBackgroundRect = layout.GetWideButtonRect( layout.TopLeftButtonRect() );
			packBackgroundRect.width = Layout.ButtonWidth;
			packBackgroundRect.height = Layout.ButtonHeight;

			// Removes the loading label and animation before the background buttons are added.
			mBackgroundDetailPanel.ScrollArea().Viewport().ClearChildren();

			foreach ( BackgroundItem backgroundItem in mPack.backgrounds )
			{
				AddPackBackgroundButton( backgroundItem, mBundle, packBackgroundRect );
				packBackgroundRect = layout.NextVertical( packBackgroundRect );
			}

			ldr.Dispose();

			// Locked packs still list their backgrounds, then the purchase is prompted.
			if ( !mPack.isUnlocked )
				UnityGate.PromptPurchaseProduct( mPack.id );
		};

		// On failure the drawer is emptied and closed, and the pack button is untoggled through
		// DeselectPack.
		loader.LoadAssetsFailed += ( string message ) =>
		{
			UnityGate.AlertMessage( "The pack failed to load. Please check that you have an active Internet connection and try again." );
			UnityGate.ErrorLog( "ERROR - failed to create bundle from:" + bundleDescriptor[ "url" ] + " - " + message );
			DeselectPack();
			loader.Dispose();

			mBackgroundDetailPanel.ScrollArea().Viewport().ClearChildren();
			mBackgroundDetailPanel.Deactivate();
		};

		loader.Load( mPack.id, "wtfit?" );
	}

	private bool IsPackSelected()
	{
		return mPack != null;
	}

	private void DeselectPack()
	{
		mPack = null;
		// mOldBundle is overwritten only when a bundle was loaded. Deselecting while a load is
		// pending therefore keeps the earlier old bundle.
		if ( mBundle != null )
			mOldBundle = mBundle;
		mBundle = null;

		List< UWidget > packButtons = mScrollArea.Viewport().FindChildrenWithTag( PackButtonTag );

		foreach ( UWidget packButton in packButtons )
		{
			UButton button = packButton as UButton;
			if ( button != null && button.Toggled )
				button.Toggled = false;
		}

		DeselectPackBackground();
	}

	private UButton AddPackBackgroundButton( BackgroundItem backgroundItem, AssetBundle bundle, Rect buttonRect )
	{
		// The thumbnail is cached on the item, loaded once from the bundle as "<id>_thumbnail".
		if ( backgroundItem.thumbnail == null )
			backgroundItem.thumbnail = bundle.Load( backgroundItem.id + "_thumbnail" ) as Texture2D;

		UButton backgroundButton = new UButton( mBackgroundDetailPanel.ScrollArea().Viewport(), backgroundItem.thumbnail, "" );
		backgroundButton.rect = buttonRect;
		backgroundButton.name = backgroundItem.id;
		backgroundButton.Tooltip = backgroundItem.name;
		backgroundButton.OnClick += BackgroundButtonClicked;
		return backgroundButton;
	}

	private void SelectPackBackground( string id )
	{
		mBackgroundItem = null;

		BackgroundItem backgroundItem = mPack.backgrounds.Find( b => b.id == id );

		if ( backgroundItem == null )
		{
			UnityGate.ErrorLog( "ERROR - failed to find background item with id: " + id );
			DeselectPackBackground();
			return;
		}

		mBackgroundItem = backgroundItem;
		BackgroundFingerController controller = mFingerController as BackgroundFingerController;
		var trans = controller.GetTextureTransform();
		// Resets the finger-driven texture transform so the new background starts untransformed.
		trans.ResetTextureTransforms();

		mBackgroundTextureSelector.LoadFromBackgroundID( mBackgroundItem.id, ( bgId, bundle ) =>
		{
			// Runs after the selector loads the background. Only when that came from the current
			// bundle is the previous pack's bundle unloaded.
			if ( bundle == mBundle && mOldBundle != null )
			{
				AssetBundleManager.UnloadAssetBundle( mOldBundle );
				mOldBundle = null;
			}
		});

		mBackgroundController.MakeSureBackgroundIsVanilla();
	}

	private bool IsPackBackgroundSelected()
	{
		return mBackgroundItem != null;
	}

	private void DeselectPackBackground()
	{
		mBackgroundItem = null;

		List< UWidget > packBgButtons = mBackgroundDetailPanel.ScrollArea().Viewport().Children();

		foreach ( UWidget packBgButton in packBgButtons )
		{
			UButton button = packBgButton as UButton;
			if ( button != null && button.Toggled )
				button.Toggled = false;
		}
	}

	void ActivateCheck()
	{
		if ( mIsTemporarilyHidingUI )
			return;

		// The drawer is closed at once when no background from a pack is chosen.
		if ( mBackgroundItem == null )
			mBackgroundDetailPanel.DeactivateImmediate();
	}

	void DeactivateCheck()
	{
		if ( mIsTemporarilyHidingUI )
			return;

		// Leaving the screen while a locked pack is open reverts to the default background.
		if ( mPack != null && !mPack.isUnlocked )
			mBackgroundTextureSelector.LoadDefault();

		DeselectPack();
	}

	void CaptureButtonClicked()
	{
		// Capture, library and doodle all close the drawer, revert a locked pack's preview and
		// deselect the pack before acting.
		if ( mBackgroundDetailPanel.Activated )
			mBackgroundDetailPanel.Deactivate();

		if ( mPack != null && !mPack.isUnlocked )
			mBackgroundTextureSelector.LoadDefault();
		DeselectPack();

		if ( mBackgroundController.IsCapturing() )
		{ 
			mBackgroundController.StopCapturing();
		}
		else
		{
			mBackgroundController.StartCapturing();
		}
	}

	void CancelCaptureButtonClicked()
	{
		if ( mBackgroundController.IsCapturing() )
		{
			mBackgroundController.CancelCapturing();
		}
	}

	void CaptureStarted()
	{
		BackgroundFingerController controller = mFingerController as BackgroundFingerController;
		var trans = controller.GetTextureTransform();
		trans.ResetTextureTransforms();

		// Moves the buttons only if the capture button's third ancestor is this screen, as it is
		// while the button sits in the scroll area's viewport.
		if ( mCaptureButtonAnim.button.Parent.Parent.Parent == this )
		{
			mCaptureButtonAnim.SendButtonToUpperRight( Parent );
			mCancelCaptureButtonAnim.SendButtonToPosition( Parent, layout.NextVertical( mCaptureButtonAnim.targetRect ) );
			mCancelCaptureButton.Visible = true;
		}
		else
		{
			UnityGate.DebugLog( "WTF" );
		}
	}

	void CaptureEnded()
	{
		// Replace returns both buttons to their places in the panel.
		mCaptureButtonAnim.Replace();
		mCancelCaptureButtonAnim.Replace();
		mCancelCaptureButton.Visible = false;
	}

	void OnCaptureCancelled()
	{
		mCaptureButtonAnim.Replace();
		mCancelCaptureButtonAnim.Replace();
		mCancelCaptureButton.Visible = false;
	}

	void LibraryButtonClicked()
	{
		if ( mBackgroundDetailPanel.Activated )
			mBackgroundDetailPanel.Deactivate();

		if ( mPack != null && !mPack.isUnlocked )
			mBackgroundTextureSelector.LoadDefault();
		DeselectPack();

		if ( mBackgroundTextureSelector != null )
			UnityGate.GetCameraRollImage();
	}

	void DoodleButtonClicked()
	{
		if ( mBackgroundDetailPanel.Activated )
			mBackgroundDetailPanel.Deactivate();

		if ( mPack != null && !mPack.isUnlocked )
			mBackgroundTextureSelector.LoadDefault();
		DeselectPack();

		if ( mDoodleScreen == null )
		{
			mDoodleScreen = new DoodleScreen( Parent, Layout, mAppState );
			mAppState.AddScreen( mDoodleScreen );
		}

		mAppState.PushActiveScreen( mDoodleScreen );
	}

	void PackButtonClicked()
	{
		UAbstractButton button = sender() as UAbstractButton;

		// if already toggled, prompt the purchase of a locked pack
		if ( button.Toggled )
		{
			if ( mPack != null && !mPack.isUnlocked && mBundle != null )
				UnityGate.PromptPurchaseProduct( mPack.id );

			return;
		}

		// Deselecting first moves the current bundle into mOldBundle and untoggles the old button
		// before the new one is toggled.
		DeselectPack();
		button.Toggled = true;
		SelectPack( button.name );
		mBackgroundDetailPanel.Activate();
	}

	void BackgroundButtonClicked()
	{
		UAbstractButton button = sender() as UAbstractButton;

		if ( button.Toggled )
			return;

		// Background clicks need an open pack whose bundle has loaded.
		if ( mPack == null || mBundle == null )
			return;

		DeselectPackBackground();
		button.Toggled = true;
		SelectPackBackground( button.name );
	}

	void HideSidePanels()
	{
		// The flag is set before Deactivate so that DeactivateCheck does not deselect the pack.
		mIsTemporarilyHidingUI = true;

		Deactivate();
		mBackgroundDetailPanel.Deactivate();
		mAppState.HideToolBar();
	}

	void ShowSidePanels()
	{
		Activate();
		if ( IsPackSelected() )
			mBackgroundDetailPanel.Activate();
		mAppState.ShowToolBar();

		// The flag is cleared only after Activate, so ActivateCheck does not close the drawer
		// while panels return.
		mIsTemporarilyHidingUI = false;
	}

	public void OnFingerInteraction()
	{
		HideSidePanels();

		if ( mReactivatePanelCall != null )
			mReactivatePanelCall.Cancel();

		// The previous call is cancelled before each new one, so a run of touches brings the
		// panels back one second after the last.
		mReactivatePanelCall = new DelayedCall( 1.0f, ShowSidePanels );
	}

	/// <summary>
	/// Drawer with its own scroll area, sized to the screen rect, that holds the loading label and
	/// the background buttons of the open pack.
	/// </summary>
	private class DetailPanel : UDrawerPanel
	{
		private UScrollArea mScrollArea;

		public DetailPanel( UWidget parent, Rect rect ) :
			base( parent )
		{
			mScrollArea = new UScrollArea( this );
			mScrollArea.rect = new Rect( 0, 0, rect.width, rect.height );
		}

		public UScrollArea ScrollArea()
		{
			return mScrollArea;
		}
	}
}
