/*
 * Edits the story text through the platform touch keyboard and manages voice selection buttons.
 * VoiceSelectionUIController names each registered button after its voice. A click selects the
 * voice by the sender's name, refreshes every button's toggle state, and plays a preview clip on
 * the active character. On activation KeyboardVoiceScreen opens the keyboard seeded with the story
 * text, or with nothing if the story still holds its default text. Each Draw while active passes
 * the keyboard text through AssignTypedMessage and pops the screen once the keyboard is done. On
 * deactivation the text is committed and TTS prefetch starts, unless the input was cancelled.
 */
using UnityEngine;
using System.Collections.Generic;

public class VoiceSelectionUIController {
    private List<UAbstractButton> mVoiceButtons;
    private VoiceSelector mVoiceSelector;
    private GiraffeAppState mAppState;

    public VoiceSelectionUIController(GiraffeAppState appState) {
        mAppState = appState;
        mVoiceSelector = new VoiceSelector (mAppState);
        mVoiceButtons = new List<UAbstractButton>();
    }

    public List<VoiceSelector.Voice> Voices {
        get { return mVoiceSelector.Voices; }
    }

    public void AddVoiceButton(UAbstractButton voiceButton, VoiceSelector.Voice v) {
        voiceButton.name = v.name;
        voiceButton.OnClick += VoiceButtonClicked;
        mVoiceButtons.Add(voiceButton);
    }

    /// <summary>
    /// Creates one button per voice of gender g in list order, advancing the rect after each. The
    /// final step back returns the rect of the last button placed, or the input rect stepped back
    /// once if no voice matches.
    /// </summary>
    public Rect AddVoicesButtons(UScrollArea parent, Rect buttonRect, VoiceSelector.Voice.Gender g, UWidget.Orientation ori) {
        foreach (VoiceSelector.Voice voice in Voices) {
            if (voice.gender == g) {
                UButton   button = new UButton(parent.Viewport(), null, voice.name.ToUpper());
                button.rect = buttonRect;
                AddVoiceButton(button, voice);

                if(ori == UWidget.Orientation.Horizontal) {
                    buttonRect = parent.Layout.NextHorizontal(buttonRect);
                } else {
                    buttonRect = parent.Layout.NextVertical(buttonRect);
                }
            }
        }
        if(ori == UWidget.Orientation.Horizontal) { 
            buttonRect = parent.Layout.PreviousHorizontal(buttonRect);
        } else {
            buttonRect = parent.Layout.PreviousVertical(buttonRect);
        }
        return buttonRect;
    }

    private void VoiceButtonClicked() {
        // The sender's name was set to the voice name in AddVoiceButton, so the name alone
        // identifies the voice.
        var sender = UWidget.sender();
        string name = sender.name;
        mVoiceSelector.SelectVoiceByName(name);
        ApplySelectedVoice();
        VoiceSelector.Voice voice = mVoiceSelector.GetSelectedVoice();
        // Spaces are stripped from the voice name to form the clip path, e.g. "Anna Lee" becomes
        // "Voices/AnnaLee"; if no clip is found there, nothing plays.
        AudioClip clip = Resources.Load("Voices/" + voice.name.Replace(" ", string.Empty)) as AudioClip;
        if (clip != null)
        {
            mAppState.GetStage().GetActiveCharacter().audio.PlayOneShot(clip);
        }
    }

    public void ApplySelectedVoice() {
        VoiceSelector.Voice voice = mVoiceSelector.GetSelectedVoice();
        UnityGate.DebugLog("Selected Voice is " + voice.name);
        // The loop casts each registered button to UButton, so any other button type throws here;
        // every button named after the selected voice is toggled on and all others off.
        foreach (UButton button in mVoiceButtons) {
            button.Toggled = (button.name == voice.name);
        }
    }
}

public class KeyboardVoiceScreen : GiraffeMainAppScreen
{
	private const string defaultTypeMessage = "Enter Text";
	List<UScrollArea> mScrollAreas;

    private VoiceSelectionUIController mVoiceSelectionController;
    private ULabel mCharacterCountLabel;

    public bool isTypingDefaultText = false;
    public Rect typingRect;
	
	public KeyboardVoiceScreen(UWidget parent, LayoutMargins margins, GiraffeAppState appState) : base (parent, margins, appState, UWidget.Orientation.Horizontal) {
		SetFullScreen ();
        mVoiceSelectionController = new VoiceSelectionUIController(appState);

        //Initiate keyboard with current message
        keyboard = new TouchScreenKeyboard(mAppState.GetStoryController().StoryText, TouchScreenKeyboardType.Default, true, true, false, false, string.Empty);
        // The keyboard created in the constructor stays inactive; the one actually shown is opened
        // on activation.
        keyboard.active = false;

        //Add background color
        SetFlatColor("KeyboardBackground", new Color(233f/255f, 241f/255f, 244f/255f));

        float buttonHeight = ButtonHeightForDevice();
        Rect r = new Rect(margins.HorizontalMargin, margins.VerticalMargin/2, margins.ButtonWidth, buttonHeight);

        UButton cancelButton = new UButton(this, "CANCEL");
        cancelButton.rect = r;
        cancelButton.OnClick += CancelKeyboardInput;
        cancelButton.Visible = false;

        // Handlers run in subscription order, so the voice toggles are refreshed before the
        // keyboard opens.
        ActivationEvent += mVoiceSelectionController.ApplySelectedVoice;
        ActivationEvent += OnKeyboardScreenActivation;
        DeactivationEvent += OnKeyboardScreenDeactivation;

    }

    private float ButtonHeightForDevice() {
        const float baseButtonHeight = 48f;
        // For example, a scaling ratio of 2 gives a 96-unit button height.
        return baseButtonHeight * Layout.scalingRatio;
    }

    public void UpdateCharacterCount(int count)
    {
    }

    bool UsesSmallLayout() {
        return false;
    }

    void OnKeyboardScreenActivation() {

        typedMessage = mAppState.GetStoryController().StoryText;
        KeyboardCanceled = false;
        // If the story still holds its default text, the user starts from an empty field and
        // isTypingDefaultText records that.
        if (typedMessage == mAppState.GetStoryController().GetDefaultText()) {
            typedMessage = string.Empty;
            isTypingDefaultText = true;
        }
        keyboard.active = false;
        
        // The last argument is the placeholder text; if Open returns null, the earlier keyboard
        // instance is kept.
        TouchScreenKeyboard kb = TouchScreenKeyboard.Open(typedMessage, TouchScreenKeyboardType.Default, true, true, false, false, defaultTypeMessage);

        if (kb!=null) {
            keyboard = kb;
        }
    }

    public void CancelKeyboardInput() {
        // The flag stops the deactivation handler from committing, and typedMessage reverts to the
        // stored story text.
        KeyboardCanceled = true;
        typedMessage = mAppState.GetStoryController().StoryText;
        mAppState.PopActiveScreen();
    }

    void OnKeyboardScreenDeactivation() {
        if (!KeyboardCanceled) {
            // An empty field, or one that still shows the placeholder, falls back to the story's
            // default text.
            if (typedMessage == defaultTypeMessage || typedMessage == string.Empty) {
                typedMessage = mAppState.GetStoryController().GetDefaultText();
            }
            mAppState.GetStoryController().StoryText = typedMessage;
            mAppState.GetStoryController().ActivateText();
            if (UnityGate.InternetConnectionAvailable())
            {
                mAppState.StartTTSPrefetch();
                mAppState.GetStoryController().PrefetchVoice(mAppState.TTSPrefetchDone);
            } else {
                UnityGate.AlertMessage("No Internet access detected. You need to be online to use this app.");
            }
        }
        keyboard.active = false;
    }

//Handle Text
    private TouchScreenKeyboard keyboard;
    private bool KeyboardCanceled = false;
    private string typedMessage = string.Empty;
    /// <summary>
    /// Handles edits made on top of the placeholder: backspacing "Enter Text" to "Enter Tex" clears
    /// the field, and typing one character after it, as in "Enter TextA", keeps only "A".
    /// </summary>
    void AssignTypedMessage(string keyboardText) {
        if (isTypingDefaultText && typedMessage == defaultTypeMessage) {
            if (keyboardText == defaultTypeMessage.Substring(0, defaultTypeMessage.Length - 1)) {
                keyboardText = string.Empty;
                isTypingDefaultText = false;
            } else if (keyboardText.Length == defaultTypeMessage.Length + 1 && keyboardText.StartsWith(defaultTypeMessage)) {
                keyboardText = keyboardText.Substring(defaultTypeMessage.Length);
                isTypingDefaultText = false;
            }
        }
        // Text over the limit is rejected and the previous value is kept; e.g. with a maximum of
        // 100, a 101-character string reverts to the last accepted text.
        if (keyboardText.Length > (GiraffeStoryController.Instance.mMaxTextLength)) {
            keyboardText = typedMessage;
            UnityGate.AlertMessage("You have entered the maximum number of characters");
        }
        typedMessage = keyboardText;
    }

	protected override void Draw ()
	{
		base.Draw ();
        // Only while active: the screen still draws as it slides out, and the keyboard stays done.
        if (keyboard != null && Activated)
        {
            // A cancelled keyboard goes through CancelKeyboardInput so nothing is committed; a
            // confirmed one just pops the screen, and the deactivation handler commits the text.
            if (keyboard.done)
            {
                if (keyboard.wasCanceled)
                {
                    CancelKeyboardInput();
                }
                else
                {
                    mAppState.PopActiveScreen();
                }
            }
            else
            {
                AssignTypedMessage(keyboard.text);
                // Writes the corrected or truncated text back so the keyboard shows what was
                // accepted.
                if (typedMessage != keyboard.text) {
                    keyboard.text = typedMessage;
                }
            }
        }

        UpdateCharacterCount(GiraffeStoryController.Instance.mMaxTextLength - typedMessage.Length);
    }
}
