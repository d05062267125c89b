/*
 * Builds the character customization screen: a start panel of body and wardrobe buttons, a
 * scrollable base panel repeating those buttons, a part panel of option thumbnails with a colour
 * column beside it, and a colour drawer for skin and eye swatches. Button clicks flow from
 * CharacterScreen into CharacterCustomizer, FaceBlender and the voice selector of the active
 * character. Per-part entitlement lists and their current indices are kept in two dictionaries,
 * which are rebuilt on activation and on gender change. CustomizationPartPanel calls back into
 * CharacterScreen.SelectPartEntitlement, which records the new index and calls the panel's
 * OnPartSelected to update its highlights. The colour drawer's name acts as its mode and decides
 * which attribute a swatch click changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Owns four panels that swap visibility: the start panel is shown on activation and after back,
/// while the base panel, part panel and colour drawer replace it once a body or wardrobe choice is
/// opened.
/// </summary>
public class CharacterScreen : GiraffeMainAppScreen
{
	
	private VoiceSelector voiceSelector ;
	
	/// <summary>
	/// Entitlements of the active character's model grouped by body part name; it only has keys for
	/// parts the store holds entitlements for, and CollectEntitlementsForActiveCharacter rebuilds
	/// it.
	/// </summary>
	private Dictionary<string, List<CharacterPartEntitlement>> mEntitlements;
	/// <summary>
	/// Per body part, the index in mEntitlements of the applied entitlement, or -1 when none of
	/// them is applied.
	/// </summary>
	private Dictionary<string, int> mCurrentEntitlements;
	
	/// <summary>
	/// When false, CollectEntitlementsForActiveCharacter returns early and SelectNextPart cycles
	/// parts directly on the customizer.
	/// </summary>
	private Boolean mIsUsingEntitlements = true;
	
	private CustomizationPartPanel mPartPanel;
	
    PartDrawer basePanel;
	UActivatedPanel mStartPanel;
	private ColorDrawer mColorDrawer;
	
	/// <summary>
	/// Eye colour option names in the same order as the drawer's swatches, so a swatch index maps
	/// back to a name; filled when the eye drawer is built.
	/// </summary>
	private List<string> eyesColorNames;
	
	private DelayedCall ResetCamCall;
	
	/// <summary>
	/// Filled lazily by GetPartLabel on first use.
	/// </summary>
	private Dictionary<string, string> PartLabels = new Dictionary<string, string>();
	
	private string DefaultTitle = "CUSTOMIZE YOUR CHARACTER";
	
    public CharacterScreen(UWidget parent, LayoutMargins margins, GiraffeAppState appState)
        : base (parent, margins, appState, Orientation.Vertical)
    {
		name = "character";
		
		voiceSelector = new VoiceSelector(appState) ;
		
        SetSidePanelWidth(1);
        Rect r = rect;
        r.x = 0;
        r.y = 0;
		
        basePanel = new PartDrawer(this);
        Rect basePanelRect = r;
        // Widening by 16 scaled pixels while shifting left by the same amount keeps the right edge
        // in place; 16 scaled pixels is also the width PartDrawer gives its scroll indicator.
        basePanelRect.width += 16 * Layout.scalingRatio;
        basePanelRect.x -= 16 * Layout.scalingRatio;
        basePanel.ActivatedRect = basePanelRect;
		
        basePanel.Background = Background;
        basePanel.DisplayBorders = true;
		
		mPartPanel = new CustomizationPartPanel(this, appState);
		// The part panel sits directly left of the base panel, and the colour drawer reuses the
		// same rect; ActivateColorPanel and ActivatePartPanel each deactivate the other.
		r.width = mPartPanel.GetPanelWidth();
		r.x = basePanelRect.x - r.width;
		mPartPanel.ActivatedRect = r;
		mPartPanel.Background = Background;

		mColorDrawer = new ColorDrawer(this);
        mColorDrawer.ActivatedRect = r;
        mColorDrawer.Background = Background;
		
		mColorDrawer.OnColorIndexChanged += OnColorDrawerSelectionChanged;
		
		CustomizationFingerController fingerCtrl = new CustomizationFingerController(this);
		mFingerController = fingerCtrl;
		
		// Activation handlers run in subscription order: camera reset, story stop, base panel
		// shown and side panels hidden, then entitlements collected, and finally
		// DeactivatePartPanel hides the base panel again and leaves the start panel visible.
		this.ActivationEvent += ResetToOriginalCameraPos;
		this.ActivationEvent += appState.StopStory;
		this.ActivationEvent += basePanel.ActivateImmediate;
		this.ActivationEvent += mPartPanel.DeactivateImmediate;
		this.ActivationEvent += mColorDrawer.DeactivateImmediate;
		
		// On leaving the screen, any pending camera reset is cancelled, eye look-at is restored
		// and the story controller reapplies mood to the actor.
		this.DeactivationEvent += CancelResetCall;
		this.DeactivationEvent += ResetCharacterLookAt;
		this.DeactivationEvent += UpdatePostureAfterPartChanged;
		
		UWidget defaultTextBox = CreateTitleBox(DefaultTitle);
		defaultTextBox.AnimationTime = 0;
		this.ActivationEvent += CollectEntitlementsForActiveCharacter;
		
		this.ActivationEvent += DeactivatePartPanel;

		CreateStartPanel();
		CreateBasePanel();

		basePanel.name = "BasePanel";
		mColorDrawer.name = "BaseColorDrawer";
		mStartPanel.name = "StartPanel";
		mPartPanel.name = "PartsPanel";
		mPartPanel.Activated = false;
		// Background is cleared only after the child panels copied it, so they keep it while the
		// screen itself has none.
		Background = string.Empty;
		
		AutoLoadButtonsIcons();
    }

	/// <summary>
	/// The button's name is the part key, which OnPartClicked reads back from the sender to know
	/// which part to customize.
	/// </summary>
	private UButton CreatePartButton(UWidget parent, string partName, Rect ButtonRect)
	{
		UButton button = new UButton(parent, null, GetPartLabel(partName)); 
        button.OnClick += OnPartClicked;
		button.name = partName;
		button.rect = ButtonRect;
		return button;
	}
	
	/// <summary>
	/// Lays out a single column inside the base panel's scroll viewport, using the same button
	/// names as the start panel so ToggleButtonWithName can highlight entries by key.
	/// </summary>
	private void CreateBasePanel()
	{
        Rect r = layout.TopLeftButtonRect();
		UButton button = new UButton(basePanel.Viewport(), null, "GENDER");
        button.OnClick += OnGenderClicked;
		button.name = "gender";
		button.rect = r;

		r = layout.NextVertical(r);
        button = new UButton(basePanel.Viewport(), null, "SKIN TONE");
        button.OnClick += OnSkinClicked;
		button.name = "skintone";
        button.rect = r;

		r = layout.NextVertical(r);
        button = new UButton(basePanel.Viewport(), null, "EYES");
        button.OnClick += OnEyesClicked;
		button.name = "eyes";
        button.rect = r;
		
		r = layout.NextVertical(r);
        button = new UButton(basePanel.Viewport(), null, "HEAD");
        button.OnClick += OnBobbleHeadClicked;
		button.name = "head";
        button.rect = r;
		
		r = layout.NextVertical(r);
		CreatePartButton(basePanel.Viewport(), "hair", r);
		r = layout.NextVertical(r);
		CreatePartButton(basePanel.Viewport(), "shirt", r);
		r = layout.NextVertical(r);
		CreatePartButton(basePanel.Viewport(), "pants", r);
		r = layout.NextVertical(r);
		CreatePartButton(basePanel.Viewport(), "shoes", r);
		r = layout.NextVertical(r);
 }
	
    void CreateStartPanel()
    {
        mStartPanel = new UActivatedPanel(this);
        mStartPanel.SetFlatColor("DefaultPanel", new Color(0f, 0f, 0f, 0.5f));
        mStartPanel.Background = Background;
        Rect drawerRect = ActivatedRect;
        drawerRect.x = drawerRect.y = 0;
        // The drawer fits two buttons, both margins and one gap; e.g. margin 10, button 100 and
        // spacing 8 give 10*2 + 100*2 + 8 = 228. With right alignment it is pushed against the
        // screen's right edge.
        drawerRect.width = Layout.HorizontalMargin * 2 + Layout.ButtonWidth * 2 + Layout.HorizontalSpacing * 1;
        if (alignment == Alignment.Right) {
            drawerRect.x = ActivatedRect.width - drawerRect.width;
        }
        mStartPanel.ActivatedRect = drawerRect;

        Rect r = layout.TopLeftButtonRect();
        ULabel title = new ULabel(mStartPanel, "BODY");
        Rect titleRect = layout.GetWideButtonRect(r);
        titleRect.height = layout.LabelHeight();
        title.rect = titleRect;
        // In each row the right button takes NextHorizontal of r, and only the left rect r moves
        // down.
        r.y += titleRect.height + layout.VerticalSpacing;
        UButton button = new UButton(mStartPanel, null, "GENDER");
        button.OnClick += new UAbstractButton.ClickedDelegate(OnGenderClicked);
        button.name = "gender";
        button.rect = r;
		
        button = new UButton(mStartPanel, null, "SKIN TONE");
        button.OnClick += new UAbstractButton.ClickedDelegate(OnSkinClicked);
        button.name = "skintone";
        button.rect = layout.NextHorizontal(r);
		
        r = layout.NextVertical(r);
        button = new UButton(mStartPanel, null, "EYES");
        button.OnClick += new UAbstractButton.ClickedDelegate(OnEyesClicked);
        button.name = "eyes";
        button.rect = r;
		
        button = new UButton(mStartPanel, null, "HEAD");
        button.OnClick += new UAbstractButton.ClickedDelegate(OnBobbleHeadClicked);
        button.name = "head";
        button.rect = layout.NextHorizontal(r);
       	r = layout.AddDivider(mStartPanel, r);
		
        title = new ULabel(mStartPanel, "WARDROBE");
        titleRect = layout.GetWideButtonRect(r);
        // The wardrobe title is a quarter of a wide button's height, whereas the BODY title uses
        // LabelHeight.
        titleRect.height /= 4;
        title.rect = titleRect;
        r.y += titleRect.height + layout.VerticalSpacing;
		
		CreatePartButton(mStartPanel, "hair", r);
		CreatePartButton(mStartPanel, "shirt", layout.NextHorizontal(r));
        r = layout.AddDivider(mStartPanel, r);
		
		CreatePartButton(mStartPanel, "pants", r);
		CreatePartButton(mStartPanel, "shoes", layout.NextHorizontal(r));
        r = layout.AddDivider(mStartPanel, r);
    }
	
	/// <summary>
	/// When the start panel is already showing, returning false leaves the back action unhandled by
	/// this screen; otherwise the drawers close, the start panel returns and the action is
	/// consumed.
	/// </summary>
	public override bool PerformBackAction()
    {
		if(mStartPanel.Activated)
		{
			return false;
		}
		else
		{
			DeactivatePartPanel();
			return true;
		}
    }
	
	/// <summary>
	/// Rebuilds the open part panel from the stored lists and does nothing while it is hidden.
	/// </summary>
	public void RefreshPartPanel()
	{
		if (mPartPanel.Activated)
		{
			String partName = mPartPanel.BodyPart;
			// BodyPart is set by ActivatePartPanel, which CustomizePart calls only for parts
			// present in mEntitlements.
			mPartPanel.UpdateEntitlements(partName , mEntitlements[partName], mCurrentEntitlements[partName]);
		}
	}
	
	/// <summary>
	/// An unknown part name gets an empty label, so its button or title shows no text.
	/// </summary>
	string GetPartLabel(string partName)
	{
		if(PartLabels.Count == 0)
		{
			PartLabels.Add("hair", "HAIR");
			PartLabels.Add("shirt", "TOP");
			PartLabels.Add("pants", "BOTTOM");
			PartLabels.Add("shoes", "SHOES");
		}
		if(PartLabels.ContainsKey (partName))
			return PartLabels[partName];
		else
			return string.Empty;
	}
	
	/// <summary>
	/// Keeps every store CharacterPartEntitlement whose SourceModel equals the active character's
	/// GameObject name, appended per body part in store order. A part's current index is the
	/// position of the applied entitlement; if several are applied the last one scanned wins, and a
	/// part with none stays at -1. Example: three hair entries with only the second applied give
	/// mCurrentEntitlements["hair"] == 1.
	/// </summary>
	void CollectEntitlementsForActiveCharacter()
	{
		if(!mIsUsingEntitlements)
		{
			return;
		}
		// New dictionaries on each call mean entries from a previously active character never
		// remain.
		mEntitlements = new Dictionary<string, List<CharacterPartEntitlement>>();
		mCurrentEntitlements = new Dictionary<string, int>();
		GameObject activeCharacter = GetStage().GetActiveCharacter();
		CharacterCustomizer cc = CharacterCustomizer.Get(activeCharacter);
        foreach (Entitlement e in Store.AllEntitlements.Values) {
			
			if (e is CharacterPartEntitlement)
			{
				CharacterPartEntitlement p = (CharacterPartEntitlement) e;
				if (p.SourceModel == activeCharacter.name) {
					
					if (!mEntitlements.ContainsKey(p.Bodypart)) {
						mEntitlements.Add(p.Bodypart, new List<CharacterPartEntitlement>());
						mCurrentEntitlements.Add(p.Bodypart, -1);
					}
					mEntitlements[p.Bodypart].Add(p);
					if (cc.IsEntitlementApplied(p)) {
						mCurrentEntitlements[p.Bodypart] = mEntitlements[p.Bodypart].Count - 1;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Gender is the active character index, and the next index wraps modulo the available
	/// character count; e.g. with two characters 1 becomes (1+1)%2 = 0.
	/// </summary>
	void OnGenderClicked()
	{
		// New voice selection part
		int nextIndex = (GetStage().GetActiveCharacterIndex()+1)%(mAppState.GetAvailableCharacterCount()) ; 
	
		// Select Voice according to Gender
		if(voiceSelector.GetSelectedVoice().Female() && nextIndex==1)
		{
			voiceSelector.SelectFirstGenderVoice(VoiceSelector.Voice.Gender.Male) ;
			VoiceSelector.Voice vs = voiceSelector.GetSelectedVoice();
			UnityGate.DebugLog("AutoSelected Voice:"+vs.name);
		}
		else if(voiceSelector.GetSelectedVoice().Male() && nextIndex==0)
		{
			voiceSelector.SelectFirstGenderVoice(VoiceSelector.Voice.Gender.Female) ;
			VoiceSelector.Voice vs = voiceSelector.GetSelectedVoice();
			UnityGate.DebugLog("AutoSelected Voice:"+vs.name);
		}
		
		// Apply Gender
		GetStage().SetActiveCharacterIndex(nextIndex, null, null) ;
		
		// Entitlements are rebuilt because they are keyed to the new character's model; the side
		// drawers close and the base panel highlights clear because they showed the previous
		// character.
		CollectEntitlementsForActiveCharacter();
		mColorDrawer.Deactivate();
		mPartPanel.Deactivate();
		CustomizationPartPanel.ToggleButtonWithName(basePanel.Scroll(), string.Empty);
		ResetToOriginalCameraPos();
	}
	
	/// <summary>
	/// Advances a part by one. Parts without an entitlement list cycle the customizer's own
	/// options, while parts with one step the stored index and wrap: with three entries, 2 goes to
	/// 3, which equals the count and becomes 0, and -1 (none applied) goes to 0.
	/// </summary>
	void SelectNextPart(string partName)
	{
		CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
		if (cc != null)
		{
			if(!mIsUsingEntitlements || !mEntitlements.ContainsKey(partName))
			{
				cc.SelectNextPart(partName);
				PlayCustomizationAnimation(partName);
				CancelResetCall();
				ResetToOriginalCameraPos();
				if(cc.PartHasAnimationFilters(partName))
				{
					UpdatePostureAfterPartChanged();
				}
			}
			else
			{
				mCurrentEntitlements[partName] = mCurrentEntitlements[partName] + 1;
				if(mCurrentEntitlements[partName] == mEntitlements[partName].Count)
				{
					mCurrentEntitlements[partName] = 0;	
				}
				SelectPartEntitlement(mEntitlements[partName][mCurrentEntitlements[partName]]);
			}
		}
	}

	/// <summary>
	/// Selection path shared by this screen and CustomizationPartPanel. It applies the entitlement
	/// and stores its list position so later steps continue from it. It then plays the part's
	/// animation, frames the full body and updates the part panel's highlights.
	/// </summary>
	public void SelectPartEntitlement(CharacterPartEntitlement p)
	{
		CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
		if (cc != null)
		{
			cc.ApplyEntitlement(p);
			// IndexOf gives -1 for an entitlement not in the stored list, which SelectNextPart
			// then treats like no selection.
			mCurrentEntitlements[p.Bodypart] = mEntitlements[p.Bodypart].IndexOf(p);
			PlayCustomizationAnimation(p.Bodypart);
			CancelResetCall();
			ResetToOriginalCameraPos();
			mPartPanel.OnPartSelected(p);
			// Mood posture is reapplied only for parts the customizer reports as having animation
			// filters.
			if(cc.PartHasAnimationFilters(p.Bodypart))
			{
				UpdatePostureAfterPartChanged();
			}
		}

	}

	private void UpdatePostureAfterPartChanged()
	{
		mAppState.GetStoryController().ApplyMoodChangeToActor();
	}
	
	/// <summary>
	/// RepositionScroll refits the base panel's scroll area to its rect before the colour drawer
	/// appears beside it.
	/// </summary>
	private void ActivateColorPanel()
	{
		mStartPanel.Deactivate();
		basePanel.Activate();
		basePanel.RepositionScroll();
		mPartPanel.Deactivate();
		mColorDrawer.Activate();
	}
	
	/// <summary>
	/// Fills the part panel with the part's options before activating it; that activation also
	/// places and shows its colour column. The part's base button is highlighted and the title
	/// shows its label.
	/// </summary>
	private void ActivatePartPanel(string partName)
	{
		ResetToOriginalCameraPos();
		mPartPanel.UpdateEntitlements(partName , mEntitlements[partName], mCurrentEntitlements[partName]);
		mPartPanel.Activate();
		basePanel.Activate();
		CustomizationPartPanel.ToggleButtonWithName(basePanel.Scroll(), partName);
		mColorDrawer.Deactivate();
		mStartPanel.Deactivate();
		DisplayTitleMessage(GetPartLabel(partName), 0);
	}
	
	/// <summary>
	/// The drawer's name selects the target: "skin" sets the tone by swatch index, and "eyes" maps
	/// the index through eyesColorNames to a colour name. Any other name ignores the click.
	/// </summary>
	void OnColorDrawerSelectionChanged(int index)
	{
		if(mColorDrawer.name == "skin")
		{
			CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
			if (cc != null)
			{
				cc.SelectSkinTone(index);
			}
		}
		else if(mColorDrawer.name == "eyes")
		{
			CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
			if (cc != null)
			{
				cc.SetCurrentOptionSelectedColor("eyes", eyesColorNames[index]);
			}
		}
	}
	
	/// <summary>
	/// A repeat click while the skin drawer is open cycles to the next tone without rebuilding;
	/// e.g. with four tones, index 3 goes to (3+1)%4 = 0. Otherwise the drawer is rebuilt with the
	/// first colour of each tone's palette as its swatch.
	/// </summary>
	void OnSkinClicked()
	{
		CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
		
		DisplayTitleMessage("SKIN TONE", 0);
		
		if (cc != null)
		{
			if(mColorDrawer.Activated && mColorDrawer.name == "skin")
			{
				int index = cc.GetSelectedSkinToneIndex();
				cc.SelectSkinTone( (index +1) % cc.GetSkinToneCount() );
				mColorDrawer.HighlightIndex(cc.GetSelectedSkinToneIndex());
			}
			else
			{
				mColorDrawer.Viewport().ClearChildren();
				mColorDrawer.name = "skin";
				List<Color> firstColorSkin = new List<Color>();
				for(int i = 0; i < cc.GetSkinToneCount(); i++)
				{
					List<Color> skinTone = cc.GetSkinTonePalette(i);
					firstColorSkin.Add(skinTone[0]);
				}	
				mColorDrawer.SetColors(firstColorSkin);
				mColorDrawer.HighlightIndex(cc.GetSelectedSkinToneIndex());
				
				ActivateColorPanel();
				CustomizationPartPanel.ToggleButtonWithName(basePanel.Scroll(), "skintone");
				ResetToOriginalCameraPos();
			}
		}
	}

	/// <summary>
	/// Head scale steps 1, 2, 3, 4 and then back to 1; any value of 4 or more resets to 1, so a
	/// fractional 2.5 runs 3.5, 4.5, then 1.
	/// </summary>
	void OnBobbleHeadClicked()
	{
		FaceBlender fb = FaceBlender.Get(GetStage().GetActiveCharacter());
		
		DisplayTitleMessage("HEAD SIZE", 0);
		
		if (fb != null)
		{
			float scale = fb.BobbleHeadScaling;
			
			if (scale < 4)
			{
				scale += 1;
			}
			else
			{
				scale = 1;
			}
			
			fb.BobbleHeadScaling = scale;
			
			mColorDrawer.Deactivate();
			mPartPanel.Deactivate();
			CustomizationPartPanel.ToggleButtonWithName(basePanel.Scroll(), string.Empty);
			ResetToOriginalCameraPos();
		}
	}
	
	/// <summary>
	/// Mirrors OnSkinClicked for eye colours. A repeat click while the eye drawer is open calls
	/// SelectNextPart on "eyes" without rebuilding the swatches; otherwise the swatches are built
	/// from the current eye option's colours.
	/// </summary>
	void OnEyesClicked()
	{
		CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter()) ;
	
		DisplayTitleMessage("EYE COLOR", 0);
		
		if(mColorDrawer.Activated && mColorDrawer.name == "eyes")
		{
			cc.SelectNextPart("eyes");
		}
		else
		{
			mColorDrawer.Viewport().ClearChildren();
			mColorDrawer.name = "eyes";
	
			eyesColorNames = cc.GetCurrentOptionColors("eyes");
			List<Color> firstColorEye = new List<Color>();
			for(int i = 0; i < eyesColorNames.Count; i++)
			{
				List<Color> eye = cc.GetCurrentOptionColorPalette("eyes", eyesColorNames[i]);
				// Each swatch drops the palette's first entry and shows the most saturated colour
				// among the rest.
				eye.RemoveAt(0);
				
				firstColorEye.Add( HSVColor.FindMostSaturated(eye) );
			}
			mColorDrawer.SetColors(firstColorEye);
			ActivateColorPanel();
		}
		
		CustomizationPartPanel.ToggleButtonWithName(basePanel.Scroll(), "eyes");
		// The highlight looks the colour up in eyesColorNames from the last rebuild; a colour
		// missing from it gives -1, which toggles no swatch. The camera then frames the face
		// instead of the full body.
		mColorDrawer.HighlightIndex( eyesColorNames.IndexOf(cc.GetCurrentOptionSelectedColor("eyes")) );
		mAppState.FocusCameraOnCharacterFace();

	}
	
	/// <summary>
	/// The first click on a part with entitlements opens the panel for it, or switches the panel to
	/// it, without changing the character. Clicks while the panel already shows that part advance
	/// through the panel, which skips locked entries. Parts without an entitlement list always
	/// advance directly.
	/// </summary>
	void CustomizePart(string partName)
	{
		Boolean invokedNextPart = true;
		
		if(mEntitlements.ContainsKey(partName))
		{
			if((!mPartPanel.Activated) || (mPartPanel.BodyPart != partName))
			{
				invokedNextPart = false;
				ActivatePartPanel(partName);
			}
		}
		
		// Body parts without entitlements cycle their options on the character itself.
		if(invokedNextPart)
		{
			if(mEntitlements.ContainsKey(partName))
				mPartPanel.SelectNextPart();
			else
				SelectNextPart(partName);
		}
	}
	
	void OnPartClicked()
	{
		CustomizePart(UAbstractButton.sender().name);
	}
	
	/// <summary>
	/// Reports the customizer's enabled flag, or false when the active character has no customizer.
	/// </summary>
	bool IsCustomizing()
	{
		CharacterCustomizer cc = CharacterCustomizer.Get(GetStage().GetActiveCharacter());
		if (cc != null)
		{
			return cc.mEnabled;
		}
		return false;
	}
	
	/// <summary>
	/// Animation tags use "bottom" and "top" for pants and shirt. The first animation tagged with
	/// both "customize" and the part plays, and eye look-at is disabled for its length; when no
	/// animation matches or its length is zero, look-at is left alone.
	/// </summary>
	void PlayCustomizationAnimation(string partName)
	{
		CharacterAnimationController animationController = CharacterAnimationController.Get(GetStage().GetActiveCharacter());
		
		if(partName == "pants")
		{
			partName = "bottom";
		} 
		else if(partName == "shirt")
		{
			partName = "top";
		}
		List<string> tags = new List<string>();
		tags.Add("customize");
		tags.Add(partName);
		List<string> foundAnims = animationController.GetAnimationsWithTags(tags);
		if(foundAnims.Count > 0)
		{
			animationController.PlayAnimation(foundAnims[0]);
			float duration = animationController.GetAnimationLength(foundAnims[0]);
			if(duration > 0)
			{
				EyesController ec = EyesController.Get(GetStage().GetActiveCharacter());
				ec.DisableLookAt(duration);
			}
		}
	}
	
	/// <summary>
	/// Turns eye look-at back on after PlayCustomizationAnimation disabled it; runs when the screen
	/// is left.
	/// </summary>
	public void ResetCharacterLookAt()
	{
		EyesController ec = EyesController.Get(GetStage().GetActiveCharacter());
		if (ec != null)
		{
			ec.lookAtEnabled = true;
		}
	}
	
	/// <summary>
	/// Clearing the reference after cancelling makes repeated calls do nothing.
	/// </summary>
	public void CancelResetCall()
	{
		if(ResetCamCall != null)
		{
			ResetCamCall.Cancel();
			ResetCamCall = null;
		}	
	}
	
	public  void ResetToOriginalCameraPos()
	{
		mAppState.FocusCameraOnFullCharacter();
	}
	
	/// <summary>
	/// Returns to the start state: every drawer closes, the start panel shows, the camera frames
	/// the full character and the default title returns.
	/// </summary>
	void DeactivatePartPanel()
	{
		mPartPanel.Deactivate();
		mColorDrawer.Deactivate();
		basePanel.Deactivate();
		mStartPanel.Activate();
		ResetToOriginalCameraPos();
		DisplayTitleMessage(DefaultTitle, 0);
	}
};

/// <summary>
/// Drawer whose content lives in a vertical scroll area. Children go into Viewport(), and the
/// scroll area is refitted to ActivatedRect on each activation so a changed rect takes effect.
/// </summary>
class PartDrawer : UDrawerPanel
{
    private UScrollArea scrollArea;
	public PartDrawer(UWidget parent) : base(parent)
    {
        HandlesDrag = true;
        scrollArea = new UScrollArea(this);
        scrollArea.ScrollOrientation = Orientation.Vertical;
        float scrollIndicatorWidth = 16 * Layout.scalingRatio;
        scrollArea.CreateScrollIndicator(scrollIndicatorWidth);
        ActivationEvent += RepositionScroll;
    }
	
    public void RepositionScroll()
    {
        scrollArea.rect = new Rect(0, 0, ActivatedRect.width, ActivatedRect.height);
    }
	
    public UWidget Viewport()
    {
        return scrollArea.Viewport();
    }
	
    public UScrollArea Scroll()
    {
        return scrollArea;
    }
}

/// <summary>
/// Shows one thumbnail button per distinct Option of a body part's entitlements, plus a separate
/// colour column (colorsWidget) listing the colour entitlements of the selected option. Selections
/// go through the parent screen, which calls OnPartSelected back.
/// </summary>
class CustomizationPartPanel : PartDrawer
{
	private GiraffeAppState mAppState;
	private CharacterScreen mParentScreen;
	/// <summary>
	/// Entitlements grouped by Option in the order given to UpdateEntitlements; each list's order
	/// is the order in which colours cycle.
	/// </summary>
	private Dictionary<string, List<CharacterPartEntitlement>> mPartEntitlements;
    /// <summary>
    /// The entitlement last marked by OnPartSelected, or null after a rebuild until one is
    /// selected.
    /// </summary>
    private CharacterPartEntitlement currentlySelected;
    private PartDrawer colorsWidget;
    string mBodyPart;
	
    float scrollIndicatorWidth;
    float scrollAreaWidth;

    public CustomizationPartPanel(CharacterScreen parent, GiraffeAppState appState) : base(parent)
    {
		name = "character";
		mParentScreen = parent;
		mAppState = appState;
		
        // we can't trust the static Layout because we may need to resize.
        this.colorsWidget = new PartDrawer(parent);
        colorsWidget.name = "Colors";
        LayoutMargins l = Layout.Copy();
        // Buttons shrink to 75% of the width and become square, e.g. width 120 gives 90 by 90; the
        // colour column shares this layout.
        l.ButtonWidth = l.ButtonHeight = (int)(l.ButtonWidth * 0.75f);
        this.Layout = l;
        this.colorsWidget.Layout = l;

        // Activation places and shows the colour column, and deactivation hides it.
        ActivationEvent += UpdateColorDrawer;
        DeactivationEvent += colorsWidget.Deactivate;
		
    }
	
	public string BodyPart
    {
        get
        {
            return mBodyPart;
        }
    }
    public float GetPanelWidth()
    {
        return Layout.HorizontalMargin * 2 + Layout.ButtonWidth;
    }

    /// <summary>
    /// Places the colour column directly left of this panel, sized to one small button plus both
    /// margins.
    /// </summary>
    void UpdateColorDrawer()
    {

        Rect r = ActivatedRect;
        r.width = this.colorsWidget.Layout.HorizontalMargin * 2 + this.colorsWidget.Layout.ButtonWidth;
        r.x -= r.width;

        this.colorsWidget.Background = Background;
        this.colorsWidget.ActivatedRect = r;

        this.colorsWidget.Activate();
    }

    /// <summary>
    /// Rebuilds the option buttons. Entitlements that share an Option collapse into one button, and
    /// that button's list collects all of their colours. With buttonsPerRow at 1 each new option
    /// starts a row, and starting one step above the top-left rect makes the first NextVertical
    /// land on it.
    /// </summary>
    internal void UpdateEntitlements(string partName, List<CharacterPartEntitlement> entitlements, int currentSelection)
    {
        mBodyPart = partName;
        mPartEntitlements = new Dictionary<string, List<CharacterPartEntitlement>>();
        Viewport().ClearChildren();
        Rect r = Layout.TopLeftButtonRect();
        int buttonsPerRow = 1;
		
        r = Layout.PreviousVertical(r);
        Rect buttonRect = r;
        List<UAbstractButton> buttons = new List<UAbstractButton>();
        foreach(CharacterPartEntitlement entitlement in entitlements)
        {
            if (!mPartEntitlements.ContainsKey(entitlement.Option))
            {
                mPartEntitlements.Add(entitlement.Option, new List<CharacterPartEntitlement>());
                if (Viewport().ChildrenCount % buttonsPerRow == 0)
                {
                    r = Layout.NextVertical(r);
                    buttonRect = r;
                }
                else
                {
                    buttonRect = Layout.NextHorizontal(buttonRect);
                }
                UAbstractButton button = new UColorButton(Viewport());
                buttons.Add(button);
                button.rect = buttonRect;
                button.name = entitlement.Option;
				// The thumbnail path is built from model, body part and option; the lock layer
				// depends on the first entitlement seen for that option.
				button.IconName = string.Format("Actors/{0}/{1}/{2}.thumb", entitlement.SourceModel, entitlement.Bodypart, entitlement.Option);
				if(!entitlement.IsUnlocked)
				{
					button.AddLayer("UI/locked");
				}
                button.OnClick += PartClicked;
            }
            mPartEntitlements[entitlement.Option].Add(entitlement);
        }
        currentlySelected = null;
        // A currentSelection of -1 means no entitlement of this part is applied: nothing is marked
        // and no colours are offered until an option is picked.
        if (currentSelection >= 0)
            OnPartSelected(entitlements[currentSelection]);
        else
            colorsWidget.Viewport().ClearChildren();
        AutoLoadButtonsIcons();

		// A button whose thumbnail did not load falls back to a per-part icon under UI/Skin, using
		// this panel's name.
		foreach(UAbstractButton button in buttons)
		{
			if(button.Icon == null)
			{
				UnityGate.DebugLog("Trying to load icon:UI/Skin/" + name + "/" + partName);
				button.LoadIcons("UI/Skin/" + name + "/" + partName);
			}
		}
    }

    private float PartButtonSize(int ButtonCount)
    {
        return (scrollAreaWidth - (ButtonCount - 1) * Layout.HorizontalSpacing - 2 * Layout.HorizontalMargin) / ButtonCount;
    }

    /// <summary>
    /// Steps one colour within an option; past its last colour it moves to the first colour of the
    /// next option button, wrapping to the first button. Example: option A with two colours at
    /// index 1 gives 2, which is not below 2, so colour 0 of the next option is used.
    /// </summary>
    void SelectNextPart(string option, int colorIndex)
    {
        colorIndex++;
        if (colorIndex >= mPartEntitlements[option].Count)
        {
            colorIndex = 0;
            List<UWidget> buttons = Viewport().Children();
            int newIndex = buttons.FindIndex((UWidget button) => button.name == option) + 1;
            if (newIndex >= buttons.Count)
            {
                newIndex = 0;
            }
            option = buttons[newIndex].name;
        }
        CharacterPartEntitlement p = mPartEntitlements[option][colorIndex];
        if (p.IsUnlocked) {
            mParentScreen.SelectPartEntitlement(p);
        }
        else if (mPartEntitlements.Values.Any((List<CharacterPartEntitlement> l) => l[0].IsUnlocked))
        {
            // Locked entitlements are skipped by recursing with the count, which forces the move
            // to the first colour of the next option; when every option's first colour is locked
            // nothing is selected.
            SelectNextPart(option, mPartEntitlements[option].Count);
        }
    }

	/// <summary>
	/// With nothing selected, starting the first button's option at -1 selects its first colour;
	/// otherwise stepping continues from the selected entitlement's position within its option,
	/// found by colour.
	/// </summary>
	public void SelectNextPart()
    {
		if (currentlySelected == null)
		{
			SelectNextPart(Viewport().Children()[0].name, -1);
			return;
		}
		string option = currentlySelected.Option;
		int index = 0;
		index = mPartEntitlements[option].FindIndex((CharacterPartEntitlement opt) => opt.Color == currentlySelected.Color);
        SelectNextPart(option, index);
    }
	
	/// <summary>
	/// Clicking another option keeps the current colour when that option offers it and otherwise
	/// takes its first colour; e.g. red on A, then clicking B with blue and red, gives index 1.
	/// Clicking the selected option advances its colour and wraps to 0. A locked result opens a
	/// purchase prompt for its store pack instead of being applied.
	/// </summary>
	void PartClicked()
    {
        string option = UAbstractButton.sender().name;
		int index = 0;
		index = mPartEntitlements[option].FindIndex((CharacterPartEntitlement opt) => currentlySelected != null && opt.Color == currentlySelected.Color);
        if (currentlySelected != null && option == currentlySelected.Option)
        {
            index++;
        }
        if (index < 0)
        {
			index = 0;
		}
        if (index >= mPartEntitlements[option].Count)
        {
            index = 0;
        }
        CharacterPartEntitlement p = mPartEntitlements[option][index];
        if(p.IsUnlocked)
        {
		    mParentScreen.SelectPartEntitlement(p);
		}
		else
		{
			AssetPack pack = Store.PackForSubId(p.Key, false);
			if(pack != null)
			{
				UnityGate.PromptPurchaseProduct(pack.id);
			}
		}
    }

    /// <summary>
    /// Applies the entitlement of the current option whose colour matches the clicked swatch's
    /// name.
    /// </summary>
    void ColorClicked()
    {
        string color = UAbstractButton.sender().name;
        foreach(CharacterPartEntitlement p in mPartEntitlements[currentlySelected.Option]) {
            if (p.Color == color)
            {
                mParentScreen.SelectPartEntitlement(p);
                return;
            }
        }
    }

    /// <summary>
    /// Sets every colour button back to white, removing the tint OnPartSelected gave the previous
    /// option button.
    /// </summary>
    protected void ResetColors(UScrollArea parent)
    {
        foreach (UWidget w in parent.Viewport().Children()) {
            UColorButton cb = w as UColorButton;
            if (cb != null) {
                cb.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Toggles on exactly the buttons whose name equals buttonName, toggles all others off and
    /// scrolls each match into view. A name that no button has clears every toggle. Returns the
    /// last match, or null.
    /// </summary>
    public static UAbstractButton ToggleButtonWithName(UScrollArea parent, string buttonName)
    {
        UAbstractButton toggled = null;
        foreach (UWidget w in parent.Viewport().Children()) {
            UAbstractButton ub = w as UAbstractButton;
            if (ub != null) {
                ub.Toggled = (buttonName == ub.name);
                if (ub.Toggled)
                {
                    parent.EnsureVisible(ub);
                    toggled = ub;
                }
            }
        }
        return toggled;
    }

    /// <summary>
    /// Ignores entitlements of other body parts. The colour column is rebuilt only when the option
    /// changes, so picking another colour of the same option only moves the toggle.
    /// </summary>
    public void OnPartSelected(CharacterPartEntitlement p)
    {
        if (p.Bodypart == this.mBodyPart)
        {

            bool updateColors = currentlySelected != null ? (p.Option != currentlySelected.Option) : true;
            currentlySelected = p;
            if (updateColors)
            {
                UpdateColorWidget();
            }
            ResetColors(Scroll());
            UAbstractButton selected = ToggleButtonWithName(Scroll(), p.Option);
            ToggleButtonWithName(colorsWidget.Scroll(), p.Color);
            UColorButton cb = selected as UColorButton;
            if (cb != null) {
                // Tints the selected option button with a fixed highlight colour after ResetColors
                // cleared the previous one.
                cb.color = new Color(0x4f/255.0f, 0xa0/255.0f, 0xc9/255.0f);
            }
        }
    }
    /// <summary>
    /// Adds one swatch per colour entitlement of the selected option, coloured with the first entry
    /// of its palette from the customizer; an empty palette leaves the button's default colour.
    /// Swatches are named by colour so ColorClicked and ToggleButtonWithName can match them.
    /// </summary>
    void UpdateColorWidget()
    {
        colorsWidget.Viewport().ClearChildren();
        if (mPartEntitlements.ContainsKey(currentlySelected.Option))
        {
            Rect r = colorsWidget.Layout.TopLeftButtonRect();
            int buttonsPerRow = 1;
            r = Layout.PreviousVertical(r);
            Rect buttonRect = r;
            foreach (CharacterPartEntitlement p in mPartEntitlements[currentlySelected.Option])
            {
                if (colorsWidget.Viewport().ChildrenCount % buttonsPerRow == 0)
                {
                    r = Layout.NextVertical(r);
                    buttonRect = r;
                }
                else
                {
                    buttonRect = Layout.NextHorizontal(buttonRect);
                }
                
				CharacterCustomizer cc = CharacterCustomizer.Get(mAppState.GetStage().GetActiveCharacter());
				List<Color> palette = new List<Color>();
				if (cc != null)
				{
					palette = cc.GetColorOptionPalette(p);
				}
				
                UColorButton button = new UColorButton(colorsWidget.Viewport());
				if (palette.Count > 0)
				{
	                button.color = palette[0];
				}
                button.rect = buttonRect;
				
				button.AddToggledLayer();
				
                button.name = p.Color;
                button.OnClick += ColorClicked;
            }
        }
    }
}

/// <summary>
/// Column of colour swatches that reports clicks as an index into the list passed to SetColors;
/// CharacterScreen uses it for skin and eye colours.
/// </summary>
class ColorDrawer : PartDrawer
{
	public delegate void ColorIndexChanged(int index);
	public ColorIndexChanged OnColorIndexChanged;
	
	public ColorDrawer(UWidget parent) : base(parent)
    {
        LayoutMargins l = Layout.Copy();
        l.ButtonWidth = l.ButtonHeight = (int)(l.ButtonWidth * 0.75f);
        this.Layout = l;
    }

    /// <summary>
    /// Swatches are named by position as strings, "0", "1" and so on, so ButtonClicked can parse
    /// the index back.
    /// </summary>
    public void SetColors(List<Color> colors)
    {
        Viewport().ClearChildren();
        Rect r = Layout.TopLeftButtonRect();
        int index = 0;
        foreach(Color c in colors) {
            UColorButton button = new UColorButton(Viewport());
			
			button.AddToggledLayer();
			
            button.rect = r;
            button.color = c;
            button.OnClick += ButtonClicked;
            button.name = string.Empty + index;
            index++;
            r = Layout.NextVertical(r);
        }
    }
	
	/// <summary>
	/// Counts only colour buttons, so the index follows SetColors order; an index out of range,
	/// such as -1, toggles none.
	/// </summary>
	public void HighlightIndex(int index)
	{
        int currentIndex = 0;
        foreach(UWidget w in Viewport().Children()) {
			UColorButton button = w as UColorButton;
			if (button != null) {
				button.Toggled = (currentIndex == index);
				currentIndex++;
			}
		}
	}

    /// <summary>
    /// The listener runs before the highlight moves; without a listener only the highlight changes.
    /// </summary>
    private void ButtonClicked()
    {
        int index = int.Parse(UAbstractButton.sender().name);
		if (OnColorIndexChanged != null){
				OnColorIndexChanged(index);
		}
		
		HighlightIndex(index);
    }
}
