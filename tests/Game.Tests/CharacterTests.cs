/*
 * These tests open the character customisation screen from a created story. They press part
 * buttons, option thumbnails and swatches, then check the scene through show commands (textures,
 * children, scale and position) and the saved current.json. Press joins a tap's output to the
 * wait's output, so log lines printed while the panels settle can be asserted on. Several tests
 * edit current.json before starting to see how loading treats it. Others restart a session on the
 * same data folder to see what was kept. The last test calls UScrollArea directly instead of going
 * through a Session.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

public class CharacterTests
{
    /// <summary>The story screen of an onboarded user (or of the data folder given), then CHARACTER.</summary>
    static Session Open(string data = null)
    {
        // A null data folder means a fresh onboarded one. The caller disposes the returned
        // session.
        var s = new Session(data ?? StorySceneTests.Onboarded());
        StorySceneTests.Create(s);
        s.TapOn("\"CHARACTER\"");
        s.Do("wait 1");
        return s;
    }
    /// <summary>Taps what shows the text and lets the panels settle; returns what it printed.</summary>
    static string Press(Session s, string text, int nth = 0) { return s.TapOn(text, nth) + s.Do("wait 0.5"); }
    /// <summary>The nth swatch of the open drawer; in a part panel the options come first, then the colours.</summary>
    static void Swatch(Session s, int nth) { Press(s, "[tg.swatch.under]", nth); }
    static string Saved(string data) { return File.ReadAllText(Path.Combine(data, "current.json")); }

    [Fact]
    public void GenderSwitchesCharacterKeepingToneAndHeadEachWithItsOwnPartsAndAVoiceOfItsGender()
    {
        string data = StorySceneTests.Onboarded();
        JObject story = JObject.Parse(Saved(data));
        // Moves Actor1, so the test can check that the other character takes over the same
        // position.
        story["cast"]["Actor1"]["position"] = JObject.Parse("{\"x\":0.5,\"y\":0.0,\"z\":-1.0}");
        File.WriteAllText(Path.Combine(data, "current.json"), story.ToString());
        using (var s = Open(data))
        {
            Press(s, "\"SKIN TONE\"");
            Swatch(s, 2);
            Press(s, "\"HEAD\"");
            Press(s, "\"GENDER\"");
            // After GENDER, the female character is inactive. The male one is active at the saved
            // position, with the tone from swatch 2 and the head size from one HEAD press.
            Assert.Contains("sop-f: inactive", s.Do("show sop-f"));
            Assert.Contains("sop-m: active, position (0.5, 0.0, -1.0)", s.Do("show sop-m"));
            Assert.Contains("textures: sop-m_m_body_skin2,", s.Do("show m_body"));
            Assert.Contains("scale (2.0, 2.0, 2.0)", s.Do("show skullbase"));
            Press(s, "\"HAIR\"");
            Press(s, "[spiky.thumb]");
            Press(s, "\"BACK\"");
            Press(s, "\"BACK\"");
            // After two BACK presses, the story is saved with a male voice.
            Assert.Contains("\"voice\":\"usenglishmale\"", Saved(data));
            Press(s, "\"CHARACTER\"");
            Press(s, "\"GENDER\"");
            // Each gender keeps its own hair: switching back shows bob, and switching again shows
            // the spiky hair picked for the male character.
            Assert.Contains("children: bob", s.Do("show hair"));
            Press(s, "\"GENDER\"");
            Assert.Contains("children: spiky", s.Do("show hair"));
        }
    }

    [Fact]
    public void SkinToneSwatchSetsTheToneOnEveryPartAndASecondPressCycles()
    {
        using (var s = Open())
        {
            Press(s, "\"SKIN TONE\"");
            Swatch(s, 2);
            Assert.Contains("textures: sop-f_blouse_skin2, sop-f_shirt_blouse__white__c", s.Do("show blouse"));
            Assert.Contains("textures: sop-f_f_body_skin2,", s.Do("show f_body"));
            // The pressed SKIN TONE button is styled, and a second press moves the tone on from
            // skin2 to skin3.
            Assert.Matches("Style \\([^)]*\\) \"SKIN TONE\"", s.Screen());
            Press(s, "\"SKIN TONE\"");
            Assert.Contains("textures: sop-f_f_body_skin3,", s.Do("show f_body"));
        }
    }

    [Fact]
    public void EyesSwatchSetsTheEyeColourWithTheCameraOnTheFaceAndASecondPressCycles()
    {
        using (var s = Open())
        {
            Press(s, "\"EYES\"");
            s.Do("wait 1");
            // The eyes panel brings the camera to the face.
            Assert.Contains("position (-0.0, 1.6, -0.7)", s.Do("show Main Camera"));
            Swatch(s, 2);
            Assert.Contains("textures: sop-f_eyes_f_eyes__green__c", s.Do("show f_eyes"));
            Press(s, "\"EYES\"");
            Assert.Contains("textures: sop-f_eyes_f_eyes__hazel__c", s.Do("show f_eyes"));
        }
    }

    [Fact]
    public void HeadCyclesTheHeadSizeOneToFourAndBack()
    {
        using (var s = Open())
        {
            foreach (string scale in new[] { "2.0", "3.0", "4.0" })
            {
                Press(s, "\"HEAD\"");
                Assert.Contains("scale (" + scale + ", " + scale + ", " + scale + ")", s.Do("show skullbase"));
            }
            // At head size 4, the head collider sits at y 1.9. The fourth press goes back to size
            // 1 and y 1.7.
            Assert.Contains("position (0.0, 1.9, 0.0)", s.Do("show HeadCollider"));
            Press(s, "\"HEAD\"");
            Assert.Contains("position (0.0, 1.7, 0.0)", s.Do("show HeadCollider"));
            Assert.Contains("scale (1.0, 1.0, 1.0)", s.Do("show skullbase"));
        }
    }

    [Fact]
    public void HairPanelPutsTheTappedOptionOnItsColourColumnRecoloursAndThePartButtonCyclesPastLockedOnes()
    {
        using (var s = Open())
        {
            Press(s, "\"HAIR\"");
            string panel = s.Screen();
            Assert.Contains("[bob.thumb]", panel);
            Assert.Contains("[ponytail.thumb]", panel);
            // Only curls is followed by a swatch and a [locked] marker. Bob and ponytail are not
            // locked.
            Assert.Matches(@"\[curls\.thumb\]\n.*\[tg\.swatch\.over\]\n.*\[locked\]", panel);
            Assert.DoesNotMatch(@"\[(bob|ponytail)\.thumb\]\n.*\[tg\.swatch\.over\]\n.*\[locked\]", panel);
            Press(s, "[ponytail.thumb]");
            Assert.Contains("children: ponytail", s.Do("show hair"));
            Assert.Contains("customize-hair-01", s.Do("show sop-f"));
            // The three hair options come first among the swatches, so 3 + 1 is the second colour.
            Swatch(s, 3 + 1);
            Assert.Contains("textures: sop-f_hair_ponytail__black__c", s.Do("show ponytail"));
            // The HAIR button first cycles the colour, then moves to the next option. It goes from
            // ponytail to bob and skips the locked curls.
            Press(s, "\"HAIR\"");
            Assert.Contains("textures: sop-f_hair_ponytail__blonde__c", s.Do("show ponytail"));
            Press(s, "\"HAIR\"");
            Assert.Contains("textures: sop-f_hair_bob__brown__c", s.Do("show bob"));
        }
    }

    /// <summary>The heels' animation filters reapply the mood; the eyes still follow again once the part's animation ends.</summary>
    [Fact]
    public void AfterPickingAPartWithAnimationFiltersTheEyesFollowAgain()
    {
        using (var s = Open())
        {
            Press(s, "\"SHOES\"");
            Press(s, "[heels.thumb]");
            // Waits past the heels' animation, then samples the eye joint six times, half a second
            // apart. More than one distinct reading means the eyes moved.
            s.Do("wait 2.5");
            var seen = new HashSet<string>();
            for (int i = 0; i < 6; i++, s.Do("wait 0.5")) seen.Add(s.Do("show l_eyeball_joint"));
            Assert.True(seen.Count > 1, "the eyes stayed still: " + string.Join("", seen));
        }
    }

    [Fact]
    public void ALockedOptionPromptsThePurchaseOfItsPackAndChangesNothingUntilBought()
    {
        using (var s = Open())
        {
            Press(s, "\"TOP\"");
            // The locked sweater logs a prompt for its pack, and the shirt stays the blouse.
            Assert.Contains("store: prompts the purchase of com.ixterex.pack.female_basic", Press(s, "[sweater.thumb]"));
            Assert.Contains("children: blouse", s.Do("show shirt"));
            s.Buy("com.ixterex.pack.female_basic");
            Press(s, "[sweater.thumb]");
            Assert.Contains("textures: sop-f_sweater_skin0, sop-f_shirt_sweater__green__c", s.Do("show sweater"));
        }
    }

    /// <summary>GiraffeAppState.OnPackUnlocked: the served basic pack unlocks both part packs, refreshes the open panel,
    /// and unlocks them again on the next start (the bought pack is kept on the phone).</summary>
    [Fact]
    public void BuyingTheBasicPackUnlocksBothCharactersPartsInTheOpenPanelAndAfterARestart()
    {
        string data;
        using (var servers = new Servers.StoryServers())
        using (var s = new Session(StorySceneTests.Onboarded(), "--online", "--servers", "127.0.0.1:" + servers.Port))
        {
            StorySceneTests.Create(s);
            Press(s, "\"CHARACTER\"");
            Press(s, "\"SHOES\"");
            // Buying while the shoes panel is open removes its locks, and after GENDER the male
            // character's shoes are unlocked too.
            Assert.Contains("[locked]", s.Screen());
            s.Buy("com.ixterex.pack.basic");
            Assert.DoesNotContain("[locked]", s.Screen());
            Press(s, "[sandals.thumb]");
            Assert.Contains("children: sandals", s.Do("show shoes"));
            Press(s, "\"BACK\"");
            Press(s, "\"GENDER\"");
            Press(s, "\"SHOES\"");
            Press(s, "[loafers.thumb]");
            Assert.Contains("children: loafers", s.Do("show shoes"));
            Press(s, "\"BACK\"");
            Press(s, "\"BACK\"");
            data = s.DataFolder;
        }
        // The restart has no servers, yet the male shoes stay loafers.
        using (var s = new Session(data))
        {
            StorySceneTests.Create(s);
            Assert.Contains("children: loafers", s.Do("show shoes"));
        }
    }

    [Fact]
    public void DraggingWhileCustomisingOrbitsTheCameraAndBackReturnsItToTheStoryPose()
    {
        using (var s = new Session(StorySceneTests.Onboarded()))
        {
            StorySceneTests.Create(s);
            string story = s.Do("show Main Camera");
            Press(s, "\"CHARACTER\"");
            s.Do("wait 1");
            string customising = s.Do("show Main Camera");
            s.Do("drag 300 400 500 450");
            // The drag orbits the camera to a set rotation, and BACK must give back the exact
            // story pose.
            Assert.Contains("rotation (25.0, 20.0, 360.0)", s.Do("show Main Camera"));
            Assert.NotEqual(customising, s.Do("show Main Camera"));
            Press(s, "\"BACK\"");
            s.Do("wait 1");
            Assert.Equal(story, s.Do("show Main Camera"));
        }
    }

    [Fact]
    public void TheCustomisationIsSavedWithTheStoryAndLoadsBackTheSame()
    {
        string data = StorySceneTests.Onboarded();
        using (var s = Open(data))
        {
            Press(s, "\"SKIN TONE\"");
            Swatch(s, 3);
            Press(s, "\"TOP\"");
            Press(s, "[tanktop.thumb]");
            Swatch(s, 3 + 2);
            Press(s, "\"BACK\"");
            Press(s, "\"BACK\"");
            s.Do("wait 1");
        }
        JObject saved = JObject.Parse(Saved(data));
        Assert.Equal("3", (string)saved["cast"]["Actor1"]["customization"]["skin-tone"]);
        // A part is saved as option:flag:colour.
        Assert.Equal("tanktop:False:red", (string)saved["cast"]["Actor1"]["customization"]["shirt"]);
        using (var s = new Session(data))
        {
            StorySceneTests.Create(s);
            Assert.Contains("textures: sop-f_tanktop_skin3, sop-f_shirt_tanktop__red__c", s.Do("show tanktop"));
        }
    }

    /// <summary>StoryHelper.SanitizeCustomizations on load: a part whose entitlement is locked or unknown is
    /// dropped (the part takes its default), the skin tone is kept, an owned part keeps its hotspot and colour.</summary>
    [Fact]
    public void LoadingDropsLockedAndUnknownPartsAndKeepsTheToneAndOwnedPartsWithTheirHotspot()
    {
        string data = StorySceneTests.Onboarded();
        string path = Path.Combine(data, "current.json");
        JObject story = JObject.Parse(File.ReadAllText(path));
        JObject customization = (JObject)story["cast"]["Actor1"]["customization"];
        // The edits are an owned hair option with the flag set, a locked sweater, an unknown kilt,
        // and tone 4.
        customization["skin-tone"] = "4";
        customization["hair"] = "bob:True:red";
        customization["shirt"] = "sweater:False:navy";
        customization["pants"] = "kilt:False:red";
        File.WriteAllText(path, story.ToString());
        using (var s = new Session(data))
        {
            StorySceneTests.Create(s);
            Assert.Contains("textures: sop-f_hair_bob__red__c", s.Do("show bob"));
            Assert.Contains("hairclip_hotspot: active", s.Do("show hairclip_hotspot"));
            // The sweater and the kilt are dropped: the blouse and the skirt show instead, and the
            // blouse takes skin tone 4.
            Assert.Contains("textures: sop-f_blouse_skin4, sop-f_shirt_blouse__white__c", s.Do("show blouse"));
            Assert.Contains("children: skirt", s.Do("show pants"));
            Press(s, "\"CHARACTER\"");
            s.Do("wait 1");
        }
        JObject saved = JObject.Parse(File.ReadAllText(path));
        // After saving again, the owned hair keeps its flag and colour, and the tone stays 4.
        Assert.Equal("bob:True:red", (string)saved["cast"]["Actor1"]["customization"]["hair"]);
        Assert.Equal("4", (string)saved["cast"]["Actor1"]["customization"]["skin-tone"]);
    }

    /// <summary>The swatch lists' scroll area, called directly: a widget nested in a group of the list scrolls just
    /// far enough for its own bottom to show.</summary>
    [Fact]
    public void EnsureVisibleScrollsANestedWidgetJustIntoView()
    {
        UnityEngine.Engine.Reset();
        UScrollArea area = new UScrollArea(new UWindow()) { rect = new UnityEngine.Rect(0, 0, 100, 200) };
        UWidget group = new UWidget(area.Viewport()) { rect = new UnityEngine.Rect(0, 0, 100, 1000) };
        area.EnsureVisible(new UWidget(group) { rect = new UnityEngine.Rect(0, 500, 100, 50) });
        // The widget's bottom is 500 + 50 = 550 in a viewport 200 high, so the offset becomes 550
        // - 200 = 350.
        Assert.Equal(350, area.ScrollOffset);
    }
}
