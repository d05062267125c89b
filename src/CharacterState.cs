/*
 * Component that applies a cast member's character data to its game object: Start fetches the
 * customizer and face blender from the same object, and Initialize, which depends on them, copies
 * voice, customization and head size across.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ixterex/Performance/CharacterState")]
public class CharacterState : ObjectState
{
    public string Voice; // Tts voice in this form [language].
    private CharacterCustomizer mCustomizer;
    private FaceBlender mFaceBlender;

    void Start()
    {
        mCustomizer = GetComponent<CharacterCustomizer>();
        mFaceBlender = GetComponent<FaceBlender>();
    }

    override
    public void Initialize(CastMember castMember)
    {
        // Non-character cast members are ignored entirely, base initialization included.
        if (!(castMember is Character))
            return;

        base.Initialize(castMember);

        Character c = castMember as Character;

        // Voice
        Voice = c.Voice;

        // Size
        mCustomizer.SetCustomization(c.Customization);
        mFaceBlender.BobbleHeadScaling = c.HeadSize;
    }

    public void SayTTS(string text)
    {
    }

    public void SayRecording()
    {
    }

    public void ChangeMood(string mood)
    {
    }

    public void SetCustomization(Dictionary<string, string> customization)
    {
        mCustomizer.SetCustomization(customization);
    }
}
