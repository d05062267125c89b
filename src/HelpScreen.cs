/*
 * Onboarding overlay that pages through help panels with PREV and NEXT buttons over a translucent
 * black backdrop. CreatePanels builds six hidden full-screen panels in page order. SetCurrentIndex
 * hides and deactivates the current panel before showing and activating the next, with index -1
 * meaning none. While active, a panel borrows widgets from other top-level panels such as "Tools"
 * and "stage": it reparents them onto itself with their buttons disabled, points arrows at them,
 * and returns them on deactivation. Activating the screen opens the first panel and freezes the
 * speech bubble; deactivating unfreezes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpScreen : GiraffeMainAppScreen {
	private const string HelpFontName = "ShadowsIntoLight";
	private UButton previousButton;
	private UButton nextButton;
	private System.Collections.Generic.List<HelpPanel> mSubPanels;
	private int currentPanelIndex;
	public HelpScreen(UWidget parent, LayoutMargins l, GiraffeAppState appState) :  base(parent, l, appState, UWidget.Orientation.Vertical) {
		SetFullScreen();		
		
		// Alpha 0.75 keeps the app visible behind the help text.
		SetFlatColor("Onboarding", new Color(0f, 0f, 0f, 0.75f));
		
        this.name = "help";
		mSubPanels = new System.Collections.Generic.List<HelpPanel>();

		CreatePanels();

        UButton exitButton = new UButton(this, "EXIT\nHOW TO");
        exitButton.name = "exit";
		exitButton.OnClick += appState.GoToStoryScreen;
		exitButton.Style = this.GetSkin().customStyles[FontManager.HelpFontIndex];
		exitButton.rect = layout.TopRightButtonRect(rect);

		previousButton = new UButton(this, "<PREV");
		nextButton = new UButton(this, "NEXT>");
		previousButton.Style = this.GetSkin().customStyles[FontManager.HelpFontIndex];
		nextButton.Style = this.GetSkin().customStyles[FontManager.HelpFontIndex];
		AssignFont(previousButton, FontSize.MEDIUM);
		AssignFont(nextButton, FontSize.MEDIUM);
		
		previousButton.OnClick += PreviousClicked;
		nextButton.OnClick += NextClicked;
		Rect nextRect = layout.GetWideButtonRect(layout.BottomLeftButtonRect(rect));
		// This is only the initial placement for the PREV/NEXT pair; SetCurrentIndex repositions
		// both whenever the page changes.
		nextRect.x = (rect.width - layout.HorizontalSpacing) / 2 - nextRect.width;
		previousButton.rect = nextRect;
		nextButton.rect = layout.NextHorizontal(nextRect);
		
		AutoLoadButtonsIcons();
		ActivationEvent += OnActivate;
		DeactivationEvent += OnDeactivate;		
		// currentPanelIndex still holds its default 0 here, so this call also hides and
		// deactivates the first panel before leaving no panel current.
		SetCurrentIndex(-1);
    }
	
	private void PreviousClicked() {
		SetCurrentIndex(currentPanelIndex - 1);
	}
	
	private void NextClicked() {
		// On the last panel the button reads DONE> and closes the help, going to the story screen
		// instead of advancing.
		if (currentPanelIndex == mSubPanels.Count - 1) {
			DeactivateImmediate();
			mAppState.GoToStoryScreen();
		} else {
			SetCurrentIndex(currentPanelIndex + 1);
		}
	}
	
	private void SetCurrentIndex(int i) {
		// Index -1 means no panel is current, so nothing is hidden or shown for it.
		if (currentPanelIndex >= 0) {
			mSubPanels[currentPanelIndex].Visible = false;
			mSubPanels[currentPanelIndex].Deactivate();
		}
		currentPanelIndex = i;
		if (currentPanelIndex >= 0) {
			mSubPanels[currentPanelIndex].Visible = true;
			mSubPanels[currentPanelIndex].Activate();
		}
		// PREV is hidden on the first panel and whenever no panel is current.
		previousButton.Visible = currentPanelIndex > 0;
		
		if (currentPanelIndex < mSubPanels.Count - 1) {
			nextButton.Text = "NEXT>";
		} else {
			nextButton.Text = "DONE>";
		}
		
		// Position the buttons...
		Rect nextRect = layout.GetWideButtonRect(layout.BottomLeftButtonRect(rect));
		// With both buttons showing, the first one ends half a spacing left of centre. For
		// example, width 1000, spacing 20 and button width 200 put it at x 290. A lone button is
		// centred, here at x 400.
		if (previousButton.Visible && nextButton.Visible) {
			nextRect.x = (rect.width - layout.HorizontalSpacing) / 2 - nextRect.width;
		} else {
			nextRect.x = (rect.width - nextRect.width) / 2;
		}
		// NEXT takes the slot after PREV only when PREV is visible; otherwise it keeps the centred
		// rect.
		if (previousButton.Visible) {
			previousButton.rect = nextRect;
			nextRect = Layout.NextHorizontal(nextRect);
		}
		nextButton.rect = nextRect;
	}
	
	public UWidget FindHighlightedWidget(string parentPanel, string widgetName) {
		// Looks up a named child of the top-level widget, then a named child of that. A null or
		// empty widgetName returns the panel itself, and null means the panel was not found.
		UWidget top = TopLevelWidget();
		UWidget parent = top.FindChild(parentPanel);
		if (parent != null) {
			if (widgetName != null && widgetName != string.Empty) {
				return parent.FindChild(widgetName);
			} else {
				return parent;
			}
		}
		return null;
	}
	
	void OnActivate() {
		SetCurrentIndex(0);
		// Records that onboarding has been shown, then stops the speech bubble moving and shows
		// its buttons while help is up.
		UnityGate.SetUserHasBeenOnBoarded(1);
		SpeechBubble sb = FindHighlightedWidget("stage", "speech-bubble") as SpeechBubble;
		sb.SetMovementDisabled();
		sb.DisplayButtons();
	}

	void OnDeactivate() {
		// Going back to -1 deactivates the current panel, which hands any borrowed widgets back to
		// their owners.
		SetCurrentIndex(-1);		
		SpeechBubble sb = FindHighlightedWidget("stage", "speech-bubble") as SpeechBubble;
		sb.SetMovementEnabled();
	}
	
	#region Panel Creation
	private void CreatePanels() {
		HelpPanel currentPanel = null;
		currentPanel = NewPanel();
		// First page: a logo whose top and height are both a 5.5th of the screen height, then two
		// medium lines with the first vertically centred.
		float currentY = rect.height / 5.5f;
		float currentHeight = rect.height / 5.5f;
		Texture2D logo = ResourceLocator.FindResource<Texture2D>("UI/Skin/help/TGLogo_White_OnboardingSlide1");
		currentPanel.AddCenteredImage(logo, currentY, currentHeight);		
		currentHeight = rect.height / 10f;
		currentY = (rect.height - currentHeight) / 2;
		ULabel mt = currentPanel.AddCenteredLabel(null, "Create and share a quick, animated",
		                  currentY, currentHeight, FontSize.MEDIUM);
		currentY = mt.rect.yMax + Layout.VerticalSpacing;
		currentPanel.AddCenteredLabel(null, "message called a Gami",
		                  currentY, currentHeight, FontSize.MEDIUM);	
		currentPanel = NewPanel();
		currentY = layout.VerticalMargin;
		currentHeight = rect.height / 5f;

		ULabel gml= currentPanel.AddCenteredLabel(null, "Here's a Gami",
		                  currentY, currentHeight, FontSize.LARGE);
		currentY = gml.rect.yMax + Layout.VerticalSpacing;
			
		// Need to a normal icon button here...
		Texture2D playTexture = ResourceLocator.FindResource<Texture2D>("UI/Skin/Help/play-example");
		USkinLessButton tutorialPlayButton = new USkinLessButton(currentPanel, playTexture, "");
		currentHeight = rect.height / 2;
		// Second page: the play image is sized 16:9 at half the screen height, centred below the
		// title. For example, 800 tall gives about 711 by 400.
		Rect tutorialButtonRect = Layout.CenterRect(rect, currentHeight * 16 / 9, currentHeight);
		tutorialButtonRect.y = currentY;
		tutorialPlayButton.rect = tutorialButtonRect;
		tutorialPlayButton.OnClick += PlayExampleGami;	
		
		currentPanel = NewPanel();

		currentY = layout.VerticalMargin;
		currentHeight = rect.height / 5f;
		
		ULabel getStarted = currentPanel.AddCenteredLabel(null, "Get Started",
		                  currentY, currentHeight, FontSize.LARGE);
		// Fitting the title to its text gives the x shared by the three left-aligned tool labels.
		// Their rect runs from there to the right edge, is 0.8 of the title's height, and is
		// vertically centred.
		getStarted.FitSizeToText(true);
		Rect getStartedRect = getStarted.rect;
		getStartedRect.width = rect.width - getStartedRect.x;
		getStartedRect.height *= 0.8f;
		getStartedRect.y = (rect.height - getStartedRect.height) / 2;
		
		ULabel getStarted2 = currentPanel.AddCenteredLabel(null, "Change its mood",
		                  currentY, currentHeight, FontSize.MEDIUM);		
		getStarted2.alignment = TextAnchor.MiddleLeft;
		getStarted2.rect = getStartedRect;
		
		// The mood label sits in the centred row, the actor label one row above and the setting
		// label one row below, each with an arrow to its tool.
		currentPanel.AddHighLightedWidget("Tools", "mood", getStarted2);

		getStarted2 = currentPanel.AddCenteredLabel(null, "Customize your character",
		                  currentY, currentHeight, FontSize.MEDIUM);		
		getStarted2.alignment = TextAnchor.MiddleLeft;
		getStarted2.rect = Layout.PreviousVertical(getStartedRect);

		currentPanel.AddHighLightedWidget("Tools", "actor", getStarted2);

		getStarted2 = currentPanel.AddCenteredLabel(null, "Choose a setting",
		                  currentY, currentHeight, FontSize.MEDIUM);		
		getStarted2.alignment = TextAnchor.MiddleLeft;
		getStarted2.rect = Layout.NextVertical(getStartedRect);
		currentPanel.AddHighLightedWidget("Tools", "setting", getStarted2);

		// Panel that demonstrates dragging and pinching
		DragPinchHelpPanel dragPanel = new DragPinchHelpPanel(this, mAppState);
		dragPanel.rect = rect;
		dragPanel.Visible = false;
		mSubPanels.Add(dragPanel);
		
		float halfButtonHeight = Layout.ButtonHeight / 2;
		ULabel dragText = dragPanel.AddCenteredLabel(null, "Adjust your character",
		                  (rect.height - halfButtonHeight) / 3, halfButtonHeight,
		                  FontSize.MEDIUM);
		ULabel dragText2 = dragPanel.AddCenteredLabel(null, "by dragging and pinching",
		                                              dragText.rect.yMax, halfButtonHeight,
		                                              FontSize.SMALL);
		
		ULabel rotateText = dragPanel.AddCenteredLabel(null, "Rotate your character", 
		                                               dragText2.rect.yMax + halfButtonHeight, 
		                                               halfButtonHeight,
		                                               FontSize.MEDIUM);
		ULabel rotateText2 = dragPanel.AddCenteredLabel(null, "by swiping around",
		                                                rotateText.rect.yMax, halfButtonHeight, 
		                                                FontSize.SMALL);
		dragText.FitSizeToText(true);
		dragText2.FitSizeToText(true);
		rotateText2.FitSizeToText(true);
		rotateText.FitSizeToText(true);
		
		// All four labels shift by one offset so that dragText starts where a block as wide as
		// rotateText would start if it ended one spacing short of the right edge. For example,
		// width 1000, rotateText 300 wide and spacing 20 give 680, so a dragText at x 350 moves
		// every label 330 to the right.
		float rtw = rect.width - rotateText.rect.width - Layout.HorizontalSpacing;
		
		float xDiff = dragText.rect.x - rtw;
		
		Rect alignRect = dragText.rect;
		alignRect.x -= xDiff;
		dragText.rect = alignRect;
		
		alignRect = dragText2.rect;
		alignRect.x -= xDiff;
		dragText2.rect = alignRect;
		
		alignRect = rotateText2.rect;
		alignRect.x -= xDiff;
		rotateText2.rect = alignRect;
		
		alignRect = rotateText.rect;
		alignRect.x -= xDiff;
		rotateText.rect = alignRect;				

		currentPanel = NewPanel();
		// Fifth page: mic, abc and msg on the stage are borrowed without arrows of their own; any
		// not found come back null.
		UWidget micWidget = currentPanel.AddHighLightedWidget("stage", "mic", null);
		UWidget abcWidget = currentPanel.AddHighLightedWidget("stage", "abc", null);
		UWidget grabWidget = currentPanel.AddHighLightedWidget("stage", "msg", null);
		// Both labels are centred at 55% of the screen width rather than the middle.
		float arrowX = 0.55f * rect.width;

		ULabel recordText = currentPanel.AddCenteredLabel(null, "Record your voice",
		                  (rect.height - halfButtonHeight) / 2, halfButtonHeight,
		                  FontSize.MEDIUM);
		Rect alignRect1 = recordText.rect;
		Vector2 arrowStartPt1 = alignRect1.center;
		arrowStartPt1.x = arrowX;
		alignRect1.center = arrowStartPt1;
		recordText.rect = alignRect1;
		// Arrows go to abc and mic when abc exists, otherwise to msg.
		if (abcWidget != null) {
			currentPanel.AddArrowWidget(recordText, abcWidget);
			currentPanel.AddArrowWidget(recordText, micWidget);
		} else {
			currentPanel.AddArrowWidget(recordText, grabWidget);
		}
		ULabel textEntryText = currentPanel.AddCenteredLabel(null, "or type some dialogue",
		                  recordText.rect.yMax, halfButtonHeight,
		                  FontSize.SMALL);
		Rect alignRect2 = textEntryText.rect;
		Vector2 arrowStartPt2 = alignRect2.center;
		arrowStartPt2.x = arrowX;
		alignRect2.center = arrowStartPt2;
		textEntryText.rect = alignRect2;

		currentPanel = NewPanel();
		currentHeight = Layout.ButtonHeight / 2;
		ULabel showoffT1 = currentPanel.AddCenteredLabel(null, "Show off", 
			          (rect.height - currentHeight) / 2, currentHeight, FontSize.MEDIUM);
		ULabel showoffT2 = currentPanel.AddCenteredLabel(null, "share your Gami with others", 
		                                                 showoffT1.rect.yMax, currentHeight, 
		                                                 FontSize.SMALL);
		showoffT2.FitSizeToText(true);
		// Sixth page: save is highlighted with an arrow from the second label. Both labels then
		// shift so that label starts one button width past the save widget's right edge.
		UWidget shareWidget = currentPanel.AddHighLightedWidget("Tools", "save", showoffT2);
		float ssDiff = showoffT2.rect.x - (shareWidget.rect.xMax + Layout.ButtonWidth);
		
		Rect alignRecting = showoffT1.rect;
		alignRecting.x -= ssDiff;
		showoffT1.rect = alignRecting;
		
		alignRecting = showoffT2.rect;
		alignRecting.x -= ssDiff;
		showoffT2.rect = alignRecting;
	}
	
	/// <summary>
	/// Panels fill the screen, start hidden and are appended, so creation order is page order.
	/// </summary>
	private HelpPanel NewPanel() {
		HelpPanel newPanel = new HelpPanel(this, mAppState);
		newPanel.rect = rect;
		newPanel.Visible = false;
		mSubPanels.Add(newPanel);
		return newPanel;
	}
	#endregion

	private void PlayExampleGami() {
		UnityGate.PlayFullScreenVideo("Tutorial.mp4");
	}

	/// <summary>
	/// Maps each size to a point size for the help font: 16, 32, 48 or 64.
	/// </summary>
	public void AssignFont(UGUIContentsWidget lbl, FontSize size) {
		switch (size) {
		case FontSize.SMALLEST:
			lbl.font = mAppState.FontMgr.LoadClosestFont(HelpFontName, 16, false);
			break;
		case FontSize.SMALL:
			lbl.font = mAppState.FontMgr.LoadClosestFont(HelpFontName, 32, false);
			break;
		case FontSize.MEDIUM:
			lbl.font = mAppState.FontMgr.LoadClosestFont(HelpFontName, 48, false);
			break;
		case FontSize.LARGE:
			lbl.font = mAppState.FontMgr.LoadClosestFont(HelpFontName, 64, false);
			break;
		}
	}

	/// <summary>
	/// One help page that records widgets to borrow and raises its own activation events after
	/// borrowing or returning them.
	/// </summary>
	private class HelpPanel : UWidget {
		protected HelpScreen mHelpScreen;
		protected GiraffeAppState mAppState;
		public UActivatedPanel.ActivationDelegate ActivationEvent;
		public UActivatedPanel.ActivationDelegate DeactivationEvent;
		private List<HightlightWidget> HighLightedWidgets;

		public HelpPanel(HelpScreen parent, GiraffeAppState appState) : base(parent) {
			mHelpScreen = parent;
			mAppState = appState;
			HighLightedWidgets = new List<HightlightWidget>();
		}

		public UWidget AddHighLightedWidget(string parentPanel, string widgetName,
		                                              UWidget arrowFromWidget) {
			// If the widget is not found, nothing is recorded and null is returned.
			UWidget highLightedWidget = mHelpScreen.FindHighlightedWidget(parentPanel, widgetName);
			if (highLightedWidget != null) {
				HighLightedWidgets.Add(new HightlightWidget(highLightedWidget));
				if (arrowFromWidget != null) {
					AddArrowWidget(arrowFromWidget, highLightedWidget);
				}
			}
			return highLightedWidget;
		}

		public UImageWidget AddCenteredImage(Texture2D icon, float y, float height) {
			UImageWidget iw = new UImageWidget(this, icon);
			Rect r = Layout.CenterRect(rect, height * icon.width / icon.height, height);
			r.y = y;
			iw.rect = r;
			return iw;
		}

		public ULabel AddCenteredLabel(Texture2D icon, string text, float y, float height, FontSize size) {
			ULabel mt = new ULabel(this);
			if (icon != null) {
				mt.Icon = icon;
			}
			mt.Text = text;
			mHelpScreen.AssignFont(mt, size);
			Rect commandRect = Layout.CenterRect(rect, rect.width, height);
			commandRect.y = y;
			mt.rect = commandRect;
			return mt;
		}
		
		public void Activate() {
			foreach (HightlightWidget hw in HighLightedWidgets) {
				hw.HighLight(this);
			}
			if (ActivationEvent != null) {
				ActivationEvent();
			}
		}
		
		public void Deactivate() {
			foreach (HightlightWidget hw in HighLightedWidgets) {
				hw.Reparent();
			}
			if (DeactivationEvent != null) {
				DeactivationEvent();
			}
		}
		
		public UImageWidget AddArrowWidget(UWidget arrowFromWidget, UWidget target) {
			return new HelpArrowWidget(this, arrowFromWidget, target);
		}
		
		
		/// <summary>
		/// Remembers a borrowed widget's parent and rect so it can be returned after highlighting.
		/// </summary>
		private class HightlightWidget {
			private UWidget mTarget;
			private UWidget mOriginalParent;
			private Rect mOriginalRect;
			
			public HightlightWidget(UWidget target) {
				mTarget = target;
				mOriginalParent = target.Parent;
				mOriginalRect = target.rect;
			}
			
			public void HighLight(UWidget parent) {
				// These are re-recorded at each highlight, so Reparent restores the state just
				// before this highlight rather than at construction.
				mOriginalParent = mTarget.Parent;
				mOriginalRect = mTarget.rect;
				
				// Buttons inside the widget stay disabled while it is on the help page.
				UWidget.SetSubButtonsEnabled(mTarget, false);

				// The global rect becomes its rect under the screen-filling panel, so it keeps the
				// spot where it was drawn.
				Rect r = mTarget.GlobalRect();
				mTarget.Parent = parent;
				mTarget.rect = r;
			}
			
			public void Reparent() {
				mTarget.Parent = mOriginalParent;
				mTarget.rect = mOriginalRect;

				UWidget.SetSubButtonsEnabled(mTarget, true);
			}
		}
	}
	
	/// <summary>
	/// Shows the live character through a second camera and animates two pinch arrows beside its
	/// face.
	/// </summary>
	private class DragPinchHelpPanel : HelpPanel {
		UImageWidget characterTextureWidget; // displays render of character for dragging/pinching
		Camera characterCam;	// points at character, from same position as main camera
		RenderTexture characterTexture;		// Render of from characterCam
		UImageWidget firstPinch;	// Left image of pinch
		UImageWidget secondPinch;	// Right image of pinch
		PropertyInterpolator scaleAnim; // For pinch animation
        /// <summary>
        /// ActivatePanel's interpolator drives this property by name, so renaming it breaks the
        /// animation.
        /// </summary>
        public float animationScaling { get; set; }
		
		public DragPinchHelpPanel(HelpScreen parent, GiraffeAppState appState) : base (parent, appState) {
			ActivationEvent += ActivatePanel;
			DeactivationEvent += DeactivatePanel;
			
			characterTextureWidget = new UImageWidget(this);
			
			firstPinch = new UImageWidget(this);
			firstPinch.Background = "UI/Skin/help/pinchArrow1";
			firstPinch.ScaleToImage();
			
			secondPinch = new UImageWidget(this);
			secondPinch.Background = "UI/Skin/help/pinchArrow2";
			secondPinch.ScaleToImage();

            animationScaling = 1f;
		}
		
		/// <summary>
		/// Allocates a panel-sized render texture with a 24-bit depth buffer, plus a camera that
		/// renders only the character and customization layers into it. DeactivatePanel destroys
		/// both, so the two calls must stay paired.
		/// </summary>
		private void ActivatePanel() {
			// Show the character texture in characterTextureWidget
			characterTexture = new RenderTexture((int)rect.width, (int)rect.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
			characterTextureWidget.Image = characterTexture;
			characterTextureWidget.rect = rect;
			
			GameObject go = new GameObject();
			go.name = "HelpScreenDragRotateCam";
			characterCam = go.AddComponent<Camera>();
			characterCam.targetTexture = characterTexture;
			characterCam.cullingMask = LayersConstants.CHARACTER_LAYER_MASK | LayersConstants.CUSTOMIZATION_GROUP_LAYER_MASK;
			
			// take over touch control
			mHelpScreen.mFingerController = mAppState.GetDefaultScreen().GetEventController();
			// Touches are routed to the default screen's event controller and the help screen
			// stops handling drags itself. DeactivatePanel undoes both.
			mHelpScreen.HandlesDrag = false;
			
			// Animate the pinch fingers
			scaleAnim = new PropertyInterpolator(0.25f);
			// animationScaling cycles between 1 and 1.25, with 0.25 given to the interpolator,
			// pushing the pinch arrows apart and back.
			scaleAnim.SetTarget(this, "animationScaling");
			scaleAnim.startValue = 1.0f;
			scaleAnim.endValue = 1.25f;
			scaleAnim.cycle = true;
			scaleAnim.Start();			
		}
		
		private void DeactivatePanel() {
			// Display no image
			characterTextureWidget.Image = null;
			// The camera's whole GameObject is destroyed at once, and the field is then cleared so
			// Draw stops syncing it.
			Object.Destroy(characterTexture);
			Object.DestroyImmediate(characterCam.gameObject);
			
			characterCam = null;
			
			// Remove preempt of touch control
			mHelpScreen.mFingerController = null;
			mHelpScreen.HandlesDrag = true;
			
			scaleAnim.Stop();
			scaleAnim = null;
		}
		
		protected override void Draw() {
			// Copies the main camera's pose and projection on every draw so the render lines up
			// with the scene.
			if (characterCam != null) {
				characterCam.transform.position = Camera.main.transform.position;
				characterCam.transform.rotation = Camera.main.transform.rotation;
				characterCam.fieldOfView = Camera.main.fieldOfView;
				characterCam.aspect = Camera.main.aspect;
				characterCam.nearClipPlane = Camera.main.nearClipPlane;
				characterCam.farClipPlane = Camera.main.farClipPlane;
			}
			UpdatePinchWidgets();
			base.Draw();
		}

		private void UpdatePinchWidgets() {
			GameObject character = mAppState.GetStage().GetActiveCharacter();
			// See if the actor is visible
			if (character == null) {
				// With no character or no face blender, the arrows stay where they were.
				return;
			}
			FaceBlender faceBlender = FaceBlender.Get(character);
			if( faceBlender == null )
				return;
			Vector3 facePos = mAppState.GetMainCamera().WorldToScreenPoint(faceBlender.GetFacePosition());
			// Invert Y axis to get screen position
			facePos.y = ScreenHelper.Height() - facePos.y;
			// Move to edges of face
			
			float hOffset = (character.transform.localScale.x / 4);
			// hOffset is a quarter of the character's x scale, so the arrows spread with character
			// size. For example, scale 1, ButtonWidth 120 and animationScaling 1.25 put the first
			// arrow 37.5 + 50 = 87.5 left of the face.
			Rect firstRect = firstPinch.rect;
			Rect secondRect = secondPinch.rect;
			float aScaling = animationScaling * (Layout.ButtonWidth/3);

			// The first arrow sits left of the face and the second right and further down. As
			// aScaling grows, it moves the first up-left and the second down-right.
			firstRect.center = new Vector2(facePos.x - hOffset * 5 * Layout.ButtonWidth / 4 - aScaling,
				                           facePos.y + hOffset * Layout.ButtonHeight - aScaling);
			secondRect.center = new Vector2(facePos.x + hOffset * 5 * Layout.ButtonWidth / 4 + aScaling,
				                           facePos.y + 2 * hOffset * Layout.ButtonHeight + aScaling);			
			firstPinch.rect = firstRect;
			secondPinch.rect = secondRect;
		}
	}
	
	private class HelpArrowWidget : UImageWidget {
		private UWidget mFrom;
		private UWidget mTo;
		
		public HelpArrowWidget(UWidget parent, UWidget from, UWidget to) : base(parent) {
			// The arrow image is chosen by the target widget's name plus "Arrow".
			Image = ResourceLocator.FindResource<Texture2D>("UI/Skin/help/" + to.name + "Arrow");
			mFrom = from;
			mTo = to;
		}

		// To create rect, we just need to see if one rect is to the left
		// and above, or left in the middle or left and below.
		private void ReplaceArrow() {
			// Works in global rects, so arrows follow borrowed widgets wherever they are drawn.
			Rect fRect = mFrom.GlobalRect();
			Rect tRect = mTo.GlobalRect();
			Vector2 midPoint = (tRect.center + fRect.center) / 2;
			Rect r = new Rect(0, 0, 0, 0);
			if ((fRect.y > tRect.y && fRect.y <= tRect.yMax) ||
				(tRect.y > fRect.y && tRect.y <= fRect.yMax)) {
				// not above or below so we can do a straight across arrow
				r.x = tRect.xMax;
				// Overlapping vertical spans give a horizontal arrow from the target's right edge
				// to one spacing before the source. For example, a target ending at x 100, a
				// source at 300 and spacing 20 give width 180, and a 64 by 32 image makes it 90
				// tall.
				r.width = fRect.x - r.x - Layout.HorizontalSpacing;
				r.height = (r.width * Image.height) / Image.width;
				// The arrow's y follows the target's centre when that centre is below the source's
				// top edge; otherwise it uses the midpoint of the two centres.
				if (tRect.center.y > fRect.y) {
					if (tRect.center.y > fRect.y) {
						midPoint.y = tRect.center.y;
					}
				}
				midPoint.x = r.center.x;
				r.center = midPoint;
			} else if ((fRect.x > tRect.x && fRect.x <= tRect.xMax) ||
				(tRect.x > fRect.x && tRect.x <= fRect.xMax)) {
				// Same thing for Col
				bool reverse = false;
				// Overlapping horizontal spans give a vertical arrow in the gap between the rects.
				// When the source is above the target, the gap runs from source bottom to target
				// top and reverse is set.
				if (fRect.center.y > tRect.center.y) {
					r.y = tRect.yMax + Layout.VerticalSpacing;
					r.height = fRect.y - r.y - Layout.VerticalSpacing;
				} else {
					reverse = true;
					r.y = fRect.yMax + Layout.VerticalSpacing;
					r.height = tRect.y - fRect.yMax - Layout.VerticalSpacing;
				}
				// Width follows the image's aspect ratio from the height.
				r.width = (r.height * Image.width) / Image.height;
				if (tRect.center.x > fRect.x) {
					if (tRect.center.x > fRect.x) {
						midPoint.x = tRect.center.x;
					}
				}
				midPoint.y = r.center.y;
				r.center = midPoint;
				// if we are going up, flip it
				if (reverse) {
					// The height is negated with y at the former bottom edge, so the image draws
					// flipped vertically.
					float h = r.yMax;
					r.height = -r.height;
					r.y = h;
				}
					
			} else {
				// neither of these. Put it midway
				if (tRect.xMax < fRect.x) {
					// Otherwise the rect spans the horizontal gap between the rects and runs from
					// one rect's centre height to one spacing short of the other's top.
					r.x = tRect.xMax + Layout.HorizontalSpacing;
					r.width = fRect.x - r.x - Layout.HorizontalSpacing;
				} else {
					r.x = fRect.xMax + Layout.HorizontalSpacing;
					r.width = tRect.x - r.x - Layout.HorizontalSpacing;					
				}
				if (tRect.yMax < fRect.y) {
					r.y = tRect.center.y;
					r.height = fRect.y - r.y - Layout.VerticalSpacing;
				} else {
					r.y = fRect.center.y;
					r.height = tRect.y - r.y - Layout.VerticalSpacing;
				}
			}
			rect = r;
		}
		
		protected override void Draw() {
			// The arrow is recomputed only on repaint events, so it tracks its widgets as they
			// move.
			if (RepaintEvent()) {
				ReplaceArrow();
			}
			base.Draw();
		}
		
	}

    /// <summary>
    /// Sizes used by AssignFont; each member maps to one point size.
    /// </summary>
    public enum FontSize {
		SMALLEST,
		SMALL, 
		MEDIUM,
		LARGE
	}
}
