/*
 * Builds the stage screen's overlay: a full-height panel on the right edge holding preview, stop,
 * optional gesture and walk buttons, and a bottom home button, plus a speech bubble that points a
 * tail at the active character's face and animates out of the way when it would cover it. While
 * active, StoryScreen listens to the story controller to swap the preview and stop buttons.
 * Deactivation removes those listeners and stops any playing story. SpeechBubble draws its tail
 * and close button on each repaint, then calls MoveIfNecessary, which either returns to the saved
 * original rect or searches for a nearby rect clear of the face inside AllowedSpace. Close clicks
 * are caught on mouse down.
 */
using System;
using UnityEngine;

public class StoryScreen : GiraffeMainAppScreen {
	private ULabelAnimator mPreviewAnimation;
	
	private UActivatedPanel mPlayPanel;
	private UAbstractButton mPlayPreviewButton;
	private UAbstractButton mStopPreviewButton;
	private UAbstractButton mRecordButton;
	private UAbstractButton mStopRecordButton;
	private TimerLabel mChronoLabel;

	private SpeechBubble mSpeechBubble;

	/// <summary>
	/// When DisplayCharacterActionButtons is true, gesture and walk buttons are stacked under the
	/// preview slot, and the home button takes its x and size from the last of them.
	/// </summary>
	public StoryScreen(UWidget parent, LayoutMargins layout, GiraffeAppState appState, bool DisplayCharacterActionButtons, Story story) : base(parent, layout, appState, Orientation.Vertical) {
		mFingerController = new StoryFingerController(appState);
		Background = string.Empty;
		name = "stage";
		HandlesDrag = false;

		// We reframe the content of this app screen to get a full-height
		// UI, but the actual content in centered sub-rectangle.
		var ar = rect.Copy();
		// Moving the copy to the origin lets its width and height be used as local coordinates for
		// the children.
		ar.x = 0;
		ar.y = 0;
		
		//// Play preview
		mPlayPanel = new UActivatedPanel(this);
		mPlayPanel.alignment = Alignment.Right;
		var playPanelRect = ar.Copy();
		// One button plus a margin on each side; x then puts the panel flush against this screen's
		// right edge.
		playPanelRect.width = layout.HorizontalMargin * 2 + layout.ButtonWidth;
		playPanelRect.x = rect.width - playPanelRect.width;
		mPlayPanel.ActivatedRect = playPanelRect;
		mPlayPanel.HandlesDrag = false;
		
		// Speech bubble
		mSpeechBubble = new SpeechBubble(this, appState, layout);
		mSpeechBubble.name = "speech-bubble";
		// The x and y given here are replaced just below, so only the size counts: two buttons
		// with spacing and side margins across, one button with top and bottom margins down.
		var bubbleRect = new Rect(-300, layout.VerticalMargin / 2, layout.ButtonWidth * 2 + layout.HorizontalSpacing + 2 * layout.HorizontalMargin, layout.ButtonHeight + 2 * layout.VerticalMargin);
		bubbleRect.y = mSpeechBubble.GetTopMinimumMargin();
		// This centres the bubble on the screen midline, measured from this screen's right edge,
		// then shifts it right by a quarter of the screen width. With both widths 1024 and a
		// 400-wide bubble: 1024 - (512 + 200) + 256 = 568.
		bubbleRect.x = rect.width - (ScreenHelper.Width() / 2 + bubbleRect.width / 2) + rect.width / 4;
		mSpeechBubble.rect = bubbleRect;
		// Must follow the rect assignment, because the saved rect is the home position that
		// MoveIfNecessary animates back to.
		mSpeechBubble.SaveOriginalRect();

		// Getting allowed space
		var bubbleAllowedRect = mSpeechBubble.AllowedSpace;
		// AllowedSpace starts as the full screen. Here it loses this screen's width plus the play
		// panel's footprint, and its height loses the close-button headroom plus one margin.
		bubbleAllowedRect.width -= ar.width + (3 * layout.HorizontalMargin) + layout.ButtonWidth;
		bubbleAllowedRect.height -= mSpeechBubble.GetTopMinimumMargin() + layout.VerticalMargin;
		bubbleAllowedRect.y = layout.VerticalMargin / 2 + mSpeechBubble.GetTopMinimumMargin();
		bubbleAllowedRect.x = -bubbleAllowedRect.width;
		// IsInAllowedSpace compares this against the bubble's local rect, not its global one, so
		// it is kept in the bubble's parent coordinates.
		mSpeechBubble.AllowedSpace = bubbleAllowedRect;
		
		// Callbacks
		mSpeechBubble.OnCloseButtonClicked += mSpeechBubble.DisplayButtons;
		// Handlers run in subscription order: the bubble first shows all its buttons again, and
		// only then does the story controller get ActivateText.
		mSpeechBubble.OnCloseButtonClicked += BubbleClosePressed;

		// Buttons
		UAbstractButton button;
		// Rect is a value type, so later changes to buttonRect never move buttons that already
		// copied it.
		var buttonRect = new Rect(layout.HorizontalMargin, layout.VerticalMargin, layout.ButtonWidth, layout.ButtonHeight);

		// "Message" button (for speech bubble)
		button = new UButton(mSpeechBubble, "MESSAGE");
		button.OnClick += appState.GoToMessageScreen;
		button.rect = buttonRect;
		button.name = "msg";
		
		// Moves the slot to the play panel's right edge, inside the panel's own coordinates.
		buttonRect.x = mPlayPanel.rect.width - layout.ButtonWidth - layout.HorizontalMargin;
		buttonRect.y = layout.VerticalMargin;
		button = new UButton(mPlayPanel, "PREVIEW");
		button.rect = buttonRect;
		button.OnClick += appState.PlayStory;
		button.name = "play";
		mPlayPreviewButton = button;

		// The animator drives the preview button's label; FetchingTTS starts it and
		// FetchingTTSDone stops it.
		mPreviewAnimation = new ULabelAnimator(button);
		mPreviewAnimation.FrameRate = 15f;
		mPreviewAnimation.LoadTextures("Loading/Loading");
		
		button = new UButton(mPlayPanel, "STOP");
		// Uses the same rect as preview. ShowStopPreview and ShowPlayPreview keep exactly one of
		// the two visible.
		button.rect = buttonRect;
		button.OnClick += appState.StopStory;
		// Runs after StopStory, so the preview button comes back even though the screen also hears
		// OnStoryFinished.
		button.OnClick += ShowPlayPreview;
		button.name = "stop";
		button.Visible = false;
		mStopPreviewButton = button;
		
		ActivationEvent += OnActivate;
		DeactivationEvent += OnDeactivate;
		if (DisplayCharacterActionButtons) {
			// NextVertical steps the slot below the previous one.
			buttonRect = layout.NextVertical(buttonRect);
			button = new UButton(mPlayPanel, appState.gesturesButton, "GESTURE");
			button.OnClick += mAppState.GesturesButtonClicked;
			button.rect = buttonRect;
			buttonRect = layout.NextVertical(buttonRect);
			button = new UButton(mPlayPanel, appState.walkButton, "WALK");
			button.OnClick += mAppState.WalksButtonClicked;
			button.rect = buttonRect;
		}

		// Out little Giraffe "secret" button
		button = new USkinLessButton(mPlayPanel, "INFO");
		var homeButtonRect = buttonRect;
		// Keeps the last slot's x and size, but pins it to the bottom of the full-height frame.
		homeButtonRect.y = ar.height - homeButtonRect.height - layout.VerticalMargin;
		button.name = "info";
		button.rect = homeButtonRect;
		button.OnClick += mAppState.GoToHomeScreen;
		
		// Each activation re-lays out the bubble with no button hidden, which also hides its close
		// button.
		ActivationEvent += UpdateBubbleButtons;

		AutoLoadButtonsIcons();
	}

	/// <summary>
	/// Subscribes on every activation and reads the current play state at once, so the right button
	/// shows if a story is already running.
	/// </summary>
	private void OnActivate() {
		mAppState.GetStoryController().OnStoryStarted += ShowStopPreview;
		mAppState.GetStoryController().OnStoryFinished += ShowPlayPreview;
		if (mAppState.GetStoryController().StoryIsPlaying()) {
			ShowStopPreview();
		} else {
			ShowPlayPreview();
		}
	}

	/// <summary>
	/// Removes exactly the handlers OnActivate added, so repeated activations never stack
	/// duplicates. Leaving the screen also stops playback.
	/// </summary>
	private void OnDeactivate() {
		mAppState.GetStoryController().OnStoryStarted -= ShowStopPreview;
		mAppState.GetStoryController().OnStoryFinished -= ShowPlayPreview;
		if (mAppState.GetStoryController().StoryIsPlaying()) {
			mAppState.StopStory();
		}
	}

	
	public void ShowStopPreview() {
		mPlayPreviewButton.Visible = false;
		mStopPreviewButton.Visible = true;
	}
	
	public void ShowPlayPreview() {
		mPlayPreviewButton.Visible = true;
		mStopPreviewButton.Visible = false;
	}
	

	/// <summary>
	/// Clears the label so only the loading frames show. Deactivate also runs OnDeactivate, which
	/// unhooks the story listeners.
	/// </summary>
	public void FetchingTTS() {
		mPreviewAnimation.StartAnimation();
		mPreviewAnimation.Target.Text = string.Empty;
		Deactivate();
	}
	
	/// <summary>
	/// Reactivates only if this is still the active screen, so a screen the app has already left is
	/// not woken up.
	/// </summary>
	public void FetchingTTSDone() {
		mPreviewAnimation.Target.Text = "PREVIEW";
		mPreviewAnimation.StopAnimation();
		if (mAppState.ActiveScreen() == this) {
			Activate();
		}
	}

	public void UpdateBubbleButtons() {
		mSpeechBubble.DisplayButtons();
	}

	private void BubbleClosePressed() {
		GiraffeStoryController.Instance.ActivateText();
	} 
}

/// <summary>
/// A bubble box whose rect is moved by MoveIfNecessary between its saved home rect and escape
/// rects. AllowedSpace limits the escape search.
/// </summary>
class SpeechBubble : UBox {

	private Texture2D bubbleHTip;
	private Texture2D bubbleVTip;
	private Texture2D bubbleCloseButton;
	private GiraffeAppState mAppState;
	/// <summary>
	/// Starts as the whole screen; StoryScreen replaces it after positioning the bubble.
	/// </summary>
	public Rect AllowedSpace;
	/// <summary>
	/// Invoked from Draw on a mouse down inside the close button, and only while DisplayCloseButton
	/// is true.
	/// </summary>
	public UAbstractButton.ClickedDelegate OnCloseButtonClicked;
	public bool DisplayCloseButton { get; set; }
	/// <summary>
	/// Home position: IsOriginalPosition compares rect against it, and MoveIfNecessary animates
	/// back to it.
	/// </summary>
	private Rect originalRect;
	private LayoutMargins layout;
	
	public SpeechBubble(UWidget parent, GiraffeAppState isc, LayoutMargins l) : base(parent) {
		DisplayCloseButton = false;
		mAppState = isc;
		layout = l;
		AllowedSpace = new Rect(0, 0, ScreenHelper.Width(), ScreenHelper.Height());
		string bubbleAssetPathPrefix = "UI/Bubble/";
		CornerImage = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "corner");
		HSideCorner = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "bubble-top");
		VSideImage = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "bubble-side");
		BGImage = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "bubble-bg");
		bubbleHTip = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "tail-horizontal");
		bubbleVTip = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "tail-vertical");
		bubbleCloseButton = ResourceLocator.FindResource<Texture2D>(bubbleAssetPathPrefix + "closed-corner");
		DisableMovement = false;
	}

	
	/// <summary>
	/// Hides the button whose name matches and shows the rest left to right from the top-left slot.
	/// The close button shows only if a match was found, so an empty name shows every button
	/// without it. The bubble is then resized to fit. For example, if slots begin at a margin of 10
	/// and each is 100 wide with spacing 5, two visible buttons leave the next slot at x 220,
	/// giving width 220 + 10 - 5 = 225.
	/// </summary>
	public void HideButton(string buttonName) {
		var buttonRect = layout.TopLeftButtonRect();
		DisplayCloseButton = false;
		for (var i = 0; i < mChildren.Count; i++) {
			var button = mChildren[i] as UAbstractButton;
			if (button != null) {
				if (button.name == buttonName) {
					DisplayCloseButton = true;
					button.Visible = false;
				} else {
					button.Visible = true;
					button.rect = buttonRect;
					buttonRect = layout.NextHorizontal(buttonRect);
				}
			}
		}
		var bubbleRect = rect.Copy();
		bubbleRect.width = buttonRect.x + (layout.HorizontalMargin - layout.HorizontalSpacing);
		// Re-centres the narrower or wider bubble on its old centre.
		bubbleRect.x = rect.center.x - bubbleRect.width / 2;
		rect = bubbleRect;
		// Shifts the home rect by half the width change and matches its width. Without this,
		// IsOriginalPosition's exact comparison would never match again.
		originalRect.x = originalRect.x + (originalRect.width - rect.width) / 2;
		originalRect.width = rect.width;
	}
	
	public void DisplayButtons() {
		HideButton(string.Empty);
	}

	/// <summary>
	/// Headroom for the close button that overhangs the top edge. Non-retina screens draw the
	/// texture at half size, so the offset halves from 51 to 26, matching GetCloseButtonRectangle.
	/// </summary>
	public float GetTopMinimumMargin() {
		if (ScreenHelper.IsRetina()) {
			return bubbleCloseButton.height - 51;
		}
		return bubbleCloseButton.height / 2 - 26;
	}

	/// <summary>
	/// Face clearance scales with the model's x scale; at scale 1 it is 12 pixels.
	/// </summary>
	private float GetMinimumFaceDistance(GameObject character) {
		return character.transform.localScale.x * 12;
	}
	
	public override bool Interactive() {
		return true;
	}

	/// <summary>
	/// Translates a parent-local rect by the parent's global origin into screen coordinates.
	/// </summary>
	private Rect GetGlobalRect(Rect localRect) {
		var parentRect = Parent.GlobalRect();
		var retval = localRect.Copy();
		retval = retval.Translate(parentRect.x, parentRect.y);
		return retval; 
	}
	
	public void SaveOriginalRect() {
		originalRect = rect;
	}
	
	public void OverrideOriginalRect(Rect r) {
		originalRect = r;
	}
	
	protected override void Draw() {
		base.Draw ();
		if (Event.current.type == EventType.Repaint) {
			var dr = DrawingRect();
			if (DisplayCloseButton) {
				GUI.DrawTexture(GetCloseButtonRectangle(), bubbleCloseButton);
			}
			
			// With no active character or no face blender, Draw returns here, so neither a tail
			// nor a move happens.
			var character = mAppState.GetStage().GetActiveCharacter();
			if (character == null) return;

			var blender = FaceBlender.Get(character);
			if (blender == null) return;

			var characterPosition = mAppState.GetMainCamera().WorldToScreenPoint(blender.GetFacePosition());
			// WorldToScreenPoint measures y from the bottom, but GUI measures it from the top.
			characterPosition.y = ScreenHelper.Height() - characterPosition.y;
			
			// If the face is level with the bubble, a side tail is drawn; otherwise the tail goes
			// on the top or bottom edge.
			if (characterPosition.y >= dr.y && characterPosition.y < dr.y + dr.height) {
				var horizontalBubbleRect = new Rect(dr.x, dr.y, bubbleHTip.width,
				                                    bubbleHTip.height);
				
				if (characterPosition.x < dr.x) {
					// A face on the left flips the tail by negating its width. It is drawn from
					// just inside the left border, and GUI draws a negative width leftward.
					horizontalBubbleRect.x = dr.x + VSideImage.width;	
					horizontalBubbleRect.width = -horizontalBubbleRect.width;
				} else {
					horizontalBubbleRect.x = dr.x + dr.width - VSideImage.width;
				}
				
				// The clamp keeps the tail half a tail height from the top and 1.5 heights from
				// the bottom. With dr.y 100, height 200 and a 40-high tail, the range is 120 to
				// 220, so a face at y 300 gives 280, clamped to 220.
				horizontalBubbleRect.y = Mathf.Clamp(characterPosition.y - horizontalBubbleRect.height / 2, dr.y + horizontalBubbleRect.height / 2, dr.y + dr.height - horizontalBubbleRect.height * 1.5f); 
				// In the lower half the tail is mirrored vertically. In the example, 220 + 20 >
				// 200, so y becomes 260 and the height becomes -40.
				if (horizontalBubbleRect.y + horizontalBubbleRect.height / 2 > dr.y + dr.height / 2) {
					horizontalBubbleRect.y += horizontalBubbleRect.height;
					horizontalBubbleRect.height = - horizontalBubbleRect.height;
				}
				
				GUI.DrawTexture(horizontalBubbleRect, bubbleHTip);
			} else {
				var verticalBubbleRect = new Rect(dr.x, dr.y, bubbleVTip.width,
				                                  bubbleVTip.height);
				
				// A face above the bubble gets a tail on the top edge, mirrored by negating its
				// height.
				if (characterPosition.y < dr.y) {
					verticalBubbleRect.y = dr.y + (HSideCorner.height);
					verticalBubbleRect.height = -verticalBubbleRect.height;
				} else {
					verticalBubbleRect.y = dr.y + dr.height - (HSideCorner.height);
				}
				
				verticalBubbleRect.x = Mathf.Clamp(characterPosition.x - verticalBubbleRect.width / 2, dr.x + verticalBubbleRect.width / 2, dr.x + dr.width - verticalBubbleRect.width * 1.5f); 
				if (verticalBubbleRect.x + verticalBubbleRect.width / 2 > dr.x + dr.width / 2) {
					verticalBubbleRect.x += verticalBubbleRect.width;
					verticalBubbleRect.width = -verticalBubbleRect.width;
				}
				GUI.DrawTexture(verticalBubbleRect, bubbleVTip);
			}
			
			// Only runs during repaint, once per frame, after a face position is known.
			MoveIfNecessary(characterPosition);
		} else if (DisplayCloseButton && Event.current.type == EventType.MouseDown) {
			if (GetCloseButtonRectangle().Contains(Event.current.mousePosition) && OnCloseButtonClicked != null) {
				OnCloseButtonClicked.Invoke();
			}
		}
	}
	
	public bool DisableMovement { get; set; }

	public void SetMovementDisabled() {
		DisableMovement = true;
	}
	
	public void SetMovementEnabled() {
		DisableMovement = false;
	}
	
	/// <summary>
	/// Does nothing while an animation runs. Away from home, the bubble returns home when home is
	/// clear of the face, or at once when movement is disabled. Otherwise, if the current rect
	/// covers the face, it steps half a width horizontally away from the face; a 200-wide bubble
	/// moves 100 per step. Each overflow past AllowedSpace wraps the rect to the opposite edge. A
	/// second horizontal overflow resets to the current rect and switches to half-height vertical
	/// steps, and a second vertical overflow returns without moving.
	/// </summary>
	private void MoveIfNecessary(Vector3 characterScreenPos) {
		if (!IsAnimating()){ 
			if (!IsOriginalPosition()) {	
				if(!IsForbiddenPosition(GetGlobalRect(originalRect), characterScreenPos) || DisableMovement) {
					AnimateTo(originalRect);
					return;
				}
			} 
			
			// With movement disabled, the escape search below is never run.
			if (DisableMovement) {
				return;
			}
			var gRect = GlobalRect();
			if (IsForbiddenPosition(gRect, characterScreenPos)) {
				var destinationRect = rect.Copy();
				var horizontalMovement = true;
				var boundariesTouched = false;
				while(IsForbiddenPosition(GetGlobalRect(destinationRect), characterScreenPos)) {
					if (horizontalMovement) {
						if (characterScreenPos.x < gRect.center.x) {
							destinationRect.x += destinationRect.width / 2;
						} else {
							destinationRect.x -= destinationRect.width / 2;
						}
						if (!IsInAllowedSpace(destinationRect)) {
						if (boundariesTouched) {
							destinationRect = rect.Copy();
							horizontalMovement = false;
							boundariesTouched = false;
						}	
						// Overflow on the left wraps to the right edge, and overflow on the right
						// wraps to the left edge. The flag marks that one wrap has happened.
						if (destinationRect.x < AllowedSpace.x) {
							destinationRect.x = AllowedSpace.x + AllowedSpace.width - destinationRect.width;
							boundariesTouched = true;
						}
						if (destinationRect.x > AllowedSpace.x + AllowedSpace.width - destinationRect.width) {
							destinationRect.x = AllowedSpace.x;
							boundariesTouched = true;
						}
						}
					} else {
						if (characterScreenPos.y < gRect.center.y) {
							destinationRect.y += destinationRect.height / 2;
						} else {
							destinationRect.y -= destinationRect.height / 2;
						}
						if(!IsInAllowedSpace(destinationRect)) {
							if (boundariesTouched) {
								// A second vertical overflow gives up, leaving the bubble where it
								// is.
								return;
							}
							if (destinationRect.y < AllowedSpace.y) {
								boundariesTouched = true;
								destinationRect.y = AllowedSpace.y + AllowedSpace.height - destinationRect.height;
							}
							if (destinationRect.y > AllowedSpace.y + AllowedSpace.height - destinationRect.height) {
								boundariesTouched = true;
								destinationRect.y = AllowedSpace.y;
							}
							
						}
						
					}
				}
				
				AnimateTo(destinationRect);
			}
		}
	}

	/// <summary>
	/// Sits over the bubble's top-right corner. Retina uses the texture's full size with 51 and 50
	/// pixel offsets; other screens use half size with 26.
	/// </summary>
	private Rect GetCloseButtonRectangle() {
		var dr =DrawingRect().Copy();
		var closeButtonRect = new Rect();
		closeButtonRect.height = bubbleCloseButton.height;
		closeButtonRect.width = bubbleCloseButton.width;
		if (ScreenHelper.IsRetina()) {
			closeButtonRect.y = dr.y - bubbleCloseButton.height + 51;
			closeButtonRect.x = dr.x + dr.width - 50;
		} else {
			closeButtonRect.width /= 2;
			closeButtonRect.height /= 2;
			closeButtonRect.y = dr.y - closeButtonRect.height + 26;
			closeButtonRect.x = dr.x + dr.width - 26;
		}
		return closeButtonRect;
	}
	
	private bool IsOriginalPosition() {
		// Exact equality, so any drift between rect and originalRect counts as away from home.
		return rect == originalRect;
	}
	
	/// <summary>
	/// The face zone is the rect grown by d on the left and right, raised by d/2 at the top, and
	/// extended 1.5d at the bottom. With d 12, (100,100,200,80) becomes (88,94,224,104).
	/// </summary>
	private bool IsForbiddenPosition(Rect positionRect, Vector3 screenPos) {
		var annoyingRect = positionRect.Copy();	
		var minimumFaceDistance = GetMinimumFaceDistance(mAppState.GetStage().GetActiveCharacter());
		annoyingRect.y -= minimumFaceDistance / 2;
		annoyingRect.x -= minimumFaceDistance;
		annoyingRect.width += 2 * minimumFaceDistance;
		annoyingRect.height += 2 * minimumFaceDistance;
		
		return annoyingRect.Contains(screenPos);
	}

	/// <summary>
	/// True only when all four edges lie inside AllowedSpace; touching an edge still counts as
	/// inside.
	/// </summary>
	private bool IsInAllowedSpace(Rect destinationRect) {
		return destinationRect.y >= AllowedSpace.y && destinationRect.yMax <= AllowedSpace.yMax && destinationRect.x >= AllowedSpace.x && destinationRect.xMax <= AllowedSpace.xMax;
	}
}
