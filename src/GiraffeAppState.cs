/*
 * Runs the main story-editing scene as a Unity app controller. When the scene is enabled it builds
 * a stage controller and a story controller, captures the starting story as JSON, and builds the
 * toolbar and the screens it switches between. It asks the server which capabilities are enabled
 * and, after a short delay, reloads the last story saved on disk. Story and camera state flow
 * through the save and load helpers: leaving the story screen writes current.json, and returning
 * to it restores the saved camera pose. Each frame, InternalUpdate advances the stage and moves
 * the selection gizmo and shadow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class GiraffeAppState : BaseAppController
{

    /// <summary>
    /// Saved under Application.persistentDataPath by StoryJsonPath; SaveStoryJSON writes this file
    /// and LoadStoryFromDisk reads it back on start.
    /// </summary>
    private const string currentStoryFilename = "current.json";
	
	public bool TwoDimensionInteractionOnly = false;

	public string HomeScreenSceneName;

	public List<string> availableCharactersNames = new List<string>();

	public string nextScene;
	
	public GameObject CharacterShadow;
	
	public GameObject selectionGizmo;
	private GameObject selectedCharacter;

	public Shader selectedShader;
	public Shader defaultShader;

	public Texture rotatingArrow;
	public Texture swapButton;
	public Texture gesturesButton;
	public Texture walkButton;
	public Texture effectsButton;
	
	private CameraFocusAnimation cameraFocus;
	/// <summary>
	/// Camera pose recorded by SaveStoryCamera. It stays null until the first save, and while null
	/// ResetToStoryCamera only logs.
	/// </summary>
	private TransformValues storyCameraTransform = null;
	
	public AudioClip haxDemoSound;
	
	public string ActorResourcePath = "Actors/";

	private GiraffeStoryController mStoryController;
	private StageController mStageController;
	
	/// <summary>
	/// Becomes true once the delayed disk reload finishes. Until then, OnStoryScreenActivation
	/// defers its save so the file on disk is not replaced before it has been read.
	/// </summary>
	private bool IsInitialStoryLoaded = false;

	/// <summary>
	/// True while no server answer has set the capability. SetDefaultTTSStatus sets it back to
	/// true, so a later server answer can still replace the default.
	/// </summary>
	private bool needTTSStatusCheck = true;
	private ServerMessageController.AppCapabilityStatus mTTSStatus = null;

	private bool needLinkShareStatusCheck = true;
	private ServerMessageController.AppCapabilityStatus mLinkShareStatus = null;

	/// <summary>
	/// Handlers waiting for the first disk reload; TriggerInitialStoryLoadEvent invokes them.
	/// </summary>
	private event System.Action OnInitialStoryLoaded;

	/// <summary>
	/// Pending delayed toolbar action. HideToolBar and ShowToolBar clear it when they run, and
	/// CancelToolbarHide cancels it.
	/// </summary>
	DelayedCall hideToolbarCall = null;

	protected Toolbar           mToolbar;
	
	private CharacterScreen     mCharacterScreen;
	private StoryScreen         mStoryScreen;
	private MoodScreen          mMoodScreen;
	private BackgroundScreen    mBackgroundScreen;
	private ShareScreen         mShareScreen;
	private KeyboardVoiceScreen mKeyboardScreen;
	private ExportProgressScreen mExportScreen;
	private HomeScreen          mHomeScreen;
	private MessageScreen       mMessageScreen;
	private HelpScreen          mHelpScreen;

	private FadeWidget			mFaderScreen;

	private UButton				mHomeButton;

	private bool mAccelerometerActive = false;

	public bool ForceLoadOnboardingTutorial = false;
	public string InitialStoryJSON = string.Empty;

	public delegate void VideoUploadDelegate(string url);

	public delegate void ProgressDelegate(int percent);
	public VideoUploadDelegate OnVideoUploadCompleted = null;
	public ProgressDelegate OnVideoUploadProgress = null;
	public ProgressDelegate OnVideoExportProgress = null;

	/// <summary>
	/// Outside the story screen, the active screen first gets a chance to handle back itself, and
	/// only if it declines is it popped. On the story screen the same button asks for a reset
	/// instead, which matches the RESET label UpdateToobarHomeButtonIcon gives it there.
	/// </summary>
	void HomeButtonPressed() {
		if(ActiveScreen() != mStoryScreen) {
			GiraffeMainAppScreen mainScreen = ActiveScreen() as GiraffeMainAppScreen;
			if(mainScreen != null) {
				if(mainScreen.PerformBackAction()) {
					return;
				}
			}
			
			PopActiveScreen();
		} else {
			UnityGate.AskForResetConfirmation();
		}
	}
	
	public void SceneButtonClicked()
	{
		Application.LoadLevel(nextScene);
	}

	/// <summary>
	/// Used by FocusCameraOnFullCharacter. Each bobble factor is multiplied by (bobbleScale - 1),
	/// so at a scale of 1 only the base value counts.
	/// </summary>
	public float cameraDistX = 4.0f;
	public float cameraDistBobbleFactor = 0.7f;

	public float cameraElevation = 2.4f;
	public float cameraElevationBobbleFactor = -0.1f;

	public float cameraPitchAngle = 20.0f;
	public float cameraPitchAngleBobbleFactor = 5.0f;

	public void EffectsButtonClicked()
	{
		ScreenEffects.Instance.EnableNextEffect();
	}
	
		
	public void CustomizeButtonPressed()
	{
		// Only characters that support customization get selected and switched into customizing
		// mode; for any other character the button does nothing.
		if(CharacterCustomizer.HasCustomization(mStageController.GetActiveCharacter()))
		{
			SelectCharacter(mStageController.GetActiveCharacter());
			EnableCustomizing(true);
		}
    }
	
	public void GesturesButtonClicked()
	{
		CharacterAnimationController acc = CharacterAnimationController.Get(mStageController.GetActiveCharacter());
		if(acc != null)
		{
			if(haxDemoSound)
			{
				mStageController.GetActiveCharacter().audio.PlayOneShot(haxDemoSound);
			}
			// The gesture that was played is recorded on the story, so it becomes part of what the
			// story stores.
			mStoryController.StoryGesture = acc.PlayRandomGesture();
		}
	}
	
	public void PosturesButtonClicked()
	{
		CharacterAnimationController acc = CharacterAnimationController.Get(mStageController.GetActiveCharacter());
		if(acc != null)
		{
			acc.ChangeToRandomPosture();
		}
	}

	public void SelectExpression(string name) 
	{
		mStoryController.StoryMood = name;
	}

	public string GetSelectedExpression() 
	{
        return mStoryController.StoryMood;
    }	
	
	public void WalksButtonClicked()
	{
		CharacterAnimationController acc = CharacterAnimationController.Get(mStageController.GetActiveCharacter());
		if(acc != null)
		{
			acc.PlayRandomWalk();
		}
	}

	public void PlayStory() 
	{
		// Playback needs either a voice recording or the TTS entitlement. Without both, the
		// default text is shown in an alert instead.
		if(mStoryController.RecordingActivated() || IsEntitledTo(Store.FEATURE_TTS)) {
			mStoryController.PlayStory();
		} else {
			UnityGate.AlertMessage(mStoryController.GetDefaultText());
		}
	}
	
    public void StopStory()
    {
        if (mStoryController.StoryIsPlaying())
        {
            mStoryController.StopStory();
        }
    }
	
	public bool StoryIsPlaying() 
	{
        return mStoryController.StoryIsPlaying();
    }

	public void GoToStoryScreen() {
		SetActiveScreen(mStoryScreen);
	}

	public void HideToolBar() {
		mToolbar.Deactivate();
		hideToolbarCall = null;
	}

	public void ShowToolBar() {
		mToolbar.Activate();
		hideToolbarCall = null;
	}

	/// <summary>
	/// The camera is saved before leaving so the story view can be restored later. If the home
	/// scene has no app state yet, it is loaded additively and looked up again before its UI is
	/// enabled.
	/// </summary>
	public void GoToHomeScreen() {
		UnityGate.DebugLog("GoHome!");
		if(mCurrentActiveScreen == mStoryScreen) {
			SaveStoryCamera();
		}
		UIEnabled = false;
		BaseAppController homeScreen = GetAppState(HomeScreenSceneName);
		if(homeScreen == null) {
			Application.LoadLevelAdditive(HomeScreenSceneName);
			homeScreen = GetAppState(HomeScreenSceneName);
		}
		UIEnabled = false;
		if(homeScreen != null) {
			homeScreen.UIEnabled = true;
		}
	}
	
	public void GoToCustomizationScreen() {
		SetActiveScreen(mCharacterScreen);
		CustomizeButtonPressed();
		mToolbar.ToggleButton("actor");
	}
	
	public void GoToMoodScreen() {
		SetActiveScreen(mMoodScreen);
		mToolbar.ToggleButton("mood");
	}
	
	/// <summary>
	/// The vertical offset is the face height above the character's origin plus 0.1 * (bobbleScale
	/// - 1). Without a FaceBlender it falls back to 0.7 times the x scale. For example, with a
	/// scale of 1, a bobble of 1.5 and a field of view of 27.5, the distance is 1 * (0.5 + 1.5) * 1
	/// = 2.0 and the offset gains 0.05.
	/// </summary>
	public void FocusCameraOnCharacterFace()
	{
		GameObject character = mStageController.GetActiveCharacter();
		FaceBlender fb = FaceBlender.Get(character);
		
		float y_offset;
		float bobbleScale = 1.0f;

		if(fb != null) {
			bobbleScale = fb.BobbleHeadScaling;
			y_offset = fb.GetFacePosition().y - character.transform.position.y + (0.1f * bobbleScale - 0.1f);
		} else {
			y_offset = character.transform.localScale.x * 0.7f;
		}

		// The distance is divided by the field of view over 27.5, so a wider camera angle gives a
		// smaller value.
		cameraFocus.PlaceCameraOnCharacter(character,0, 
		                                   character.transform.localScale.x * (0.5f + 1.0f * bobbleScale) * (27.5f / GetMainCamera().fieldOfView), 
		                                   y_offset, 0);
	}

	void OnMoodScreenDeactivation() {
		cameraFocus.Cancel();
	}
	
	/// <summary>
	/// Trace with a scale of 1 and a field of view of 27.5. At a bobble of 1 the values are a
	/// distance of 4, an elevation of 2.4 and a pitch of 20. At a bobble of 2 they become 4 - 0.7 +
	/// 1.4 = 4.7, 2.4 + 0.1 - 0.2 = 2.3, and 20 - 5 = 15.
	/// </summary>
	public void FocusCameraOnFullCharacter()
	{
		GameObject character = mStageController.GetActiveCharacter();
		FaceBlender fb = FaceBlender.Get(character);
		float bobbleScale = fb.BobbleHeadScaling;

		cameraFocus.PlaceCameraOnCharacter(character,0, 
		                                   character.transform.localScale.x * (cameraDistX - cameraDistBobbleFactor + cameraDistBobbleFactor * bobbleScale) 
		                                   * (27.5f / GetMainCamera().fieldOfView), 
		                                   character.transform.localScale.x * (cameraElevation - cameraElevationBobbleFactor + cameraElevationBobbleFactor * bobbleScale), 
		                                   cameraPitchAngle - cameraPitchAngleBobbleFactor * (bobbleScale - 1)); 
	}
	
	void OnCharacterScreenDeactivation()
	{
		cameraFocus.Cancel();
		// Leaving customization releases the characters that are no longer in use.
		GetStage().UnloadUnusedCharacters();
	}
	
	/// <summary>
	/// Also hooked to the story screen's activation after ResetToStoryCamera, so the camera reset
	/// runs twice; both calls set the same saved pose.
	/// </summary>
	void OnStoryScreenActivation() {
		mToolbar.ToggleButton("---");
		ResetToStoryCamera();
		UpdateToobarHomeButtonIcon(true);
		CancelToolbarHide();
		// Before the first disk reload, the save is queued rather than run, so current.json is not
		// overwritten with the initial story before it has been read.
		if(IsInitialStoryLoaded) {
			SaveStoryJSON();
		} else {
			OnInitialStoryLoaded += SaveStoryJSON;
		}
	}

	void UpdateToobarHomeButtonIcon(bool activated) {
		if (activated)
		{
			mHomeButton.LoadIcons("UI/Skin/Tools/reset");
			mHomeButton.Text = "RESET";
		}
		else
		{
			mHomeButton.LoadIcons("UI/Skin/Tools/back");
			mHomeButton.Text = "BACK";
		}
	}

	void CancelToolbarHide() {
		if(hideToolbarCall != null) {
			hideToolbarCall.Cancel();
			hideToolbarCall = null;
		}
	}
	
	/// <summary>
	/// Leaving the story screen always persists the story to disk.
	/// </summary>
	void OnStoryScreenDeactivation() {
		CancelToolbarHide();
		SaveStoryJSON();
		UpdateToobarHomeButtonIcon(false);
	}
	
	public void PushKeyboardScreen() {
		if(!mKeyboardScreen.Activated) {
			PushActiveScreen(mKeyboardScreen);
			mToolbar.ToggleButton("--");
		}
	}
	
	public void GoToMessageScreen() {
		SetActiveScreen(mMessageScreen);
		mToolbar.ToggleButton("--");
	}
	
	public void GoToBackgroundScreen() {		
		SetActiveScreen(mBackgroundScreen);
		mToolbar.ToggleButton("setting");
	}
	
	public void GoToShareScreen() {	
		SetActiveScreen(mShareScreen);
		mToolbar.ToggleButton("save");
	}

	public void GoToHelpScreen() {
		GoToStoryScreen();
		mHelpScreen.ActivateImmediate();
		UnityGate.LogAnalyticsCheckpoint("PANEL: help");
	}

	public void GoToProgressScreen() {
		// AnimationTime is zeroed while the screen activates so it appears at once, then set to
		// 0.5 for later transitions, and the progress restarts at 0.
		mExportScreen.AnimationTime = 0;
		SetActiveScreen(mExportScreen);
		mExportScreen.AnimationTime = 0.5f;
		mExportScreen.Progress = 0;
	}

	/// <summary>
	/// The accelerometer is read in InternalUpdate only between capture start and capture end.
	/// </summary>
	public void OnCaptureStarted() {
		mBackgroundScreen.Deactivate();
		EnableAccelerometer();
		mToolbar.Deactivate();
		mToolbar.Visible = false;
	}

	/// <summary>
	/// The camera pose after capture becomes the new story camera before the background screen is
	/// shown.
	/// </summary>
	public void OnCaptureEnded() {
		mToolbar.Visible = true;
		SaveStoryCamera();
		GoToBackgroundScreen();
		DisableAccelerometer();
	}

	void OnCharacteButtonPressed() {
		if(mCharacterScreen.Visible) {
			GoToStoryScreen();
		} else {
			GoToCustomizationScreen();
		}
	}
	
	void OnMoodButtonPressed() {
		if(mMoodScreen.Visible) {
			GoToStoryScreen();
		} else {
			GoToMoodScreen();
		}
	}

	void OnBackgroundButtonPressed() {
		if(mBackgroundScreen.Visible) {
			GoToStoryScreen();
		} else {
			GoToBackgroundScreen();
		}
	}

	void OnShareButtonPressed() {
		if(mShareScreen.Visible) {
			GoToStoryScreen();
		} else {
			// The story is prepared before the share screen opens.
			mStoryController.GetStory().Prepare();
			GoToShareScreen();
		}
	}

	/// <summary>
	/// The story screen's state is read before rebuilding, because CreateUserInterface replaces
	/// mStoryScreen with a new instance.
	/// </summary>
	protected override void RecreateUserInterface() {
		bool isActiveScreen = mStoryScreen != null && mStoryScreen.Activated;
		CreateUserInterface(mLayoutSizes);

		UpdateToobarHomeButtonIcon(isActiveScreen);

	}
	
	/// <summary>
	/// Layout runs as follows. Home sits top-left, mood at the toolbar's center with character one
	/// slot above it, and background one slot below mood only when the stage has a background.
	/// Share is pinned bottom-left. Button names match the keys passed to ToggleButton. The method
	/// returns the slot after the last vertical step.
	/// </summary>
	protected virtual Rect CreateUserInterface(LayoutMargins layout) {
		Rect screenRect = new Rect(0, 0, layout.ButtonWidth + 2 * layout.HorizontalMargin, ScreenHelper.Height());

		mToolbar = new Toolbar(TopWindow(), layout);
		mToolbar.alignment = UWidget.Alignment.Left;
		mToolbar.ActivatedRect = screenRect;
		mToolbar.AddActivationButton(ResourceLocator.FindResource<Texture2D>("UI/tab-unhidden"), ResourceLocator.FindResource<Texture2D>("UI/tab-hidden"));

		UButton  btn     = new UButton(mToolbar, "HOME");
		Rect     aRect   = layout.TopLeftButtonRect();
		btn.OnClick += new UAbstractButton.ClickedDelegate(HomeButtonPressed);
		btn.name = "home";
		btn.rect = aRect;
		mHomeButton = btn;

		btn = new  UButton(mToolbar, "EMOTION");
		btn.OnClick += new UAbstractButton.ClickedDelegate(OnMoodButtonPressed);
		aRect.center = mToolbar.rect.center;
		btn.rect = aRect;
		btn.name = "mood";
		btn.Tooltip = "Add some emotion";

		btn = new  UButton(mToolbar, "CHARACTER");
		btn.OnClick +=  new UAbstractButton.ClickedDelegate(OnCharacteButtonPressed);
		btn.name = "actor";
		btn.rect = layout.PreviousVertical(aRect);
		btn.Tooltip = "Customize your character";

		aRect = layout.NextVertical(aRect);

		if(GetStage().Background.HasBackground()) {
			btn = new UButton(mToolbar, "BACKGROUND");
			btn.OnClick += new UAbstractButton.ClickedDelegate(OnBackgroundButtonPressed);
			btn.rect = aRect;
			btn.name = "setting";
			btn.Tooltip = "Change the background";

			aRect = layout.NextVertical(aRect);
		}
		btn = new UButton(mToolbar, "SHARE");
		btn.OnClick += new UAbstractButton.ClickedDelegate(OnShareButtonPressed);
		btn.rect = layout.BottomLeftButtonRect(mToolbar.rect);
		btn.name = "save";
		btn.Tooltip = "Share your gami";
		aRect = layout.NextVertical(aRect);

		mToolbar.name = "Tools";
		mToolbar.AutoLoadButtonsIcons();

		mStoryScreen = new StoryScreen(TopWindow(), layout, this, !TwoDimensionInteractionOnly, mStoryController.GetStory());
		mStoryScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(ResetToStoryCamera);
		mStoryScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(OnStoryScreenActivation);
		mStoryScreen.DeactivationEvent += new UActivatedPanel.ActivationDelegate(OnStoryScreenDeactivation);

		mCharacterScreen = new CharacterScreen(TopWindow(), layout, this);
		mCharacterScreen.DeactivationEvent += new UActivatedPanel.ActivationDelegate(OnCharacterScreenDeactivation);

		mMoodScreen = new MoodScreen(TopWindow(), layout, this);
		mMoodScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(FocusCameraOnCharacterFace);
		mMoodScreen.DeactivationEvent += new UActivatedPanel.ActivationDelegate(OnMoodScreenDeactivation);
		
		if(GetStage().Background.HasBackground()) {
			mBackgroundScreen = new BackgroundScreen(TopWindow(), layout, this);
			mBackgroundScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(ResetToStoryCamera); 
		} else {
			mBackgroundScreen = null;
		}

		mKeyboardScreen = new KeyboardVoiceScreen(TopWindow(), layout, this);
		mKeyboardScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(mToolbar.DeactivateImmediate);
		mKeyboardScreen.DeactivationEvent += new UActivatedPanel.ActivationDelegate(mToolbar.Activate);

		mMessageScreen = new MessageScreen(TopWindow(), layout, this);

		// Store events are subscribed before Store.Initialize, so an initialization event that
		// fires during that call can still reach OnStoreInitialized.
		Store.StoreInitialized += new System.Action(OnStoreInitialized);
		Store.PackUnlocked += new Action<string>(OnPackUnlocked);

		Store.Initialize(null);

		mHelpScreen = new HelpScreen(TopWindow(), layout, this);

		mExportScreen = new ExportProgressScreen(TopWindow(), layout, this);
		mExportScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(mToolbar.DeactivateImmediate);
		mExportScreen.DeactivationEvent += new UActivatedPanel.ActivationDelegate(mToolbar.ActivateImmediate);
		
		mExportScreen.AnimationTime = 0.25f;
		mExportScreen.OnCancel += OnExportCancel;

		OnVideoExportProgress += mExportScreen.OnProgress;
		OnVideoUploadProgress += mExportScreen.OnProgress;
		
		AddScreen(mCharacterScreen);
		AddScreen(mStoryScreen);
		AddScreen(mMoodScreen);
		if(mBackgroundScreen != null) {
			AddScreen(mBackgroundScreen);
		}
		AddScreen(mKeyboardScreen);
		AddScreen(mMessageScreen);
		AddScreen(mExportScreen);
		AddScreen(mHelpScreen);
		// The share screen is created and registered after the default screen has been set.
		SetDefaultScreen(mStoryScreen);

		mShareScreen = new ShareScreen(TopWindow(), layout, this);
		mShareScreen.ActivationEvent += new UActivatedPanel.ActivationDelegate(ResetToStoryCamera);
		AddScreen(mShareScreen);

		mFaderScreen = new FadeWidget(TopWindow());
		
		return aRect;
	}
	

	
	public void StartTTSPrefetch() 
	{
        mStoryScreen.FetchingTTS();
	}
	
	public void TTSPrefetchDone()
	{
        mStoryController.TTSPrefetchDone();
        mStoryScreen.FetchingTTSDone();
		
	}

	/// <summary>
	/// With no server answer yet, TTS is treated as enabled.
	/// </summary>
	public bool CanUseTTS() {
		if (mTTSStatus == null) {
            SetDefaultTTSStatus();
        }
		return mTTSStatus.status == "enabled";
	}

	public bool CanShareLinks()	{
		if (mLinkShareStatus == null) {
            SetDefaultLinkShareStatus();
        }
		return mLinkShareStatus.status == "enabled";

	}


	/// <summary>
	/// An unknown entitlement ID counts as not entitled.
	/// </summary>
	public bool IsEntitledTo(string entitlementID) {
		bool retVal = false;
		Entitlement ent = Store.GetEntitlement(entitlementID);
		if(ent  != null) {
			retVal = ent.IsUnlocked;
		}
		return retVal;
	}

	public bool packIsUnlocked(string packId) {
		bool retVal = false;
		AssetPack ent = Store.GetPack(packId);
		if(ent  != null) {
			retVal = ent.isUnlocked;
		}
		return retVal;
	}


	public string GetTTSStatusMessage() {
		return mTTSStatus.message;
	}
	
	public string GetLinkShareStatusMessage() {
		return mLinkShareStatus.message;
	}
	
	private void OnTTSError(string error)
	{
        UnityGate.LogError("TTSError", error);
        UnityGate.AlertMessage("Whoops. There was an error. Please try again.");
        mStoryScreen.FetchingTTSDone();
	}
	
	/// <summary>
	/// Only the first "TTS" and first "LNK" capabilities are taken, because each flag is cleared on
	/// its match. A capability missing from the response gets the enabled default, and that default
	/// leaves its flag true.
	/// </summary>
	private void OnCapabilitiesSuccess(ServerMessageController.AppCapability[] caps)
	{
		foreach (ServerMessageController.AppCapability aCap in caps) {
			if (needTTSStatusCheck && aCap.message_type == "TTS") {
				mTTSStatus = aCap.status;
				needTTSStatusCheck = false;
			} else if (needLinkShareStatusCheck && aCap.message_type == "LNK") {
				mLinkShareStatus = aCap.status;
				needLinkShareStatusCheck = false;
			}
		}
		
		if (needTTSStatusCheck == true) {
			SetDefaultTTSStatus();
		}

		if (needLinkShareStatusCheck == true) {
			SetDefaultLinkShareStatus();
		}
	}
	
	/// <summary>
	/// If the request fails, both capabilities fall back to enabled.
	/// </summary>
	private void OnCapabilitiesError(string error)
	{
		SetDefaultTTSStatus();
		SetDefaultLinkShareStatus();
	}
	
	private void SetDefaultTTSStatus()
	{
		mTTSStatus = new ServerMessageController.AppCapabilityStatus("enabled", "Doesn't matter");
		needTTSStatusCheck = true;
	}
	
	private void SetDefaultLinkShareStatus()
	{
		mLinkShareStatus = new ServerMessageController.AppCapabilityStatus("enabled", "Doesn't matter");
		needLinkShareStatusCheck = true;
	}

	/// <summary>
	/// The brush canvas is cleared before the story is replaced. TypeNameHandling.Auto lets the
	/// JSON pick derived types through its type entries.
	/// </summary>
	public void LoadStoryJSON(String json, System.Action completionHandler = null) {
		StageController sc = GetStage();
		sc.Background.GetBrushCanvas().Clear();
		PreparedStory pStory = JsonHelper.DeserializeJson<PreparedStory>(json, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
		StoryHelper.LoadPreparedStory(pStory, sc, mStoryController, delegate {
            // Every event of every block is rebound to the current active character.
            foreach(StoryBlock block in mStoryController.GetStory().GetBlocks()) {
                foreach(StoryEvent storyEvent in block.GetEvents()) {
                    storyEvent.Actor = sc.GetActiveCharacter();
                }
            }
            if (completionHandler != null) {
            	completionHandler();
            }
        });
		// A story that fails validation is replaced by the initial story, which also overwrites
		// the file on disk.
		if(!mStoryController.IsValid()) { 
			ResetToInitialPositions();
		}
		ResetToStoryCamera();
		if(mStoryScreen != null) {
		    mStoryScreen.UpdateBubbleButtons();
		}
	}

	/// <summary>
	/// The initial story is loaded, the message screen is reset, and current.json is overwritten so
	/// a relaunch also starts from these positions.
	/// </summary>
	public void ResetToInitialPositions() {
		LoadStoryJSON(InitialStoryJSON);
		if(mMessageScreen != null) mMessageScreen.reset();
		File.WriteAllText(StoryJsonPath(), InitialStoryJSON);
	}

	private string StoryJsonPath() {
		return Application.persistentDataPath + "/" + currentStoryFilename;
	}

    private void ReloadStoryFromDisk() {
        UnityGate.DebugLog("Initial Story Reload");
        StartCoroutine(LoadStoryFromDisk(TriggerInitialStoryLoadEvent));
    }
	
	/// <summary>
	/// Only non-empty text containing "[]" or "$type" is loaded. Otherwise the completion handler
	/// runs directly, so the initial-load event still fires when there is no usable file.
	/// </summary>
	private IEnumerator LoadStoryFromDisk(System.Action completionHandler = null) {
		String json = null;
        if (File.Exists(StoryJsonPath())) {
            json = File.ReadAllText(StoryJsonPath());
        }
        if (json != null && json.Length != 0 && (json.Contains("[]") || json.Contains("$type"))) { 
			LoadStoryJSON(json, completionHandler); 
		} else {
			if(completionHandler != null) {
                completionHandler();
			}
		}
        yield return 1;
	}

	public string GetStoryAsJSON() {
		PreparedStory pStory = StoryHelper.PrepareStory(mStoryController.GetStory(), GetStage());		
		string json = JsonHelper.SerializeToJson(pStory, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
		return json;
	}

	private void SaveStoryJSON() {
		PreparedStory pStory = StoryHelper.PrepareStory(mStoryController.GetStory(), GetStage());
		JsonHelper.SerializeToJsonAtPath(pStory, StoryJsonPath(), JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
		UnityGate.DebugLog("Saving Story To Disk.");
	}

	/// <summary>
	/// The current story is captured only while the field is empty, so a non-empty InitialStoryJSON
	/// set on the component is kept.
	/// </summary>
	private void SaveInitialPositions() {
		if(InitialStoryJSON == string.Empty) {
			StageController sc = GetStage();
			PreparedStory pStory = StoryHelper.PrepareStory(mStoryController.GetStory(), sc);
			InitialStoryJSON = JsonHelper.SerializeToJson(pStory, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
		}
	}
	
	private void ResetToStoryCamera() {

		if (storyCameraTransform != null)
		{
			Camera cam = GetMainCamera();
			cam.transform.position = storyCameraTransform.position;
			cam.transform.rotation = storyCameraTransform.rotation;
		}
		else
			UnityGate.DebugLog("Camera Transform is null!");
	}

	public void SaveStoryCamera()
	{
		storyCameraTransform = new TransformValues(GetMainCamera().transform);
		UnityGate.DebugLog("Saving Story Camera in SaveStoryCamera:" + storyCameraTransform.rotation);
		UnityGate.DebugLog("Rotation Quaternion:" + MathHelper.QuaternionString(storyCameraTransform.rotation));

	}

	public void DisableCustomizing() {
		EnableCustomizing(false);
	}

	/// <summary>
	/// The flag is set on the active character's customizer; characters without a customizer are
	/// left alone.
	/// </summary>
	public void EnableCustomizing(bool enable) {
		CharacterCustomizer customizer = CharacterCustomizer.Get(mStageController.GetActiveCharacter());
		if(customizer != null) {
			customizer.mEnabled = enable;
		}
	}

	/// <summary>
	/// The selection follows the active character only when something is already selected.
	/// </summary>
	public void OnActiveCharacterChanged(GameObject character) {
		if(selectedCharacter != null) {
			SelectCharacter(character);
		}
	}

	/// <summary>
	/// When the selection moves away from an existing character, customizing is set to match
	/// whether the character screen is visible, and the new selection is then stored.
	/// </summary>
	public void SelectCharacter(GameObject selected) {
		if(selectedCharacter != selected) {
			if(selectedCharacter != null) {
				EnableCustomizing(mCharacterScreen.Visible);
			}
			selectedCharacter = selected;
		}
	}

	public GameObject GetSelectedCharacter() {
		return selectedCharacter;
	}

	/// <summary>
	/// Unlocking the basic pack also unlocks the basic male and female packs and refreshes the part
	/// panel. The extended pack re-runs the entitlement check instead.
	/// </summary>
	private void OnPackUnlocked(string packId) {
		if(packId == Store.BASIC_PACK) {
			AssetPack pack = Store.GetPack(Store.BASIC_MALE_PACK);
			if(pack != null) {
				pack.Unlock();
			}
			pack = Store.GetPack(Store.BASIC_FEMALE_PACK);
			if(pack != null) {
				pack.Unlock();
			}
			mCharacterScreen.RefreshPartPanel();
		} else if(packId == Store.EXTENDED_GAMI_PACK) {
			CheckEntitlements();
		}
	}

	private void OnStoreInitialized() {
		CheckEntitlements();
	}

	private void CheckEntitlements() {
		// Entitlement to FEATURE_LONGER_GAMI raises the story controller's text limit to 1350.
		if(IsEntitledTo(Store.FEATURE_LONGER_GAMI)) {
			GiraffeStoryController.Instance.mMaxTextLength = 1350;
		}
	}
	
	protected override void InternalStart () {
		LoadStoryJSON(InitialStoryJSON);
	}
	
	protected override void InternalOnGUI() {
	}
	
	private void EnableAccelerometer() {
		mAccelerometerActive = true;
	}
	
	private void DisableAccelerometer() {
		mAccelerometerActive = false;
	}
	
	/// <summary>
	/// The default shader and the camera focus helper are created on the first update rather than
	/// when the scene is enabled.
	/// </summary>
	protected override void InternalUpdate () {
		if(defaultShader == null) {
			defaultShader = Shader.Find("Mobile/Diffuse");
		}

		if(cameraFocus == null) {
			cameraFocus = new CameraFocusAnimation(GetMainCamera());
		}

		GetStage().Update();

		if(mAccelerometerActive) {
			AccelerometerInput ai = GetComponent<AccelerometerInput>();
			ai.UpdateValues();
			// Acceleration is forwarded only when it is non-zero and the active screen has an
			// event controller.
			if(ai.Acceleration != Vector3.zero && mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null) {
				mCurrentActiveScreen.GetEventController().OnAcceleration(ai.Acceleration);
			}
		}
		
		if(selectedCharacter != null && !TwoDimensionInteractionOnly)
		{
			selectionGizmo.SetActive(true);
			// The gizmo is lifted 0.01 above the selected character and turned with it; in 2D-only
			// mode it stays hidden.
			selectionGizmo.transform.position = selectedCharacter.transform.position + new Vector3(0f, 0.01f, 0f);
			selectionGizmo.transform.rotation = selectedCharacter.transform.rotation;
		}
		else 
		{
			selectionGizmo.SetActive(false);
		}
		if(CharacterShadow != null)
			CharacterShadow.transform.position = mStageController.GetActiveCharacter().transform.position + new Vector3(0.0f, 1.2f * mStageController.GetActiveCharacter().transform.localScale.y, 0.0f);
	}
	
	/// <summary>
	/// The order of these steps matters. The controllers must exist before SaveInitialPositions
	/// captures the story, the camera is saved before the UI is built, and the layout sizes are set
	/// before RecreateUserInterface uses them.
	/// </summary>
	protected override void InternalOnEnable () 
	{
		GameObject storyObj = GameObject.Find("GiraffeStory");
		
		mStageController = new StageController(this);
		
		if(storyObj != null)
		{
			mStoryController = new GiraffeStoryController(storyObj.GetComponent<Story>());
		}
		else 
		{
			mStoryController = new GiraffeStoryController(null);
		}
		GameObject decorations = GameObject.Find("Set");
		mStageController.SetBackgroundObject(decorations);
		
		TTSCache.GetInstance().OnTTSGenerationError += new TTSCache.TTSGenerationErrorNotification(OnTTSError);
		MakeServerMessageCalls();
		
		if(TwoDimensionInteractionOnly)
			selectedShader = defaultShader;
		
		SaveInitialPositions();
		SaveStoryCamera();
		mLayoutSizes = DefaultLayoutSizes();
		RecreateUserInterface();
		if(mStageController.Background.HasCameraSupport()) {
			mStageController.Background.CaptureEnded += OnCaptureEnded;
			mStageController.Background.CaptureStarted += OnCaptureStarted;
		}

		if(mStageController.Background.HasBackground() && Store.AreLocalPacksLoaded) {
			mStageController.Background.GetBackgroundTextureSelector().LoadDefault();
		}

		// The disk reload runs after a 0.01 delay. When it finishes, TriggerInitialStoryLoadEvent
		// marks the initial load done and releases any deferred saves.
		new DelayedCall(0.01f, ReloadStoryFromDisk);
	}
	
	private void MakeServerMessageCalls()
	{
		ServerMessageController smc = ServerMessageController.GetInstance();
		smc.OnCapabilitiesSuccess += new ServerMessageController.CapabilitiesSuccess(OnCapabilitiesSuccess);
		smc.OnCapabilitiesError += new ServerMessageController.CapabilitiesError(OnCapabilitiesError);
		smc.GetMessages();
		smc.GetCapabilities();
	}
	
	private void TriggerInitialStoryLoadEvent() {
		IsInitialStoryLoaded = true;
		if (OnInitialStoryLoaded != null) {
			OnInitialStoryLoaded();
		}
	}
	
	protected override void InternalOnDisable () 
	{
		// Removing a newly created delegate works because C# delegate equality compares target and
		// method.
		TTSCache.GetInstance().OnTTSGenerationError -= new TTSCache.TTSGenerationErrorNotification(OnTTSError);
		ServerMessageController smc = ServerMessageController.GetInstance();
		smc.OnCapabilitiesSuccess -= new ServerMessageController.CapabilitiesSuccess(OnCapabilitiesSuccess);
		smc.OnCapabilitiesError -= new ServerMessageController.CapabilitiesError(OnCapabilitiesError);
	}
	
	/// <summary>
	/// The camera is looked up by the child name "Main Camera" on every call.
	/// </summary>
	public Camera GetMainCamera() {
		GameObject goCam = FindChildWithName(this.gameObject, "Main Camera");
		return goCam.GetComponent<Camera>();
	}
	
	/// <summary>
	/// Unlike ResetToStoryCamera, this creates the saved pose from the current camera if none
	/// exists yet.
	/// </summary>
	public TransformValues GetStoryCameraTransform()
	{
		if (storyCameraTransform == null)
		{
			UnityGate.DebugLog("Creating story cam transform values");
			storyCameraTransform = new TransformValues(GetMainCamera().transform);
		}
		return storyCameraTransform;
	}
	
	public int GetAvailableCharacterCount()
	{
		return availableCharactersNames.Count;
	}
	
	/// <summary>
	/// Playback goes through the GiraffeStoryController singleton, not mStoryController; the
	/// message screen opens whether or not the story is played.
	/// </summary>
	public void RecordedVisemesReady(TgaTag[] tags, bool play) 
	{
		mStoryController.SetRecordedVisemes(tags);
		if(play) {
			GiraffeStoryController.Instance.PlayStory();
		}
		GoToMessageScreen();
	}
	
	public StageController GetStage()
	{
		return mStageController;
	}
	
	public GiraffeStoryController GetStoryController() {
		return mStoryController;
	}
	
	public void OnVoiceChanged(string voiceID)
	{
		mStoryController.StoryVoice = voiceID;
	}
	
	public string VoiceID() 
	{
		return mStoryController.StoryVoice;
	}

	/// <summary>
	/// The completion and progress delegates may have no subscribers, so each call is guarded by a
	/// null check.
	/// </summary>
	public void VideoUploadCompleted(string urlToWatchPage) {
		UnityGate.DebugLog("Sharing to \"" + urlToWatchPage + "\"");
		if(OnVideoUploadCompleted != null) {
			OnVideoUploadCompleted(urlToWatchPage);
		}
	}

	public void VideoUploadProgress(int progress) {
		if(OnVideoUploadProgress != null) {
			OnVideoUploadProgress(progress);
		}
	}

	public void VideoExportProgress(int progress) {
		if(OnVideoExportProgress != null) {
			OnVideoExportProgress(progress);
		}
	}

	public void SetProgressMessage(string message) {
		mExportScreen.Message = message;
	}

	/// <summary>
	/// The share screen is notified first, then shown again, and the story is stopped through the
	/// controller singleton.
	/// </summary>
	void OnExportCancel() {
		mShareScreen.OnExportCancelRequest();
		GoToShareScreen();
		GiraffeStoryController.Instance.StopStory();
	}

	protected override void OnUIEnabledChange() {
		base.OnUIEnabledChange();
		// When the UI is enabled, the toolbar appears at once and, after 0.01, either the help
		// screen or the story screen opens. ForceLoadOnboardingTutorial applies only once, because
		// it is cleared here. The screen then fades in from white over 0.5.
		if(UIEnabled) {
			CancelToolbarHide();
			mToolbar.ActivateImmediate();
			bool showHelp = ForceLoadOnboardingTutorial || !UnityGate.UserHasBeenOnBoarded();
			if(showHelp) {
				new DelayedCall(0.01f, GoToHelpScreen);
			} else {
				new DelayedCall(0.01f, GoToStoryScreen);
			}
			ForceLoadOnboardingTutorial = false;
			EyesController eyesCtrl = EyesController.Get(mStageController.GetActiveCharacter());
			
			if(eyesCtrl != null) {
				eyesCtrl.LookAtCurrentCamera();
			}
			
			GetStage().UnloadUnusedCharacters();
			
			mFaderScreen.startColor = Color.white;
			mFaderScreen.FadeIn(0.5f);
		}
	}

	/// <summary>
	/// One dictionary is reused for three checkpoints and cleared between them, so each checkpoint
	/// gets only its own parameters.
	/// </summary>
	public void LogExportAnalytics() {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		mStoryController.AddStoryAnalyticsParameters(dict);		
		UnityGate.LogAnalyticsCheckpointWithParameters("export-story", dict);
		dict.Clear();
		mStageController.AddCharacterAnalyticsParameters(dict);		
		UnityGate.LogAnalyticsCheckpointWithParameters("export-character", dict);
		dict.Clear();
		mStageController.AddBackgroundAnalyticsParameters(dict);		
		UnityGate.LogAnalyticsCheckpointWithParameters("export-background", dict);

	}

	public bool IsTTSUsedAndAvailable() {
		return mStoryController.IsTTSUsedAndAvailable();
	}

	/// <summary>
	/// Does nothing before the share screen exists.
	/// </summary>
	public void ResumeVideoExportQueue() {
		if(mShareScreen != null) {
			mShareScreen.ResumeVideoExportQueue();
		}
	}

	public void CancelVideoExportQueue() {
		OnExportCancel();
	}

	public void VoiceRecordingFailed() {
		mMessageScreen.VoiceRecordingFailed();
	}
}
